/*
 * Shared types for an on-screen keyboard. The UI part centres on KeyboardSkin, which builds one
 * KeyPalette of brushes for each key state, plus a background brush and a set of fonts.
 * RecomputeColorsAndFonts first disposes everything the skin holds and then rebuilds it from one
 * of three colour schemes: high contrast, themed or unthemed. The remaining namespaces hold plain
 * enums for key, event and session state, and P/Invoke declarations for two native hook libraries
 * and for user32 and kernel32. Those declarations include the structs that the Win32 calls expect.
 */
namespace Tablet.SoftKeyboard.UI {
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Holds the four brushes that paint a key in one visual state and owns them. Dispose releases
    /// each non-null brush and clears its field, so calling it a second time does nothing.
    /// </summary>
    public class KeyPalette {
        private Brush fillBrush;
        private Brush borderBrush;
        private Brush highlightBrush;
        private Brush textBrush;

        public Brush FillBrush {
            get { return this.fillBrush; }
            set { this.fillBrush = value; }
        }

        public Brush BorderBrush {
            get { return this.borderBrush; }
            set { this.borderBrush = value; }
        }

        public Brush HighlightBrush {
            // Falls back to the border brush when no highlight was assigned. For example, the
            // high-contrast light-window scheme never sets a highlight on the pressed palette, so
            // reading it returns the pressed border brush.
            get { return (this.highlightBrush != null) ? this.highlightBrush : this.borderBrush; }
            set { this.highlightBrush = value; }
        }

        public Brush TextBrush {
            get { return this.textBrush; }
            set { this.textBrush = value; }
        }

        /// <summary>
        /// The skin sometimes stores one brush instance in several fields or palettes, so disposing
        /// one palette can affect a brush that another palette still references.
        /// </summary>
        public void Dispose () {
            if (this.fillBrush != null) {
                this.fillBrush.Dispose();
                this.fillBrush = null;
            }

            if (this.borderBrush != null) {
                this.borderBrush.Dispose();
                this.borderBrush = null;
            }

            if (this.highlightBrush != null) {
                this.highlightBrush.Dispose();
                this.highlightBrush = null;
            }

            if (this.textBrush != null) {
                this.textBrush.Dispose();
                this.textBrush = null;
            }
        }
    }

    /// <summary>
    /// Owns every brush and font used to draw the keyboard. The protected fields are filled by one
    /// of the Pick methods and released by the Dispose methods, and the virtual getters let a
    /// subclass supply different objects.
    /// </summary>
    public class KeyboardSkin {

        /// <summary>
        /// One palette per key state, all null until RecomputeColorsAndFonts runs. In the
        /// high-contrast scheme, pressedHover refers to the same object as pressed.
        /// </summary>
        protected KeyPalette rest;
        protected KeyPalette pressed;
        protected KeyPalette hover;
        protected KeyPalette pressedHover;
        protected KeyPalette scan;
        protected Brush background;

        protected Font defaultFont = null;
        /// <summary>
        /// Indexed by the integer value of each KeyFont member (0 to 3). The length must cover
        /// every member, or the enum loops in PickFonts and DisposeFonts will index past the end.
        /// </summary>
        protected Font[] scaledFont = new Font[4];

        /// <summary>
        /// Public mutable fields. PickFonts uses MaximumFontSize as the point size of every scaled
        /// font, so a change only takes effect on the next RecomputeFonts or
        /// RecomputeColorsAndFonts.
        /// </summary>
        public int MinimumFontSize = 6;
        public int MaximumFontSize = 48;

        public KeyboardSkin() {
        }

        public virtual KeyPalette Rest {
            get { return this.rest; }
        }

        public virtual KeyPalette Pressed {
            get { return this.pressed; }
        }

        public virtual KeyPalette Hover {
            get { return this.hover; }
        }

        public virtual KeyPalette PressedHover {
            get { return this.pressedHover; }
        }

        public virtual KeyPalette Scan {
            get { return this.scan; }
        }

        public virtual Brush Background {
            get { return this.background; }
        }

        public virtual Font DefaultFont {
            get { return this.defaultFont; }
        }

        /// <summary>
        /// Returns the array itself, not a copy, so a caller that stores a font in it hands that
        /// font to DisposeFonts for later disposal.
        /// </summary>
        public virtual Font[] ScaledFont {
            get { return this.scaledFont; }
        }

