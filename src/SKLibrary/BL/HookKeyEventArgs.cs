using System;

namespace Tablet.SoftKeyboard.BusinessLogic
{
	/// <summary>
	/// Event arguments for the HookKeyDown and HookKeyUp events.
	/// </summary>
	public class HookKeyEventArgs : EventArgs
	{
		/// <summary>
		/// Key definition representing the hook event's key.
		/// </summary>
		public Key KeyDefinition;

		/// <summary>
		/// Construct a new Hook Key Event.
		/// </summary>
		/// <param name="key">The key for the hook.</param>
		public HookKeyEventArgs(Key key)
		{
			// Stored as passed, with no null check; the field is public, so a handler may replace
			// it.
			KeyDefinition = key;
		}
	}
}
