using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using Tablet.SoftKeyboard.Kbc;

namespace Tablet.SoftKeyboard.UI
{
    /// <summary>
    /// Contains attributes and methods that define a keyboard layout.
    /// </summary>
    public class KeyboardLayout
    {
        #region constants
		/// <summary>
		/// Tolerance for IsEqual. Corners closer than this on both axes count as one point, which
		/// absorbs float error between corners that neighbouring cells share.
		/// </summary>
		private const float Epsilon = 0.01f;
        #endregion


        #region member variables
		private Padding blockPadding = null;
		private ArrayList blockEndPositions = new ArrayList();
		private float cellHeight = 0;
		private Padding cellPadding = null;
		private float cellWidth = 0;
		private StringFormat format = null;
		private int gridColumns = 0;
		private int gridRows = 0;
		private KeyboardUserInterface keyboardUI = null;
		private float originalCellHeight = 0;
		private float originalCellWidth = 0;
		/// <summary>
		/// One row per grid cell, indexed row * GridColumns + column. Column 0 holds the cell's
		/// scan code, or 0 for an empty cell. Column 1 holds the index into keyboardUI.Buttons of
		/// the button covering the cell, and SetButtonTag fills it.
		/// </summary>
		private long[,] scanCodePosition = null;
        //cache last position rectangle for optimization
        RectangleF lastPositionRectangle = RectangleF.Empty;
        #endregion


        #region constructor
        /// <summary>
        /// Initializes a new instance of the KeyboardLayout.
        /// </summary>
        /// <param name="keyboard">Reference to Soft Keyboard UI.</param>
        /// <param name="keyboardDocument">Document that defines all
        /// the keyboards.</param>
        /// <param name="layoutName">Name of the layout.</param>
        /// <param name="layoutType">Indicates if the layout belongs to
        /// a Keyboard or a Block.</param>
		public KeyboardLayout(KeyboardUserInterface keyboard, XmlDocument keyboardDocument, string layoutName, LayoutType layoutType)
		{
			keyboardUI = keyboard;
			//Define Format
			format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			//Add initial block
			keyboardUI.Blocks = new ArrayList();
			keyboardUI.Blocks.Add(new Block());
			ExtractLayoutDefinition(keyboardDocument, layoutName, layoutType);
			for(int i = 1; i < blockEndPositions.Count; i++)
			{
				keyboardUI.Blocks.Add(new Block());
			}
		}
        #endregion



        #region properties
        /// <summary>
        /// Gets the padding information for a block.
        /// </summary>
        public Padding BlockPadding
        {
			get{return blockPadding;}
        }

        /// <summary>
        /// Gets ending positions for the blocks.
        /// </summary>
        public ArrayList BlockEndPositions
        {
			get{return blockEndPositions;}
        }

        /// <summary>
        /// Gets the height of a grid cell.
        /// </summary>
        public float CellHeight
        {
			get{return cellHeight;}
        }

        /// <summary>
        /// Gets the padding information for a cell.
        /// </summary>
        public Padding CellPadding
        {
			get{return cellPadding;}
        }

        /// <summary>
        /// Gets the width of a cell.
        /// </summary>
        public float CellWidth
        {
			get{return cellWidth;}
        }
      
        /// <summary>
        /// Gets drawing format.
        /// </summary>
        public StringFormat Format
        {
			get{return format;}
        }
      
        /// <summary>
        /// Gets the number os columns in the grid.
        /// </summary>
        public int GridColumns
        {
			get{return gridColumns;}
        }
      
        /// <summary>
        /// Gets the number of rows in the grid.
        /// </summary>
        public int GridRows
        {
			get{return gridRows;}
        }

        /// <summary>
        /// Gets reference to Keyboard User Interface.
        /// </summary> 
        public KeyboardUserInterface KeyboardUI
        {
			get{return keyboardUI;}
        }

        /// <summary>
        /// Gets unscaled height of the grid cell.
        /// </summary>
        public float OriginalCellHeight
        {
			get{return originalCellHeight;}
        }

        /// <summary>
        /// Gets unscaled width of the grid cell.
        /// </summary>
        public float OriginalCellWidth
        {
			get{return originalCellWidth;}
        }

        /// <summary>
        /// Gets a Two dimensional array containing the scan codes
        /// corresponding to each point on the grid and the button
        /// they're in.
        /// </summary>
        public long[,] ScanCodePosition
        {
			get{return scanCodePosition;}
        }
        #endregion


