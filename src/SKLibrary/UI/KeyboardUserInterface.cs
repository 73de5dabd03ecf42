using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Win32;

using Tablet.SoftKeyboard.BusinessLogic;
using Tablet.SoftKeyboard.Kbc;
using Tablet.SoftKeyboard.SystemInteraction;

namespace Tablet.SoftKeyboard.UI
{
	/// <summary>
	/// This class defines the keyboard's graphical representation. It loads and
	/// extracts all the data that is necessary to display this keyboard. An instance
	/// of the <see cref="KeyboardBusinessLogic"/> is used to help with the business
	/// logic that is also needed to make the keyboard work.
	/// </summary>
	/// <remarks>
	/// The keyboard's layout is defined using a XML file that contains all the
	/// pertinent information about the keyboard. The most important of this
	/// information are the positions of the keys when we are in landscape and
	/// portrait mode and whether they are inputs or functions.
	/// </remarks>
	public class KeyboardUserInterface : AccessibleObject
	{
		/// <summary>
		/// Default resource prefix name used with this keyboard
		/// </summary>
		public const string DefaultResourcePrefix = "kbc";
		/// <summary>
		/// Language identifier of the US international keyboard layout.
		/// </summary>
		private const uint usInternationalLanguageID = 0xF0010409;
		static bool isHighContrastOn = false;
		static KeyboardSkin keyboardSkin = new KeyboardSkin();
		private Rectangle keyboardPosition;
		private ArrayList blocks = null;
		private ArrayList buttons = null;
		private bool canRefresh = false;
		private int hoverTime = 0;
		private bool isFunctionKeyPressed = false;
		private bool isHoverOn = true;
		private bool isLogonKeyboard = false;
		private bool isLanguageChanged = false;
		private bool isVisible = true;
		private XmlDocument keyboardDocument = null;
		/// <summary>
		/// The keyboard file name being used.
		/// </summary>
		public string keyboardFileName = null;
		private bool canUnloadKeyboardDocument = true;
		private string keyboardName = "";
		private ResourceManager keyResourceManager = null;
		private CultureInfo theCulture = null;
		private KeyboardLayout layout = null;
		private Hashtable layoutKeys = null;
		private string layoutReference = "";
		private uint languageID = 0;
		private KeyboardBusinessLogic logic = null;
		private int navigateIndex = 0;
		private int previousIndex = -1;
		private long downScanCode = -1;
		private long downPosition = -1;
		private KeyState previousState = KeyState.Up;
		private string resourceDllFileName = null;
		private string resourcePrefix = null;
		private Assembly resourceAssembly = null;
		private string schemeName = "";
		private bool checkDriver = true;
		private MouseState mouseState = MouseState.Up;
		private bool isFontDirty = false;
		/// <summary>
		/// Flag to indicate whether the font on the keys should
		/// be sized to fit the keys. The default behavior is to
		/// use the keys.
		/// </summary>
		public bool AutoSizeFont = false;
		/// <summary>
		/// Specifies what the keyboard can do with hover feedback.
		/// </summary>
		public static InputMode KeyboardInputMode = InputMode.Click;
		/// <summary>
		/// Specifies what kind of layout to use for the keyboard.
		/// </summary>
		public static LayoutType KeyboardLayoutType = LayoutType.Standard;
		/// <summary>
		/// Specifies the technique to be used for rendering the text for the keyboard
		/// </summary>
		public static TextRenderingHint TextHint = TextRenderingHint.SingleBitPerPixelGridFit;
		/// <summary>
		/// MSAA base class member.
		/// </summary>
		protected AccessibleObject parent = null;
		/// <summary>
		/// MSAA base class member.
		/// </summary>
		protected IntPtr  hwnd    = IntPtr.Zero;

		/// <summary>
		/// Creates an instance of the class using a specific business logic
		/// and the default keyboard layout file name and skin details to use for the standard keys.
		/// </summary>
		/// <param name="businessLogic">the business logic instance to be used.</param>
		/// <param name="fileName">the name of the keyboard layout file to use.</param>
		/// <param name="resourceDll">the skin resources dll filename.</param>
		public KeyboardUserInterface(
			KeyboardBusinessLogic businessLogic,
			string fileName,
			string resourceDll)
		{
			Initialize(businessLogic, fileName, resourceDll, DefaultResourcePrefix);
		}

		/// <summary>
		/// Creates an instance of the class using a specific business logic
		/// and the keyboard layout file name and skin details to use for the standard keys.
		/// </summary>
		/// <param name="businessLogic">the business logic instance to be used.</param>
		/// <param name="fileName">the name of the keyboard layout file to use.</param>
		/// <param name="resourceDll">the skin resources dll filename.</param>
		/// <param name="resourcePrefix">the prefix used in creating resource names in the skin resources dll.</param>
		public KeyboardUserInterface(
			KeyboardBusinessLogic businessLogic,
			string fileName,
			string resourceDll,
			string resourcePrefix)
		{
			Initialize(businessLogic, fileName, resourceDll, resourcePrefix);
		}

		/// <summary>
		/// Gets or sets the blocks to be used for the grouping of keys in a customized keyboard.
		/// </summary>
		/// <value></value>
		public ArrayList Blocks
		{
			get { return this.blocks; }
			set { this.blocks = value; }
		}

		/// <summary>
		/// Gets or sets the buttons in the keyboard.
		/// </summary>
		/// <value></value>
		public ArrayList Buttons
		{
			get { return this.buttons; }
			set { this.buttons = value; }
		}

		/// <summary>
		/// Can the keyboard user interface be refreshed.
		/// </summary>
		/// <value></value>
		public bool CanRefresh
		{
			get { return this.canRefresh; }
		}

		/// <summary>
		/// Checks whether keyboard driver has changed the only way we can check is by
		/// checking the keyboard type.
		/// </summary>
		/// <value></value>
		public bool CheckDriver
		{
			get { return this.checkDriver; }
			set { this.checkDriver = value; }
		}

		/// <summary>
		/// Gets or sets the total time that the mouse is hovering
		/// over a key, in milliseconds. After this amount of
		/// time is elapsed, the tooltip is displayed.
		/// </summary>
		/// <value></value>
		public int HoverTime
		{
			get { return this.hoverTime; }
			set { this.hoverTime = value; }
		}

		/// <summary>
		/// Gets the function keys state
		/// </summary>
		/// <value></value>
		public bool IsFunctionKeyPressed
		{
			get { return this.isFunctionKeyPressed; }
		}

		/// <summary>
		/// Gets whether the keyboard language has changed
		/// </summary>
		/// <value></value>
		public bool IsLanguageChanged
		{
			get { return this.isLanguageChanged; }
		}

		/// <summary>
		/// Is high contrast on
		/// </summary>
		/// <value></value>
		public static bool IsHighContrastOn
		{
			get { return isHighContrastOn; }
		}

		/// <summary>
		/// Gets or sets whether the keyboard should handle hover
		/// </summary>
		/// <value></value>
		public bool IsHoverOn
		{
			get { return this.isHoverOn; }
			set { this.isHoverOn = value; }
		}