        /// <summary>
        /// Disposes the palettes in a fixed order and nulls each field. If a Dispose call throws
        /// ArgumentException, the palettes still unreached keep their references and are not
        /// disposed.
        /// </summary>
        protected virtual void DisposeAllBrushesAndFonts() {
            try {
                if (this.rest != null) {
                    this.rest.Dispose();
                    this.rest = null;
                }

                if (this.pressed != null) {
                    this.pressed.Dispose();
                    this.pressed = null;
                }

                if (this.hover != null) {
                    this.hover.Dispose();
                    this.hover = null;
                }

                if (this.pressedHover != null) {
                    this.pressedHover.Dispose();
                    this.pressedHover = null;
                }

                if (this.scan != null) {
                    this.scan.Dispose();
                    this.scan = null;
                }

                if (this.background != null) {
                    this.background.Dispose();
                    this.background = null;
                }
            }
            catch (ArgumentException) {
                // This can happen if background brush comes from a static source (sys color).
                // Unfortunately this cannot be tested in advance.
            }

            // Runs outside the try block, so fonts are released even when brush disposal stopped
            // early.
            DisposeFonts();
        }

        protected virtual void DisposeFonts() {
            if (this.defaultFont != null) {
                this.defaultFont.Dispose();
                this.defaultFont = null;
            }

            // Enum.GetValues yields each KeyFont value, and the foreach casts it to int to use it
            // as the array index.
            foreach (int i in Enum.GetValues(typeof(KeyFont))) {
                if (this.scaledFont[i] != null) {
                    this.scaledFont[i].Dispose();
                    this.scaledFont[i] = null;
                }
            }
        }

        /// <summary>
        /// Chooses between a light variant (dark text on window-coloured keys) and an inverted
        /// variant. It tests whether the system window colour is exactly white, comparing ARGB
        /// values.
        /// </summary>
        protected virtual void PickHighContrastColors() {
            // If white is the window background color, use dark text on light keys

            if (SystemColors.Window.ToArgb() == Color.White.ToArgb()) {

                this.rest = new KeyPalette();
                // System brushes belong to the framework, and disposing one throws
                // ArgumentException. Cloning gives the palette its own brush that Dispose can
                // release.
                this.rest.BorderBrush = (SolidBrush) SystemBrushes.WindowText.Clone();
                this.rest.FillBrush = (SolidBrush) SystemBrushes.Window.Clone();
                this.rest.TextBrush = new SolidBrush(Color.Black);

                this.hover = new KeyPalette();
                this.hover.BorderBrush = (SolidBrush) SystemBrushes.WindowText.Clone();
                this.hover.FillBrush = new SolidBrush(Color.LightGray);
                // Shares the rest palette's text brush instance rather than creating a new one.
                this.hover.TextBrush = this.rest.TextBrush;

                this.pressed = new KeyPalette();
                this.pressed.BorderBrush = (SolidBrush) SystemBrushes.WindowText.Clone();
                // The same brush object serves as both fill and border, so a pressed key draws as
                // a solid window-text block with white text.
                this.pressed.FillBrush = this.pressed.BorderBrush;
                this.pressed.TextBrush = new SolidBrush(Color.White);

                this.scan = new KeyPalette();
                this.scan.BorderBrush = (SolidBrush) SystemBrushes.ActiveCaption.Clone();
                this.scan.FillBrush = (SolidBrush) SystemBrushes.ActiveCaption.Clone();
                this.scan.TextBrush = this.pressed.TextBrush;

                this.background = (SolidBrush) SystemBrushes.Window.Clone();
            }
            else {
                // Use standard high contrast palette (inverted)

                this.rest = new KeyPalette();
                this.rest.BorderBrush = (SolidBrush) SystemBrushes.Window.Clone();
                this.rest.FillBrush = (SolidBrush) SystemBrushes.Window.Clone();
                this.rest.TextBrush = new SolidBrush(Color.White);

                this.hover = new KeyPalette();
                this.hover.BorderBrush = (SolidBrush) SystemBrushes.Window.Clone();
                this.hover.FillBrush = new SolidBrush(Color.LightGray);
                this.hover.TextBrush = new SolidBrush(Color.Black);

                this.pressed = new KeyPalette();
                this.pressed.BorderBrush = (SolidBrush) SystemBrushes.Window.Clone();
                this.pressed.FillBrush = (SolidBrush) SystemBrushes.WindowText.Clone();
                // Set explicitly, so the HighlightBrush getter returns the window-text fill
                // instead of falling back to the window-coloured border.
                this.pressed.HighlightBrush = this.pressed.FillBrush;
                this.pressed.TextBrush = this.hover.TextBrush;

                this.scan = new KeyPalette();
                this.scan.BorderBrush = (SolidBrush) SystemBrushes.ActiveCaption.Clone();
                this.scan.FillBrush = (SolidBrush) SystemBrushes.ActiveCaption.Clone();
                // Reuses the white text brush from the rest palette.
                this.scan.TextBrush = this.rest.TextBrush;


                // In the inverted variant the keyboard background uses the window-text colour,
                // while the keys use the window colour.
                this.background = (SolidBrush)SystemBrushes.WindowText.Clone();
            }

            // Runs for both branches, so in high contrast the pressed-and-hovered state looks
            // exactly like the pressed state.
            this.pressedHover = this.pressed;
        }