        #region public methods
        /// <summary>
        /// Creates a path for the array of points passed.
        /// </summary>
        /// <param name="pathPoints">Array of points which will be used
        /// to define the path. The first and the last point are considered
        /// as start and end points, respectively, while the rest as intermediate
        /// points.</param>
        /// <returns>Path that is defined by the points passed.</returns>
		public GraphicsPath CreatePath(PointF[] pathPoints)
		{
			GraphicsPath path = null;

			// An empty array yields null rather than an empty path.
			if(pathPoints.Length > 0)
			{
				byte[] pointData = new Byte[pathPoints.Length];
				for(int i = 0; i < pointData.Length; i++)
				{
					//First Point
					if(i == 0)
					{
						// Type 0 marks the start of the figure.
						pointData[i] = 0;
					}
						//last point
					else if(i == pointData.Length - 1)
					{
						// Closing the subpath on the last point draws the edge back to the first
						// point, so the points need not repeat the start.
						pointData[i] = (byte) (PathPointType.Line | PathPointType.CloseSubpath);//129
					}
						//Intermediate points
					else
					{
						pointData[i] = (byte) PathPointType.Line;//1
					}
				}
				path = new GraphicsPath(pathPoints, pointData);
			}

			return path;
		}

        /// <summary>
        /// Gets the largest rectangle of the button.
        /// </summary>
        /// <param name="positions">Position where the button spans over.</param>
        /// <returns>Path of the largest rectangle.</returns>
		public GraphicsPath GetLargestRectangle(ArrayList positions)
		{
			return GetButtonPath(positions, keyboardUI.KeyboardPosition);
		}

        /// <summary>
        /// Renders the buttons in the paintarea which intersect the
        /// rectangle provided.
        /// </summary>
        /// <param name="drawingArea">Area where the buttons should be
        /// rendered.</param>
        /// <param name="paintRectangle">Rectangle where the buttons should
        /// be rendered.</param>
		public void Render(Graphics drawingArea, Rectangle paintRectangle)
		{
			keyboardUI.Logic.PerformanceObject.MarkTime("Render");
			IEnumerable buttonsToRender=null;
			//for minimize bug when Virtual Keyboard surface is width and height equal zero
			if(paintRectangle.Width == 0 || paintRectangle.Height == 0)
				return;
			// One entry per virtual key code, indexed by Keys values. It is filled once here and
			// shared by every button drawn.
			byte[] keyState = new byte[256];
			KbcHook.KbcGetKeyboardState(keyState);
			
			//Since KbcGetKeyboardState function is going to set these bit's always
			//we'll reset these bit if it not pressed.
			if(!KbcHook.KbcIsAltGrPressed())
			{
				keyState[(int) Keys.ControlKey] = 0;
				keyState[(int) Keys.LControlKey] = 0;
				keyState[(int) Keys.RControlKey] = 0;
				keyState[(int) Keys.Menu] = 0;
				keyState[(int) Keys.RMenu] = 0;
				keyState[(int) Keys.LMenu] = 0;
			}

			// The background of the whole keyboard is filled, whatever part is being repainted.
			drawingArea.FillRectangle(KeyboardUserInterface.KeyboardSkin.Background, keyboardUI.KeyboardPosition);

			Rectangle intersectRectangle = Rectangle.Intersect(keyboardUI.KeyboardPosition, paintRectangle);
			if(intersectRectangle.IsEmpty)
				return;//could not draw Rectangle = {X=0,Y=0,Width=0,Height=0}

			// When the repaint covers the whole keyboard, every button is drawn without the
			// per-cell search.
			if(!keyboardUI.KeyboardPosition.Equals(intersectRectangle))
			{
				buttonsToRender = GetButtonsToRender(intersectRectangle);
			}
			else
			{
				buttonsToRender = keyboardUI.Buttons;
			} //END if(!keyboardUI.KeyboardPosition.Equals(intersectRectangle))

			foreach(KeyboardButton kbButton in buttonsToRender)
			{
				kbButton.Draw(drawingArea, ref keyState);
			}
			keyboardUI.Logic.PerformanceObject.MarkTime("End Render");
		}

        /// <summary>
        /// Sets the position (from which row n col to which row n col) which the
        /// button has to span over.
        /// </summary>
        /// <param name="positionRectangle">Rectangle the keyboard occupies.</param>
		public void SetSize(RectangleF positionRectangle)
		{
			// The grid divides the keyboard rectangle evenly. This is float division, so a grid of
			// 0 rows or columns gives infinite or NaN cell sizes rather than an exception.
			cellWidth = positionRectangle.Width / gridColumns;
			cellHeight = positionRectangle.Height / gridRows;

			// Must come after the cell sizes above and before the paths below. GetButtonPath reads
			// both the cell sizes and the Positions that SetButtonTag assigns.
			SetButtonTag();

			//WinCE has WM_SIZE messages several times for one call. U can experience the same effect
			//if u resize form by G&D. For work around that I had to compare paintRectangel
			//with cached lastPaintRectangle
			if((!positionRectangle.IsEmpty) && (positionRectangle != lastPositionRectangle))
			{
				// Paths are rebuilt only when the rectangle changes. An empty rectangle keeps the
				// old paths.
				foreach(KeyboardButton kbButton in keyboardUI.Buttons)
				{
					kbButton.Path = GetButtonPath(kbButton.Positions, positionRectangle);
				}
				lastPositionRectangle = positionRectangle;
			}
		}
        #endregion