		/// <summary>
		/// Is the keyboard displayed before a user has logged on.
		/// </summary>
		/// <value></value>
		public bool IsLogonKeyboard
		{
			get { return this.isLogonKeyboard; }
			set { this.isLogonKeyboard = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to look at the mouse state
		/// when processing hover operations.
		/// </summary>
		/// <value></value>
		public bool IsMouseDown
		{
			get
			{
				if (this.mouseState == MouseState.Up)
				{
					return false;
				}

				return true;
			}
			set
			{
				if (value)
				{
					this.mouseState = MouseState.Down;
				}
				else
				{
					this.mouseState = MouseState.Up;
				}
			}
		}

		/// <summary>
		/// The name of the keyboard that is in use.
		/// </summary>
		/// <value></value>
		public string KeyboardName
		{
			get { return this.keyboardName; }
		}

		/// <summary>
		/// The position of the keyboard.
		/// </summary>
		/// <value></value>
		public Rectangle KeyboardPosition
		{
			get { return this.keyboardPosition; }
		}

		/// <summary>
		/// Provides the details of the keyboard's skin.
		/// </summary>
		/// <value></value>
		public static KeyboardSkin KeyboardSkin
		{
			get { return keyboardSkin; }
			set { keyboardSkin = value; }
		}

		/// <summary>
		/// Gets the keyboard's language culture.
		/// </summary>
		/// <value></value>
		public CultureInfo KeyCulture
		{
			get { return this.theCulture; }
		}

		/// <summary>
		/// Gets the keyboard's resource manager.
		/// </summary>
		/// <value></value>
		public ResourceManager KeyResourceManager
		{
			get { return this.keyResourceManager; }
		}

		/// <summary>
		/// Gets the input language locale identifier.
		/// </summary>
		/// <value></value>
		public uint LanguageID
		{
			get { return this.languageID; }
			set { this.languageID = value; }
		}

		/// <summary>
		/// Gets the keyboard's layout definition.
		/// </summary>
		/// <value></value>
		public KeyboardLayout Layout
		{
			get { return this.layout; }
		}

		/// <summary>
		/// Gets or sets the associated business logic instance.
		/// </summary>
		/// <value></value>
		public KeyboardBusinessLogic Logic
		{
			get { return this.logic; }
			set { this.logic = value; }
		}

		/// <summary>
		/// Manages whether high contrast mode is on.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void HighContrastEventHandler(object sender, HighContrastEventArgs e)
		{
			isHighContrastOn = e.IsHighContrastOn;
			schemeName = e.SchemeName;
		}

		/// <summary>
		/// Reloads the keyboard definition when the input language changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void InputLanguageChangedEventHandler(object sender, HookLanguageChangedEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("InputLanguageChangedEventHandler: Start: ");

			if (this.languageID != e.LanguageID)
			{
				// Held sticky keys are released before the key states are wiped. Otherwise they
				// would stay down on the system with no key showing them.
				this.logic.ReleaseStickyKeys(ReleaseKeyLevel.All, 0);

				this.isLanguageChanged = true;

				this.languageID = e.LanguageID;
				// ClearState must run before ExtractKeyboardDefinition. It sets every key back to
				// plain Up, which drops the Sticky flags left by the previous language. The new
				// layout then ORs in only its own Sticky flags.
				ClearState();

				uint layoutLanguageID = this.languageID;

				// The culture comes from the low 16 bits of the input language identifier. For
				// example, 0xF0010409 & 0xffff gives 0x0409.
				this.theCulture = new CultureInfo((int) this.languageID & 0xffff);

				// When the driver reports US International, only the layout lookup switches to
				// that identifier. languageID and the culture keep the real value.
				if (this.CheckDriver)
				{
					KeyboardType type = KeyboardSystemInteraction.GetKeyboardType(layoutLanguageID);

					if (type == KeyboardType.USInternational)
					{
						layoutLanguageID = usInternationalLanguageID;
					}
				}

				// The document is freed after the first language change, so later changes read the
				// file again. canUnloadKeyboardDocument is then false, so the reloaded document
				// stays in memory.
				if (this.keyboardDocument == null)
				{
					LoadKeyboardDocument();
				}

				ExtractKeyboardDefinition(layoutLanguageID);

				this.layout = null;

				// The layout needs the document and the layoutReference from
				// ExtractKeyboardDefinition, so it must be built before the document can be
				// released. This is the only place layout is assigned. Resize, mouse and render
				// handling that uses layout assumes at least one language change has happened.
				this.layout = new KeyboardLayout(this, this.keyboardDocument, this.layoutReference, KeyboardLayoutType);

				if (this.keyResourceManager == null)
				{
					this.keyResourceManager = new ResourceManager(this.resourcePrefix, this.resourceAssembly);
				}

				if (this.canUnloadKeyboardDocument == true)
				{
					this.keyboardDocument = null; // free it up not needed anymore.
					this.canUnloadKeyboardDocument = false;
				}

				this.logic.PerformanceObject.MarkTime("LanguageChangeEventHandler: End: ");

				SizeLanguageThemeChanged();
			}

			// A redraw happens even when the language is unchanged. isLanguageChanged stays true
			// only while this handler runs.
			Redraw(this.keyboardPosition);

			this.isLanguageChanged = false;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void KeyDownEventHandler(object sender, HookKeyEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("KeyDownEventHandler: Start: ");
			// The whole keyboard is invalidated only when the key's displayed state changed.
			if (UpdateKeyState(ref e.KeyDefinition, EventType.KeyDown) == true)
			{
				this.canRefresh = true;
				this.logic.InvalidateRect(this.keyboardPosition);
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void KeyUpEventHandler(object sender, HookKeyEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("KeyUpEventHandler: Start: ");
			if (UpdateKeyState(ref e.KeyDefinition, EventType.KeyUp) == true)
			{
				this.canRefresh = true;
				this.logic.InvalidateRect(this.keyboardPosition);
			}
		}

		/// <summary>
		/// Method to handle mouse down event from main form
		/// for the keyboard UI class
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void MouseDownEventHandler(object sender, MouseEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("MouseDownEventHandler: Start: ");
			if (MouseDown(e.X, e.Y) == true)
			{
				this.canRefresh = true;
				this.logic.InvalidateRect(this.keyboardPosition);
			}
		}

		/// <summary>
		/// Method to handle mouse leave event from main form for
		/// the keyboard UI class
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void MouseLeaveEventHandler(object sender, EventArgs e)
		{
			MouseLeave();
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void MouseMoveEventHandler(object sender, MouseEventArgs e)
		{
			MouseMove(e.X, e.Y);
		}

		/// <summary>
		/// Method to handle mouse up event from main form for the keyboard UI class
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void MouseUpEventHandler(object sender, MouseEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("MouseUpEventHandler: Start: ");
			if (MouseUp(e.X, e.Y) == true)
			{
				this.canRefresh = true;
				this.logic.InvalidateRect(this.keyboardPosition);
			}
		}

		/// <summary>
		/// Manages the display or redisplay of the keyboard
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void RenderEventHandler(object sender, RenderEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("RenderEventHandler: Start: ");
			// We need to get the state of the function key pressed
			this.isFunctionKeyPressed = this.logic.IsFunctionKeyPressed;

			Render(e.DrawingArea, e.PaintRectangle);
			this.logic.PerformanceObject.MarkTime("RenderEventHandler: End: ");
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ResizeEventHandler(object sender, ResizeEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("ResizeEventHandler: Start: ");
			// Fonts are marked for recomputation only when the rectangle changes, but the layout
			// is resized every time.
			if (e.Position != this.keyboardPosition)
			{
				SizeLanguageThemeChanged();
			}
			SetSize(e.Position);
			this.logic.PerformanceObject.MarkTime("ResizeEventHandler: End: ");
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void SysKeyDownEventHandler(object sender, HookKeyEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("SysKeyDownEventHandler: Start: ");
			if (UpdateKeyState(ref e.KeyDefinition, EventType.SysKeyDown) == true)
			{
				this.canRefresh = true;
				this.logic.InvalidateRect(this.keyboardPosition);
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void SysKeyUpEventHandler(object sender, HookKeyEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("SysKeyUpEventHandler: Start: ");
			if (UpdateKeyState(ref e.KeyDefinition, EventType.SysKeyUp) == true)
			{
				this.canRefresh = true;
				this.logic.InvalidateRect(this.keyboardPosition);
			}
		}

		/// <summary>
		/// Event handler for the theme change event of the system.
		/// </summary>
		/// <param name="sender">Who sent the event</param>
		/// <param name="e">event arguments</param>
		private void ThemeChangedEventHandler(object sender, EventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("ThemeChangedEventHandler: Start: ");

			// Needed so that new theme colors can be read
			KeyboardUserInterface.KeyboardSkin.RecomputeColorsAndFonts();

			SizeLanguageThemeChanged();
			this.logic.InvalidateRect(this.keyboardPosition);
		}

		/// <summary>
		/// Manages whether the keyboard is visible or not.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void VisibilityChangedEventHandler(object sender, VisibilityChangedEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("VisibilityChangedEventHandler: Start: ");
			this.isVisible = e.IsVisible;

			// Key states are read from the hardware again on show, since keys may have changed
			// while hidden.
			if (this.isVisible == true)
			{
				ResetKeyState();
				this.logic.InvalidateRect(this.keyboardPosition);
			}
		}

		/// <summary>
		/// The delegate to handle session change messages
		/// </summary>
		/// <param name="sender">the object sending the message.</param>
		/// <param name="e">the message</param>
		void SessionChangeEventHandler(object sender, SessionChangeEventArgs e)
		{
			switch (e.sessionChangeType)
			{
				// Disconnects are ignored. Every other listed change re-reads key states and
				// repaints.
				case WtsSessionChange.ConsoleDisconnect:
					break;

				case WtsSessionChange.RemoteDisconnect:
					break;

				case WtsSessionChange.ConsoleConnect:
				case WtsSessionChange.RemoteConnect:
				case WtsSessionChange.SessionLogon:
				case WtsSessionChange.SessionLogoff:
				case WtsSessionChange.SessionLock:
				case WtsSessionChange.SessionUnlock:
					{
						this.canRefresh = true;
						ResetKeyState();
						this.logic.InvalidateRect(this.keyboardPosition);
						break;
					}
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnSetCursorEventHandler(object sender, OnSetCursorEventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("OnSetCursorEventHandler: Start: ");
			// The arrow cursor is forced only while the keyboard is shown.
			if (this.isVisible == true)
			{
				Win32Api.CursorSupport.SetCursor(Cursors.Arrow.Handle);
				Win32Api.CursorSupport.ShowCursor(true);
			}
		}

		/// <summary>
		/// Releases the left control key when AltGr is pressed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void AltGrPressedEventHandler(object sender, EventArgs e)
		{
			this.logic.PerformanceObject.MarkTime("AltGrPressedEventHandler: Start: ");

			Key key = null;
			foreach (KeyboardButton keyboardButton in this.buttons)
			{
				key = (Key) keyboardButton.Tag;
				// 0x1D is the scan code ResetKeyState labels as control. Only its Down flag is
				// cleared, so Sticky and hover flags survive. The loop walks buttons, so every
				// button's Tag must hold a Key.
				if (key.ScanCode == 0x1D)
				{
					key.State = key.State & ~(KeyState.Down);
					key.State = key.State | KeyState.Up;
				}
			}
		}

		/// <summary>
		/// Allow external querying of what key is underneath the mouse cursor
		/// and de-facto the grid position.
		/// </summary>
		/// <param name="x">the screen x position</param>
		/// <param name="y">the screen y position</param>
		/// <returns>the index into the layout.ScanCodePosition</returns>
		public int GetPosition(int x, int y)
		{
			int row = 0;
			int column = 0;
			int position = -1;
			if (this.keyboardPosition.Contains(x, y) == false)
			{
				return position;
			}

			// The cell is found from the offset inside keyboardPosition. For example, with top 0,
			// CellHeight 20 and y 45, row is 2. With 15 columns and column 3, the position is 2 *
			// 15 + 3 = 33. Points outside the rectangle or past the grid give -1.
			row = (int) ((y - this.KeyboardPosition.Top) / this.layout.CellHeight);
			column = (int) ((x - this.KeyboardPosition.Left) / this.layout.CellWidth);

			if ((row < this.layout.GridRows) && (column < this.layout.GridColumns))
			{
				position = (row * this.layout.GridColumns) + (column);
			}

			return position;
		}

		/// <summary>
		/// Gets the preferred size of the keyboard taking into account things like
		/// diagonal keys and other aspects. This is used when resizing the keyboard.
		/// </summary>
		/// <param name="minimumWidth">the minimum width</param>
		/// <param name="minimumHeight">the minimum height</param>
		public void GetPreferredSize(ref uint minimumWidth, ref uint minimumHeight)
		{
			// A resizable keyboard uses a fixed 150 × 115 whatever the layout.
			minimumWidth = 150;
			minimumHeight = 115;
		}

		/// <summary>
		/// Gets the minimum size of the keyboard taking into account things like
		/// diagonal keys and other aspects. This is used when resizing the keyboard.
		/// </summary>
		/// <param name="minimumWidth">the minimum width</param>
		/// <param name="minimumHeight">the minimum height</param>
		/// <param name="isResizeable">whether the window is resizable</param>
		public void GetPreferredSize(
			ref uint minimumWidth,
			ref uint minimumHeight,
			bool isResizeable)
		{
			if (isResizeable == false)
			{
				// A fixed size window uses the grid at the original cell size. For example, 15
				// columns × 30 gives 450.
				minimumWidth = (uint) (this.layout.GridColumns * this.layout.OriginalCellWidth);
				minimumHeight = (uint) (this.layout.GridRows * this.layout.OriginalCellHeight);
				return;
			}

			GetPreferredSize(ref minimumWidth, ref minimumHeight);
		}

		/// <summary>
		/// Gets the key definition associated with a scan code.
		/// </summary>
		/// <param name="scanCode"></param>
		/// <returns></returns>
		public Key KeyFromScanCode(long scanCode)
		{
			Key keyDefinition = null;

			// Zero or negative scan codes, and codes not in the layout, yield null.
			if (scanCode > 0)
			{
				keyDefinition = (Key) this.layoutKeys[scanCode];
			}

			return keyDefinition;
		}

		/// <summary>
		/// This method handles a key up event.
		/// </summary>
		/// <param name="key">the key definition</param>
		/// <returns>whether the keyboard needs to be repainted</returns>
		public bool MouseUp(Key key, long position)
		{
			if (key != null)
			{
				this.logic.PlayClickSound();
				if ((key.State & KeyState.Sticky) == KeyState.Sticky)
				{
					this.canRefresh = true;
					OnStickyKey(ref key, true, position);
				}
				else
				{
					// Custom events takes precedence over system defined events
					if (key.ApplicationEvent == ApplicationEventType.Custom)
					{
						// Customer event
						this.logic.OnApplicationEvent(key, true);
						this.logic.OnApplicationEvent(key, false);
					}
					else if (key.ApplicationEvent == ApplicationEventType.System)
					{
						// System event
						this.logic.OnSystemApplicationEvent(key, true);
						this.logic.OnSystemApplicationEvent(key, false);
					}
					else if (key.NumLock != 0)
					{
						byte[] state = new byte[256];
						KbcHook.KbcGetKeyboardState(state);

						if (state[Win32Api.VK.NUMLOCK] == 0)
						{
							// num lock is off, so we need to alter the outputnumlock
							long scan = KeyboardSystemInteraction.VKCodeToScancode((uint) key.NumLock);
							key.OutputNumLock = KeyboardSystemInteraction.ScancodeToVKCode((uint) scan);
							key.OutputNumLock = 0x0;
						}
						this.logic.SendKey(key, this.languageID);
					}
					else // normal key
					{
						if (this.logic.StickyKeys.Count > 0)
						{
							this.canRefresh = true;
						}
						this.logic.SendKey(key, this.languageID);
					}

					// Non-sticky keys return to plain Up after sending, which also drops hover
					// flags. The caller adds Hover back.
					key.State = KeyState.Up;
				}
			}

			// This returns the field, so it also reports earlier state changes not yet painted.
			// Render clears it.
			return this.canRefresh;
		}

		/// <summary>
		/// Call this when a language change occurs or a new theme is applied to make sure
		/// that all the keys are redrawn with the correct font sizes.
		/// </summary>
		public void SizeLanguageThemeChanged()
		{
			// The fonts are not rebuilt here. The next Render does it through
			// ForceFontRecomputation.
			KeyboardSkin.RecomputeFonts();
			this.isFontDirty = true;
		}

		/// <summary>
		/// Recomputes the best fitting font of every button.
		/// </summary>
		public void ForceFontRecomputation()
		{
			// The bitmap only supplies a Graphics object for measuring text. Its size does not
			// limit the fonts.
			Image image = new Bitmap(200, 200);
			Graphics g = Graphics.FromImage(image);
			foreach (KeyboardButton keyboardButton in this.buttons)
			{
				RectangleF innerRectangle = keyboardButton.Path.GetBounds();

				Byte[] keyboardState = new Byte[256];
				KbcHook.KbcGetKeyboardState(keyboardState);

				// The button's text is updated from the current keyboard state before fitting.
				// This way the label that is measured is the one that will be shown.
				keyboardButton.DisplayButton(ref keyboardState);

				keyboardButton.GetBestFitFont(innerRectangle, g);
			} // for

			g.Dispose();
			image.Dispose();

			this.isFontDirty = false;
		}

		/// <summary>
		/// Resizes the keyboard to the given position and repaints it.
		/// </summary>
		/// <param name="position"></param>
		public void Redraw(Rectangle position)
		{
			SetSize(position);

			this.logic.InvalidateRect(position);
		}

		/// <summary>
		/// Sets the maximum font size for a given font type to the given font
		/// size provided, if the font size is greater than previous one.
		/// </summary>
		/// <param name="fontType">the font type to set</param>
		/// <param name="font">the font to set</param>
		public void SetMaximumFont(KeyFont fontType, Font font)
		{
			if ((this.AutoSizeFont == true) &&
				(KeyboardSkin.ScaledFont[(int) fontType].SizeInPoints > font.SizeInPoints))
			{
				KeyboardSkin.ScaledFont[(int) fontType] = font;
			}
		}

		/// <summary>
		/// Gets the maximum font size for a given font type. This may be
		/// more than the default fonts, if you have multiline strings. The
		/// buttons will support a font size that can accomodate this.
		/// However, strings that don't have this condition will use a font
		/// size that is smaller.
		/// </summary>
		/// <param name="fontType">the fontType</param>
		/// <returns>the font size</returns>
		public Font GetMaximumFont(KeyFont fontType)
		{
			if (this.AutoSizeFont == true)
			{
				return KeyboardSkin.ScaledFont[(int) fontType];
			}

			return KeyboardSkin.DefaultFont;
		}

		/// <summary>
		/// The constructor to create and initialize an instance of the class.
		/// </summary>
		/// <param name="businessLogic">the business logic instance to be used.</param>
		/// <param name="fileName">the name of the keyboard layout file to use.</param>
		/// <param name="resourceDll">the skin resources dll filename.</param>
		/// <param name="resourcePrefix">the prefix used in creating resource names in the skin resources dll.</param>
		void Initialize(
			KeyboardBusinessLogic businessLogic,
			string fileName,
			string resourceDll,
			string resourcePrefix)
		{
			this.logic = businessLogic;
			// Handlers are attached before any layout exists.
			this.logic.KeyDown += new KeyboardBusinessLogic.HookKeyEventHandler(KeyDownEventHandler);
			this.logic.KeyUp += new KeyboardBusinessLogic.HookKeyEventHandler(KeyUpEventHandler);
			this.logic.SysKeyDown += new KeyboardBusinessLogic.HookKeyEventHandler(SysKeyDownEventHandler);
			this.logic.SysKeyUp += new KeyboardBusinessLogic.HookKeyEventHandler(SysKeyUpEventHandler);

			this.logic.MouseDown += new MouseEventHandler(MouseDownEventHandler);
			this.logic.MouseLeave += new EventHandler(MouseLeaveEventHandler);
			this.logic.MouseMove += new MouseEventHandler(MouseMoveEventHandler);
			this.logic.MouseUp += new MouseEventHandler(MouseUpEventHandler);

			this.logic.InputLanguageChanged += new KeyboardBusinessLogic.HookLanguageChangedEventHandler(InputLanguageChangedEventHandler);
			this.logic.Resize += new KeyboardBusinessLogic.ResizeEventHandler(ResizeEventHandler);
			this.logic.Render += new KeyboardBusinessLogic.RenderEventHandler(RenderEventHandler);
			this.logic.HighContrast += new KeyboardBusinessLogic.HighContrastEventHandler(HighContrastEventHandler);

			this.logic.ThemeChanged += new EventHandler(ThemeChangedEventHandler);

			this.logic.VisibilityChanged += new KeyboardBusinessLogic.VisibilityChangedEventHandler(VisibilityChangedEventHandler);
			this.logic.SessionChange += new KeyboardBusinessLogic.SessionChangeEventHandler(SessionChangeEventHandler);

			this.logic.AltGrPressed += new EventHandler(AltGrPressedEventHandler);

			this.logic.SetCursor += new KeyboardBusinessLogic.OnSetCursorEventHandler(OnSetCursorEventHandler);

			this.keyboardFileName = fileName;
			LoadKeyboardDocument();
			this.buttons = new ArrayList();

			this.resourcePrefix = resourcePrefix;
			this.resourceDllFileName = resourceDll;

			// The resource assembly is loaded now. Its ResourceManager is created on the first
			// language change, using the prefix as base name.
			this.resourceAssembly = Assembly.LoadFrom(this.resourceDllFileName);

			this.layoutKeys = new Hashtable();
			// Key definitions are read only once. Language changes reuse these Key objects and
			// change only their flags and the layout.
			ExtractKeyDefinitions();
		}

		/// <summary>
		/// Conservative approach: this function is called every time we need to display the keyboard.
		/// This means it s called at least twice for the physical keyboard device (on key up/key down).
		/// We can optimize later by polling only if there is an update on the keyboard
		/// </summary>
		void ResetKeyState()
		{
			Byte[] state = new Byte[256];
			KbcHook.KbcGetKeyboardState(state);
			foreach (Key key in this.layoutKeys.Values)
			{
				// Every key is forced to Up first, so keys not listed below stay Up whatever the
				// hardware reports.
				key.State = key.State & ~(KeyState.Down);
				key.State = key.State | KeyState.Up;

				bool isDown = false;

				switch (key.ScanCode)
				{
					case 0x1D: //SCAN_KEYCODE_CTL
					{
						// For modifiers, the high bit 0x80 of the state byte means the key is
						// held. Toggle keys below count as down only when the byte is exactly 1,
						// that is toggled on.
						if ((state[Win32Api.VK.LCONTROL] & 0x80) == 0x80)
						{
							isDown = true;
						}
						break;
					}
					case 0x2A: //SCAN_KEYCODE_SHIFT
					{
						if ((state[Win32Api.VK.LSHIFT] & 0x80) == 0x80)
						{
							// Held shift keys take StickyDown, which replaces all other flags.
							// They also mirror onto the partner key instead of taking plain Down.
							key.State = KeyState.StickyDown;
							UpdateOtherShiftKey(key);
						}
						break;
					}
					case 0x38: //SCAN_KEYCODE_ALT
					{
						if ((state[Win32Api.VK.LMENU] & 0x80) == 0x80)
						{
							isDown = true;
						}
						break;
					}
					case 0x3A: //SCAN_KEYCODE_CAPS
					{
						if (state[Win32Api.VK.CAPITAL] == 1)
						{
							isDown = true;
						}
						break;
					}
					case 0x45: //SCAN_KEYCODE_NUMLOCK
					{
						if (state[Win32Api.VK.NUMLOCK] == 1)
						{
							isDown = true;
						}
						break;
					}
					case 0x46: //SCAN_KEYCODE_OEM_SCROLL
					{
						if (state[Win32Api.VK.SCROLL] == 1)
						{
							isDown = true;
						}
						break;
					}
					case 0x9D: //SCAN_KEYCODE_RCTL
					{
						if ((state[Win32Api.VK.RCONTROL] & 0x80) == 0x80)
						{
							isDown = true;
						}
						break;
					}
					case 0xB6: //SCAN_KEYCODE_RSHIFT
					{
						if ((state[Win32Api.VK.RSHIFT] & 0x80) == 0x80)
						{
							key.State = KeyState.StickyDown;
							UpdateOtherShiftKey(key);
						}
						break;
					}
					case 0xB8: //SCAN_KEYCODE_RALT
					{
						if ((state[Win32Api.VK.RMENU] & 0x80) == 0x80)
						{
							isDown = true;
						}
						break;
					}
					case 0xDB: //SCAN_KEYCODE_LWIN
					{
						if ((state[Win32Api.VK.LWIN] & 0x80) == 0x80)
						{
							isDown = true;
						}
						break;
					}
					case 0xDC: //SCAN_KEYCODE_RWIN
					{
						if ((state[Win32Api.VK.RWIN] & 0x80) == 0x80)
						{
							isDown = true;
						}
						break;
					}
				} // switch

				if (isDown)
				{
					key.State = key.State & ~(KeyState.Up);
					key.State = key.State | KeyState.Down;
				}
			}
		} // ResetKeyState

		/// <summary>
		/// Clears the state of all the keys.
		/// </summary>
		void ClearState()
		{
			// previousIndex is reset so hover handling does not restore a button from the old
			// state.
			this.logic.ResetKeyCombinations();
			this.previousIndex = -1;
			this.previousState = KeyState.Up;
			foreach (Key key in this.layoutKeys.Values)
			{
				key.OutputString = "";
				key.State = KeyState.Up;
			}
			ResetKeyState();
		}

		/// <summary>
		/// Loads the keyboard layout XML document.
		/// </summary>
		void LoadKeyboardDocument()
		{
			// Both resolvers are null, so no DTD or external entity is fetched during loading.
			XmlTextReader reader = new XmlTextReader(this.keyboardFileName);

			// If we use whitespacehandling.none, then we have no way of loading xsd.
			// Therefore we use whitespace.significant which strips the whitespace before loading.
			reader.WhitespaceHandling = WhitespaceHandling.Significant;
			reader.XmlResolver = null;
			this.keyboardDocument = new XmlDocument();
			this.keyboardDocument.XmlResolver = null; // don't allow any external resources.
			this.keyboardDocument.PreserveWhitespace = false;
			try
			{
				this.keyboardDocument.Load(reader);
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Extracts the keyboard definition for the given language.
		/// </summary>
		/// <param name="languageID"></param>
		void ExtractKeyboardDefinition(uint languageID)
		{
			Key key = null;
			string xpath = "/KeyboardLayouts/Keyboards/Keyboard" +
				"[@LangID='" + Convert.ToString(languageID, 16) + "']";

			// The layout is looked up in three steps. First the full identifier is tried, then its
			// high word, then the US International identifier. If none of them matches, an
			// exception is thrown. Convert.ToString(x, 16) writes lowercase hex without leading
			// zeros, so 0x04070407 becomes "4070407" and its high word becomes "407". The LangID
			// attributes must use exactly that form.
			XmlNode layoutNode = this.keyboardDocument.DocumentElement.SelectSingleNode(xpath);
			if (layoutNode == null)
			{
				xpath = "/KeyboardLayouts/Keyboards/Keyboard" + "[@LangID='" + Convert.ToString(languageID >> 16, 16) + "']";
				layoutNode = this.keyboardDocument.DocumentElement.SelectSingleNode(xpath);

				if (layoutNode == null)
				{
					xpath = "/KeyboardLayouts/Keyboards/Keyboard" +
						"[@LangID='" + Convert.ToString(usInternationalLanguageID, 16) + "']";
					layoutNode = this.keyboardDocument.DocumentElement.SelectSingleNode(xpath);
					if (layoutNode == null)
					{
						throw new Exception("layoutNode is null: could not find layout");
					}
				}
			}

			foreach (XmlAttribute attribute in layoutNode.Attributes)
			{
				switch (attribute.LocalName)
				{
					case "Name":
					{
						this.keyboardName = attribute.Value;
						break;
					}
					case "LangID":
					{
						if (attribute.Value.Length > 0)
						{
							uint tempLanguageID = Convert.ToUInt32(attribute.Value, 16);
						}
						break;
					}
					case "LayoutReference":
					{
						this.layoutReference = attribute.Value;
						break;
					}
					case "HoverInterval":
					{
						if (attribute.Value.Length > 0)
						{
							// HoverInterval is read as a decimal number of milliseconds.
							this.hoverTime = Convert.ToInt32(attribute.Value);
						}
						break;
					}
				}
			}

			foreach (XmlNode xmlNode in layoutNode.ChildNodes)
			{
				// Each child lists one or more hex scan codes. A single code marks that defined
				// key as Sticky, and that code must exist under KeyDefinitions. Several codes form
				// a logical sticky key. Each such entry replaces StickyKeysList, so only the last
				// one read is kept.
				string[] scanCodes = xmlNode.Attributes.GetNamedItem("ScanCodes").Value.Split(UiConstants.xmlListItemSeparators, UiConstants.maxTokensPerXmlString);
				if (scanCodes.Length == 1)
				{
					// The code is stored as a long so the boxed Hashtable key has the same type
					// that KeyFromScanCode looks up with.
					long scanCode = Convert.ToInt32(scanCodes[0], 16);

					key = (Key) this.layoutKeys[scanCode];
					key.State |= KeyState.Sticky;
				}
				else // logical key
				{
					ArrayList scanCodeList = new ArrayList();
					for (int i = 0; i < scanCodes.Length; i++)
					{
						long scanCode = Convert.ToInt32(scanCodes[i], 16);
						scanCodeList.Add(scanCode);
					}
					this.logic.StickyKeysList = scanCodeList;
				}
			}
		}

		/// <summary>
		/// Extracts the key definitions from the keyboard layout document.
		/// </summary>
		void ExtractKeyDefinitions()
		{
			Key key;

			XmlNode keyDefinitions = this.keyboardDocument.DocumentElement.SelectSingleNode("/KeyboardLayouts/KeyDefinitions");
			if (keyDefinitions == null)
			{
				// Without a KeyDefinitions node, layoutKeys stays empty and every lookup returns
				// null.
				return;
			}
			foreach (XmlNode xmlNode in keyDefinitions.ChildNodes)
			{
				key = new Key(xmlNode);
				// For duplicate scan codes, the first definition wins and later ones are ignored.
				if (this.layoutKeys[key.ScanCode] == null)
				{
					this.layoutKeys.Add(key.ScanCode, key);
				}
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns>whether to refresh</returns>
		bool MouseDown(int x, int y)
		{
			this.IsMouseDown = true;
			this.downPosition = GetPosition(x, y);
			// The position is checked against the ScanCodePosition rows. If it is out of range,
			// downScanCode keeps its previous value.
			if ((this.downPosition >= 0) && (this.downPosition < this.layout.ScanCodePosition.GetLength(0)))
			{
				this.downScanCode = this.layout.ScanCodePosition[this.downPosition, 0];
			}
			MouseMove(x, y);
			// This always returns false. Any repaint comes from Render invalidating the one
			// button.
			return false;
		}

		/// <summary>
		///
		/// </summary>
		void MouseLeave()
		{
			if ((this.isHoverOn == true)
				&& (this.IsMouseDown == false))
			{
				Render(this.previousIndex, KeyState.Hover | KeyState.HoverPressed, false);
				this.downScanCode = -1;
			}
			// Leaving the window always ends a press, even when the button is still held.
			mouseState = MouseState.Up;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		void MouseMove(int x, int y)
		{
			long position = 0;
			int keyIndex = -1;
			KeyState state = KeyState.Hover;
			if (this.IsMouseDown)
			{
				state = KeyState.HoverPressed;
			}

			position = GetPosition(x, y);

			if ((this.isHoverOn == false)
				|| (position < 0)
				|| (position >= this.layout.ScanCodePosition.GetLength(0)))
			{
				// Leaving the grid, or having hover off, restores the last key only while no
				// button is held. It always clears the tooltip.
				if ((this.IsMouseDown == false)
					&& (this.previousIndex != -1))
				{
					Render(this.previousIndex, this.previousState, false);
				}

				this.logic.SetToolTip(string.Empty);
			}
			else
			{
				// Column 0 of ScanCodePosition holds the scan code, with 0 meaning an empty cell.
				// Column 1 holds the index into buttons.
				if (this.layout.ScanCodePosition[position, 0] != 0)
				{
					keyIndex = (int) this.layout.ScanCodePosition[position, 1];
				}

				if ((this.previousIndex != keyIndex)
					|| (this.previousState != state))
				{
					// When the pointer drags onto another key with the button held, the former key
					// loses its pressed flag. It then goes back to hover and stays recorded as
					// previousIndex.
					if ((this.IsMouseDown == true) && (this.previousIndex != keyIndex))
					{
						// select another key while keeping the mouse down...
						// previousIndex contains the index of the former selected key
						int localPrev = this.previousIndex;
						Render(localPrev, this.previousState, false);
						Render(localPrev, KeyState.Hover, true);
					}
					else
					{
						if (this.previousIndex != -1)
						{
							Render(this.previousIndex, this.previousState, false);
						}
						if (keyIndex != -1)
						{
							KeyboardButton button = (KeyboardButton) this.buttons[keyIndex];
							this.logic.SetToolTip(button.Tooltip);

							Render(keyIndex, state, true);
						}
						else
						{
							this.logic.SetToolTip(string.Empty);
						}
					}
				}
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns>should we refresh</returns>
		bool MouseUp(int x, int y)
		{
			// The press is cleared before the hit test, so a release outside the grid still ends
			// it.
			IsMouseDown = false;

			bool canRefresh = false;

			long position = 0;
			long scanCode = 0;
			Key keyDefinition = null;

			position = GetPosition(x, y);
			if ((position < 0) || (position >= this.layout.ScanCodePosition.GetLength(0)))
			{
				return canRefresh;
			}

			scanCode = this.layout.ScanCodePosition[position, 0];
			if (scanCode != 0)
			{
				// A key is sent only when press and release land on the same scan code. The key
				// must be defined in layoutKeys, because its State is read straight after.
				if ((scanCode == this.downScanCode)
					&& (this.downScanCode != -1))
				{
					keyDefinition = KeyFromScanCode(scanCode);

					canRefresh = MouseUp(keyDefinition, position);

					if ((keyDefinition.State & KeyState.Sticky) != KeyState.Sticky)
					{
						// manage only key that are NOT sticky
						int index = (int)this.layout.ScanCodePosition[position, 1];
						if (this.isHoverOn)
						{
							Render(index, KeyState.Hover, true);
						}
					}
				}
				else if (this.downScanCode != -1)
				{
					// mouse up and mouse down on 2 differents keys

					Key keyDefinitionNew = KeyFromScanCode(scanCode);

					// release new button : set states to release
					if ((keyDefinitionNew.State & KeyState.Sticky) != KeyState.Sticky)
					{
						keyDefinitionNew.State = KeyState.Up;
					}
					else
					{
						// sticky up state is different from the release state
						keyDefinitionNew.State = KeyState.StickyUp;
					}

					if (this.previousIndex != -1)
					{
						// restore previously pressed key
						Render(this.previousIndex, this.previousState, false);
					}

					int index = (int) this.layout.ScanCodePosition[position, 1];
					Render(index, KeyState.Hover, true);
				}
			}

			// reset values for next key pressed
			this.downScanCode = -1;

			return canRefresh;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="keyDefinition"></param>
		/// <param name="canSendKey">if sticky state up, send key only if true</param>
		void OnStickyKey(ref Key keyDefinition, bool canSendKey, long position)
		{
			// Each call toggles the key. StickyUp becomes StickyDown and is sent. Otherwise the
			// key is released and drawn in the hover state.
			if ((keyDefinition.State & KeyState.StickyUp) == KeyState.StickyUp)
			{
				keyDefinition.State = KeyState.StickyDown;
				if (this.logic.IsShiftKey(keyDefinition.ScanCode))
				{
					UpdateOtherShiftKey(keyDefinition);
				}

				if (canSendKey)
				{
					this.logic.SendStickyKey(keyDefinition);
				}
			}
			else if (canSendKey)
			{
				Key otherKey = null;
				if (this.logic.IsShiftKey(keyDefinition.ScanCode))
				{
					otherKey = UpdateOtherShiftKey(keyDefinition);
				}

				// Logical is set only by UpdateOtherShiftKey. A logical shift is therefore
				// released through its partner, the key that was actually pressed. Its own state
				// is not reset or redrawn here.
				if ((keyDefinition.State & KeyState.Logical) == KeyState.Logical)
				{
					this.logic.SendStickyKeyUp(ref otherKey);
				}
				else
				{
					this.logic.SendStickyKeyUp(ref keyDefinition);

					keyDefinition.State = KeyState.StickyUp;
					int index = (int) this.layout.ScanCodePosition[position, 1];
					Render(index, KeyState.Hover, true);
				}
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="drawingArea"></param>
		/// <param name="paintRectangle"></param>
		void Render(Graphics drawingArea, Rectangle paintRectangle)
		{
			// Need to know which text hint to use for the keyboard
			drawingArea.TextRenderingHint = TextHint;

			// Nothing is drawn before the first layout exists or while the keyboard is hidden.
			// Fonts are recomputed lazily here. canRefresh is cleared only after a paint.
			if ((this.layout != null) && (this.isVisible == true))
			{
				if (this.isFontDirty)
				{
					ForceFontRecomputation();
				}
				this.layout.Render(drawingArea, paintRectangle);
				this.canRefresh = false;
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="buttonIndex"></param>
		/// <param name="buttonState"></param>
		/// <param name="canSet">whether to set or clear buttonState</param>
		void Render(int buttonIndex, KeyState buttonState, bool canSet)
		{
			// -1 means no button. When set, the flags are added and the button becomes
			// previousIndex. When cleared, the flags are removed and previousIndex is reset. The
			// area is invalidated only while hover is on.
			if (buttonIndex == -1)
			{
				return;
			}
			RectangleF innerRectangle;

			KeyboardButton button = (KeyboardButton) this.buttons[buttonIndex];
			Key keyDefinition = (Key) button.Tag;

			if (canSet == true)
			{
				keyDefinition.State = keyDefinition.State | buttonState;
				this.previousIndex = buttonIndex;
				this.previousState = buttonState;
			}
			else
			{
				keyDefinition.State = keyDefinition.State & ~buttonState;
				this.previousIndex = -1;
				this.previousState = KeyState.Up;
			}

			innerRectangle = button.Path.GetBounds();
			if (this.isHoverOn)
			{
				this.logic.InvalidateRect(Rectangle.Ceiling(innerRectangle));
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="position"></param>
		void SetSize(Rectangle position)
		{
			this.keyboardPosition = position;
			// The layout must exist.
			this.layout.SetSize(this.keyboardPosition);
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="key"></param>
		/// <param name="eventType"></param>
		/// <returns>whether keyboard should redraw</returns>
		bool UpdateKeyState(ref Key key, EventType eventType)
		{
			bool canRefresh = false;
			Key keyDefinition = null;

			// Bug 91227: This is required for USB keyboards when we need to
			//            determine if an international key is pressed or not.
			if (key.ScanCode == 0 && key.VirtualKeyCode != 0)
			{
				key.ScanCode = KeyboardSystemInteraction.VKCodeToScancode((uint) key.VirtualKeyCode);
			}

			// Map the right shift scan code to the one used by the layout.
			if (key.ScanCode == 0x36)
			{
				key.ScanCode = 0xB6;
			}

			keyDefinition = KeyFromScanCode(key.ScanCode);
			if (keyDefinition != null)
			{
				KeyState oldState = keyDefinition.State;

				#region Sticky handling

				if ((keyDefinition.State & KeyState.Sticky) == KeyState.Sticky)
				{
					byte virtualKey = (byte) KeyboardSystemInteraction.ScancodeToVKCode((uint) keyDefinition.ScanCode);
					short state = KbcHook.KbcGetKeyState(virtualKey);

					// Hard sticky keys mirror the system state instead of the event type, using
					// the low bit of the returned key state. On the listed Japanese layouts, caps
					// lock is read from the full keyboard state byte, which must be exactly 1.
					bool isHardSticky = this.logic.IsStickyKeyHard(keyDefinition.ScanCode);
					if ((isHardSticky == true)
						&& (keyDefinition.ApplicationEvent != ApplicationEventType.Custom))
					{
						switch (this.languageID)
						{
							// Japanese keyboard layouts
							case 0x04110411:
							case 0xE0010411:
							case 0xE0200411:
							case 0xE0210411:
								{
									if (key.ScanCode == 0x3A)
									{
										byte[] keyboardState = new byte[256];
										KbcHook.KbcGetKeyboardState(keyboardState);

										bool isDown = (keyboardState[Win32Api.VK.CAPITAL] == 1);

										if (isDown == true)
										{
											keyDefinition.State = KeyState.StickyDown;
										}
										else
										{
											keyDefinition.State = KeyState.StickyUp;
										}
									}
									else
									{
										keyDefinition.State = ((state & 1) == 1) ? KeyState.StickyDown : KeyState.StickyUp;
									}
								}
								break;
							default:
								keyDefinition.State = (state & 1) == 1 ? KeyState.StickyDown : KeyState.StickyUp;
								break;
						}
					}
					else
					{
						// Bug #64653
						switch (eventType)
						{
							case EventType.KeyDown:
							case EventType.SysKeyDown:
								{
									keyDefinition.State = KeyState.StickyDown;
									break;
								}
							default:
								{
									keyDefinition.State = KeyState.StickyUp;
									break;
								}
						}

						if (this.logic.IsShiftKey(keyDefinition.ScanCode))
						{
							// Take the other shift key into account.
							UpdateOtherShiftKey(keyDefinition);
						}
					}

					if ((keyDefinition.State & KeyState.Up) == KeyState.Up)
					{
						// Don't remove this sticky key if it is hard one, as settings might
						// instruct for this key to be left down (Bug #79433).
						this.logic.RemoveStickyKey(keyDefinition, isHardSticky ? ReleaseKeyLevel.SoftSticky : ReleaseKeyLevel.HardSticky);
					}
				}
				else
				{
					// Bug #66990 : when pressing a non-sticky key,
					// release the soft sticky keys
					this.logic.ReleaseStickyKeys(ReleaseKeyLevel.SoftSticky, key.ScanCode);
				}

				#endregion sticky handling

				// A repaint is requested only when the key's state actually changed.
				canRefresh = !(oldState == keyDefinition.State);
			}
			else if (key.VirtualKeyCode != 0)
			{
				// These virtual keys have no layout key. They still force a repaint. Any other
				// unmatched key does not.
				const Byte altGr = 240;
				const Byte capital = 20;
				const Byte kana = 21;
				const Byte imeconvert = 28;
				const Byte imeNonConvert = 29;
				const Byte altLPressed = 242;

				switch (key.VirtualKeyCode)
				{
					case capital:
					case kana:
					case altGr:
					case imeNonConvert:
					case altLPressed:
					case imeconvert:
						{
							canRefresh = true;
						}
						break;
				}
			}

			return canRefresh;
		}

		/// <summary>
		/// Updates the state of the other shift key to match the given one.
		/// </summary>
		/// <param name="keyDefinition"></param>
		/// <returns></returns>
		Key UpdateOtherShiftKey(Key keyDefinition)
		{
			long otherScanCode = this.logic.OtherShiftKey(keyDefinition.ScanCode);
			Key otherKey = KeyFromScanCode(otherScanCode);
			// The partner shift key becomes StickyDown | Logical only when the given key is
			// exactly StickyDown. Otherwise it becomes StickyUp. The partner scan code must be
			// defined in layoutKeys.
			otherKey.State = keyDefinition.State == KeyState.StickyDown ? KeyState.StickyDown | KeyState.Logical : KeyState.StickyUp;

			return otherKey;
		}

		#region Implementation of IAccessible
		/// <summary>
		/// Get the keyboard's bounding rectangle.
		/// </summary>
		/// <value></value>
		public override Rectangle Bounds
		{
			get
			{
				// keyboardPosition is in client coordinates of Hwnd and is converted to screen
				// coordinates here.
				return Win32Api.Window.ToScreen(this.keyboardPosition, this.Hwnd);
			}
		}

		/// <summary>
		/// Doesn't do anything yet.
		/// </summary>
		/// <value></value>
		public override string DefaultAction
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the name that identifies the keyboard.
		/// </summary>
		/// <value></value>
		public override string Name
		{
			get
			{
				return "Soft Keyboard";
			}
		}

		/// <summary>
		/// Gets a reference to the keyboard's parent if one exists.
		/// In this case the owner form.
		/// </summary>
		/// <value></value>
		public override AccessibleObject Parent
		{
			get
			{
				return this.parent;
			}
		}

		/// <summary>
		/// Gets the keyboard's role.
		/// </summary>
		/// <value></value>
		public override AccessibleRole Role
		{
			get
			{
				return AccessibleRole.Grouping;
			}
		}

		/// <summary>
		/// Gets the current state of the keyboard.
		/// </summary>
		/// <value></value>
		public override AccessibleStates State
		{
			get
			{
				return AccessibleStates.Valid;
			}
		}

		/// <summary>
		/// Gets/Sets the current window handle.
		/// </summary>
		/// <value></value>
		public IntPtr Hwnd
		{
			get { return this.hwnd;  }
			set { this.hwnd = value; }
		}

		/// <summary>
		/// Performs the current default action. In this case nothing.
		/// </summary>
		public override void DoDefaultAction() {}

		/// <summary>
		/// Gets the indicated child object.
		/// </summary>
		/// <param name="index">the zero based index of the child.</param>
		/// <returns>the requested child object</returns>
		public override AccessibleObject GetChild(int index)
		{
			if (this.buttons.Count > index)
			{
				return this.buttons[index] as AccessibleObject;
			}

			return null;
		}

		/// <summary>
		/// Gets the number of child objects.
		/// </summary>
		/// <returns></returns>
		public override int GetChildCount()
		{
			return this.buttons.Count;
		}

		/// <summary>
		/// Gets the object at the indicated point.
		/// </summary>
		/// <param name="x">the screens abscissa of the point.</param>
		/// <param name="y">the screens ordinate of the point.</param>
		/// <returns>the object at the indicated screen point.</returns>
		public override AccessibleObject HitTest(
			int x,
			int y)
		{
			int index = -1;
			// HitTest gets screen coordinates, while GetPosition expects client ones.
			Win32Api.Point location = Win32Api.Window.ToClient(x, y, Hwnd);
			long scanCodePosition = GetPosition(location.x, location.y);
			if ((scanCodePosition < 0) || (scanCodePosition >= this.layout.ScanCodePosition.GetLength(0)))
			{
				return null;
			}
			if (this.layout.ScanCodePosition[scanCodePosition, 0] != 0)
			{
				index = (int) this.layout.ScanCodePosition[scanCodePosition, 1];
				return this.buttons[index] as AccessibleObject;
			}
			return null;
		}

		/// <summary>
		/// Provides navigation amongst the buttons within the keyboard using
		/// the keyboard. This will allow a button's action to be executed by
		/// only using the keyboard.
		/// </summary>
		/// <param name="direction"></param>
		/// <returns></returns>
		public override AccessibleObject Navigate(
			AccessibleNavigation direction)
		{
			AccessibleObject accessibleObject = null;
			switch (direction)
			{
				case AccessibleNavigation.FirstChild:
				case AccessibleNavigation.Down:
				{
					// FirstChild and Down both restart at the first button. Next and Previous are
					// left to the parent.
					navigateIndex = 0;
					accessibleObject = this.buttons[this.navigateIndex] as AccessibleObject;
					break;
				}
				case AccessibleNavigation.Right:
				case AccessibleNavigation.Next:
				{
					if (this.Parent != null)
					{
						accessibleObject = this.Parent.Navigate(AccessibleNavigation.Next);
					}
					break;
				}
				case AccessibleNavigation.LastChild:
				{
					navigateIndex = this.buttons.Count - 1;
					accessibleObject = this.buttons[this.navigateIndex] as AccessibleObject;
					break;
				}
				case AccessibleNavigation.Up:
				{
					if (this.Parent != null)
					{
						accessibleObject = this.Parent;
					}
					break;
				}
				case AccessibleNavigation.Left:
				case AccessibleNavigation.Previous:
				{
					if (this.Parent != null)
					{
						accessibleObject = this.Parent.Navigate(AccessibleNavigation.Previous);
					}
					break;
				}
			}

			return accessibleObject;
		}

		/// <summary>
		/// Establish one's self as the parent of this object.
		/// </summary>
		/// <param name="owner"></param>
		public void SetParent(AccessibleObject owner)
		{
			this.parent = owner;
		}

		#endregion
	}
}
