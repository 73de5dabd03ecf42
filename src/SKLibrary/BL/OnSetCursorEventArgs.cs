using System;

namespace Tablet.SoftKeyboard.BusinessLogic
{
	/// <summary>
	/// Event arguments for the System Set Cursor event.
	/// </summary>
	public class OnSetCursorEventArgs : EventArgs
	{
		/// <summary>
		/// Construct a new System Set Cursor Event.
		/// </summary>
		/// <param name="hwnd">The window handle.</param>
		/// <param name="lParam">The lParam of the message.</param>
		public OnSetCursorEventArgs( IntPtr hwnd, Int32 lParam )
		{
		}
	}
}