        #region private methods


        /// <summary>
        /// Adjusts the points which define the path to give appearance of
        /// padding on the button borders.
        /// </summary>
        /// <param name="drawPoints">Points which define the original path.</param>
        /// <returns>Points after adjusting the path to the padding.</returns>
		private PointF[] AdjustPoints(PointF[] drawPoints)
		{
			int nextIndex = 0;
			bool isItHorizontalLine = true; //First line is horizontal line by default

            float lineWidth = SystemPens.ControlLight.Width ;

			// Points must alternate horizontal and vertical edges, starting with a horizontal edge
			// from point 0 to point 1, and must run clockwise on screen. The last edge wraps to
			// point 0, so the count must be even. An edge going right is a top edge and moves down
			// by the top padding; an edge going left moves up by the bottom padding. An edge going
			// down is a right edge and moves left; an edge going up moves right. Every point lies
			// on one horizontal and one vertical edge, so it is shifted once on each axis.
			// CellPadding must not be null.
			for(int i = 0; i < drawPoints.Length; i++)
			{
				nextIndex = i +1;
				if(i + 1 == drawPoints.Length)
				{
					nextIndex = 0;
				}

				if(isItHorizontalLine)
				{
					if(drawPoints[i].X < drawPoints[nextIndex].X)
					{
						drawPoints[i].Y = drawPoints[i].Y + CellPadding.Top;
						drawPoints[nextIndex].Y = drawPoints[nextIndex].Y + CellPadding.Top;
					}
					else if	(drawPoints[i].X >= drawPoints[nextIndex].X)
					{
						drawPoints[i].Y = drawPoints[i].Y - CellPadding.Bottom;
						drawPoints[nextIndex].Y = drawPoints[nextIndex].Y - CellPadding.Bottom;
					}
				}
				else
				{
					if(drawPoints[i].Y < drawPoints[nextIndex].Y)
					{
						drawPoints[i].X = drawPoints[i].X - CellPadding.Right;
						drawPoints[nextIndex].X = drawPoints[nextIndex].X - CellPadding.Right;
					}
					else if	(drawPoints[i].Y >= drawPoints[nextIndex].Y)
					{
						drawPoints[i].X = drawPoints[i].X + CellPadding.Left;
						drawPoints[nextIndex].X = drawPoints[nextIndex].X + CellPadding.Left;
					}
				}

				isItHorizontalLine = !isItHorizontalLine;
			}
			// The input array is changed in place and also returned.
			return drawPoints;
		}

        /// <summary>
        /// Converts the end points of the button path to an arc.
        /// </summary>
        /// <param name="drawPoints">End points of the button path.</param>
        /// <returns>Points with and intermediate point to form an arc.</returns>
		private PointF[] ConvertButtonCorner(PointF[] drawPoints)
		{
			PointF prevPoint, currPoint;
			PointF[] drawCorners = null;
			int xFactor = 1;
			int index = -1;

			bool isItYAxis = true;
			// Each corner becomes three points a fixed one unit from it, cutting the corner off
			// with a small step.
			drawCorners = new PointF[drawPoints.GetLength(0) * 3];
						
			for(int i = 0; i < drawPoints.GetLength(0); i++)
			{
				currPoint = drawPoints[i];

				if(i == 0)
				{
					prevPoint = drawPoints[drawPoints.GetLength(0) -1];
				}
				else
				{
					prevPoint = drawPoints[i - 1];
				}

				// Even-index points are reached along a vertical edge and odd-index points along a
				// horizontal edge, matching the order MergeRectangles builds. The sign of the
				// incoming step decides which side the cut goes. For example, a corner at (10,10)
				// reached while moving up becomes (10,11), (11,11), (11,10).
				if(isItYAxis)
				{
					isItYAxis = !isItYAxis;
					xFactor = ((currPoint.Y - prevPoint.Y) < 0) ? -1 : 1;
					drawCorners[++index].X = currPoint.X;
					drawCorners[  index].Y = currPoint.Y + (xFactor * -1);

					drawCorners[++index].X = currPoint.X + (xFactor * -1);
					drawCorners[  index].Y = currPoint.Y + (xFactor * -1);

					drawCorners[++index].X = currPoint.X + (xFactor * -1);
					drawCorners[  index].Y = currPoint.Y;
				}
				else
				{
					isItYAxis = !isItYAxis;
					xFactor = ((currPoint.X - prevPoint.X) < 0) ? -1 : 1;
					drawCorners[++index].X = currPoint.X + (xFactor * -1);
					drawCorners[  index].Y = currPoint.Y;

					drawCorners[++index].X = currPoint.X + (xFactor * -1);
					drawCorners[  index].Y = currPoint.Y + (xFactor *  1);

					drawCorners[++index].X = currPoint.X;
					drawCorners[  index].Y = currPoint.Y + (xFactor *  1);
				}
			}//END for(int i = 0; i < drawPoints.GetLength(0); i++)
			return drawCorners;
		}

