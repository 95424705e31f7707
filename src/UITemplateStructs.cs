/*
 * Plain value holders for laying out and drawing list rows. ListRowInfo records one row's index,
 * position and height. ListViewInfo tracks the first and last shown indices along with logical and
 * view positions. ListViewDrawInfo holds a horizontal clip range that InClipHArea tests each
 * template's bounds against.
 */
namespace Renvaren.UIElements
{
    using System;

    using Renvaren.UIElements.Internals;

    /// <summary>
    /// Holder structure for displayed template.
    /// </summary>
    internal struct ListRowInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListRowInfo"/> struct.
        /// </summary>
        /// <param name="c">Index.</param>
        public ListRowInfo(int c)
        {
            Index = c;
            Position = 0;
            Height = 0;
        }

        /// <summary>
        /// Index -1 marks no row, with Position and Height left at 0.
        /// </summary>
        public static readonly ListRowInfo Empty = new ListRowInfo(-1);
        public int Index;
        public int Position;
        public int Height;
    }

    /// <summary>
    /// Holder structure for description of displayed templates.
    /// </summary>
    internal struct ListViewInfo
    {
        public static readonly ListViewInfo Empty = new ListViewInfo(0);
        public int StartIndex;
        public int EndIndex;
        public int StartLogPos;
        public int StartViewPos;
        public int EndViewPos;
        
        public ListViewInfo(int i)
        {
            StartIndex = i;
            StartViewPos = StartLogPos = 0;
            EndIndex = 0;
            EndViewPos = 0;
        }

        /// <summary>
        /// Shifts the logical start and both view positions by the same amount, whereas OffsetView
        /// moves only the view positions and leaves StartLogPos unchanged.
        /// </summary>
        public void Offset(int offset)
        {
            StartLogPos += offset;
            StartViewPos += offset;
            EndViewPos += offset;
        }

        public void OffsetView(int offset)
        {
            StartViewPos += offset;
            EndViewPos += offset;
        }
    } 

    /// <summary>
    /// Holder structure for orchestration of templates drawing.
    /// </summary>
    internal struct ListViewDrawInfo
    {
        public ListViewDrawInfo(int minPos, int maxPos)
        {
            StartClipPos = minPos;
            EndClipPos = maxPos;

            StartDrawIndex = 0;
            StartDrawPos = 0;
            CanScrollInLoop = false;
        }
		/// <summary>
		/// Overlap test against the open clip range: with clip 100..200, bounds Left 150 and Right
		/// 250 pass, since 250 &gt; 100 and 150 &lt; 200, while a template whose Right is exactly
		/// 100 fails.
		/// </summary>
		public bool InClipHArea(UIControl template)
		{
			var tbounds = template.Bounds;
			return tbounds.Right > StartClipPos && tbounds.Left < EndClipPos;
		}
        public int StartDrawIndex;
        public int StartDrawPos;
        public int StartClipPos;
        public int EndClipPos;
        public bool CanScrollInLoop;
    }
}
