/*
 * One row of keyboard buttons, used for scan highlighting. HighlightRow sets the row's flag and
 * the scan highlight of every button together. HighlightButtonInRow changes one button only and
 * leaves the row flag as it is.
 */
namespace Tablet.SoftKeyboard.UI {
    using System;
    using System.Collections;

    using Win32Api;
	using Tablet.SoftKeyboard.BusinessLogic;
	using Tablet.SoftKeyboard.SystemInteraction;
	
	/// <summary>
	/// Summary description for Row.
	/// </summary>
	public class Row {
        /// <summary>
        /// Filled by callers through the Buttons property; the highlight methods cast each element
        /// to KeyboardButton.
        /// </summary>
        private ArrayList   buttons = null;
        private bool        isHighlighted = false;
        byte[]              keyState = new byte[256];

        /***************************
         * Constructor
         **************************/
        public Row() {
            buttons = new ArrayList();
        }

        /*************************
         * Accessible Properties
         **********************/
        public ArrayList Buttons {
            get { return buttons;}
        }

        public bool IsHighlighted {
            get { return isHighlighted;}
        }

        public void HighlightRow(bool canHighlight) {
            isHighlighted = canHighlight;
            // An element that is not a KeyboardButton makes this cast throw InvalidCastException.
            foreach (KeyboardButton currButton in buttons) {
                currButton.IsScanHighlightOn = canHighlight;
            }
        }

        public void HighlightButtonInRow(int buttonIndex, bool canHighlight) {
            // Out-of-range indices are ignored: with 10 buttons, an index of -1 or 10 changes
            // nothing and raises no error.
            if (buttonIndex > -1 && buttonIndex < buttons.Count) {
                KeyboardButton currButton = (KeyboardButton) buttons[buttonIndex];
                currButton.IsScanHighlightOn =canHighlight;
            }
        }
	}
}