        /// <summary>
        /// Extracts the row and column count for the grid and cell dimensions from
        /// the keyboard layout file.
        /// </summary>
        /// <param name="cellProperties">XmlAttribute collection containing properties
        /// specifying the grid.</param>
        private void ExtractGridProperties(XmlAttributeCollection cellProperties)
        {
            Padding.PaddingFlags flags = Padding.PaddingFlags.None;
            int top = 0;
            int left = 0;
            int bottom = 0;
            int right = 0;

            foreach (XmlAttribute attribute in cellProperties)
            {
                // Attributes with an empty value are ignored and leave the field at its previous
                // value.
                if (attribute.Value.Length > 0)
                {
                    // The case labels are literals and so are interned, which means every name
                    // equal to a label is interned. This matches exactly as a switch on LocalName
                    // would. Any other name yields null and falls through.
                    switch ( string.IsInterned( attribute.LocalName ) )
                    {
                        case "EndPositions":
                            string[] positionValues = null;
                            // End positions are appended, so each grid element read adds to the
                            // list.
                            positionValues = attribute.Value.Split(UiConstants.xmlListItemSeparators, UiConstants.maxTokensPerXmlString);

                            for (int i = 0; i < positionValues.Length; i++)
                            {
                                // A non-numeric entry throws FormatException.
                                blockEndPositions.Add(Convert.ToInt32(positionValues[i]));
                            }
                            break;

                        case "Rows":
                            gridRows = Convert.ToInt32(attribute.Value);
                            break;

                        case "Columns":
                            gridColumns = Convert.ToInt32(attribute.Value);
                            break;

                        case "CellHeight":
                            cellHeight = Convert.ToInt32(attribute.Value);
                            // The unscaled size is kept separately because SetSize overwrites
                            // cellHeight from the keyboard rectangle.
                            originalCellHeight = cellHeight;
                            break;

                        case "CellWidth":
                            cellWidth = Convert.ToInt32(attribute.Value);
                            originalCellWidth = cellWidth;
                            break;

                        case "CellPaddingTop":
                            top = Convert.ToInt32(attribute.Value);
                            // The flags record which sides the file gave. Sides not given stay 0.
                            flags |= Padding.PaddingFlags.Top;
                            break;

                        case "CellPaddingLeft":
                            left = Convert.ToInt32(attribute.Value);
                            flags |= Padding.PaddingFlags.Left;
                            break;

                        case "CellPaddingBottom":
                            bottom = Convert.ToInt32(attribute.Value);
                            flags |= Padding.PaddingFlags.Bottom;
                            break;

                        case "CellPaddingRight":
                            right = Convert.ToInt32(attribute.Value);
                            flags |= Padding.PaddingFlags.Right;
                            break;
                    } //END switch(attribute.LocalName)
                } //END if(attribute.Value.Length > 0)
            } //END foreach (XmlAttribute attribute in cellProperties)

            // With no padding attribute at all, cellPadding stays null, and AdjustPoints reads it
            // for every button path.
            if (flags != Padding.PaddingFlags.None)
            {
                cellPadding = new Padding(top, left, bottom, right, flags);
            }
        }

        /// <summary>
        /// Extracts the Layout information from the keyboard layout file.
        /// </summary>
        /// <param name="keyboardDocument">Document containing all the keyboards.</param>
        /// <param name="layoutName">Name of the layout.</param>
        /// <param name="layoutType">Indicated if the layout belongs to a Keyboard or a Block.</param>
        private void ExtractLayoutDefinition(XmlDocument keyboardDocument, string layoutName, LayoutType layoutType)
        {
            XmlNode layoutNode = null;
            string LayoutPrefix = "";
            string GridNodeName;
            string KeyDictionaryName;
            string KeyNodeName;
            long GridLength;

            if (layoutType == LayoutType.Block)
            {
                layoutNode = keyboardDocument.DocumentElement.SelectSingleNode("/KeyboardLayouts/Layouts/BlockLayouts/BlockLayout[@Name='" + layoutName + "']");
                LayoutPrefix = "Block";
            }
            else
            {
                layoutNode = keyboardDocument.DocumentElement.SelectSingleNode("/KeyboardLayouts/Layouts/Layout[@Name='" + layoutName + "']");
            }

            if (layoutNode == null)
            {
                throw new Exception("Could not find layout: " + layoutName);
            }

            // Block layouts use BlockGrid, BlockKeys and BlockKey elements; keyboard layouts use
            // Grid, Keys and Key.
            GridNodeName = LayoutPrefix + "Grid";
            KeyDictionaryName = LayoutPrefix + "Keys";
            KeyNodeName = LayoutPrefix + "Key";

            // If no matching key element is found, scanCodePosition stays null.
            foreach (XmlNode node in layoutNode.ChildNodes)
            {
                if (node.LocalName == GridNodeName)
                {
                    ExtractGridProperties(node.Attributes);
                }
                else if (node.LocalName == KeyDictionaryName && node.HasChildNodes && (node.FirstChild.LocalName == KeyNodeName))
                {
                    // The table is sized from the row and column counts read so far, so the grid
                    // element must come before the keys.
                    GridLength = gridRows * gridColumns;
                    scanCodePosition = new long[GridLength, 2];
                    
                    ExtractLayoutKeyDefinitions(node.ChildNodes, LayoutPrefix);
                    // Only the first key element is read; later children are ignored.
                    return;
                }
            }
        }