        /// <summary>
        /// Derives every key shade by blending the window-text colour toward the active caption
        /// gradient colour. A larger fraction moves closer to the gradient: 0.18 stays near the
        /// text colour, and 0.8 is mostly gradient.
        /// </summary>
        protected virtual void PickThemedColors() {
            uint GradientColor = Win32Api.Window.GetSysColor(Win32Api.ColorIndex.COLOR_GRADIENTACTIVECAPTION);
            uint HighlightColor = Win32Api.Window.GetSysColor(Win32Api.ColorIndex.COLOR_WINDOWTEXT);
            // Text and background are both read from the same button-highlight index.
            uint TextColor = Win32Api.Window.GetSysColor(Win32Api.ColorIndex.COLOR_BTNHIGHLIGHT);
            uint BackgroundColor = Win32Api.Window.GetSysColor(Win32Api.ColorIndex.COLOR_BTNHIGHLIGHT);

            // GetSysColor returns a COLORREF in 0x00BBGGRR order, whose top byte is zero, so the
            // cast to int keeps the value. ColorTranslator.FromWin32 then reads that byte order.
            Color highlight = ColorTranslator.FromWin32((int) HighlightColor);
            Color gradient = ColorTranslator.FromWin32((int) GradientColor);
            Color text = ColorTranslator.FromWin32((int) TextColor);
            Color background = ColorTranslator.FromWin32((int) BackgroundColor);

            this.rest = new KeyPalette();
            // Example for one channel where highlight is 0 and gradient is 255: 0.33 gives 84 for
            // the border and 0.6 gives 153 for the fill, so the fill is lighter than the border.
            this.rest.BorderBrush = new SolidBrush(BlendColor(highlight, gradient, 0.33f));
            this.rest.FillBrush = new SolidBrush(BlendColor(highlight, gradient, 0.6f));
            this.rest.TextBrush = new SolidBrush(text);

            this.hover = new KeyPalette();
            this.hover.BorderBrush = new SolidBrush(BlendColor(highlight, gradient, .54f));
            this.hover.FillBrush = new SolidBrush(BlendColor(highlight, gradient, 0.8f));
            this.hover.TextBrush = this.rest.TextBrush;

            this.pressed = new KeyPalette();
            // The pressed palette has three graded steps: border at 0.18, highlight at 0.26 and
            // fill at 0.33. The fill matches the rest border.
            this.pressed.HighlightBrush = new SolidBrush(BlendColor(highlight, gradient, 0.26f));
            this.pressed.BorderBrush = new SolidBrush(BlendColor(highlight, gradient, 0.18f));
            this.pressed.FillBrush = new SolidBrush(BlendColor(highlight, gradient, 0.33f));
            this.pressed.TextBrush = this.rest.TextBrush;

            this.pressedHover = new KeyPalette();
            // Pressed-and-hovered shades sit further toward the gradient than the pressed ones, so
            // hovering a pressed key lightens it.
            this.pressedHover.HighlightBrush = new SolidBrush(BlendColor(highlight, gradient, 0.54f));
            this.pressedHover.BorderBrush = new SolidBrush(BlendColor(highlight, gradient, 0.33f));
            this.pressedHover.FillBrush = new SolidBrush(BlendColor(highlight, gradient, 0.68f));
            this.pressedHover.TextBrush = this.rest.TextBrush;

            this.scan = new KeyPalette();
            // Every colour scheme builds the scan palette from cloned active-caption brushes for
            // both border and fill.
            this.scan.BorderBrush = (SolidBrush) SystemBrushes.ActiveCaption.Clone();
            this.scan.FillBrush = (SolidBrush) SystemBrushes.ActiveCaption.Clone();
            this.scan.TextBrush = this.rest.TextBrush;


            // The keyboard background blends the button-highlight colour 42 percent of the way
            // toward the caption gradient.
            this.background = new SolidBrush(BlendColor(background, gradient, .42f));
        }

