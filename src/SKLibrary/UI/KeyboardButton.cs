/*
 * Represents one key of the on-screen keyboard: it paints itself onto a Graphics surface and
 * presents itself to accessibility clients as a push button. GetResourceDetails must run first,
 * because it takes the Key out of Tag and loads the localized label, tooltip, icons and strings;
 * until then Draw returns at once. Setting Path caches the outline's points, and Draw uses them to
 * paint the up or down face from fill paths derived from that outline. After the face,
 * DisplayButton rebuilds the labels from the caller's key-state array, and a fitted font draws the
 * text and icon. The accessibility overrides report state and screen bounds, and navigate through
 * the owner's Buttons list by ButtonIndex.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using Tablet.SoftKeyboard.BusinessLogic;
using Tablet.SoftKeyboard.SystemInteraction;

namespace Tablet.SoftKeyboard.UI
{
	public partial class KeyboardButton : AccessibleObject
	{
		#region Private Members
		/// <summary>
		/// Primary text that is drawn and returned as the accessible Name; DisplayButton rebuilds
		/// it on every draw.
		/// </summary>
		private string displayLabel = "";
		/// <summary>
		/// DrawHoverFill acts only for values 1 to 10: 5 or more fills the whole key, and 1 to 4
		/// fills a partial band from GetHoverHighlightPath.
		/// </summary>
		private int hoverFillStep = 0;
		private int buttonIndex = 0;
		private bool isHoveringOn = false;
		private bool isScanHighlightOn = false;
		/// <summary>
		/// Null until GetResourceDetails casts Tag to a Key; Draw does nothing while it is null.
		/// </summary>
		private Key key = null;
		private string label = "";
		private KeyboardLayout layout = null;
		private GraphicsPath path = null;
		private Icon picture = null;
		private Icon inversePicture = null;
		/// <summary>
		/// Bitmap copy of picture that DrawIcon uses for colour remapping; it is disposed and
		/// replaced whenever a new icon is loaded.
		/// </summary>
		private Bitmap bitmapPicture = null;
		/// <summary>
		/// Grid cell indices, boxed ints equal to row * GridColumns + column, that
		/// GetButtonPositions reads.
		/// </summary>
		private ArrayList positions = null;
		private string shiftedLabel = "";
		private object tag = null;
		private string tooltip = "";

		// Cache
		private PointF[] cachePathPathPoints = null;
		/// <summary>
		/// Last path built by GetFillPath, together with the corner argument it was built for; it
		/// is reused only while the corner matches, and the Path setter disposes it.
		/// </summary>
		private GraphicsPath cacheFillPath = null;
		private int cacheFillPathCorner;

		/// <summary>
		/// Boxes into which DrawCharacters draws the primary and shifted text; DrawCharacters
		/// adjusts them in place.
		/// </summary>
		private RectangleF primaryRect = RectangleF.Empty;
		private RectangleF secondaryRect = RectangleF.Empty;
		/// <summary>
		/// Set by GetBestFitFont when there is no shifted label or the text does not fit even at
		/// the minimum size; DrawCharacters then draws only the primary label, centred.
		/// </summary>
		private bool drawOnlyCenteredKeyCap = false;

		/// <summary>
		/// Owner that is returned as the accessible Parent and that supplies Hwnd.
		/// </summary>
		protected KeyboardUserInterface parent = null;
		#endregion

		#region Constructor
		public KeyboardButton( KeyboardUserInterface owner )
		{
			this.parent = owner;
		}
		#endregion

		#region Public Properties
		public string DisplayLabel
		{
			get { return this.displayLabel; }
			set { this.displayLabel = value; }
		}

		public int HoverFillStep
		{
			get { return hoverFillStep; }
			set { hoverFillStep = value; }
		}

		public bool IsHoveringOn
		{
			get { return this.isHoveringOn; }
			set { this.isHoveringOn = value; }
		}

		public bool IsScanHighlightOn
		{
			get { return this.isScanHighlightOn; }
			set { this.isScanHighlightOn = value; }
		}

		public int ButtonIndex
		{
			get { return this.buttonIndex; }
			set { this.buttonIndex = value; }
		}

		public Icon InversePicture
		{
			get { return this.inversePicture; }
			set { this.inversePicture = value; }
		}

		public string Label
		{
			get { return this.label; }
			set { this.label = value; }
		}

		public KeyboardLayout Layout
		{
			get { return this.layout; }
			set { this.layout = value; }
		}

		public GraphicsPath Path
		{
			get { return this.path; }
			set
			{
				// A new outline invalidates both caches, and the old fill path is disposed because
				// it was derived from the old points; a null value leaves cachePathPathPoints
				// null.
				this.path = value;
				this.cachePathPathPoints = null;
				if( this.cacheFillPath != null )
				{
					this.cacheFillPath.Dispose();
				}
				this.cacheFillPath = null;
				if( value != null )
				{
					// Taken once so that Draw, GetFillPath and GetHoverHighlightPath index this
					// array instead of re-reading the path.
					this.cachePathPathPoints = this.path.PathPoints;
				}
			}
		}

		public Icon Picture
		{
			get { return this.picture; }
			set { this.picture = value; }
		}

		public ArrayList Positions
		{
			get { return this.positions; }
			set { this.positions = value; }
		}

		public string ShiftedLabel
		{
			get { return this.shiftedLabel; }
			set { this.shiftedLabel = value; }
		}

		public object Tag
		{
			get { return this.tag; }
			set { this.tag = value; }
		}

		public string Tooltip
		{
			get { return this.tooltip; }
			set { this.tooltip = value; }
		}
		#endregion


		/// <summary>
		/// keyState is indexed by virtual-key code and passed on to DisplayButton and GetLabel,
		/// which may change it briefly while building the shifted label.
		/// </summary>
		public void Draw( Graphics drawingArea, ref byte[] keyState )
		{
			if( key == null )
			{
				return;
			}

			GraphicsPath fillPath = null;
			
			
			try
			{
				KeyPalette keyPalette = KeyboardUserInterface.KeyboardSkin.Rest;
				bool paintButtonUp = false;

				#region Get the largest available rectangle from the key
				RectangleF largestRect = RectangleF.Empty;
				ArrayList buttonPositions = new ArrayList();

				// An outline with more than 12 points (more than the four 3-point corners
				// GetPointsToRemove works with) is treated as a multi-cell key, and the largest
				// rectangle over its double-height cells becomes the text area.
				if( cachePathPathPoints.Length > 12 )
				{
					buttonPositions = GetButtonPositions();
					fillPath = layout.GetLargestRectangle( buttonPositions );
					if( fillPath != null )
					{
						largestRect = fillPath.GetBounds();
					}

				}
				#endregion

				#region Determine key palette to use
				// Up without HoverPressed gives the raised face with the Scan, Hover or Rest
				// palette; Down or HoverPressed gives the sunken face with Scan, PressedHover
				// (hover but not HoverPressed) or Pressed. A state that matches neither keeps Rest
				// and still takes the sunken branch, because paintButtonUp stays false.
				if( ( key.State & KeyState.Up ) == KeyState.Up
					&& ( key.State & KeyState.HoverPressed ) != KeyState.HoverPressed )
				{
					if( isScanHighlightOn )
					{
						keyPalette = KeyboardUserInterface.KeyboardSkin.Scan;
					}
					else if( ( key.State & KeyState.Hover ) == KeyState.Hover )
					{
						keyPalette = KeyboardUserInterface.KeyboardSkin.Hover;
					}
					else
					{
						keyPalette = KeyboardUserInterface.KeyboardSkin.Rest;
					}
					paintButtonUp = true;
				}
				else if( ( key.State & KeyState.Down ) == KeyState.Down
					|| ( key.State & KeyState.HoverPressed ) == KeyState.HoverPressed )
				{
					if( isScanHighlightOn )
					{
						keyPalette = KeyboardUserInterface.KeyboardSkin.Scan;
					}
					else if( ( key.State & KeyState.Hover ) == KeyState.Hover
						&& ( key.State & KeyState.HoverPressed ) != KeyState.HoverPressed )
					{
						keyPalette = KeyboardUserInterface.KeyboardSkin.PressedHover;
					}
					else
					{
						keyPalette = KeyboardUserInterface.KeyboardSkin.Pressed;
					}
				}
				#endregion

				if( paintButtonUp )
				{
					DrawButtonUp( ref drawingArea, keyPalette );
				}
				else
				{
					DrawButtonDown( ref drawingArea, keyPalette );
				}

				// Falls back to the whole outline's bounds when no largest rectangle was found.
				if( largestRect.IsEmpty )
				{
					largestRect = path.GetBounds();
				}

				// Labels are recomputed on every draw, so lock and shift changes in keyState show
				// up immediately.
				DisplayButton( ref keyState );

				// Figure out our rectangles
				bool hasIcon
					= ( Picture != null && InversePicture != null );

				#region Semi-complex string drawing code
				RectangleF textRect = largestRect;
				if( displayLabel != "" )
				{
					if( hasIcon )
					{
						// With an icon, the text and the icon are stacked and the pair is centred
						// vertically. Example: a height of 40, text 14 and icon 16 give Y +=
						// (40-14-16)/2 = 5; the text takes 14 pixels, and the icon box starts 19
						// pixels down with a height of 16.
						float size = drawingArea.MeasureString( DisplayLabel, layout.KeyboardUI.GetMaximumFont( KeyFont.Single ), largestRect.Size, layout.Format ).Height;
						float iconHeight = Picture.Height;

						largestRect.Y += (largestRect.Height - size - iconHeight) / 2;
						largestRect.Height = size;

						textRect.Y = largestRect.Y + size;
						textRect.Height = iconHeight;

						largestRect.X = largestRect.X + 1;
					}

					// Char in key
					DrawCharacters( largestRect, keyPalette.TextBrush, drawingArea );
				}
				#endregion

				#region Semi-complex picture drawing code
				// When there is no label text, textRect is still the whole largest rectangle, and
				// GetDrawRectangle centres the icon inside it.
				if( hasIcon )
				{
					// Figure out where the icon goes
					Rectangle drawRect = GetDrawRectangle( textRect );
					// This will not work for any text
					DrawIcon( drawingArea, drawRect, ((SolidBrush)keyPalette.TextBrush).Color );
				}
				#endregion
			}
			finally
			{
				if( fillPath != null )
				{
					// Only the rectangle path from GetLargestRectangle is owned here; the cached
					// fill paths belong to GetFillPath.
					fillPath.Dispose();
				}
			}

		}

		public void Draw( Graphics drawingArea, ref byte[] keyState, GraphicsPath newPath )
		{
			// Setting Path first clears the cached fill paths, so the new outline is used.
			Path = newPath;
			Draw( drawingArea, ref keyState );
		}

		public void GetResourceDetails( ResourceManager keyResourceManager, CultureInfo theCulture )
		{
			// Tag must hold a Key; each non-empty resource name on it is resolved for theCulture.
			key = (Key)Tag;
			tooltip = "";

			if( key.CustomString != "" )
			{
				key.OutputString = keyResourceManager.GetString( key.CustomString, theCulture );
			}

			if( key.Tooltip != "" )
			{
				tooltip = keyResourceManager.GetString( key.Tooltip, theCulture );
			}

			if( key.Label != "" )
			{
				string labelString = key.Label;
				uint hkl = this.layout.KeyboardUI.LanguageID;
				long scanCode = key.ScanCode;
				// Existing special cases: the label of this scan code is dropped unless MapKanji
				// accepts the layout, and 0xB8 borrows the label of the key with scan code 0x38
				// when MapLeftAltGr accepts it.
				if( scanCode == 0x29 )
				{
					// special case for Kanji
					if( !MapKanji( hkl ) )
						labelString = "";
				}
				else if( scanCode == 0xB8 )
				{
					if( MapLeftAltGr( hkl ) )
					{
						labelString = this.layout.KeyboardUI.KeyFromScanCode( 0x38 ).Label;
					}
				}

				if( labelString != "" )
				{
					label = keyResourceManager.GetString( labelString, theCulture );
				}
			}

			if( key.Icon != "" )
			{
				// The old bitmap is disposed before it is replaced; the previous Icon itself is
				// not disposed here.
				if( bitmapPicture != null )
				{
					bitmapPicture.Dispose();
				}

				this.picture = (Icon)keyResourceManager.GetObject( key.Icon, theCulture );

				if( this.picture != null )
				{
					bitmapPicture = this.picture.ToBitmap();
				}
			}

			if( key.InverseIcon != "" )
			{
				this.inversePicture = (Icon)keyResourceManager.GetObject( key.InverseIcon, theCulture );
			}

			// Runs after the label is resolved, so a key with no tooltip name reports its label
			// instead.
			if( tooltip == "" && label != "" )
			{
				tooltip = label;
			}

			if( key.PrePendId != "" )
			{
				// DisplayButton puts this text in front of generated labels.
				key.PrePend = keyResourceManager.GetString( key.PrePendId, theCulture );
			}
		}

		private void DrawButtonUp( ref System.Drawing.Graphics drawingArea,  KeyPalette keyPalette )
		{
			// Always use the outside rounding (corner 3)
			GraphicsPath fillPath = null;
			Region borderRegion = null;
			Region fillRegion = null;

			try
			{
				// We use the standard path when HighContrast is on
				if( KeyboardUserInterface.IsHighContrastOn )
				{
					fillPath = GetFillPath( -1 );
				}
				else
				{
					// Border and fill are painted in that order, so the border colour stays
					// visible only where the corner-trimmed fill path does not reach; high
					// contrast keeps one point per corner instead of rounding.
					fillPath = GetFillPath( 3 );
				}
				borderRegion = new Region( path );
				fillRegion = new Region( fillPath );

				drawingArea.FillRegion( keyPalette.BorderBrush, borderRegion );
				drawingArea.FillRegion( keyPalette.FillBrush, fillRegion );

				// Draw Hover step
				DrawHoverFill( drawingArea, borderRegion, fillRegion );
			}
			finally
			{
				// fillPath is not disposed because it is the cached path that GetFillPath owns.
				if( borderRegion != null )
				{
					borderRegion.Dispose();
				}
				if( fillRegion != null )
				{
					fillRegion.Dispose();
				}
			}
		}

		private void DrawButtonDown( ref System.Drawing.Graphics drawingArea, KeyPalette keyPalette )
		{
			// Three layers are painted: the whole outline in the border colour, the corner-1 fill
			// path in the highlight colour, and a copy of that path nudged one pixel right and
			// down in the fill colour, leaving a thin highlight edge.
			GraphicsPath fillPath = null;
			GraphicsPath originalFillPath = null;
			Region borderRegion = null;
			Region fillRegion = null;
			Region highlightRegion = null;


			PointF[] pathPoints = null;
			PointF[] newPathPoints = null;
			int pointsLength = 0;
			bool disposeFillPath = false;

			try
			{
				if( KeyboardUserInterface.IsHighContrastOn )
				{
					originalFillPath = GetFillPath( -1 );
					fillPath = originalFillPath;
				}
				else
				{
					// Always use the inside corner
					originalFillPath = GetFillPath( 1 );
					
					// Hide corner 1, and drop the rest of the fill points
					// down and to the right by one pixel.
					newPathPoints = originalFillPath.PathPoints;
					// Both names refer to the same array returned by PathPoints, so the edits
					// happen in place. Point 0 moves by (+1, +1), point 1 moves by +1 in Y, the
					// last point moves by +1 in X, and the other points stay put; for example
					// (10,10) becomes (11,11).
					pathPoints = newPathPoints;
					pointsLength = pathPoints.Length;
					for( int x = 0; x < pointsLength; x++ )
					{
						if( x == 0 )
						{
							pathPoints[x].X = newPathPoints[x].X + 1;
							pathPoints[x].Y = newPathPoints[x].Y + 1;
						}
						else if( x == 1 )
						{
							pathPoints[x].X = newPathPoints[x].X;
							pathPoints[x].Y = newPathPoints[x].Y + 1;
						}
						else if( x == ( pointsLength - 1 ) )
						{
							pathPoints[x].X = newPathPoints[x].X + 1;
							pathPoints[x].Y = newPathPoints[x].Y;
						}
					}
					fillPath = new GraphicsPath( pathPoints, originalFillPath.PathTypes );
					// Only the newly built path is owned here; in high contrast fillPath is the
					// cached path and must stay alive.
					disposeFillPath = true;
				}
				borderRegion = new Region( path );
				highlightRegion = new Region( originalFillPath );
				fillRegion = new Region( fillPath );
				

				drawingArea.FillRegion( keyPalette.BorderBrush, borderRegion );
				drawingArea.FillRegion( keyPalette.HighlightBrush, highlightRegion );
				drawingArea.FillRegion( keyPalette.FillBrush, fillRegion );

				// Draw Hover step
				DrawHoverFill( drawingArea, borderRegion, fillRegion );
			}
			finally
			{
				if( fillPath != null )
				{
					if( disposeFillPath )
					{
						fillPath.Dispose();
					}
				}
				if( borderRegion != null )
				{
					borderRegion.Dispose();
				}
				if( fillRegion != null )
				{
					fillRegion.Dispose();
				}
				if( highlightRegion != null )
				{
					highlightRegion.Dispose();
				}
			}
		}

		private void DrawHoverFill( Graphics drawingArea, Region borderRegion, Region fillRegion )
		{
			// Hover fill is skipped while scan highlighting is on, so the two effects never stack.
			if( isScanHighlightOn == false && isHoveringOn == true
				&& hoverFillStep > 0
				&& hoverFillStep <= 10 )
			{
				if( hoverFillStep >= 5 )
				{
					// Fill the whole thing
					drawingArea.FillRegion(
						KeyboardUserInterface.KeyboardSkin.Scan.BorderBrush,
						borderRegion );
					drawingArea.FillRegion(
						KeyboardUserInterface.KeyboardSkin.Scan.FillBrush,
						fillRegion );
				}
				else
				{
					// Fill partial
					GraphicsPath hoverFillPath = GetHoverHighlightPath();
					Region region = new Region( hoverFillPath );
					drawingArea.FillRegion(
						KeyboardUserInterface.KeyboardSkin.Scan.FillBrush,
						region );
					// The partial path and its region are built fresh on each call and disposed
					// right after the fill.
					region.Dispose();
					hoverFillPath.Dispose();
				}
			}
		}

		private bool MapKanji(uint languageID)
		{
			// Returns true only for the listed layout identifiers, and then only when the system
			// keyboard type is not USInternational.
			switch(languageID)
			{
				case 0x00000411:
				case 0x04110411:
				case 0xE0010411:
				case 0xE0200411:
				case 0xE0210411:
					// japanese kanji key
					KeyboardType type = KeyboardSystemInteraction.GetKeyboardType(languageID);
					if( type != KeyboardType.USInternational )
					{
						return true;
					}
					break;
			}	
			return false;
		}
		
		private bool MapLeftAltGr(uint languageID)
		{
			switch(languageID)
			{
				case 0x00000401:
				case 0x00000402:
				case 0x00000404:
				case 0x0000040D:
				case 0x00000419:
				case 0x0000041E:
				case 0x00000420:
				case 0x00000423:
				case 0x0000042B:
				case 0x0000042C:
				case 0x00000450:
				case 0x00000804:
				case 0x0000082C:
				case 0x00000843:
				case 0x00010419:
				case 0x0001041E:
				case 0x0001042B:
				case 0x0002041E:
				case 0x0003041E:
				case 0x04010401:
				case 0x04040404:
				case 0x04090409:
				case 0x04110411:
				case 0x04190419:
				case 0x041E041E:
				case 0x04200420:
				case 0x04500450:
				case 0x08040804:
				case 0xE0010404:
				case 0xE0010411:
				case 0xE0010804:
				case 0xE0020404:
				case 0xE0020804:
				case 0xE0030404:
				case 0xE0030804:
				case 0xE0040404:
				case 0xE0040804:
				case 0xE0050404:
				case 0xE0050804:
				case 0xE0060404:
				case 0xE0070404:
				case 0xE0080404:
				case 0xE0090404:
				case 0xE00E0804:
				case 0xE01F0404:
				case 0xE0200411:
				case 0xE0210411:
					return true;
			}
			// The high 16 bits are checked when there is no exact match. Example: 0x04190409 is
			// not in the first list, but shifted right by 16 it gives 0x0419, which is in the
			// second list, so the result is true.
			switch( languageID >> 16 )
			{
				case 0x0401:
				case 0x0402:
				case 0x0404:
				case 0x0411:
				case 0x0419:
				case 0x041E:
				case 0x0420:
				case 0x0423:
				case 0x042B:
				case 0x042C:
				case 0x0450:
				case 0x0804:
				case 0x082C:
				case 0x0843:
				case 0xF008:
				case 0xF00B:
				case 0xF025:
					return true;
			}	
			return false;
			
		}

		public void DisplayButton( ref byte[] keyState )
		{
			// Requires key to be set; a keyState entry of 1 for NUMLOCK or CAPITAL counts as
			// toggled on, and bit 0x80 of SHIFT counts as held.
			bool displayNumLock = false;
			// This local shadows the field and is copied into it at the end.
			string shiftedLabel = "";
			displayLabel = "";

			#region Decide wether to show NUM-lock or regular keys
			displayNumLock = ( key.NumLock > 0 && keyState[ (int)KeyboardVirtualKeys.VK_NUMLOCK ] == 1 );
			#endregion

			if( !displayNumLock && label != "" )
			{
				displayLabel = label;
			}

			// A resource label is kept as is when the owner cannot refresh.
			if( displayLabel != "" && !layout.KeyboardUI.CanRefresh )
			{
				return;
			}

			// && binds tighter than ||, so generation runs when there is neither label nor
			// picture, or whenever the num-lock label applies.
			if( displayLabel == "" && picture == null || displayNumLock )
			{
				if( key.GeographyCode != 0 )
				{
					displayLabel = KeyboardSystemInteraction.GetGeographicString(
						key.GeographyCode,
						layout.KeyboardUI.LanguageID );
					// The system string for the geography code also becomes the text the key
					// sends.
					key.OutputString = displayLabel;
				}
				else if( key.NumLock > 0 )
				{
					// NumLock holds a virtual-key code here, so GetLabel is told it is not a scan
					// code.
					displayLabel = GetLabel( key.NumLock, ref keyState, false, false, false );
				}
				else
				{
					displayLabel = GetLabel( key.ScanCode, ref keyState, true, false, false );

					if( layout.KeyboardUI.IsFunctionKeyPressed
						&& key.ScanCode >= 0x02 && key.ScanCode <= 0x0D )
					{
						// Maps scan codes 0x02 to 0x0D onto F1 to F12: 0x02 gives "F1" and 0x0D
						// (13) gives "F12".
						string fKey = "F" + (key.ScanCode - 1).ToString();

						displayLabel = layout.KeyboardUI.KeyResourceManager.GetString(
							fKey, layout.KeyboardUI.KeyCulture );
					}
					else if( (keyState[(int)KeyboardVirtualKeys.VK_SHIFT] & 0x80) == 0
						&& !SystemCustomLayout( layout.KeyboardUI.LanguageID ) )
					{
						// The shift bit is set in the caller's array only for this lookup and then
						// cleared, which returns it to its earlier unset value.
						keyState[(int)KeyboardVirtualKeys.VK_SHIFT] |= 0x80;
						shiftedLabel = GetLabel( key.ScanCode, ref keyState, true, true, false );
						keyState[(int)KeyboardVirtualKeys.VK_SHIFT] = (byte)( keyState[(int)KeyboardVirtualKeys.VK_SHIFT] & ~0x80 );
					}
					else if(( SystemCustomLayout( layout.KeyboardUI.LanguageID ) ))
					{
						bool fakeShift = false;
						bool fakeCaps  = false;
						// The four branches reduce to this: fakeCaps when VK_CAPITAL is 1,
						// otherwise fakeShift. These layouts get the shifted form through those
						// flags instead of through changes to keyState.
						if( ((keyState[(int)KeyboardVirtualKeys.VK_SHIFT] & 0x80) == 0 )
							&& keyState[(int)KeyboardVirtualKeys.VK_CAPITAL] != 1 )
						{
							// none
							fakeShift = true;
						}
						else if(
							(keyState[(int)KeyboardVirtualKeys.VK_SHIFT] & 0x80) != 0
							&& keyState[(int)KeyboardVirtualKeys.VK_CAPITAL] != 1 )
						{
							// left, right or both
							fakeShift = true;
						}
						else if(
							(keyState[(int)KeyboardVirtualKeys.VK_SHIFT] & 0x80) == 0
							&& keyState[(int)KeyboardVirtualKeys.VK_CAPITAL] == 1 )
						{
							// caps lock
							fakeCaps = true;
						}
						else if(
							(keyState[(int)KeyboardVirtualKeys.VK_SHIFT] & 0x80) != 0
							&& keyState[(int)KeyboardVirtualKeys.VK_CAPITAL] == 1 )
						{
							// Caps lock
							fakeCaps = true;
						}
						shiftedLabel = GetLabel( key.ScanCode, ref keyState, true, fakeShift, fakeCaps );
						
					}
					
					// If the shifted is the same as the unshifted, don't show it
					switch(layout.KeyboardUI.LanguageID)
					{
						case 0xE0010404:
						case 0xE0020404:
						case 0xE0030404:
							if(displayLabel == shiftedLabel)
							{
								shiftedLabel = "";
							}
							break;
						default:
							if(displayLabel.ToLower() == shiftedLabel.ToLower())
							{
								shiftedLabel = "";
							}
							break;
					}
				}

				// The prefix is added after the comparison, so it never affects whether the
				// shifted label is hidden.
				if( key.PrePend != "" )
				{
					displayLabel = key.PrePend + displayLabel;
				}

				this.shiftedLabel = shiftedLabel;
									

			}
		}

		protected bool SystemCustomLayout( uint hkl )
		{
			switch(hkl)
			{
				case 0x00000411:
				case 0x00000412:
				case 0x04040404:
				case 0x04110411:
				case 0x04120412:
				case 0xE0010404:
				case 0xE0010411:
				case 0xE0010412:
				case 0xE0020404:
				case 0xE0030404:
				case 0xE0040804:
				case 0xE0080404:
				case 0xE0090404:
				case 0xE0200411:
				case 0xE0200412:
				case 0xE0210411:
					return true;
				default:
					return false;
			}
		}

		private Font DrawCharacters( RectangleF keyFaceRectangle, Brush brush, Graphics graphics )
		{
			// Text is centred horizontally and bottom-aligned, and it is not clipped to the box.
			StringFormat antialiasedFormat = new StringFormat();
			antialiasedFormat.FormatFlags = StringFormatFlags.LineLimit
				| StringFormatFlags.NoClip;
			antialiasedFormat.Alignment = StringAlignment.Center;
			antialiasedFormat.LineAlignment = StringAlignment.Far;

			Font keyFont = GetBestFitFont( keyFaceRectangle, graphics );
			// labelFont is a separate instance, so disposing it after drawing leaves keyFont
			// intact; GetBestFitFont also hands keyFont to SetMaximumFont.
			Font labelFont = new Font( keyFont.FontFamily, keyFont.Size );
			
			if( drawOnlyCenteredKeyCap )
			{
				// Centres primaryRect in the key face, offsets it by one pixel and truncates it to
				// whole pixels; the width grows by 2 when label (not displayLabel) is longer than
				// one character.
				primaryRect.X = (int)(keyFaceRectangle.X + ( keyFaceRectangle.Width / 2f ) - ( primaryRect.Width / 2f ) + 1);
				primaryRect.Y = (int)(keyFaceRectangle.Y + ( keyFaceRectangle.Height / 2f ) - ( primaryRect.Height / 2f ) + 1);
				if( label.Length > 1 )
				{
					primaryRect.Width += 2;
				}

				graphics.DrawString(
					displayLabel,
					labelFont,
					brush,
					FloatToInt( primaryRect ),
					antialiasedFormat );
			}
			else
			{
				// Move the primary up and the secondary down away from each other until there
				// are 2 pixles of space between them or until the move would put them too far away
				// from the center
				if( ( primaryRect.Y - secondaryRect.Bottom ) > 2 )
				{
					// The shifted box sits above the primary one. When the gap is more than 2,
					// each box moves half the gap towards the other. Example: a secondary bottom
					// of 10 and a primary Y of 16 give a distance of 6, so the secondary moves
					// down 3 and the primary moves up 3, and both meet at 13.
					float distanceToMove = primaryRect.Y - secondaryRect.Bottom;
					if( distanceToMove > 0 )
					{
						secondaryRect.Y += distanceToMove / 2;
						primaryRect.Y -= distanceToMove / 2;
					}
				}
				// Draw Primary label
				graphics.DrawString(
					displayLabel,
					labelFont,
					brush,
					FloatToInt( primaryRect ),
					antialiasedFormat );
				

				// Draw Secondary label
				graphics.DrawString(
					shiftedLabel,
					labelFont,
					brush,
					FloatToInt( secondaryRect ),
					antialiasedFormat );
			}
			labelFont.Dispose();
			antialiasedFormat.Dispose();

			return keyFont;
		}

		public Font GetBestFitFont( RectangleF keyFaceRectangle, Graphics graphics )
		{
			// The size class comes from the label lengths: Single for one character without a
			// shifted label, Dual for one character with one, and Multi for anything longer. An
			// empty displayLabel stays Unknown.
			KeyFont fontSizeChecked = KeyFont.Unknown;
			if( DisplayLabel.Length == 1 && ( ShiftedLabel == null || ShiftedLabel  == "" ) )
			{
				fontSizeChecked = KeyFont.Single;
			}
			else if( DisplayLabel.Length == 1 && ( ShiftedLabel != null && ShiftedLabel != "" ) )
			{
				fontSizeChecked = KeyFont.Dual;
			}
			else if( DisplayLabel.Length > 1 )
			{
				fontSizeChecked = KeyFont.Multi;
			}

				
			Font maximumFont = layout.KeyboardUI.GetMaximumFont( fontSizeChecked );
			Font keyFont = maximumFont;

			drawOnlyCenteredKeyCap = ( ShiftedLabel == null || ShiftedLabel == "" );

			bool canDraw = MeasureString( graphics, keyFont, keyFaceRectangle );
			// Shrinks 1 point at a time from the owner's maximum for this class, disposing each
			// intermediate font but never the shared maximum. Example: a maximum of 14 that fits
			// at 12 builds 13 (disposed) and then 12.
			while( !canDraw && keyFont.Size > KeyboardUserInterface.KeyboardSkin.MinimumFontSize )
			{
				if( keyFont != maximumFont )
				{
					keyFont.Dispose();
				}
				keyFont = new Font( keyFont.FontFamily, keyFont.Size - 1 );
				canDraw = MeasureString( graphics, keyFont, keyFaceRectangle );
			}

			if( !canDraw )
			{
				drawOnlyCenteredKeyCap = true;
			}

			// The fitted size is stored as the new maximum for its class, so later keys of the
			// same class start no larger than this one.
			layout.KeyboardUI.SetMaximumFont( fontSizeChecked, keyFont );

			return keyFont;
		}

		private Rectangle FloatToInt( RectangleF floatRect )
		{
			// FloatToInt
			Rectangle intRect = new Rectangle();
			// Rounds inwards: the left and top edges round up, the right and bottom edges round
			// down. Example: X 2.3 with width 10 gives X 3 and width 12 - 3 = 9.
			intRect.X = (int)Math.Ceiling( floatRect.X );
			intRect.Y = (int)Math.Ceiling( floatRect.Y );
			intRect.Width = (int)Math.Floor( floatRect.Right ) - (int)Math.Ceiling( floatRect.X );
			intRect.Height = (int)Math.Floor( floatRect.Bottom ) - (int)Math.Ceiling( floatRect.Y );

			return intRect;
		}

		private void DrawIcon( Graphics graphics, Rectangle rect, Color textColor )
		{
			// Black text uses the icon as is and white text uses the inverse icon; any other
			// colour is produced by remapping black pixels of bitmapPicture to that colour.
			if( textColor.ToArgb() == Color.Black.ToArgb() )
			{
				// No change
				graphics.DrawIcon( Picture, rect );
			}
			else if( textColor.ToArgb() == Color.White.ToArgb() )
			{
				graphics.DrawIcon( InversePicture, rect );
			}
			else
			{
				ColorMap[] map = new ColorMap[1];
				map[0] = new ColorMap();
				map[0].OldColor = Color.Black;
				map[0].NewColor = textColor;
				ImageAttributes imageAttributes = new ImageAttributes();
				imageAttributes.SetRemapTable(map);
				
				graphics.DrawImage( bitmapPicture, rect, 0, 0, bitmapPicture.Width, bitmapPicture.Height, GraphicsUnit.Pixel, imageAttributes);
				imageAttributes.Dispose();
			}
		}

		private ArrayList GetButtonPositions()
		{
			int keyRow = 0;
			int keyCol = 0;
			int currentKey = -1;
			int secondKey = -1;
			ArrayList keyPositions = new ArrayList();
			for( int x = 0; x < positions.Count; x++ )
			{
				// Row and column come from the cell index. Example: with 15 columns, cell 20 is
				// row 1, column 5, and the cell below it is 2 * 15 + 5 = 35.
				currentKey = (int)positions[x];
				keyRow = currentKey / layout.GridColumns;
				keyCol = currentKey % layout.GridColumns;

				// Find any 2 key high buttons for drawing
				secondKey = -1;
				if( keyRow < layout.GridRows )
				{
					secondKey = ( keyRow + 1 ) * layout.GridColumns + keyCol;
					// Only cells that have a partner directly below are collected, each once, so a
					// key one row high yields an empty list.
					if( positions.Contains( secondKey ) )
					{
						if( !keyPositions.Contains( currentKey ) )
						{
							keyPositions.Add( currentKey );
						}
						if( !keyPositions.Contains( secondKey ) )
						{
							keyPositions.Add( secondKey );
						}
					}
				}
			}
			return keyPositions;
		}

		private Rectangle GetDrawRectangle( RectangleF paintRectangle )
		{
			Rectangle drawRect = Rectangle.Ceiling( paintRectangle );
			// A box larger than 16 pixels shrinks to a centred 16 by 16. Example: a width of 40
			// moves X by 20 - 8 = 12 and sets the width to 16. The width test uses the rounded-up
			// box and the height test uses the float one.
			if( drawRect.Width > 16 )
			{
				drawRect.X += drawRect.Width / 2 - 8;
				drawRect.Width = 16;
			}
			if( paintRectangle.Height > 16 )
			{
				drawRect.Y += drawRect.Height / 2 - 8;
				drawRect.Height = 16;
			}
			return drawRect;
		}

		private string GetLabel( long inputCode, ref byte[] keyState, bool isScanCode, bool isFakeShift, bool isFakeCaps )
		
		{
			UInt16 scanCode = 0;
			UInt16 virtualKeyCode;
			string retString = new string(' ', 4);
			int indexOfNull = 0;
			// For a virtual-key input scanCode stays 0, and that 0 is what the conversion
			// receives.
			if( isScanCode )
			{
				scanCode = (UInt16)inputCode;
				virtualKeyCode = KeyboardSystemInteraction.ScancodeToVKCode( scanCode ); 
			}
			else
			{
				virtualKeyCode = (UInt16)inputCode;
			}

			// The four-character buffer is filled by the conversion, which returns the index where
			// the text ends, or -1 for a dead key.
			indexOfNull =
				KeyboardBusinessLogic.KbcToUnicodeEx( virtualKeyCode,
				scanCode, keyState,
				ref retString, retString.Length,
				0,
				layout.KeyboardUI.LanguageID,
				isFakeShift,
				isFakeCaps );
				
			if(indexOfNull == -1)
			{	//DEAD KEY - go through it again and don't apply accent
				// On a dead key the same translation runs again through ToUnicodeEx with the same
				// key state, and retString is returned untrimmed.
				StringBuilder	deadStr = new StringBuilder("    ",4);
				Win32Api.Keyboard.ToUnicodeEx(
					virtualKeyCode,
					scanCode,
					keyState, 
					deadStr, 
					deadStr.Capacity, 
					0,
					layout.KeyboardUI.LanguageID);
			}
			else
			{	//Remove characters that are not needed as a result of doing a preview
				// Cuts the buffer at the returned index; for example, index 1 turns "a   " into
				// "a".
				retString = retString.Remove(indexOfNull, retString.Length - indexOfNull);
			}
			
			return retString;
		}

		private GraphicsPath GetFillPath( int corner )
		{
			// Only one path is cached. DrawButtonUp asks for corner 3 and DrawButtonDown for
			// corner 1, so a change between up and down rebuilds it. Callers must not dispose the
			// returned path.
			if( cacheFillPath != null && cacheFillPathCorner == corner )
			{
				return cacheFillPath;
			}

			#region Generate path
			int pointCount = cachePathPathPoints.Length;
			PointF[] makeFillPoints = null;
			GraphicsPath makeFillPath;

			ArrayList pointsToRemove = GetPointsToRemove( corner, pointCount );
			// The new array keeps every index not listed for removal, in the original order.
			makeFillPoints = new PointF[ pointCount - pointsToRemove.Count ];

			int copyTo = 0;
			for( int point = 0; point < pointCount; point++ )
			{
				if( !pointsToRemove.Contains( point ) )
				{
					makeFillPoints[copyTo] = cachePathPathPoints[point];
					copyTo++;
				}
			}
			makeFillPath = layout.CreatePath( makeFillPoints );
			#endregion

			if( cacheFillPath != null )
			{
				cacheFillPath.Dispose();
			}
			cacheFillPath = makeFillPath;
			cacheFillPathCorner = corner;
			return makeFillPath;
		}

		/// <summary>
		/// Finds path points adjasent to the <paramref name="corner"/> and in the opposite direction.
		/// -1 == all; 0 = outside start specified my totalPoints; otherwise corner
		/// </summary>
		private ArrayList GetPointsToRemove( int corner, int totalPoints )
		{
			int direction = 1; // swap to -1 when other side of corner
			int index = 0;
			ArrayList PointsToRemove = new ArrayList();
			int cornerPoint = 0;
			// Corner -1 keeps only indices 1, 4, 7, ... (x*3-2), one per three-point group. A
			// 12-point outline keeps 1, 4, 7 and 10 and removes the other 8.
			if( corner == -1 )
			{
				#region Include all keys
				// Add start and end
				for( int x = 0; x < totalPoints; x++ )
				{
					PointsToRemove.Add( x );
				}
				// remove four corners
				for( int x = 1; x <= totalPoints / 3; x++ )
				{
					PointsToRemove.Remove( x * 3 - 2 );
				}
				#endregion
			}
			else
			{
				// Collects three indices before the corner point and then three after it, wrapping
				// around the array. Example: corner 1 on 12 points gives point 1, removes 0, 11,
				// 10 and then 2, 3, 4, and leaves 1 and 5 to 9.
				cornerPoint = corner * 3 - 2;
				while( PointsToRemove.Count < 6 )
				{
					for( int x = 1; x < 4; x++ )
					{
						index = cornerPoint - direction * x;
						if( index < 0 )
						{
							index = totalPoints + index;
						}
						else if( index > totalPoints - 1 )
						{
							index -= totalPoints;
						}

						PointsToRemove.Add( index );
					}
					direction *= -1;
				}
			}

			return PointsToRemove;
		}

		private GraphicsPath GetHoverHighlightPath()
		{
			int x = 0;
			GraphicsPath fillPath = null;
			PointF[] pathPoints = null;

			RectangleF bounds = path.GetBounds();
			// The band top drops with a smaller step: with a height of 50, step 1 gives a margin
			// of 40 and step 4 gives 10, so the filled area grows as the step rises.
			float stepMargin = bounds.Height / 5 * ( 5 - hoverFillStep );
			PointF start = cachePathPathPoints[0];
			ArrayList newPathPoints = new ArrayList();
			foreach( PointF point in cachePathPathPoints )
			{
				newPathPoints.Add( point );
			}

			// remove the first
			for( x = 0; x < 6; x++ )
			{
				newPathPoints.RemoveAt( 0 );
			}

			// Remove last
			if( cachePathPathPoints.Length > 12 )
			{
				// The trailing six points are also dropped when the margin is greater than the Y
				// of point 14; that point exists only for outlines with more than 12 points.
				if( stepMargin > cachePathPathPoints[14].Y )
				{
					for( x = 0; x < 6; x++ )
					{
						newPathPoints.RemoveAt( newPathPoints.Count - 1 );
					}
				}
			}

			// Change y of first and last
			PointF lastPoint = (PointF)newPathPoints[0];
			PointF newFirstPoint = (PointF)newPathPoints[newPathPoints.Count - 1];
			// Two points at the band's top edge are placed in front, one under the last remaining
			// point and one under the first, so the closed path runs horizontally across at
			// start.Y + stepMargin. The caller disposes the returned path.
			newPathPoints.Insert(0, new PointF( lastPoint.X, stepMargin + start.Y ) );
			
			newPathPoints.Insert(0, new PointF( newFirstPoint.X, stepMargin + start.Y ) );

			// copy new path
			pathPoints = new PointF[ newPathPoints.Count ];
			for( x = 0; x < newPathPoints.Count; x++ )
			{
				pathPoints[x] = (PointF)newPathPoints[x];
			}
			fillPath = layout.CreatePath( pathPoints );

			return fillPath;
		}
		#region AccessibleObject
		public override Rectangle Bounds
		{
			get
			{
				// Outline bounds are rounded up and converted to screen coordinates through the
				// owner's window handle.
				RectangleF bRect = path.GetBounds();
				return Win32Api.Window.ToScreen(
					Rectangle.Ceiling( bRect ),
					Hwnd );
			}
		}

		public override string	DefaultAction
		{
			get
			{
				return "Press";
			}
		}

		public override string	Name
		{
			get
			{
				// A blank or single-space label falls back to the tooltip.
				if( displayLabel != " " && displayLabel != "" )
				{
					return displayLabel;
				}
				return tooltip;
			}
		}

		public override AccessibleObject	Parent
		{
			get
			{
				return this.parent;
			}
		}

		public override AccessibleRole	Role
		{
			get
			{
				return AccessibleRole.PushButton;
			}
		}

		public override AccessibleStates	State 
		{
			get
			{
				Key k = (Key)tag;
				// Hover is checked first, so a key that is both hovered and down reports
				// HotTracked.
				if( (k.State & KeyState.Hover) == KeyState.Hover)
				{
					return AccessibleStates.HotTracked;
				}
				else if( (k.State & KeyState.Down) == KeyState.Down )
				{
					return AccessibleStates.Pressed;
				}
				return AccessibleStates.Valid;
			}
		}

		public IntPtr Hwnd
		{
			get
			{
				return parent.Hwnd;
			}
			set
			{
				// Writes the owner's handle, which Bounds of this button then uses.
				parent.Hwnd = value;
			}
		}


		public override void DoDefaultAction()
		{
			Key k = (Key)tag;
			// Sends the key through the keyboard logic with the current language, the same as a
			// press.
			layout.KeyboardUI.Logic.SendKey( k, layout.KeyboardUI.LanguageID);
		}

		public override AccessibleObject GetChild(int index)
		{
			// Index 0 returns the button itself, even though GetChildCount reports 0.
			return index == 0 ? this : null;
		}

		public override int	GetChildCount()
		{
			return 0;
		}
		
		public override AccessibleObject HitTest(int x, int y)
		{
			// x and y are screen coordinates, matching Bounds.
			Rectangle screenRect = Bounds;
			if( screenRect.Contains( new Point( x, y ) ) )
			{
				return this;
			}
			else
			{
				return null;
			}
		}


		public override AccessibleObject Navigate(AccessibleNavigation direction)
		{
			AccessibleObject retObj = null;
			int nextButton = 0;
			switch( direction )
			{
				case AccessibleNavigation.Down:
					// Down goes to the first button of the owner; Left/Right and Previous/Next
					// step by ButtonIndex through Buttons, so ButtonIndex must match the button's
					// position in that list. Up returns the parent, and the child directions
					// return null.
					retObj = (AccessibleObject)layout.KeyboardUI.Buttons[0];
					break;
				case AccessibleNavigation.Right:
				case AccessibleNavigation.Next:
					nextButton = buttonIndex + 1;
					retObj = (AccessibleObject)layout.KeyboardUI.Buttons[nextButton];
					break;
				case AccessibleNavigation.Left:
				case AccessibleNavigation.Previous:
					nextButton = buttonIndex - 1;
					retObj = (AccessibleObject)layout.KeyboardUI.Buttons[nextButton];
					break;
				case AccessibleNavigation.Up:
					retObj = Parent;
					break;
				case AccessibleNavigation.FirstChild:
					break;
				case AccessibleNavigation.LastChild:
					break;
			}
			return retObj;
		}
		#endregion
	}
}