        /// <summary>
        /// Extracts the position information for the keys from the keyboard layout file.
        /// </summary>
        /// <param name="layoutProperties">Node from the file containing the position
        /// information.</param>
        /// <param name="prefix">Type of the layout Block|Keyboard.</param>
        private void ExtractLayoutKeyDefinitions(XmlNodeList layoutProperties, string prefix)
        {
            long scanCode = 0;
            int itemIndex = 0;
            
            foreach (XmlNode key in layoutProperties)
            {
                // Scan codes do not carry over between keys.
                scanCode = 0;

                foreach (XmlAttribute attribute in key.Attributes)
                {
                    if (attribute.LocalName == "ScanCode" && attribute.Value.Length > 0)
                    {
                        // Read as hexadecimal, so "1C" gives 28.
                        scanCode = Convert.ToInt64(attribute.Value, 16);
                    } else if (attribute.LocalName == "Positions" && scanCode != 0)
                    {
                        // Positions are taken only if ScanCode came earlier on the same element
                        // and was not 0, so attribute order matters.
                        string[] listItems = attribute.Value.Split(UiConstants.xmlListItemSeparators, UiConstants.maxTokensPerXmlString);
                        foreach (string item in listItems)
                        {
                            // Positions are 1-based in the file, so "1" is cell 0. A 0, or a
                            // number past the grid, throws IndexOutOfRangeException. A cell listed
                            // by two keys keeps the later one.
                            itemIndex = Convert.ToInt32(item) - 1;
                            scanCodePosition[itemIndex, 0] = scanCode;
                        }
                    }
                }
            } //END foreach(XmlNode key in layoutProperties)
        }

        /// <summary>
        /// Finds the next point from a collection of points.
        /// </summary>
        /// <param name="uniquePoints">Collection of points.</param>
        /// <param name="fromPoint">Reference point.</param>
        /// <param name="isItYAxis">Indicates if the reference point's and
        /// the point which has to be found can have coincident axis.</param>
        /// <returns>Index of the point in the collection.</returns>
        private int FindNextPoint(ArrayList uniquePoints, PointF fromPoint, bool isItYAxis)
        {
            PointF point;
            int index = 0;

            for (index = 0; index < uniquePoints.Count; index++)
            {
                point = (PointF)uniquePoints[index];
                // Coordinates are truncated to whole units before comparing, so 10.4 and 10.9
                // match but 9.99 and 10.0 do not. With isItYAxis the match shares the Y, giving a
                // horizontal edge; otherwise it shares the X.
                if ((isItYAxis && (int)point.Y == (int)fromPoint.Y) ||
                    (!isItYAxis && (int)point.X == (int)fromPoint.X))
                {
                    break;
                }
            }

            // -1 means no point lies on the required line.
            if (index >= uniquePoints.Count)
                index = -1;

            return index;
        }

        /// <summary>
        /// Finds the unique points from a collection of points.
        /// </summary>
        /// <param name="pathPoints">Collection of points defining a path.</param>
        /// <returns>Collection of unique points.</returns>
        private ArrayList FindUniquePoints(PointF[] pathPoints)
        {
            ArrayList uniquePoints = new ArrayList();
            int matchedCount = 0;
            for (int i = 0; i < pathPoints.Length; i++)
            {
                matchedCount = 0;
                bool pointNotFound = true;
                for (int j = 0; j < pathPoints.Length; j++)
                {
                    if (IsEqual(pathPoints[i], pathPoints[j]))
                    {
                        matchedCount++;
                    }
                }
                // A point that is a corner of an even number of cell rectangles lies on a shared
                // edge or inside the button, so it is dropped. An odd count marks an outline
                // corner. For two cells side by side, the two points on the shared edge appear
                // twice and are dropped, while the four outer corners stay. In an L shape the
                // inner corner appears three times and stays.
                if ((matchedCount % 2) != 0)
                {
                    // The outer loop meets a kept corner as often as it repeats, so this check
                    // adds it only once.
                    foreach (PointF point in uniquePoints)
                    {
                        if (IsEqual(point, pathPoints[i]))
                        {
                            pointNotFound = false;
                            break;
                        }
                    }
                    if (pointNotFound)
                    {
                        uniquePoints.Add(pathPoints[i]);
                    }

                } //END if((matchedCount % 2) != 0)
            }//END for(int i = 0; i < pathPoints.Length; i++)
			return uniquePoints;
        }

