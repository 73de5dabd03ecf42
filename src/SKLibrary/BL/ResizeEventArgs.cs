using System;
using System.Drawing;

namespace Tablet.SoftKeyboard.BusinessLogic
{
	/// <summary>
	/// Event arguments for the Resize event.
	/// </summary>
	public class ResizeEventArgs : EventArgs
	{
		/// <summary>
		/// Area for new bounds.
		/// </summary>
		public Rectangle Position;

		/// <summary>
		/// Construct a new ResizeEventArgs object.
		/// </summary>
		/// <param name="position">The new position of the control.</param>
		public ResizeEventArgs(Rectangle position)
		{
			// A copy of the struct is kept; empty or negative sizes pass through unchecked.
			Position = position;
		}
	}
}
