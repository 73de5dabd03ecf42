using System;

namespace Tablet.SoftKeyboard.BusinessLogic
{
	/// <summary>
	/// Event arguments for the System Session change event.
	/// </summary>
	public class SessionChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Type of session change event.
		/// </summary>
		public WtsSessionChange sessionChangeType;

		/// <summary>
		/// Construct a new System Session Change Event.
		/// </summary>
		/// <param name="wparam">wparam has type of session change event.</param>
		public SessionChangeEventArgs(int wparam)
		{
			// The enum cast never validates: an int with no named WtsSessionChange member is
			// stored as is.
			sessionChangeType = (WtsSessionChange)wparam;
		}
	}
}
