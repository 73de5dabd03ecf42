/*
 * Runs the keyboard as a host program does, one test per feature, each inside a KeyboardHost whose
 * Dispose puts keys, toggles, layout, Fn state and environment variables back for the next test. A
 * test acts through messages posted to the form, clicks built from them, calls that go through the
 * hook, or direct calls. It then checks key states, labels, pixels of a rendered bitmap compared
 * against the current skin's brushes, and the host's Output text. Several tests call Render before
 * reading DisplayLabel, so the labels are read after a paint has run.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Tablet.SoftKeyboard.BusinessLogic;
using Tablet.SoftKeyboard.Kbc;
using Tablet.SoftKeyboard.SystemInteraction;
using Tablet.SoftKeyboard.UI;
using Win32Api;
using Xunit;
using Point = System.Drawing.Point;

namespace SKLibrary.Tests
{
	/// <summary>
	/// One test for each thing the keyboard does, run the way a host program runs it.
	/// </summary>
	public class KeyboardTests
	{
		static int ColorOf(Brush brush)
		{
			// Only solid brushes are expected; any other brush throws on the cast. ToArgb gives
			// the same int form as a bitmap pixel's ToArgb, so the two compare directly.
			return ((SolidBrush) brush).Color.ToArgb();
		}

		/// <summary>A point on the key face, left of its label.</summary>
		static Point FaceOf(KeyboardHost host, long scanCode)
		{
			Point center = host.Center(scanCode);
			// Eight pixels left of the centre avoids the label's text: a centre of (100, 50) gives
			// (92, 50).
			return new Point(center.X - 8, center.Y);
		}

		static int Distance(Color color, Brush brush)
		{
			Color other = ((SolidBrush) brush).Color;
			// Sum of channel differences, with alpha ignored: (10, 20, 30) against (12, 18, 30)
			// gives 2 + 2 + 0 = 4.
			return Math.Abs(color.R - other.R) + Math.Abs(color.G - other.G) + Math.Abs(color.B - other.B);
		}

		/// <summary>Whether text is drawn in the upper (shifted label) and lower (label) half of the key.</summary>
		static bool[] LabelsDrawn(Bitmap bitmap, KeyboardButton button)
		{
			KeyPalette rest = KeyboardUserInterface.KeyboardSkin.Rest;
			Rectangle bounds = Rectangle.Round(button.Path.GetBounds());
			bool[] drawn = new bool[2];
			for (int y = bounds.Top; y < bounds.Bottom; y++)
			{
				for (int x = bounds.Left; x < bounds.Right; x++)
				{
					Color color = bitmap.GetPixel(x, y);
					// A pixel counts as text when it is nearer the text brush than the fill brush.
					// The index is 2 * offset / height in integer division: for a height of 30,
					// offsets 0 to 14 give 0 (upper half) and 15 to 29 give 1, so it never reaches
					// 2.
					drawn[2 * (y - bounds.Top) / bounds.Height] |= Distance(color, rest.TextBrush) < Distance(color, rest.FillBrush);
				}
			}
			return drawn;
		}

		[Fact]
		public void ShowsEveryKeyWithItsLabels()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// The shipped layout has 107 keys, and each of them must lie wholly inside the
				// client area.
				Assert.Equal(107, host.Keyboard.Buttons.Count);
				foreach (KeyboardButton button in host.Keyboard.Buttons)
				{
					Assert.True(host.Form.ClientRectangle.Contains(Rectangle.Round(button.Path.GetBounds())));
				}

				Bitmap bitmap = host.Render();
				Point face = FaceOf(host, 0x1E);
				Assert.Equal("Esc", host.Button(0x01).DisplayLabel);
				Assert.Equal("1", host.Button(0x02).DisplayLabel);
				Assert.Equal("!", host.Button(0x02).ShiftedLabel);
				// The face of the "a" key (0x1E) is painted in the rest fill, and the point (40,
				// 5) is expected to show the background.
				Assert.Equal(ColorOf(KeyboardUserInterface.KeyboardSkin.Rest.FillBrush), bitmap.GetPixel(face.X, face.Y).ToArgb());
				Assert.Equal(ColorOf(KeyboardUserInterface.KeyboardSkin.Background), bitmap.GetPixel(40, 5).ToArgb());
				// Key "1" shows both its label and its shifted label.
				Assert.Equal(new bool[] { true, true }, LabelsDrawn(bitmap, host.Button(0x02)));
			}
		}

		[Fact]
		public void ClickingAKeyTypesIt()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// Click posts a mouse move, a button down and a button up at the key's centre.
				host.Click(0x1E);
				Assert.Equal("a", host.Output);
			}
		}

		[Fact]
		public void ShiftLatchesForOneKeyAndCapsLockToggles()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				host.Click(0x2A);
				host.Render();
				Assert.Equal(KeyState.StickyDown, host.Key(0x2A).State);
				// Latching one Shift also marks the other Shift key (0xB6) as down, flagged
				// Logical.
				Assert.Equal(KeyState.StickyDown | KeyState.Logical, host.Key(0xB6).State);
				Assert.Equal("A", host.Button(0x1E).DisplayLabel);

				// The next key types in upper case, and then both Shifts are let go.
				host.Click(0x1E);
				host.Render();
				Assert.Equal("A", host.Output);
				Assert.Equal(KeyState.StickyUp, host.Key(0x2A).State);
				Assert.Equal(KeyState.StickyUp, host.Key(0xB6).State);
				Assert.Equal("a", host.Button(0x1E).DisplayLabel);

				// Two clicks on Shift latch it and let it go, so Shift is not left held.
				host.Click(0x2A);
				host.Click(0x2A);
				Assert.False(KeyboardHost.IsDown(VK.LSHIFT));
				Assert.Equal(KeyState.StickyUp, host.Key(0x2A).State);

				// Caps Lock is held by its toggle bit, not by a held key, and a second click turns
				// the toggle off.
				host.Click(0x3A);
				Assert.True(KeyboardHost.IsToggled(VK.CAPITAL));
				Assert.Equal(KeyState.StickyDown, host.Key(0x3A).State);
				host.Click(0x3A);
				Assert.False(KeyboardHost.IsToggled(VK.CAPITAL));
				Assert.Equal(KeyState.StickyUp, host.Key(0x3A).State);
			}
		}

		[Fact]
		public void HoveringAKeyHighlightsItAndShowsItsTooltip()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// Reads the private toolTip field by reflection, so renaming that field breaks
				// this test.
				ToolTip toolTip = (ToolTip) typeof(KeyboardBusinessLogic).GetField("toolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Logic);
				Point face = FaceOf(host, 0x10002);

				host.MoveTo(host.Center(0x10002));
				Assert.Equal(KeyState.Hover, host.Key(0x10002).State & KeyState.Hover);
				Assert.Equal("Change keyboard", toolTip.GetToolTip(host.Form));
				Assert.Equal(ColorOf(KeyboardUserInterface.KeyboardSkin.Hover.FillBrush), host.Render().GetPixel(face.X, face.Y).ToArgb());

				// WindowMouseLeave clears the hover and sets an empty tooltip.
				host.Post(WM.MOUSELEAVE, 0, 0);
				Assert.Equal((KeyState) 0, host.Key(0x10002).State & KeyState.Hover);
				Assert.Equal("", toolTip.GetToolTip(host.Form));
				Assert.Equal(ColorOf(KeyboardUserInterface.KeyboardSkin.Rest.FillBrush), host.Render().GetPixel(face.X, face.Y).ToArgb());
			}
		}

		[Fact]
		public void FollowsKeysReportedByTheHook()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// Down only, through the hook: the keyboard must follow a key it did not send. The
				// matching up follows the checks.
				KeyboardSystemInteraction.SendKey(0x2A, true, false);
				KeyboardHost.Pump();
				host.Render();
				Assert.Equal(KeyState.StickyDown, host.Key(0x2A).State);
				Assert.Equal(KeyState.StickyDown | KeyState.Logical, host.Key(0xB6).State);
				Assert.Equal("A", host.Button(0x1E).DisplayLabel);
				KeyboardSystemInteraction.SendKey(0x2A, false, true);

				// Under US-International, the hook reporting right Alt (0xB8) down lets go of the
				// latched Ctrl.
				Win32Api.Keyboard.ActivateKeyboardLayout((uint) HKL.USInternational, 0);
				KeyboardHost.Pump();
				host.Click(0x1D);
				Assert.Equal(KeyState.StickyDown, host.Key(0x1D).State);
				KeyboardSystemInteraction.SendKey(0xB8, true, false);
				KeyboardHost.Pump();
				Assert.Equal(KeyState.StickyUp, host.Key(0x1D).State);
			}
		}

		[Fact]
		public void ChangeKeyboardKeyLoadsTheNextLanguage()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				Assert.Equal("US", host.Keyboard.KeyboardName);
				host.Click(0x2A);
				// The change-keyboard key activates the next layout on release and lets go of the
				// latched Shift.
				host.Click(0x10002);
				Assert.Equal("US-International", host.Keyboard.KeyboardName);
				Assert.False(KeyboardHost.IsDown(VK.LSHIFT));
				Assert.Equal(KeyState.StickyUp, host.Key(0x2A).State);

				// On US-International a dead key followed by a letter types one composed
				// character.
				host.Click(0x28);
				host.Click(0x12);
				Assert.Equal("\u00E9", host.Output);
			}
		}

		[Fact]
		public void ResizingLaysTheKeysOutAgain()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				host.Form.ClientSize = new Size(800, 290);
				KeyboardHost.Pump();
				Assert.Equal(host.Form.ClientRectangle, host.Keyboard.KeyboardPosition);
				RectangleF esc = host.Button(0x01).Path.GetBounds();
				// At 800 x 290 the Esc key is 2 * 800 / 46 - 2 ≈ 32.783 wide and 290 / 6 - 4 ≈
				// 44.333 high, compared to three decimals.
				Assert.Equal(2 * 800f / 46 - 2, esc.Width, 3);
				Assert.Equal(290f / 6 - 4, esc.Height, 3);
				Assert.Equal(new bool[] { true, true }, LabelsDrawn(host.Render(), host.Button(0x02)));

				uint width = 0;
				uint height = 0;
				// The preferred size stays 736 x 216 whatever the current window size is.
				host.Keyboard.GetPreferredSize(ref width, ref height, false);
				Assert.Equal(new uint[] { 736, 216 }, new uint[] { width, height });
			}
		}

		[Fact]
		public void ThemeMessagesPickTheHighContrastOrClassicPalette()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// With WIN32_STUB_HIGHCONTRAST set, WM.SETTINGCHANGE runs OnThemeChanged, and the
				// skin's rest fill becomes the system window color.
				Environment.SetEnvironmentVariable("WIN32_STUB_HIGHCONTRAST", "High Contrast Black");
				host.Post(WM.SETTINGCHANGE, 0, 0);
				Assert.True(KeyboardUserInterface.IsHighContrastOn);
				Assert.Equal(SystemColors.Window.ToArgb(), ColorOf(KeyboardUserInterface.KeyboardSkin.Rest.FillBrush));

				Environment.SetEnvironmentVariable("WIN32_STUB_HIGHCONTRAST", null);
				Environment.SetEnvironmentVariable("WIN32_STUB_CLASSIC", "1");
				// WM.THEMECHANGED also runs OnThemeChanged. With WIN32_STUB_CLASSIC set, key faces
				// are white and the background is gray 180.
				host.Post(WM.THEMECHANGED, 0, 0);
				Assert.False(KeyboardUserInterface.IsHighContrastOn);
				Point face = FaceOf(host, 0x1E);
				Assert.Equal(Color.White.ToArgb(), host.Render().GetPixel(face.X, face.Y).ToArgb());
				Assert.Equal(Color.FromArgb(180, 180, 180).ToArgb(), ColorOf(KeyboardUserInterface.KeyboardSkin.Background));
			}
		}

		[Fact]
		public void SessionChangesAndShowingAgainReadTheKeyStates()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// Keys that change while the hook does not report them (a locked session).
				KbcHook.UnadviseHook();
				KeyboardSystemInteraction.SendKey(0x1D, true, false);
				KeyboardSystemInteraction.AdviseHook(host.Form.Handle, false);
				host.Post(WM.WTSSESSION_CHANGE, (long) WtsSessionChange.SessionUnlock, 0);
				Assert.Equal(KeyState.StickyDown, host.Key(0x1D).State);

				KbcHook.UnadviseHook();
				KeyboardSystemInteraction.SendKey(0x1D, false, true);
				KeyboardSystemInteraction.AdviseHook(host.Form.Handle, false);
				// Hiding and showing the form raises VisibilityChanged, which must read the Ctrl
				// key's release.
				host.Form.Hide();
				host.Form.Show();
				KeyboardHost.Pump();
				Assert.Equal(KeyState.StickyUp, host.Key(0x1D).State);
			}
		}

		[Fact]
		public void AccessibleObjectsAnswerAndPressKeys()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// Moving the form makes screen and client coordinates differ, so the accessible
				// bounds must include the offset.
				host.Form.Location = new Point(150, 100);
				KeyboardHost.Pump();
				BusinessLogicAccessibleObject keyboard = new BusinessLogicAccessibleObject(host.Keyboard);
				keyboard.SetHwnd(host.Form.Handle);
				host.Render();
				Point origin = host.Form.PointToScreen(Point.Empty);
				Assert.Equal(new Point(150, 100), origin);

				Point center = host.Form.PointToScreen(host.Center(0x1E));
				AccessibleObject key = keyboard.HitTest(center.X, center.Y);
				// HitTest hands back the KeyboardButton itself, which is its own accessible
				// object.
				Assert.Same(host.Button(0x1E), key);
				Assert.Equal("a", key.Name);
				Assert.Equal(AccessibleRole.PushButton, key.Role);
				Assert.Equal(AccessibleStates.Valid, key.State);
				// Bounds are compared as the ceiling of the key path, offset to screen
				// coordinates.
				Rectangle bounds = Rectangle.Ceiling(host.Button(0x1E).Path.GetBounds());
				bounds.Offset(origin);
				Assert.Equal(bounds, key.Bounds);
				Assert.Same(host.Keyboard.Buttons[1], ((AccessibleObject) host.Keyboard.Buttons[0]).Navigate(AccessibleNavigation.Next));

				Assert.Equal("Soft Keyboard", keyboard.Name);
				Rectangle position = host.Keyboard.KeyboardPosition;
				position.Offset(origin);
				Assert.Equal(position, keyboard.Bounds);
				Assert.Equal(107, keyboard.GetChildCount());
				Assert.Same(host.Keyboard.Buttons[0], keyboard.GetChild(0));
				Assert.Same(host.Keyboard.Buttons[106], keyboard.Navigate(AccessibleNavigation.LastChild));

				// The default action types the key, as a click does.
				key.DoDefaultAction();
				Assert.Equal("a", host.Output);
			}
		}

		[Fact]
		public void ScanAndDwellHighlightingDrawInTheScanPalette()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				int scan = ColorOf(KeyboardUserInterface.KeyboardSkin.Scan.FillBrush);
				int rest = ColorOf(KeyboardUserInterface.KeyboardSkin.Rest.FillBrush);
				((Block) host.Keyboard.Blocks[0]).HighlightRowInBlock(3, true);
				Bitmap bitmap = host.Render();
				Point a = FaceOf(host, 0x1E);
				Point q = FaceOf(host, 0x10);
				Assert.Equal(scan, bitmap.GetPixel(a.X, a.Y).ToArgb());
				Assert.Equal(rest, bitmap.GetPixel(q.X, q.Y).ToArgb());
				((Block) host.Keyboard.Blocks[0]).HighlightBlock(true);
				Assert.True(((Block) host.Keyboard.Blocks[0]).IsHighlighted);
				((Block) host.Keyboard.Blocks[0]).HighlightBlock(false);

				KeyboardButton space = host.Button(0x39);
				RectangleF bounds = space.Path.GetBounds();
				space.IsHoveringOn = true;
				// At fill step 3 the dwell fill has risen from the bottom of the space bar: four
				// pixels above its bottom show the scan fill, while four below its top still show
				// the rest fill.
				space.HoverFillStep = 3;
				bitmap = host.Render();
				Assert.Equal(scan, bitmap.GetPixel((int) bounds.X + 20, (int) bounds.Bottom - 4).ToArgb());
				Assert.Equal(rest, bitmap.GetPixel((int) bounds.X + 20, (int) bounds.Y + 4).ToArgb());
			}
		}

		[Fact]
		public void FunctionKeyShowsFunctionLabelsOnTheDigits()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// With Fn reported as pressed, the digit row shows F1 (0x02) to F12 (0x0D).
				// Dispose clears Fn again.
				KbcHook.KbcSetFunctionKeyPressed(true);
				host.Render();
				Assert.Equal("F1", host.Button(0x02).DisplayLabel);
				Assert.Equal("F12", host.Button(0x0D).DisplayLabel);
			}
		}

		[Fact]
		public void NumberPadFollowsNumLockAndTheLocale()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				host.Render();
				Assert.Equal("Home", host.Button(0x47).DisplayLabel);

				// With Num Lock on, the pad's 7 key types a digit, and the decimal key shows ".".
				host.Click(0x45);
				host.Render();
				Assert.Equal("7", host.Button(0x47).DisplayLabel);
				Assert.Equal(".", host.Button(0x53).DisplayLabel);
				host.Click(0x47);
				Assert.Equal("7", host.Output);
			}
		}

		[Fact]
		public void CustomKeysRaiseTheApplicationEventAndTypeTheirString()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				int events = 0;
				Key received = null;
				// Counts the raises, which happen once per click, on release.
				host.Logic.ApplicationEvent += delegate(object sender, HookKeyEventArgs e) { events++; received = e.KeyDefinition; };
				host.Click(0x10003);
				Assert.Equal(1, events);
				Assert.Equal("Options", received.KeyName);

				// A custom key types its whole string.
				host.Click(0x10001);
				Assert.Equal(".com", host.Output);
			}
		}

		[Fact]
		public void DirectInputCallsReachTheApplication()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				KeyboardSystemInteraction.SendInput("h\u00E9");
				KeyboardSystemInteraction.SendKey(0x1E, true, true);
				KeyboardSystemInteraction.SendMouseClick(600, 400);
				// Output collects text, keys and clicks in the order they were sent.
				Assert.Equal("h\u00E9a[click 600,400]", host.Output);
				Assert.Equal(0x41, KeyboardSystemInteraction.ScancodeToVKCode(0x1E));
				Assert.Equal(0x1E, KeyboardSystemInteraction.VKCodeToScancode(0x41));
				// The scan message ID must differ from the three IDs that OnMessage dispatches.
				Assert.DoesNotContain(KeyboardSystemInteraction.ScanMessageID(), new int[] { KeyboardSystemInteraction.KeyEventMessageID(), KeyboardSystemInteraction.LanguageChangeMessageID(), KeyboardSystemInteraction.AltGrMessageID() });
			}
		}

		[Fact]
		public void SetCursorMessageSetsTheArrowCursor()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// SetCursor gives back the previous cursor. Clearing it first means the second
				// call returns what the WM.SETCURSOR handler set, with 1 (HTCLIENT) in lParam.
				CursorSupport.SetCursor(IntPtr.Zero);
				host.Post(WM.SETCURSOR, host.Form.Handle.ToInt64(), 1);
				Assert.Equal(Cursors.Arrow.Handle, CursorSupport.SetCursor(IntPtr.Zero));
			}
		}
	}
}