        /// <summary>
        /// Uses fixed grey values for the keys and takes only the background from the system's
        /// active border colour.
        /// </summary>
        protected virtual void PickUnthemedColors() {
            uint BackgroundColor = Win32Api.Window.GetSysColor(Win32Api.ColorIndex.COLOR_ACTIVEBORDER);
            Color background = ColorTranslator.FromWin32((int) BackgroundColor);

            Color border = Color.FromArgb(0x35, 0x35, 0x35);

            Color restFill = Color.FromArgb(0xDD, 0xDD, 0xDD);
            Color hoverFill = Color.FromArgb(0x47, 0x47, 0x47);
            Color pressedHoverFill = Color.FromArgb(0x86, 0x86, 0x86);

            // The highlight is 40 percent of the way from the fill toward black. For 0x47 (71): (0
            // − 71) × 0.4 + 71 = 42.6, truncated to 42, giving RGB(42,42,42).
            Color restHighlight = BlendColor(hoverFill, Color.Black, 0.4f);
            // Same 0.4 blend toward black: 0x86 (134) becomes 80.4, truncated to 80.
            Color pressedHoverHighlight = BlendColor(pressedHoverFill, Color.Black, 0.4f);

            this.rest = new KeyPalette();
            this.rest.BorderBrush = new SolidBrush(border);
            // At rest a key is white with black text. Hover uses the light grey stored in
            // restFill, and pressed uses the dark grey stored in hoverFill with white text.
            this.rest.FillBrush = new SolidBrush(Color.White);
            this.rest.TextBrush = new SolidBrush(Color.Black);

            this.hover = new KeyPalette();
            this.hover.BorderBrush = new SolidBrush(border);
            this.hover.FillBrush = new SolidBrush(restFill);
            this.hover.TextBrush = this.rest.TextBrush;

            this.pressed = new KeyPalette();
            this.pressed.BorderBrush = new SolidBrush(border);
            this.pressed.HighlightBrush = new SolidBrush(restHighlight);
            this.pressed.FillBrush = new SolidBrush(hoverFill);
            this.pressed.TextBrush = new SolidBrush(Color.White);

            this.pressedHover = new KeyPalette();
            this.pressedHover.BorderBrush = new SolidBrush(border);
            this.pressedHover.HighlightBrush = new SolidBrush(pressedHoverHighlight);
            this.pressedHover.FillBrush = new SolidBrush(pressedHoverFill);
            // Shares the pressed palette's white text brush instance.
            this.pressedHover.TextBrush = this.pressed.TextBrush;

            this.scan = new KeyPalette();
            this.scan.BorderBrush = (SolidBrush) SystemBrushes.ActiveCaption.Clone();
            this.scan.FillBrush = (SolidBrush) SystemBrushes.ActiveCaption.Clone();
            this.scan.TextBrush = this.rest.TextBrush;

            this.background = new SolidBrush(background);
        }

        /// <summary>
        /// Clones Control.DefaultFont so that DisposeFonts releases only the skin's copy, never the
        /// shared framework font. Each scaled font keeps the default family and style but is
        /// created at MaximumFontSize points.
        /// </summary>
        protected virtual void PickFonts() {
            this.defaultFont = (Font) Control.DefaultFont.Clone();

            foreach (int i in Enum.GetValues(typeof(KeyFont))) {
                this.scaledFont[i] = new Font(this.defaultFont.FontFamily, this.MaximumFontSize, this.defaultFont.Style, GraphicsUnit.Point);
            }
        }

        /// <summary>
        /// Linear interpolation per channel: from + (to − from) × blend, truncated toward zero,
        /// with alpha always 255. Each call in this class passes a fraction between 0 and 1, which
        /// keeps channels within 0 to 255. A fraction outside that range could push a channel out
        /// of range, and Color.FromArgb would then throw.
        /// </summary>
        protected virtual Color BlendColor(Color fromColor, Color toColor, float blend) {
            int r = (int)((toColor.R - fromColor.R) * blend + fromColor.R);
            int g = (int)((toColor.G - fromColor.G) * blend + fromColor.G);
            int b = (int)((toColor.B - fromColor.B) * blend + fromColor.B);

            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Disposes before picking so the old brushes and fonts are released before the fields are
        /// overwritten. High contrast takes precedence over an active visual theme, and the
        /// unthemed scheme is the fallback.
        /// </summary>
        public virtual void RecomputeColorsAndFonts() {
            this.DisposeAllBrushesAndFonts();

            if (KeyboardUserInterface.IsHighContrastOn) {
                this.PickHighContrastColors();
            }
            else if (Win32Api.Window.IsThemeActive()) {
                this.PickThemedColors();
            }
            else {
                this.PickUnthemedColors();
            }


            // Fonts are rebuilt on every call, whichever colour scheme was chosen.
            this.PickFonts();
        }

        /// <summary>
        /// Rebuilds only the fonts and leaves the current brushes in place, for example after
        /// MaximumFontSize changes.
        /// </summary>
        public virtual void RecomputeFonts() {
            this.DisposeFonts();
            this.PickFonts();
        }
    }

