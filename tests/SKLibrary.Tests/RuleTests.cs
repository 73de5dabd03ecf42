using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Tablet.SoftKeyboard.BusinessLogic;
using Tablet.SoftKeyboard.SystemInteraction;
using Tablet.SoftKeyboard.UI;
using Win32Api;
using Xunit;

namespace SKLibrary.Tests
{
	/// <summary>
	/// The rules that the keyboard rests on: the layout parser, the sticky-key levels, the hook's key reports,
	/// the key labels and the fonts that fit them.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void LayoutMergesCellsIntoPaddedKeys()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// 16 x 36 cells, padded 1 left and right, 2 top and bottom.
				Assert.Equal(new RectangleF(8 * 16 + 1, 5 * 36 + 2, 12 * 16 - 2, 36 - 4), host.Button(0x39).Path.GetBounds());
				// The number pad's plus key spans two rows: 2 * 36 - 4 high.
				Assert.Equal(new RectangleF(44 * 16 + 1, 2 * 36 + 2, 2 * 16 - 2, 2 * 36 - 4), host.Button(0x4E).Path.GetBounds());
				// EndPositions 31 38 46: the main keys, the navigation keys, the number pad.
				Assert.Equal(3, host.Keyboard.Blocks.Count);
				Assert.Equal(13, ((Row) ((Block) host.Keyboard.Blocks[0]).Rows[3]).Buttons.Count);
				Assert.Equal(3, ((Row) ((Block) host.Keyboard.Blocks[1]).Rows[5]).Buttons.Count);