        /// <summary>
        /// Creates a path using the position information.
        /// </summary>
        /// <param name="positions">Position information over which the button spans.</param>
        /// <param name="rectangle">Boundary for the button.</param>
        /// <returns>Path for the button.</returns>
        private GraphicsPath GetButtonPath(ArrayList positions, RectangleF rectangle)
        {
            GraphicsPath overAll = null;

            int row = 0;
            int column = 0;
            RectangleF rectToAdd;

            double xAxis = 0, yAxis = 0;
            GraphicsPath buttonPath = new GraphicsPath();

            foreach (int i in positions)
            {
                //Get Row and Column
                row = i / gridColumns;
                column = i % gridColumns;
                //Calcuate position
                xAxis = rectangle.Left + (column * cellWidth);
                yAxis = rectangle.Top + (row * cellHeight);
                // Rounding to 4 decimals, together with Epsilon, lets the corner that neighbouring
                // cells share compare as one point.
                rectToAdd = new RectangleF((float)Math.Round(xAxis, 4),
                                            (float)Math.Round(yAxis, 4),
                                            (float)Math.Round(cellWidth, 4),
                                            (float)Math.Round(cellHeight, 4));//align to 4-th digit after ','
                //Add Rectangle to draw path
                buttonPath.AddRectangle(rectToAdd);
            }

            // AddRectangle gives four corner points per cell. Only the points are kept, and the
            // temporary path is released.
            PointF[] buttonPathPoints = buttonPath.PathData.Points;
            buttonPath.Dispose();
            // An empty position list returns null.
            if(buttonPathPoints.Length>0)
            {
				PointF[] mergedPath = MergeRectangles(buttonPathPoints);
                overAll = CreatePath(mergedPath);
			}
			return overAll;
        }

        /// <summary>
        /// Creates the position information for a button.
        /// </summary>
        /// <param name="scanCode">Scan code of the key which forms the button</param>
        /// <returns>Collection representing the position information.</returns>
        private ArrayList GetButtonPositions(long scanCode)
        {
			int row = 0;
			int column = 0;
			int posIndex = -1;
			int lastRectIndex = -1;
            int lastColumnIndex = -1;
            ArrayList positions = GetPositions(scanCode);
            ArrayList buttonsPositions = new ArrayList();

            // Splits the cells carrying one scan code into separate buttons. A cell joins the
            // current group when the cell to its left or the cell above has the same scan code.
            // The first cell that does not ends the pass and starts the next group. On a 10-column
            // grid, cells 3, 4 and 13 make one button, while cells 3 and 7 make two buttons with
            // the same scan code.
            while (positions.Count > 0)
            {
				ArrayList singleButtonPositions = new ArrayList();

                // Relies on positions being ascending, so the neighbours to the left and above are
                // seen first.
                for (int posCounter = 0; posCounter < positions.Count; posCounter++)
                {
					posIndex = (int)positions[posCounter];
					//Get Row and Column
					row = posIndex / gridColumns;
					column = posIndex % gridColumns;

					if (singleButtonPositions.Count == 0)
					{
						singleButtonPositions.Add(posIndex);
						// Each pass removes at least its first cell, so the outer loop always
						// ends.
						positions.RemoveAt(posCounter);
						posCounter--;
					}
					else
					{
						lastRectIndex = -1;
                        lastColumnIndex = -1;
						// A cell in column 0 only has a cell above it to check, and a cell in row
						// 0 only has one to its left.
						if(column == 0 && row > 0)
						{
							lastColumnIndex = (row - 1) * gridColumns;
						}
						else if(column > 0 && row == 0)
						{
							lastRectIndex = column - 1;
						}
						else if(column > 0 && row > 0)
						{
							lastRectIndex = posIndex - 1;
							lastColumnIndex = (row - 1) * gridColumns;
							lastColumnIndex = lastColumnIndex + column;
						}

						if (!( (lastRectIndex > -1 && scanCodePosition[lastRectIndex, 0] == scanCode) ||
						       (lastColumnIndex > -1 && scanCodePosition[lastColumnIndex, 0] == scanCode) ))
						{
							break;
						}
						else
						{
							singleButtonPositions.Add(posIndex);
							positions.RemoveAt(posCounter);
							posCounter--; //wird in der for-Schleife mittels ++ wieder ausgeglichen
						}
					}
                } //END for(int posCounter = 0; posCounter < positions.Count; posCounter++)

                if (singleButtonPositions.Count > 0)
                {
                    buttonsPositions.Add(singleButtonPositions);
                }
            } //END while(positions.Count > 0)

            return buttonsPositions;
        }