    /// <summary>
    /// Immutable edge insets. Each side is either the value passed for it or zero.
    /// </summary>
    public class Padding {

        /// <summary>
        /// Bit flags, so sides can be combined. Top | Left is 3, and all four sides give 15.
        /// </summary>
        [Flags]
        public enum PaddingFlags {
            None = 0,
            Top = 1,
            Left = 2,
            Bottom = 4,
            Right = 8,
        }

        private int bottom = 0;
        private int left = 0;
        private int right = 0;
        private int top = 0;

        /// <summary>
        /// Only sides whose flag is set take their argument; the others stay zero. For example, (5,
        /// 5, 5, 5, Top | Left) gives top 5, left 5, bottom 0 and right 0. The parameter order is
        /// top, left, bottom, right.
        /// </summary>
        public Padding (int top, int left, int bottom, int right, PaddingFlags flags) {
            if ((flags & PaddingFlags.Top) == PaddingFlags.Top) {
                this.top = top;
            }

            if ((flags & PaddingFlags.Left) == PaddingFlags.Left) {
                this.left = left;
            }

            if ((flags & PaddingFlags.Bottom) == PaddingFlags.Bottom) {
                this.bottom = bottom;
            }

            if ((flags & PaddingFlags.Right) == PaddingFlags.Right) {
                this.right = right;
            }
        }

        public int Bottom {
            get { return this.bottom; }
        }

        public int Left {
            get { return this.left; }
        }

        public int Right {
            get { return this.right; }
        }

        public int Top {
            get { return this.top; }
        }

    }

    public enum InputMode {
        Unknown = 0,
        Click = 1,
        Scan = 2,
        Hover = 3,
    }

    /// <summary>
    /// The numeric values double as indexes into KeyboardSkin.scaledFont, so they must stay within
    /// that array's bounds.
    /// </summary>
    public enum KeyFont {
        Single = 0,
        Dual = 1,
        Multi = 2,
        Unknown = 3,
    }

    /// <summary>
    /// Values are the standard Windows virtual-key codes for Shift, Caps Lock and Num Lock.
    /// </summary>
    public enum KeyboardVirtualKeys {
        VK_SHIFT = 0x10,
        VK_CAPITAL = 0x14,
        VK_NUMLOCK = 0x90,
    }

    public enum LayoutType {
        Unknown = 0,
        Standard = 1,
        Block = 2,
    }

    public enum MouseState {
        Up = 1,
        Down = 2,
    }
}

namespace Tablet.SoftKeyboard.BusinessLogic {

    public enum ApplicationEventType {
        System = 0,
        Custom = 1,
        None = 2,
    }

    /// <summary>
    /// Apart from Unknown, the values equal the Windows message identifiers for key up/down, system
    /// key up/down, mouse move, mouse leave, and left button down/up. This lets a raw message
    /// number be cast straight to this enum.
    /// </summary>
    public enum EventType {
        Unknown = 0,
        KeyUp = 0x0101,
        KeyDown = 0x0100,
        SysKeyUp = 0x0105,
        SysKeyDown = 0x0104,
        MouseMove = 0x0200,
        MouseLeave = 0x02A3,
        LButtonDown = 0x0201,
        LButtonUp = 0x0202,
    }

    /// <summary>
    /// Built from single-bit values, and the last three are their combinations: StickyUp is Sticky
    /// | Up (4 + 1 = 5), StickyDown is 4 + 2 = 6, and StickyLogicalDown is Logical | Sticky | Down
    /// (8 + 4 + 2 = 14).
    /// </summary>
    public enum KeyState {
        Up = 1,
        Down = 2,
        Sticky = 4,
        Logical = 8,
        Hover = 16,
        HoverPressed = 32,
        StickyUp = 5,
        StickyDown = 6,
        StickyLogicalDown = 14,
    }

    /// <summary>
    /// All (3) is numerically SoftSticky | HardSticky (1 | 2).
    /// </summary>
    public enum ReleaseKeyLevel {
        SoftSticky = 1,
        HardSticky = 2,
        All = 3,
    }

