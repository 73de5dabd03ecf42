using System;

namespace Tablet.SoftKeyboard.BusinessLogic
{
	/// <summary>
	/// Arguments for the HighContrastChanged event.
	/// </summary>
	public class HighContrastEventArgs : EventArgs
	{
		/// <summary>
		/// True if HighContrast is on, false otherwise.
		/// </summary>
		public bool IsHighContrastOn;

		/// <summary>
		/// High Contrast's scheme name.
		/// </summary>
		public String SchemeName;

		/// <summary>
		/// Construct a new High Contrast changed arguments.
		/// </summary>
		/// <param name="isHighContrastOn">True if HighContrast has been turned on, false otherwise.</param>
		/// <param name="schemeName">The High Contrast scheme name.</param>
		public HighContrastEventArgs(bool isHighContrastOn, String schemeName)
		{
			// Fields are public and writable, so any handler can change what later handlers see.
			IsHighContrastOn = isHighContrastOn;
			// Stored as passed, with no null check.
			SchemeName = schemeName;
		}
	}
}
