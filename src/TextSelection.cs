/*
 * Holds a text selection as a start index and a length, along with the foreground and background
 * brushes used to draw it; a start index of -1 with a length of 0 marks no selection, as in Empty.
 */
namespace Renvaren.UIElements
{
	using System.Drawing;

	internal struct TextSelection
	{
		public SolidBrush ForeBrush;
		public SolidBrush BackBrush;
		public int Length;
		public int StartIndex;

		public TextSelection(SolidBrush selectedBrush)
		{
			this.ForeBrush = null;
			this.BackBrush = null;
			this.Length = 0;
			this.StartIndex = -1;
		}

		public TextSelection(int start, int len, SolidBrush selectedBrush, SolidBrush selectedBackBrush)
		{
			this.StartIndex = start;
			this.Length = len;
			this.ForeBrush = selectedBrush;
			this.BackBrush = selectedBackBrush;
		}

		public static TextSelection Empty = new TextSelection( (SolidBrush)null );
	}
}