    /// <summary>
    /// Values follow the Windows terminal-services session-change codes, from console connect (1)
    /// through session unlock (8).
    /// </summary>
    public enum WtsSessionChange {
        ConsoleConnect = 1,
        ConsoleDisconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLogon = 5,
        SessionLogoff = 6,
        SessionLock = 7,
        SessionUnlock = 8,
    }
}

namespace Tablet.SoftKeyboard.SystemInteraction {

    public enum KeyboardType {
        Default = 1,
        US101 = 2,
        JP106 = 3,
        USInternational = 4,
    }
}

namespace Tablet.SoftKeyboard.Kbc {
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Static bindings to exports of kbchook.dll looked up by entry-point name. The library is
    /// loaded on the first call, and that call throws DllNotFoundException or
    /// EntryPointNotFoundException if the library or export cannot be found.
    /// </summary>
    public struct KbcHook {
        [DllImport("kbchook.dll", EntryPoint = "AdviseHook")]
        static public extern bool AdviseHook(IntPtr windowHandle, Boolean fOnlyKeyboard);

        [DllImport("kbchook.dll", EntryPoint = "UnadviseHook")]
        static public extern bool UnadviseHook();

        [DllImport("kbchook.dll", EntryPoint = "KeyEventMessageID")]
        static public extern int KeyEventMessageID();

        [DllImport("kbchook.dll", EntryPoint = "LanguageChangeMessageID")]
        static public extern int LanguageChangeMessageID();

        [DllImport("kbchook.dll", EntryPoint = "AltGrMessageID")]
        static public extern int AltGrMessageID();

        [DllImport("kbchook.dll", EntryPoint = "ScanMessageID")]
        static public extern int ScanMessageID();

        [DllImport("kbchook.dll", EntryPoint = "KbcGetKeyState")]
        static public extern short KbcGetKeyState(byte virtualKeyCode);

        [DllImport("kbchook.dll", EntryPoint = "KbcGetKeyboardState")]
        static public extern bool KbcGetKeyboardState(byte[] keyboardStateArray);

        [DllImport("kbchook.dll", EntryPoint = "KbcIsFunctionKeyPressed")]
        static public extern bool KbcIsFunctionKeyPressed();

        [DllImport("kbchook.dll", EntryPoint = "KbcSetFunctionKeyPressed")]
        static public extern void KbcSetFunctionKeyPressed(bool isPressed);

        /// <summary>
        /// Callers pass the StringBuilder's capacity as bufferSize, so the native side knows how
        /// many UTF-16 characters it may write.
        /// </summary>
        [DllImport("kbchook.dll", EntryPoint = "KbcGetHighContrastInfo")]
        static public extern bool KbcGetHighContrastInfo([MarshalAs(UnmanagedType.LPWStr)] StringBuilder schemeName, int bufferSize);

        [DllImport("kbchook.dll", EntryPoint = "KbcIsAltGrPressed")]
        static public extern bool KbcIsAltGrPressed();

        [DllImport("kbchook.dll", EntryPoint = "KbcSetScanMode")]
        static public extern void KbcSetScanMode(bool isScanMode);

        [DllImport("kbchook.dll", EntryPoint = "KbcSetPrimaryScanCode")]
        static public extern void KbcSetPrimaryScanCode(long primaryScanCode);

        [DllImport("kbchook.dll", EntryPoint = "KbcSetSecondaryScanCode")]
        static public extern void KbcSetSecondaryScanCode(long secondaryScanCode);

        [DllImport("kbchook.dll", EntryPoint = "KbcSetDragging")]
        static public extern void KbcSetDragging(bool isDragging);
    }
}

namespace Tablet.SoftKeyboard.Tip {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Binds the same AdviseHook and UnadviseHook export names as KbcHook, but from tiptsf.dll and
    /// with a different AdviseHook signature.
    /// </summary>
    public struct TipTsf {
        [DllImport("tiptsf.dll", EntryPoint = "AdviseHook")]
        static public extern bool AdviseHook(IntPtr windowHandle);
        
        [DllImport("tiptsf.dll", EntryPoint = "UnadviseHook")]
        static public extern bool UnadviseHook();
    }
}

namespace Win32Api {
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// user32 keyboard functions plus the INPUT structures that SendInput consumes.
    /// </summary>
    public struct Keyboard {
        [DllImport("user32.dll", EntryPoint = "ActivateKeyboardLayout")]
        static public extern uint ActivateKeyboardLayout(uint hkl, uint Flags);

