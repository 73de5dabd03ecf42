using System.Drawing;

namespace Tablet.SoftKeyboard.UI
{
	public partial class KeyboardButton
	{
		/// <summary>
		/// Measures the labels with the given font and places them on the key face:
		/// the unshifted label at the bottom, the shifted label at the top.
		/// </summary>
		/// <returns>whether the labels fit in the key face</returns>
		private bool MeasureString( Graphics graphics, Font font, RectangleF keyFaceRectangle )
		{
			// A pixel of room on each side: the label rectangles are rounded to whole pixels when drawn,
			// and a line that does not fit whole is not drawn.
			SizeF room = new SizeF( 2, 2 );
			SizeF primarySize = graphics.MeasureString( displayLabel, font ) + room;
			// Stays empty when there is no shifted label, so only the unshifted label counts in
			// the fit test and the top rectangle has no size.
			SizeF secondarySize = SizeF.Empty;
			if( shiftedLabel != null && shiftedLabel != "" )
			{
				secondarySize = graphics.MeasureString( shiftedLabel, font ) + room;
			}

			primaryRect = new RectangleF(
				keyFaceRectangle.X + ( keyFaceRectangle.Width - primarySize.Width ) / 2,
				keyFaceRectangle.Bottom - primarySize.Height,
				primarySize.Width,
				primarySize.Height );
			secondaryRect = new RectangleF(
				keyFaceRectangle.X + ( keyFaceRectangle.Width - secondarySize.Width ) / 2,
				keyFaceRectangle.Y,
				secondarySize.Width,
				secondarySize.Height );

			// The labels are stacked, so their heights add while each width is checked alone. On a
			// 40 by 40 face, two labels 18 high fit with 4 to spare.
			return primarySize.Width <= keyFaceRectangle.Width
				&& secondarySize.Width <= keyFaceRectangle.Width
				&& primarySize.Height + secondarySize.Height <= keyFaceRectangle.Height;
		}
	}
}
