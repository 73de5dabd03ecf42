using System;

namespace Tablet.SoftKeyboard.UI
{
	/// <summary>
	/// Summary description for UiConstants.
	/// </summary>
	public class UiConstants
	{
		/// <summary>
		/// Writable shared array; changing its elements affects every user of it.
		/// </summary>
		public static char[] xmlListItemSeparators = new Char[]{' '}; //default be Space ' '
		public static int maxTokensPerXmlString = 32; //default: only 32
	}
}
