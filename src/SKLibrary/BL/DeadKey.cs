/*
 * Holds a scan code and the states of left Shift, right Shift and right Alt as plain settable
 * values with no checks. A new instance starts with scan code zero and all three flags cleared.
 */
namespace Tablet.SoftKeyboard.BusinessLogic {
	/// <summary>
	/// Summary description for DeadKey.
	/// </summary>
	public class DeadKey{
        /// <summary>
        /// Stored as a long and never range-checked, so any value set is returned unchanged.
        /// </summary>
        private long scanCode = 0;
        private bool leftShiftDown = false;
        private bool rightShiftDown = false;
        private bool rightAltDown = false;

        public long ScanCode{
            get { return scanCode;}
            set {scanCode = value;}
        }

        public bool LeftShiftDown{
            get { return leftShiftDown;}
            set {leftShiftDown = value;}
        }
            
        public bool RightShiftDown{
            get { return rightShiftDown;}
            set {rightShiftDown = value;}
        }

        public bool RightAltDown{
            get { return rightAltDown;}
            set {rightAltDown = value;}
        }

    }
}
