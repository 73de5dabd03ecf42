using System;
using System.Drawing;

namespace Tablet.SoftKeyboard.BusinessLogic
{
	/// <summary>
	/// Event arguments for the Render event.
	/// </summary>
	public class RenderEventArgs : EventArgs
	{
		/// <summary>
		/// The Graphics object that will be used to draw the render.
		/// </summary>
		public Graphics DrawingArea;

		/// <summary>
		/// Specifies where render should be done on given graphics.
		/// </summary>
		public Rectangle PaintRectangle;

		/// <summary>
		/// Construct a new RenderEventArgs object.
		/// </summary>
		/// <param name="graphics">The Graphics object that will be used for painting.</param>
		/// <param name="paintRectangle">Specifies where on the given graphics should be painted.</param>
		public RenderEventArgs(Graphics graphics, Rectangle paintRectangle)
		{
			// Nothing here disposes the Graphics; its lifetime stays with the caller that created
			// it.
			DrawingArea = graphics;
			// Rectangle is a struct, so this field keeps a copy.
			PaintRectangle = paintRectangle;
		}
	}
}