        /// <summary>
        /// Gets the buttons which intersect the given rectangle.
        /// </summary>
        /// <param name="paintRectangle">Rectangle where the buttons should be drawn.</param>
        /// <returns>Collection of buttons.</returns>
        private IEnumerable GetButtonsToRender(Rectangle paintRectangle)
        {
            RectangleF buttonBounds;
            KeyboardButton kbButton = null;
            Hashtable hash = new Hashtable();

            Point location = paintRectangle.Location;
            int startIndex  = keyboardUI.GetPosition(location.X, location.Y);
            int buttonIndex = 0;

            // A paint origin outside the grid returns an empty collection, and nothing is drawn.
            if ((startIndex < 0) || (startIndex >= ScanCodePosition.GetLength(0)))
            {
                return hash;
            }

            RectangleF intersectRectangle = new RectangleF(paintRectangle.X,
                                                           paintRectangle.Y,
                                                           paintRectangle.Width,
                                                           paintRectangle.Height);
            
            // Only cells from the paint origin's cell to the end of the grid are checked; cells
            // before it are skipped.
            for (; startIndex < (GridRows * GridColumns); startIndex++)
            {
                // Empty cells hold 0 in column 1 and so look up button 0; the bounds test keeps it
                // out unless it really meets the rectangle. Every button's Path must already be
                // set by SetSize.
                buttonIndex = (int)ScanCodePosition[startIndex, 1];
                kbButton = (KeyboardButton)keyboardUI.Buttons[buttonIndex];
                buttonBounds = kbButton.Path.GetBounds();

                if (intersectRectangle.IntersectsWith(buttonBounds))
                {				
                    // A button spans several cells, so the table keeps each button once. The order
                    // of its values is unspecified, so buttons are not drawn in layout order.
                    if (!hash.Contains(kbButton))
                        hash.Add(kbButton, kbButton);
				}				
            } //END for(; startIndex < (GridRows * GridColumns); startIndex++)

            return hash.Values;
        }                

        /// <summary>
        /// Gets the position information based on the scan code.
        /// </summary>
        /// <param name="scanCode">Scan code of the key.</param>
        /// <returns>Collection containing the position information.</returns>
        private ArrayList GetPositions(long scanCode)
        {
            ArrayList position = new ArrayList();
            // Returns cell indices in ascending order, which GetButtonPositions depends on.
            for (int i = 0; i < scanCodePosition.GetLength(0); i++)
            {
                if (scanCodePosition[i, 0] == scanCode)
                {
                    position.Add(i);
                }
            }
            return position;
        }

        /// <summary>
        /// Gets all the scan codes for the keyboard layout.
        /// </summary>
        /// <returns>Collection of scan codes.</returns>
        private ArrayList GetScanCodeList()
        {
			int i = 0;
			ArrayList scanCodeList = new ArrayList();

			// Collects each positive scan code once, in the order of its first cell. A 0 marks an
			// empty cell and is left out.
			for(int position = 0; position < scanCodePosition.GetLength(0); position++)
			{
				long scanCode = scanCodePosition[position, 0];
				if(scanCodeList.Count > 0)
				{
					for(i = 0; i < scanCodeList.Count; i++)
					{
						if(scanCode == (long)scanCodeList[i])
						{
							break;
						}
					}
					if(i >= scanCodeList.Count)
					{
						if(scanCode > 0)
						{
							scanCodeList.Add(scanCode);
						}
					}
				}
				else
				{
					if(scanCode > 0)
					{
						scanCodeList.Add(scanCode);
					}
				}
			}

			// A grid with no keys gives null, not an empty list.
			if(scanCodeList.Count <= 0)
			{
				scanCodeList = null;
			}

            return scanCodeList;
        }
        
        /// <summary>
        /// Verifies if two points are close enough.
        /// </summary>
        /// <param name="firstPoint">First point.</param>
        /// <param name="secondPoint">Second point.</param>
        /// <returns>Boolean indicating if the two points are sufficiently close.</returns>
        private bool IsEqual(PointF firstPoint, PointF secondPoint)
        {
            float x = Math.Abs(firstPoint.X - secondPoint.X);
            float y = Math.Abs(firstPoint.Y - secondPoint.Y);
            // Both axes must be within Epsilon, and the bound is inclusive.
            return (x <= Epsilon && y <= Epsilon);
        }

