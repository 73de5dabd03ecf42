namespace Tablet.SoftKeyboard.BusinessLogic {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    using Win32Api;
    using Tablet.SoftKeyboard.Kbc;
    using Tablet.SoftKeyboard.SystemInteraction;

    /// <summary>
    /// Joins the keyboard user interface to the window that hosts it and to the keyboard hook:
    /// it turns the window's events and messages into keyboard events, and sends the keys.
    /// </summary>
    public class KeyboardBusinessLogic {

        #region Delegates
        public delegate void HookKeyEventHandler(object sender, HookKeyEventArgs e);
        public delegate void HookLanguageChangedEventHandler(object sender, HookLanguageChangedEventArgs e);
        public delegate void ResizeEventHandler(object sender, ResizeEventArgs e);
        public delegate void RenderEventHandler(object sender, RenderEventArgs e);
        public delegate void HighContrastEventHandler(object sender, HighContrastEventArgs e);
        public delegate void VisibilityChangedEventHandler(object sender, VisibilityChangedEventArgs e);
        public delegate void SessionChangeEventHandler(object sender, SessionChangeEventArgs e);
        public delegate void OnSetCursorEventHandler(object sender, OnSetCursorEventArgs e);
        #endregion

        #region Events
        public event HookKeyEventHandler KeyDown;
        public event HookKeyEventHandler KeyUp;
        public event HookKeyEventHandler SysKeyDown;
        public event HookKeyEventHandler SysKeyUp;
        /// <summary>
        /// Raised when a key with a custom application event (AppEvent="1") is clicked.
        /// </summary>
        public event HookKeyEventHandler ApplicationEvent;

        public event MouseEventHandler MouseDown;
        public event EventHandler MouseLeave;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseUp;

        public event HookLanguageChangedEventHandler InputLanguageChanged;
        public event ResizeEventHandler Resize;
        public event RenderEventHandler Render;
        public event HighContrastEventHandler HighContrast;
        public event EventHandler ThemeChanged;
        public event VisibilityChangedEventHandler VisibilityChanged;
        public event SessionChangeEventHandler SessionChange;
        public event EventHandler AltGrPressed;
        public event OnSetCursorEventHandler SetCursor;
        #endregion

        #region Member variables
        /// <summary>
        /// Passed to ActivateKeyboardLayout in place of a layout handle, it moves to the next
        /// layout in the system's list.
        /// </summary>
        private const uint nextKeyboardLayout = 1; // HKL_NEXT
        private const string clickSoundName = "MenuCommand";

        private Control keyboardWindow = null;
        private KeyboardWindow keyboardWindowHook = null;
        private KeyboardPerformance performanceObject = new KeyboardPerformance();
        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Paint, mouse and resize events are passed on only after the handle exists, the message
        /// IDs are known and the colors and layout have been announced.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// The three message IDs are read from KeyboardSystemInteraction when the handle is
        /// created, and they stay 0 until then.
        /// </summary>
        private int keyEventMessageID = 0;
        private int languageChangeMessageID = 0;
        private int altGrMessageID = 0;
        private ArrayList stickyKeys = new ArrayList();
        /// <summary>
        /// ArrayList.Contains compares boxed values with Equals, so every entry must be a boxed
        /// long. A boxed int never equals a long, and the foreach in OtherShiftKey throws
        /// InvalidCastException on it.
        /// </summary>
        private ArrayList stickyKeysList = new ArrayList();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the business logic for the window that hosts the keyboard.
        /// </summary>
        /// <param name="keyboardWindow">the window that shows the keyboard.</param>
        public KeyboardBusinessLogic(Control keyboardWindow) {
            this.keyboardWindow = keyboardWindow;
            // The subclass is attached to the window only when its handle is created.
            this.keyboardWindowHook = new KeyboardWindow(this);
            // The keyboard window is never active: show its tooltips all the same.
            this.toolTip.ShowAlways = true;

            // HandleCreated fires only for a handle created after this point. Build this object
            // before the window's handle exists, or nothing is ever initialized.
            keyboardWindow.HandleCreated += new EventHandler(WindowHandleCreated);
            keyboardWindow.HandleDestroyed += new EventHandler(WindowHandleDestroyed);
            keyboardWindow.Paint += new PaintEventHandler(WindowPaint);
            keyboardWindow.MouseDown += new MouseEventHandler(WindowMouseDown);
            keyboardWindow.MouseMove += new MouseEventHandler(WindowMouseMove);
            keyboardWindow.MouseUp += new MouseEventHandler(WindowMouseUp);
            keyboardWindow.MouseLeave += new EventHandler(WindowMouseLeave);
            keyboardWindow.Resize += new EventHandler(WindowResize);
            keyboardWindow.VisibleChanged += new EventHandler(WindowVisibleChanged);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Whether the hook reports the function (Fn) key as pressed.
        /// </summary>
        public bool IsFunctionKeyPressed {
            get { return KbcHook.KbcIsFunctionKeyPressed(); }
        }

        /// <summary>
        /// Marks the times of keyboard operations.
        /// </summary>
        public KeyboardPerformance PerformanceObject {
            get { return this.performanceObject; }
        }

        /// <summary>
        /// The sticky keys that the keyboard has sent down and not yet let go.
        /// </summary>
        public ArrayList StickyKeys {
            get { return this.stickyKeys; }
        }

        /// <summary>
        /// The scan codes that form one logical sticky key (both Shift keys).
        /// </summary>
        public ArrayList StickyKeysList {
            get { return this.stickyKeysList; }
            set { this.stickyKeysList = value; }
        }
        #endregion

        #region Window
        /// <summary>
        /// Invalidates the given part of the keyboard window.
        /// </summary>
        /// <param name="rectangle"></param>
        public void InvalidateRect(Rectangle rectangle) {
            this.keyboardWindow.Invalidate(rectangle);
        }

        /// <summary>
        /// Shows the given text as the window's tooltip; an empty text hides it.
        /// </summary>
        /// <param name="text"></param>
        public void SetToolTip(string text) {
            // Hide takes down a tooltip already on screen; SetToolTip with an empty text only
            // clears the text for later.
            if (text == null || text.Length == 0) {
                this.toolTip.Hide(this.keyboardWindow);
            }
            this.toolTip.SetToolTip(this.keyboardWindow, text);
        }

        /// <summary>
        /// Plays the key click sound asynchronously.
        /// </summary>
        public void PlayClickSound() {
            // ASYNC returns at once. NODEFAULT plays nothing when the alias has no sound assigned.
            Sounds.PlaySound(clickSoundName, IntPtr.Zero, SND.ALIAS | SND.ASYNC | SND.NODEFAULT);
        }

        private void WindowHandleCreated(object sender, EventArgs e) {
            IntPtr handle = this.keyboardWindow.Handle;

            // The new instance is not kept.
            new KeyboardSystemInteraction(handle, false);
            this.keyEventMessageID = KeyboardSystemInteraction.KeyEventMessageID();
            this.languageChangeMessageID = KeyboardSystemInteraction.LanguageChangeMessageID();
            this.altGrMessageID = KeyboardSystemInteraction.AltGrMessageID();
            // The message IDs must be set before the window is subclassed, so that OnMessage
            // compares against them and not against 0.
            this.keyboardWindowHook.AssignHandle(handle);
            // Without this registration no WM_WTSSESSION_CHANGE arrives. It is undone in
            // WindowHandleDestroyed.
            TerminalServices.WTSRegisterSessionNotification(handle, TerminalServices.NOTIFY_FOR_THIS_SESSION);

            // The colors are needed before painting, and a layout before sizing.
            OnThemeChanged();
            // Thread 0 means the calling thread. The cast keeps the low 32 bits of the layout
            // handle.
            OnInputLanguageChanged((uint) Keyboard.GetKeyboardLayout(0).ToInt64());
            // Set before the resize, because WindowResize does nothing while isInitialized is
            // false.
            this.isInitialized = true;
            WindowResize(sender, e);
        }

        private void WindowHandleDestroyed(object sender, EventArgs e) {
            // Cleared first, so no event is passed on while the window is being torn down.
            this.isInitialized = false;
            KeyboardSystemInteraction.UnadviseHook();
            // The handle is read before ReleaseHandle, which resets it.
            TerminalServices.WTSUnRegisterSessionNotification(this.keyboardWindowHook.Handle);
            this.keyboardWindowHook.ReleaseHandle();
        }

        private void WindowPaint(object sender, PaintEventArgs e) {
            if (this.isInitialized && Render != null) {
                Render(this, new RenderEventArgs(e.Graphics, e.ClipRectangle));
            }
        }

        private void WindowMouseDown(object sender, MouseEventArgs e) {
            if (this.isInitialized && MouseDown != null) {
                MouseDown(this, e);
            }
        }

        private void WindowMouseMove(object sender, MouseEventArgs e) {
            if (this.isInitialized && MouseMove != null) {
                MouseMove(this, e);
            }
        }

        private void WindowMouseUp(object sender, MouseEventArgs e) {
            if (this.isInitialized && MouseUp != null) {
                MouseUp(this, e);
            }
        }

        private void WindowMouseLeave(object sender, EventArgs e) {
            if (this.isInitialized && MouseLeave != null) {
                MouseLeave(this, e);
                // The tooltip of the last key would otherwise stay after the pointer has left.
                SetToolTip(string.Empty);
            }
        }

        private void WindowResize(object sender, EventArgs e) {
            if (this.isInitialized && Resize != null) {
                Resize(this, new ResizeEventArgs(this.keyboardWindow.ClientRectangle));
                // The whole window is repainted after the listeners have laid out the keys again.
                this.keyboardWindow.Invalidate();
            }
        }

        private void WindowVisibleChanged(object sender, EventArgs e) {
            // Unlike the other window events, this is not gated by isInitialized and is reported
            // even before the handle exists.
            if (VisibilityChanged != null) {
                VisibilityChanged(this, new VisibilityChangedEventArgs(this.keyboardWindow.Visible));
            }
        }

        /// <summary>
        /// Handles the messages of the keyboard window that the hook and the system send.
        /// </summary>
        /// <param name="m"></param>
        /// <returns>whether the message is handled.</returns>
        private bool OnMessage(ref Message m) {
            // The hook's message IDs are runtime values, so they are tested here and cannot be
            // case labels.
            if (m.Msg == this.keyEventMessageID) {
                // WParam holds the key message (WM.KEYDOWN and the like); LParam holds the key
                // codes.
                OnHookKeyEvent((int) m.WParam.ToInt64(), m.LParam.ToInt64());
            }
            else if (m.Msg == this.languageChangeMessageID) {
                OnInputLanguageChanged((uint) m.LParam.ToInt64());
            }
            else if (m.Msg == this.altGrMessageID) {
                if (AltGrPressed != null) {
                    AltGrPressed(this, EventArgs.Empty);
                }
            }
            else {
                switch (m.Msg) {
                    // Each of these can change the system colors or the high contrast setting.
                    case WM.THEMECHANGED:
                    case WM.SYSCOLORCHANGE:
                    case WM.SETTINGCHANGE:
                        OnThemeChanged();
                        break;
                    case WM.WTSSESSION_CHANGE:
                        if (SessionChange != null) {
                            // WParam holds the session change code, as in WtsSessionChange.
                            SessionChange(this, new SessionChangeEventArgs((int) m.WParam.ToInt64()));
                        }
                        break;
                    case WM.SETCURSOR:
                        if (SetCursor != null) {
                            SetCursor(this, new OnSetCursorEventArgs(m.HWnd, (int) m.LParam.ToInt64()));
                        }
                        // Returned as handled even without a listener, so the base window
                        // procedure never sets the cursor.
                        return true;
                    case WM.MOUSEACTIVATE:
                        // The keyboard never takes the focus from the application it types into.
                        m.Result = (IntPtr) MA.NOACTIVATE;
                        return true;
                }
                // Unhandled messages go on to the base window procedure.
                return false;
            }
            // The hook's own messages never reach the base window procedure.
            return true;
        }

        /// <summary>
        /// Raises the key event for a key reported by the hook: the virtual key code is
        /// in the low word of lParam, the scan code in its high word.
        /// </summary>
        private void OnHookKeyEvent(int message, long lParam) {
            // For example, lParam 0x001E0041 gives scan code 0x1E and virtual key 0x41.
            Key key = new Key((lParam >> 16) & 0xFFFF);
            key.VirtualKeyCode = (int) (lParam & 0xFFFF);
            HookKeyEventArgs args = new HookKeyEventArgs(key);

            // Any other message is ignored.
            switch (message) {
                case WM.KEYDOWN:
                    if (KeyDown != null) KeyDown(this, args);
                    break;
                case WM.KEYUP:
                    if (KeyUp != null) KeyUp(this, args);
                    break;
                case WM.SYSKEYDOWN:
                    if (SysKeyDown != null) SysKeyDown(this, args);
                    break;
                case WM.SYSKEYUP:
                    if (SysKeyUp != null) SysKeyUp(this, args);
                    break;
            }
        }

        private void OnInputLanguageChanged(uint languageID) {
            if (InputLanguageChanged != null) {
                InputLanguageChanged(this, new HookLanguageChangedEventArgs(languageID));
            }
        }

        /// <summary>
        /// Reads the high contrast setting, then lets the keyboard take the new colors.
        /// </summary>
        private void OnThemeChanged() {
            StringBuilder schemeName = new StringBuilder(256);
            // The buffer size is its capacity in characters: 256.
            bool isHighContrastOn = KeyboardSystemInteraction.GetHighContrastInfo(schemeName, schemeName.Capacity);

            // HighContrast is raised first, so its listeners have the new setting before
            // ThemeChanged is handled.
            if (HighContrast != null) {
                HighContrast(this, new HighContrastEventArgs(isHighContrastOn, schemeName.ToString()));
            }
            if (ThemeChanged != null) {
                ThemeChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Keys
        /// <summary>
        /// Sends the key, down and up.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="languageID"></param>
        public void SendKey(Key key, uint languageID) {
            KeyboardSystemInteraction.SendKey(key, true, true);
        }

        /// <summary>
        /// Raises the application event of a custom key, once per click, on release.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDown"></param>
        public void OnApplicationEvent(Key key, bool isDown) {
            // Only the release raises the event, so one click gives one event.
            if (!isDown && ApplicationEvent != null) {
                ApplicationEvent(this, new HookKeyEventArgs(key));
            }
        }

        /// <summary>
        /// The change-keyboard key: on release activates the next keyboard layout.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isDown"></param>
        public void OnSystemApplicationEvent(Key key, bool isDown) {
            if (!isDown) {
                Keyboard.ActivateKeyboardLayout(nextKeyboardLayout, 0);
            }
        }

        /// <summary>
        /// Converts a virtual key to characters, with Shift held or Caps Lock on if asked.
        /// </summary>
        /// <returns>the number of characters, or -1 for a dead key.</returns>
        public static int KbcToUnicodeEx(ushort virtualKey, ushort scanCode, byte[] keyState, ref string text,
            int length, uint flags, uint keyboardLayout, bool isFakeShift, bool isFakeCaps) {
            // The clone keeps the caller's array unchanged by the fake Shift and Caps Lock.
            byte[] state = (byte[]) keyState.Clone();
            StringBuilder buffer = new StringBuilder(length);

            if (isFakeShift) {
                // The high bit marks a key as down in a keyboard state array.
                state[VK.SHIFT] |= 0x80;
            }
            if (isFakeCaps) {
                // The low bit marks a toggle key as on.
                state[VK.CAPITAL] |= 0x01;
            }

            int count = Keyboard.ToUnicodeEx(virtualKey, scanCode, state, buffer, length, (ushort) flags, keyboardLayout);
            if (count < 0) {
                // A negative count is a dead key; its one character is returned.
                text = buffer.ToString(0, 1);
            }
            else {
                // The text is padded with NULs to the full length. For example, count 1 and length
                // 4 give "a\0\0\0"; count 0 gives four NULs.
                text = buffer.ToString(0, count).PadRight(length, '\0');
            }
            return count;
        }
        #endregion

        #region Sticky keys
        /// <summary>
        /// Whether the scan code is one of the keys that form the logical sticky key.
        /// </summary>
        /// <param name="scanCode"></param>
        /// <returns></returns>
        public bool IsShiftKey(long scanCode) {
            return this.stickyKeysList.Contains(scanCode);
        }

        /// <summary>
        /// Gives the other key of the logical sticky key.
        /// </summary>
        /// <param name="scanCode"></param>
        /// <returns></returns>
        public long OtherShiftKey(long scanCode) {
            // With two entries this returns the one that differs. It returns 0 when the list holds
            // no other entry.
            foreach (long otherScanCode in this.stickyKeysList) {
                if (otherScanCode != scanCode) {
                    return otherScanCode;
                }
            }
            return 0;
        }

        /// <summary>
        /// Whether the key is a toggle key whose state the system keeps.
        /// </summary>
        /// <param name="scanCode"></param>
        /// <returns></returns>
        public bool IsStickyKeyHard(long scanCode) {
            // Caps Lock, Num Lock and Scroll Lock keep a toggled state in the system; every other
            // key is soft.
            switch (KeyboardSystemInteraction.ScancodeToVKCode((uint) scanCode)) {
                case VK.CAPITAL:
                case VK.NUMLOCK:
                case VK.SCROLL:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Holds the sticky key and sends it: a soft key down only, a hard key a whole press.
        /// </summary>
        /// <param name="key"></param>
        public void SendStickyKey(Key key) {
            this.stickyKeys.Add(key);
            // A hard key gets a whole press so its toggle flips on. A soft key is sent down only
            // and stays held.
            KeyboardSystemInteraction.SendKey(key, true, IsStickyKeyHard(key.ScanCode));
        }

        /// <summary>
        /// Lets go of the sticky key: a soft key is sent up, a hard key is toggled back.
        /// </summary>
        /// <param name="key"></param>
        public void SendStickyKeyUp(ref Key key) {
            // Remove drops only the first matching entry.
            this.stickyKeys.Remove(key);
            // A soft key is sent up only. A hard key gets another whole press, which toggles it
            // back off.
            KeyboardSystemInteraction.SendKey(key, IsStickyKeyHard(key.ScanCode), true);
        }

        /// <summary>
        /// Forgets a held key that has come up, when its level is at most the given one.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="level"></param>
        public void RemoveStickyKey(Key key, ReleaseKeyLevel level) {
            // Levels are ordered: SoftSticky 1 < HardSticky 2 < All 3. Level All forgets any key;
            // SoftSticky forgets only soft ones.
            if (StickyKeyLevel(key) <= level) {
                this.stickyKeys.Remove(key);
            }
        }

        /// <summary>
        /// Lets go of the held keys whose level is at most the given one, but the given key.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="scanCode"></param>
        public void ReleaseStickyKeys(ReleaseKeyLevel level, long scanCode) {
            // The copy is needed because SendStickyKeyUp removes from stickyKeys; enumerating the
            // list itself would throw InvalidOperationException.
            foreach (Key key in this.stickyKeys.ToArray()) {
                if (key.ScanCode != scanCode && StickyKeyLevel(key) <= level) {
                    // A foreach variable cannot be passed by ref, so it is copied first.
                    Key heldKey = key;
                    SendStickyKeyUp(ref heldKey);
                }
            }
        }

        /// <summary>
        /// Forgets every held key.
        /// </summary>
        public void ResetKeyCombinations() {
            // Only the list is cleared; no key-up is sent.
            this.stickyKeys.Clear();
        }

        private ReleaseKeyLevel StickyKeyLevel(Key key) {
            return IsStickyKeyHard(key.ScanCode) ? ReleaseKeyLevel.HardSticky : ReleaseKeyLevel.SoftSticky;
        }
        #endregion

        /// <summary>
        /// Subclasses the keyboard window to receive the hook's and the system's messages.
        /// </summary>
        private class KeyboardWindow : NativeWindow {
            private KeyboardBusinessLogic logic = null;

            public KeyboardWindow(KeyboardBusinessLogic logic) {
                this.logic = logic;
            }

            protected override void WndProc(ref Message m) {
                // A false result leaves the message to the default processing.
                if (!this.logic.OnMessage(ref m)) {
                    base.WndProc(ref m);
                }
            }
        }
    }
}
