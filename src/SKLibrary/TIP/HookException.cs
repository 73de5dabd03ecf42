/*
 * Builds an exception whose message is looked up in a fixed table, using the error kind as the
 * index.
 */
namespace Tablet.SoftKeyboard.Tip {
    
	using System;

	/// <summary>
	/// Summary description for HookException.
	/// </summary>
	public class HookException : ApplicationException{
		public HookException(HookError hookError) : base(hookErrorMessages[(int) hookError]) {}
 
		public enum HookError {UnknownError, UnableToHook, UnableToUnhook}

		/// <summary>
		/// Order must match HookError: UnknownError is 0, so its message comes first; an
		/// out-of-range cast value makes the constructor throw IndexOutOfRangeException.
		/// </summary>
		private static string[] hookErrorMessages = 
			new string[3] {"Unknown Error", "Unable to Hook", "Unable to disable Hook"};
	}
}