        /// <summary>
        /// Joins the cells positions which have the same scan code
        /// to form the button.
        /// </summary>
        /// <param name="buttonPathPoints">Point specifying the initial
        /// positions of the cell.</param>
        /// <returns>Path after joining the cells.</returns>
		private PointF[] MergeRectangles(PointF[] buttonPathPoints)
        {    
			ArrayList uniquePoints;
			PointF[] drawPoints = null;
			int index = 0;
			int addCount = 0;

			//1st look for unique points
			//These points are only corners of all possible rectangles
			uniquePoints = FindUniquePoints(buttonPathPoints);
			if(uniquePoints.Count == 0)
				return drawPoints;

			//Add first Point
			drawPoints = new PointF[uniquePoints.Count];
			// The outline starts at the first outline corner. Each next point alternately shares
			// its Y (a horizontal edge) and then its X (a vertical edge) with the point before.
			drawPoints[addCount++] = (PointF)uniquePoints[index];
			uniquePoints.RemoveAt(index);
			index = 0;
			bool isItYAxis = true;

			//Process Remaing Points to get a path ready to draw
			while (uniquePoints.Count > 0)
			{
				index = FindNextPoint(uniquePoints, drawPoints[addCount - 1], isItYAxis);
				// If no point lies on the required line, the walk stops, and the unfilled entries
				// of drawPoints remain (0, 0).
				if(index == -1)
					break;
				drawPoints[addCount++] = (PointF)uniquePoints[index];
				uniquePoints.RemoveAt(index);
				isItYAxis = !isItYAxis;
			}

			// A single corner skips padding and rounding.
			if(drawPoints.Length>1)
			{
				//Adjust Padding
				drawPoints = AdjustPoints(drawPoints);

				//Round Edges
				drawPoints = ConvertButtonCorner(drawPoints);
			}

			return drawPoints;
        }

        /// <summary>
        /// Sets the Name and Tag for the buttons in the layout.
        /// </summary>
		private void SetButtonTag()
		{
			int buttonCount = -1;
			int row = 0;
			int column = 0;
			Block block = null;
			KeyboardButton button;
			ArrayList scanCodes;
			
			//Don't loop through buttons are there already, as the only reason to call this
			//function should be that they have changed
			if (keyboardUI.IsLanguageChanged ||  (buttonCount + 1 >= keyboardUI.Buttons.Count))
			{
				scanCodes = GetScanCodeList();

				foreach (long scanCode in scanCodes)
				{
					if (scanCode > 0)
					{
						ArrayList buttonPositions = GetButtonPositions(scanCode);

						foreach (ArrayList positionSet in buttonPositions)
						{
							if (buttonCount + 1 < keyboardUI.Buttons.Count)
							{
								// Existing buttons are reused in order and cleared of labels,
								// pictures and tag before being filled again.
								button = (KeyboardButton)keyboardUI.Buttons[++buttonCount];
								button.Label = "";
								button.DisplayLabel = "";
								button.ShiftedLabel = "";
								button.Tooltip = "";
								button.Picture = null;
								button.InversePicture = null;
								button.Tag = null;
							}
							else
							{
								button = new KeyboardButton(keyboardUI);
								keyboardUI.Buttons.Add(button);
								buttonCount++;
							}
								
							// The index in Buttons, ButtonIndex and column 1 of every covered cell
							// all hold the same number, which GetButtonsToRender relies on.
							button.ButtonIndex = buttonCount;
							button.Positions = positionSet;

							foreach (int position in button.Positions)
							{
								scanCodePosition[position, 1] = buttonCount;
							}

							button.Tag = keyboardUI.KeyFromScanCode(scanCode);
							button.Layout = this;
							button.GetResourceDetails(keyboardUI.KeyResourceManager, keyboardUI.KeyCulture);

							if (gridColumns > 1)
							{
								// Row and column come from the set's first, lowest-numbered cell,
								// so a key spanning several rows belongs to its top row.
								row = (int)positionSet[0] / gridColumns;
								
								if(blockEndPositions.Count > 1)
								{
									column = (int)positionSet[0] % gridColumns;
								}
							}
							
							if(blockEndPositions.Count > 1)
							{
								// End positions are column bounds: the button goes to the first
								// block whose end exceeds its column. With ends 10 and 15, column
								// 12 goes to block 1.
								for(int i = 0; i < blockEndPositions.Count; i++)
								{
									int blockEndPos = (int)blockEndPositions[i];
									if(column < blockEndPos)
									{
										block = (Block)keyboardUI.Blocks[i];
										break;
									}
								}
							}
							else
							{
								// With one end position or none, every button goes to block 0.
								block = (Block)keyboardUI.Blocks[0];
							}

							block.AddButton(button, row);
						} //END foreach (ArrayList positionSet in buttonPositions)
					} //END if (scanCode > 0)
				} //END foreach (long scanCode in scanCodes)
        
				// Buttons left over from a previous layout with more keys are removed, so the list
				// matches the grid.
				while (buttonCount + 1 < keyboardUI.Buttons.Count)
				{
					keyboardUI.Buttons.RemoveAt(buttonCount + 1);
				}
			} //END if (keyboardUI.IsLanguageChanged || ...)
		}		
        #endregion
    }
}