				KeyboardUserInterface.KeyboardLayoutType = LayoutType.Block;
				// The language change reloads the layout, now in block form.
				host.Post(KeyboardSystemInteraction.LanguageChangeMessageID(), 0, (long) HKL.USInternational);
				Assert.Equal(30, host.Keyboard.Layout.GridColumns);
				Assert.Equal(74, host.Keyboard.Buttons.Count);
			}
		}

		[Fact]
		public void KeyboardIsFoundByLanguageOrFallsBackToUSInternational()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// 04090409 is not in the file: found by its high word, 409.
				Assert.Equal("US", host.Keyboard.KeyboardName);
				host.Post(KeyboardSystemInteraction.LanguageChangeMessageID(), 0, (long) HKL.USInternational);
				Assert.Equal("US-International", host.Keyboard.KeyboardName);
				// Switching to 0409 first makes the name change, so the next assert can only pass
				// by a real fallback.
				host.Post(KeyboardSystemInteraction.LanguageChangeMessageID(), 0, 0x04090409);
				host.Post(KeyboardSystemInteraction.LanguageChangeMessageID(), 0, 0x04070407);
				Assert.Equal("US-International", host.Keyboard.KeyboardName);
				// Japanese asks the registry for its keyboard driver, which this machine lacks.
				host.Post(KeyboardSystemInteraction.LanguageChangeMessageID(), 0, 0x04090409);
				// As above: the keyboard was US just before, so US-International here is the
				// fallback.
				host.Post(KeyboardSystemInteraction.LanguageChangeMessageID(), 0, 0x04110411);
				Assert.Equal("US-International", host.Keyboard.KeyboardName);
			}

			XmlDocument document = new XmlDocument();
			document.Load(KeyboardHost.Shipped("KeyboardLayouts.xml"));
			foreach (XmlElement keyboard in document.SelectNodes("//Keyboard"))
			{
				// With every keyboard marked 407, no keyboard is left under this language or under
				// US-International, so loading the layout must fail.
				keyboard.SetAttribute("LangID", "407");
			}
			string layoutFile = Path.GetTempFileName();
			document.Save(layoutFile);

			// The keyboard is loaded while the window's handle is created: the error reaches the host there.
			Exception error = null;
			ThreadExceptionEventHandler handler = delegate(object sender, ThreadExceptionEventArgs e) { error = e.Exception; };
			Application.ThreadException += handler;
			Form form = new Form();
			new KeyboardUserInterface(new KeyboardBusinessLogic(form), layoutFile, KeyboardHost.Shipped("SKLibrary.dll"));
			form.Show();
			// The handler is removed before asserting so that a failing assert cannot leave it
			// attached for later tests.
			Application.ThreadException -= handler;
			form.Dispose();
			File.Delete(layoutFile);
			Assert.Equal("layoutNode is null: could not find layout", error.Message);
		}

		[Fact]
		public void StickyKeysAreReleasedByLevel()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				host.Click(0x2A);
				host.Click(0x3A);
				// A normal key releases the sticky Shift after use but keeps Caps Lock, which sits
				// at another level.
				host.Click(0x02);
				Assert.Equal("!", host.Output);
				Assert.False(KeyboardHost.IsDown(VK.LSHIFT));
				Assert.True(KeyboardHost.IsToggled(VK.CAPITAL));
				Assert.Equal(new long[] { 0x3A }, host.Logic.StickyKeys.Cast<Key>().Select(key => key.ScanCode));

				host.Click(0x2A);
				// The scan code passed in is spared: Shift stays down while Caps Lock, also at the
				// All level, is released.
				host.Logic.ReleaseStickyKeys(ReleaseKeyLevel.All, 0x2A);
				// Sent keys are only seen once the message queue has run.
				KeyboardHost.Pump();
				Assert.True(KeyboardHost.IsDown(VK.LSHIFT));
				Assert.False(KeyboardHost.IsToggled(VK.CAPITAL));

				// With no scan code to spare, every sticky key goes.
				host.Logic.ReleaseStickyKeys(ReleaseKeyLevel.All, 0);
				KeyboardHost.Pump();
				Assert.False(KeyboardHost.IsDown(VK.LSHIFT));
				Assert.Empty(host.Logic.StickyKeys);
			}
		}

		[Fact]
		public void HookReportsUpdateTheKeyStates()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				int keyMessage = KeyboardSystemInteraction.KeyEventMessageID();

				// A hard sticky key follows the toggle state, also on its key up.
				KeyboardSystemInteraction.SendKey(0x3A, true, true);
				KeyboardHost.Pump();
				Assert.Equal(KeyState.StickyDown, host.Key(0x3A).State);

				// A report with a virtual key only: its scan code comes from the layout.
				host.Post(keyMessage, WM.KEYDOWN, VK.LSHIFT);
				Assert.Equal(KeyState.StickyDown, host.Key(0x2A).State);
				host.Post(keyMessage, WM.KEYUP, VK.LSHIFT);
				Assert.Equal(KeyState.StickyUp, host.Key(0x2A).State);

				// The right Shift's scan code, 36, is the layout's B6.
				host.Post(keyMessage, WM.KEYDOWN, VK.RSHIFT | (0x36 << 16));
				Assert.Equal(KeyState.StickyDown, host.Key(0xB6).State);
				// A right Shift report also marks the left Shift as logically down.
				Assert.Equal(KeyState.StickyDown | KeyState.Logical, host.Key(0x2A).State);
			}
		}

		[Fact]
		public void ShiftedLabelsAreHiddenWhenEqualAndDeadKeysShown()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				host.Render();
				Assert.Equal("a", host.Button(0x1E).DisplayLabel);
				Assert.Equal("", host.Button(0x1E).ShiftedLabel);
				Assert.Equal("*", host.Button(0x37).DisplayLabel);
				Assert.Equal("", host.Button(0x37).ShiftedLabel);

				host.Post(KeyboardSystemInteraction.LanguageChangeMessageID(), 0, (long) HKL.USInternational);
				host.Render();
				Assert.Equal("'", host.Button(0x28).DisplayLabel);
				Assert.Equal("\"", host.Button(0x28).ShiftedLabel);
			}
		}

		[Fact]
		public void LabelsThatDoNotFitGetASmallerFontAndTheSharedFontsStay()
		{
			using (KeyboardHost host = new KeyboardHost())
			{
				// A small window shrinks the keys until "Options" no longer fits the skin's
				// default font.
				host.Form.ClientSize = new Size(230, 60);
				KeyboardHost.Pump();
				host.Render();

				KeyboardButton options = host.Button(0x10003);
				using (Bitmap bitmap = new Bitmap(10, 10))
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					Font font = options.GetBestFitFont(options.Path.GetBounds(), graphics);
					Assert.True(font.Size < KeyboardUserInterface.KeyboardSkin.DefaultFont.Size);
					// These calls would fail if fitting the label had disposed the shared fonts.
					graphics.MeasureString("Options", KeyboardUserInterface.KeyboardSkin.DefaultFont);
					graphics.MeasureString("Options", Control.DefaultFont);
				}
			}
		}
	}
}
