using System;

namespace Tablet.SoftKeyboard.BusinessLogic
{
	/// <summary>
	/// Event arguments for the HookLanguageChanged event.
	/// </summary>
	public class HookLanguageChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Language ID.
		/// </summary>
		public uint LanguageID;

		
		/// <summary>
		/// Construct a new Hook Language Changed Event.
		/// </summary>
		/// <param name="languageID">The language ID.</param>
		public HookLanguageChangedEventArgs(uint languageID)
		{
			// The ID is kept unchanged; no check is made that it names a real language.
			LanguageID = languageID;
		}
	}
}
