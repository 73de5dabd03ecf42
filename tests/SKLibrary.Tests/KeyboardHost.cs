using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Tablet.SoftKeyboard.BusinessLogic;
using Tablet.SoftKeyboard.Kbc;
using Tablet.SoftKeyboard.SystemInteraction;
using Tablet.SoftKeyboard.UI;
using Win32Api;
using Point = System.Drawing.Point;

namespace SKLibrary.Tests
{
	/// <summary>
	/// A real form hosting the keyboard as a host program does: the business logic, the user interface
	/// with the shipped layout and skin, the handle created. The stand-in answers for Windows and the
	/// hook; its output file shows what reached the application in front.
	/// </summary>
	internal sealed class KeyboardHost : IDisposable
	{
		public readonly Form Form;
		public readonly KeyboardBusinessLogic Logic;
		public readonly KeyboardUserInterface Keyboard;
		/// <summary>
		/// GetTempFileName creates the file, so Output can be read before anything is typed.
		/// </summary>
		private readonly string outputFile = Path.GetTempFileName();

		static KeyboardHost()
		{
			// An error while handling a message fails the test, rather than waiting in an error dialog.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
		}

		public KeyboardHost(string layoutFile = null)
		{
			// The environment is process-wide, so the output file must be named before any key is
			// sent, and two hosts must not live at once.
			Environment.SetEnvironmentVariable("WIN32_STUB_OUTPUT", outputFile);
			Form = new Form();
			Form.FormBorderStyle = FormBorderStyle.None;
			Form.StartPosition = FormStartPosition.Manual;
			Form.Location = Point.Empty;
			// 736 by 216 is the size GetPreferredSize reports, so the first layout runs at the
			// preferred size.
			Form.ClientSize = new Size(736, 216);
			Logic = new KeyboardBusinessLogic(Form);
			Keyboard = new KeyboardUserInterface(Logic, layoutFile ?? Shipped("KeyboardLayouts.xml"), Shipped("SKLibrary.dll"));
			Form.Show();
			Pump();
		}

		public static string Shipped(string fileName)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
		}

		public static void Pump()
		{
			// Four rounds let messages posted while handling others be handled too. A deeper chain
			// waits for the next Pump.
			for (int i = 0; i < 4; i++)
			{
				Application.DoEvents();
				Thread.Sleep(2);
			}
		}

		public string Output
		{
			get { return File.ReadAllText(outputFile); }
		}

		public KeyboardButton Button(long scanCode)
		{
			// First throws when no button carries that scan code, so a wrong code fails at once.
			return Keyboard.Buttons.Cast<KeyboardButton>().First(b => ((Key) b.Tag).ScanCode == scanCode);
		}

		public Key Key(long scanCode)
		{
			return Keyboard.KeyFromScanCode(scanCode);
		}

		public Point Center(long scanCode)
		{
			RectangleF bounds = Button(scanCode).Path.GetBounds();
			return new Point((int) (bounds.X + bounds.Width / 2), (int) (bounds.Y + bounds.Height / 2));
		}

		/// <summary>Posts a message to the form, as Windows or another program would, and handles it.</summary>
		public void Post(int message, long wParam, long lParam)
		{
			Window.PostMessage(Form.Handle, (uint) message, (IntPtr) wParam, (IntPtr) lParam);
			Pump();
		}

		public void MoveTo(Point point)
		{
			// lParam holds x in the low 16 bits and y in the high bits. For example, (100, 40)
			// gives 100 | 40 << 16 = 0x00280064, so only non-negative client points fit.
			Post(WM.MOUSEMOVE, 0, point.X | (point.Y << 16));
		}

		public void Click(long scanCode)
		{
			Point point = Center(scanCode);
			// Moving first gives the keyboard its hovered key before the button goes down, as a
			// real mouse would.
			MoveTo(point);
			Post(WM.LBUTTONDOWN, MK.LBUTTON, point.X | (point.Y << 16));
			Post(WM.LBUTTONUP, 0, point.X | (point.Y << 16));
		}

		/// <summary>Paints the form into a bitmap, through its Paint event.</summary>
		public Bitmap Render()
		{
			Bitmap bitmap = new Bitmap(Form.Width, Form.Height);
			Form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, Form.Size));
			return bitmap;
		}

		public static bool IsDown(byte virtualKey)
		{
			// The high bit is set while the key is down, and the low bit holds the toggle state.
			return (KbcHook.KbcGetKeyState(virtualKey) & 0x8000) != 0;
		}

		public static bool IsToggled(byte virtualKey)
		{
			return (KbcHook.KbcGetKeyState(virtualKey) & 1) != 0;
		}

		/// <summary>Leaves the input system as it was found: keys up, toggles off, US layout, no Fn key.</summary>
		public void Dispose()
		{
			// The form goes first so that the key-ups sent below are not taken up by the keyboard.
			Form.Dispose();
			Pump();
			foreach (byte virtualKey in new byte[] { VK.LSHIFT, VK.RSHIFT, VK.LCONTROL, VK.RCONTROL, VK.LMENU, VK.RMENU, VK.LWIN, VK.RWIN })
			{
				if (IsDown(virtualKey))
				{
					KeyboardSystemInteraction.SendInput(KeyboardSystemInteraction.KeyToInput(virtualKey, false, true, false));
				}
			}
			foreach (byte virtualKey in new byte[] { VK.CAPITAL, VK.NUMLOCK, VK.SCROLL })
			{
				if (IsToggled(virtualKey))
				{
					// A toggle is cleared by one more press and release of its key.
					KeyboardSystemInteraction.SendInput(KeyboardSystemInteraction.VkToInputs(new byte[] { virtualKey }, 0, UIntPtr.Zero));
				}
			}
			Win32Api.Keyboard.ActivateKeyboardLayout((uint) HKL.US101, 0);
			KbcHook.KbcSetFunctionKeyPressed(false);
			Environment.SetEnvironmentVariable("WIN32_STUB_HIGHCONTRAST", null);
			Environment.SetEnvironmentVariable("WIN32_STUB_CLASSIC", null);
			// Static state outlives the host and would leak into the next test.
			KeyboardUserInterface.KeyboardLayoutType = LayoutType.Standard;
			File.Delete(outputFile);
		}
	}
}
