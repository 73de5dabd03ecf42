using System.Collections;

namespace Tablet.SoftKeyboard.UI
{
	/// <summary>
	/// Wrapper class for an array of Rows.
	/// This class handles the abstract logic for highliting, and manages the array of rows.
	/// </summary>
	public class Block
	{
		private bool isHighlighted = false;
		private ArrayList rows = null;

		public Block()
		{
			rows = new ArrayList();
		}


		/// <summary>
		/// The rows of buttons in the block.
		/// </summary>
		public ArrayList Rows
		{
			get
			{
				return rows;
			}
		}

		/// <summary>
		/// True if the block is highlighted, false otherwise.
		/// </summary>
		public bool IsHighlighted
		{
			get
			{
				return isHighlighted;
			}
		}

		/// <summary>
		/// Highlight the block.
		/// </summary>
		/// <param name="canHighlight">True if the block should be highlighted, false to un-highlight the block.</param>
		public void HighlightBlock(bool canHighlight)
		{
			isHighlighted = canHighlight;
			foreach(Row row in rows)
			{
				row.HighlightRow(canHighlight);
			}
		}

		/// <summary>
		/// Highlight a given row in the block.
		/// </summary>
		/// <param name="rowNumber">The index of the row to highlight.</param>
		/// <param name="canHighlight">True if the row should be highlighted, false to un-highlight the row.</param>
		public void HighlightRowInBlock(int rowNumber, bool canHighlight)
		{
			// Unlike AddButton, this never creates rows, so rowNumber must be an existing index.
			// The block's own IsHighlighted flag is left unchanged.
			Row currentRow = (Row)rows[rowNumber];
			currentRow.HighlightRow(canHighlight);
		}

		/// <summary>
		/// Add a KeyboardButton to the Block.  
		/// If the given rowIndex does not exist, new rows are created until it does.
		/// </summary>
		/// <param name="button">The button to be added.</param>
		/// <param name="rowIndex">The index of the row to add the button to.</param>
		public void AddButton(KeyboardButton button, int rowIndex)
		{
			Row currentRow = null;		    
		    // If rowIndex is already a valid index, newRows is zero or negative and nothing is
		    // added. With 2 rows and rowIndex 4, three empty rows are added so that indices 2 to 4
		    // exist.
		    int newRows = (rowIndex + 1) - rows.Count;
		    for (int i = 0; i < newRows; i++)
		    {
		        rows.Add(new Row());
		    }
		    currentRow = (Row)rows[rowIndex];
		    currentRow.Buttons.Add(button);
		}
	}
}
