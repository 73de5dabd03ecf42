using System;

namespace Tablet.SoftKeyboard.BusinessLogic
{
	/// <summary>
	/// Event arguments for the VisibilityChanged event.
	/// </summary>
	public class VisibilityChangedEventArgs : EventArgs
	{
		/// <summary>
		/// True if the control is visible, false otherwise.
		/// </summary>
		public bool IsVisible;

		/// <summary>
		/// Construct a new VisibilityChangedEventArgs object.
		/// </summary>
		/// <param name="isVisible">True if the control is visible, false otherwise.</param>
		public VisibilityChangedEventArgs(bool isVisible)
		{
			// Stored as passed; the public field lets a handler overwrite it for later handlers.
			IsVisible = isVisible;
		}
	}
}