        [DllImport("user32.dll", EntryPoint = "GetAsyncKeyState")]
        static public extern short GetAsyncKeyState(byte vkCode);

        [DllImport("user32.dll", EntryPoint = "GetKeyboardLayout")]
        public static extern IntPtr GetKeyboardLayout(uint idThread);

        /// <summary>
        /// GetKeyboardState fills a 256-byte array with one entry per virtual-key code, so the
        /// array must have that length.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetKeyboardState")]
        static public extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll", EntryPoint = "GetKeyState")]
        static public extern short GetKeyState(byte vkCode);

        /// <summary>
        /// The flags argument takes the KEYEVENTF_ constants below, such as KEYEVENTF_KEYUP to
        /// release a key.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        static public extern void keybd_event(ushort virtualKeyCode, ushort scanCode, uint flags, UIntPtr extraInfo);

        [DllImport("user32.dll", EntryPoint = "LoadKeyboardLayout")]
        static public extern uint LoadKeyboardLayout(string pwszKLID, uint Flags);

        [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
        static public extern uint MapVirtualKey(uint code, uint mapType);

        [DllImport("user32.dll", EntryPoint = "MapVirtualKeyEx")]
        static public extern uint MapVirtualKeyEx(uint code, uint mapType, IntPtr keyLayout);

        // Struct definitions

        public struct INPUT {
#pragma warning disable 0169
            /// <summary>
            /// Selects which union member is meaningful: INPUT_MOUSE (0) for mi, INPUT_KEYBOARD (1)
            /// for ki.
            /// </summary>
            public uint type;
            public INPUTUNION data;
#pragma warning restore 0169
        }

        /// <summary>
        /// Explicit layout places all three members at offset 0, reproducing the Win32 union. Its
        /// size is that of the largest member, so SendInput's size argument must be the marshalled
        /// size of INPUT.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct INPUTUNION {
#pragma warning disable 0169
            [FieldOffset(0)]  public MOUSEINPUT mi;
            [FieldOffset(0)]  public KBDINPUT ki;
            [FieldOffset(0)]  public HARDWAREINPUT hi;
#pragma warning restore
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct KBDINPUT {
#pragma warning disable 0169
            public ushort vKey; 
            public ushort scanCode;
            public uint flags;
            public uint time;
            public UIntPtr extraInfo;
#pragma warning restore
        }

        public struct HARDWAREINPUT {
#pragma warning disable 0169
            public uint uMsg;
            public ushort wParamL;
            public ushort wParamH;
#pragma warning restore
        }

        public struct MOUSEINPUT {
#pragma warning disable 0169
            public int dx;
            public int dy;
            public uint mouseData;
            public uint dwFlags;
            public uint time;
            public UIntPtr dwExtraInfo;
#pragma warning restore
        }

        // Constants

        public const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
        public const uint KEYEVENTF_KEYUP = 0x0002;
        public const uint KEYEVENTF_UNICODE = 0x0004;
        public const uint KEYEVENTF_SCANCODE = 0x0008;

        public const uint MOUSEEVENTF_LEFTDOWN = 0x0002;
        public const uint MOUSEEVENTF_LEFTUP = 0x0004;
        public const uint MOUSEEVENTF_ABSOLUTE = 0x8000;

        public const uint INPUT_MOUSE = 0;
        public const uint INPUT_KEYBOARD = 1;

        // Functions

        [DllImport("user32.dll", EntryPoint = "SendInput")]
        public static extern uint SendInput(uint inputCount, INPUT[] inputs, int size);

        /// <summary>
        /// The key-state array has the same 256-entry form as GetKeyboardState. pwszBuff receives
        /// up to cchBuff characters, and the return value reports how many were written.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="ToUnicodeEx")]
        public static extern int ToUnicodeEx(
            uint wVirtKey, 
            uint wScanCode, 
            byte[] lpKeyState, 
            [Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, 
            int cchBuff, 
            ushort wFlags, 
            uint dwhkl);

        /// <summary>
        /// The result packs the virtual-key code in the low byte and the shift state in the high
        /// byte, and is −1 when the character has no key in that layout.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="VkKeyScanEx")]
        public static extern short VkKeyScanEx(char ch, uint dwhkl);
    }

    public enum HKL : uint {
        Unknown = 0U,
        US101 = 0x04090409, //(U.S.) American
        USInternational = 0xF0010409    //(U.S.) American-International
    }

    public struct Kernel {
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        static public extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// SetErrorMode returns the previous mode, which a caller can pass back in to restore it.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
        static public extern uint SetErrorMode(uint errorMode);
    }

    // Windows color indices
    public struct ColorIndex {
        /// <summary>
        /// Indexes accepted by GetSysColor. PickThemedColors and PickUnthemedColors read four of
        /// them.
        /// </summary>
        public const int COLOR_WINDOWTEXT = 8;
        public const int COLOR_HIGHLIGHTTEXT = 14;
        public const int COLOR_BTNHIGHLIGHT = 20;
        public const int COLOR_GRADIENTACTIVECAPTION = 27;
        public const int COLOR_ACTIVEBORDER = 10;
    }

    /// <summary>
    /// Bits of the flags field returned with high-contrast settings. Each one is tested by AND-ing
    /// it with that field, and HIGHCONTRASTON reports whether high contrast is active.
    /// </summary>
    public struct HCF {
        public const int HIGHCONTRASTON = 0x00000001;
        public const int AVAILABLE = 0x00000002;
        public const int HOTKEYACTIVE = 0x00000004;
        public const int CONFIRMHOTKEY = 0x00000008;
        public const int HOTKEYSOUND = 0x00000010;
        public const int INDICATOR = 0x00000020;
        public const int HOTKEYAVAILABLE = 0x00000040;
    }

    public struct Hook {
        /// <summary>
        /// A delegate passed to SetWindowsHookEx must stay referenced for as long as the hook is
        /// installed. Otherwise the garbage collector can reclaim it while native code still calls
        /// it.
        /// </summary>
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
        static public extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx")]
        static public extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hmod, int dwThreadId);

        [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx")]
        static public extern bool UnhookWindowsHookEx(IntPtr hHook);

        /* ----------------------------------------------------------------
        HookCwpStruct -- message data passed to a WH_CALLWNDPROC hook
        * ---------------------------------------------------------------- */
        public struct HookCwpStruct {
            /// <summary>
            /// The field order matches the native structure passed to a call-window-procedure hook,
            /// with lParam first and hwnd last.
            /// </summary>
            public IntPtr lParam;
            public uint wParam;
            public uint message;
            public IntPtr hwnd;
        }


        /// <summary>
        /// Follows the layout of the Windows MSG structure: window, message, parameters, time and
        /// cursor point.
        /// </summary>
        public struct HookMsgStruct {
            public IntPtr hwnd;
            public uint message;
            public uint wParam;
            public IntPtr lParam;
            public uint time;
            public Point pt;
        }


        /// <summary>
        /// Sequential layout mirrors the structure that a low-level keyboard hook receives through
        /// lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KBDLLHookStruct {
            public int vkCode;              // virtual key code
            public int scanCode;
            public int flags;              // extended keys, altdown
            public int time;               // message time
#pragma warning disable 0169            
            public UIntPtr dwExtraInfo;       // GetMessageExtraInfo
#pragma warning restore            
        }
    }

