/*
 * Accessibility object for the soft keyboard that gets nearly all of its answers from a
 * KeyboardUserInterface passed to the constructor: name, role, state, bounds, default action,
 * navigation, child lookup, child count and hit testing are all forwarded to that UI object. Only
 * the parent is held here; it is set through SetParent. SetHwnd also forwards, writing the handle
 * to the UI object's Hwnd property.
 */
namespace Tablet.SoftKeyboard.BusinessLogic {
    using System;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    using Win32Api;
    using Tablet.SoftKeyboard.UI;

    /// <summary>
    /// Summary description for BusinessLogicAccessibleObject.
    /// </summary>
    public class BusinessLogicAccessibleObject : AccessibleObject {
        /// <summary>
        /// Target of every forwarded member; if the constructor was given null, those members throw
        /// NullReferenceException on first use.
        /// </summary>
        protected KeyboardUserInterface keyboardUi = null;
        /// <summary>
        /// Stays null until SetParent is called, so Parent returns null before that.
        /// </summary>
        protected AccessibleObject parent = null;
        protected IntPtr hwnd = IntPtr.Zero;

        public BusinessLogicAccessibleObject(KeyboardUserInterface Ui) {
            keyboardUi = Ui;
        }

        /**************************
         * Accessible properties
         *************************/
        public override AccessibleObject Parent {
            get {
                return parent;
            }
        }

        public override string Name {
            get {
                return keyboardUi.Name;
            }
        }

        public override AccessibleRole Role {
            get {
                return keyboardUi.Role;
            }
        }

        public override AccessibleStates State {
            get {
                return keyboardUi.State;
            }
        }

        public override System.Drawing.Rectangle Bounds {
            get {
                return keyboardUi.Bounds;
            }
        }

        public override string DefaultAction {
            get {
                return keyboardUi.DefaultAction;
            }
        }

        /// <summary>
        /// The handle goes only to keyboardUi.Hwnd.
        /// </summary>
        public void SetHwnd(IntPtr hwnd) {            
            keyboardUi.Hwnd = hwnd;      
        }

        public void SetParent(AccessibleObject owner) {
            parent = owner;
        }

        /****************************
         * Accessible methods
         ***************************/
        public override AccessibleObject Navigate(AccessibleNavigation direction) {
            return keyboardUi.Navigate(direction);
        }

        public override void DoDefaultAction() {
            keyboardUi.DoDefaultAction();
        }

        public override AccessibleObject GetChild(int index) {
            return keyboardUi.GetChild(index);
        }

        public override int GetChildCount() {
            return keyboardUi.GetChildCount();
        }

        /// <summary>
        /// The point is forwarded unchanged, so the UI object decides whether it is in screen or
        /// client coordinates.
        /// </summary>
        public override AccessibleObject HitTest(int x, int y) {
            return keyboardUi.HitTest(x,y);
        }
    }
}