    /// <summary>
    /// Codes that a computer-based-training (CBT) hook receives in nCode to say which window event
    /// is occurring.
    /// </summary>
    public struct HCBT {
        public const int MOVESIZE = 0;
        public const int MINMAX = 1;
        public const int QS = 2;
        public const int CREATEWND = 3;
        public const int DESTROYWND = 4;
        public const int ACTIVATE = 5;
        public const int CLICKSKIPPED = 6;
        public const int KEYSKIPPED = 7;
        public const int SYSCOMMAND = 8;
        public const int SETFOCUS = 9;
    }

    /// <summary>
    /// Notification codes an application bar receives through its callback message.
    /// </summary>
    public enum BarNotifications {

        StateChange = 0x00000000,
        PosChanged = 0x00000001,
        FullScreenApp = 0x00000002,
        WindowArrange = 0x00000003

    };

    /// <summary>
    /// Screen edge to which an application bar is docked. Float is outside the four edge values.
    /// </summary>
    public enum BarEdges {
        Left = 0x00000000,
        Top = 0x00000001,
        Right = 0x00000002,
        Bottom = 0x00000003,
        Float = 0x00000004
    };

    /// <summary>
    /// Combinable state bits, so AutoHide | AlwaysOnTop equals 3.
    /// </summary>
    [FlagsAttribute]
    public enum BarStates {
        AutoHide = 0x00000001,
        AlwaysOnTop = 0x00000002
    };

    /// <summary>
    /// Parameter block for application-bar messages. cbSize must hold the struct's marshalled size
    /// before the block is passed to the shell.
    /// </summary>
    public struct APPBARDATA {
        public uint cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public uint uEdge;
        public Rect rc;
        public Int32 lParam;
    }
}
