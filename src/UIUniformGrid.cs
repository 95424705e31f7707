/*
 * Places children in a grid of Columns by Rows equal cells, filled row by row, with the first
 * child placed at FirstColumn in the first row. OnRearrange recomputes the cell size from the
 * content size and positions each visible child inside its cell, shrunk by CellPadding.
 * GetElementArea computes the same cell for a single child, which ChildPositionChanged uses to
 * snap a moved child back into place. OnPaint walks the same cell sequence and clips any child
 * whose bounds spill out of its padded cell. Both constructors clear the
 * RearrangeOnChildLayoutChanged flag.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using Renvaren.UIElements.Design;
using Renvaren.Drawing;
using Renvaren.UIElements.Themes;


namespace Renvaren.UIElements
{
	[Designer(typeof(UIUniformGridDesigner))]
	public class UIUniformGrid : UIPanel
	{
		#region members

		/// <summary>
		/// Number of cells skipped at the start of the first row; every child's cell index is
		/// shifted by this amount and wraps onto later rows.
		/// </summary>
		int m_firsColumn = 0;
		private Thickness m_childPadding = Thickness.Empty;
		/// <summary>
		/// Set by OnRearrange and by the Columns and Rows setters; GetElementArea and OnPaint read
		/// it without recomputing it.
		/// </summary>
		private Size m_cellSize = Size.Empty;
		int m_columns = 2;
		int m_rows = 2;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="UIUniformGrid"/>
		/// </summary>
		public UIUniformGrid()
		{
			this.ResetFlags(ElementInternalFlags.RearrangeOnChildLayoutChanged);
		}

		public UIUniformGrid(UIScrollView src)
			: base(src)
		{
			this.ResetFlags(ElementInternalFlags.RearrangeOnChildLayoutChanged);
		}


		#region Layout grid Properties

		[Category("Layout Grid")]
		[DefaultValue(0)]
		[XmlAttribute]
		public int FirstColumn
		{
			get { return m_firsColumn; }
			set
			{
				if (m_firsColumn != value)
				{
					if (value < 0)
						throw new ArgumentException("Value must be a positive number.");
					m_firsColumn = value;
					Rearrange();
				}
			}
		}

		[Category("Layout Grid")]
		[DefaultValue(2)]
		[XmlAttribute]
		public int Columns
		{
			get { return m_columns; }
			set
			{
				if (m_columns != value)
				{
					if (value < 1)
						throw new ArgumentException("Value must be a positive number.");
					m_columns = value;
					// Keeps the cached cell width in step with the new count before rearranging;
					// for example, 300 pixels of content over 3 columns gives cells 100 wide.
					m_cellSize.Width = this.ContentSize.Width / m_columns;
					Rearrange();
				}
			}
		}

		[Category("Layout Grid")]
		[DefaultValue(2)]
		[XmlAttribute]
		public int Rows
		{
			get { return m_rows; }
			set
			{
				if (m_rows != value)
				{
					if (value < 1)
						throw new ArgumentException("Value must be a positive number.");
					m_rows = value;
					m_cellSize.Height = this.ContentSize.Height / m_rows;
					Rearrange();
				}
			}
		}

		/// <summary>
		/// Derived from the content size and the grid counts, so it is read-only and hidden from
		/// designer serialization.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size CellSize
		{
			get { return m_cellSize; }
		}

		[Category("Layout")]
		[XmlAttribute]
		public Thickness CellPadding
		{
			get { return this.m_childPadding; }
			set
			{
				if (this.m_childPadding != value)
				{
					this.m_childPadding = value;
					Rearrange();
				}
			}
		}

		private bool ShouldSerializeCellPadding()
		{
			return !this.m_childPadding.IsEmpty;
		}
		#endregion

		#region Overrides region

		internal override void SetDefaultChildBehavior(UIElement element)
		{
			element.SetLayoutBehavior(LayoutBehaviorRules.Sizeable);
		}

		internal override void InitChildLayout(UIElement element)
		{
			element.m_layout = ElementLayout.Empty;
		}

		/// <summary>
		/// A child's position in Children plus FirstColumn gives its linear cell number. Example:
		/// with 3 columns, FirstColumn 1 and index 4, cell 5 is row 1, column 2, so X is the left
		/// padding plus 2 cell widths. Hidden children still occupy cells, as they do in
		/// OnRearrange. Scroller elements use the base placement, and the result is an empty
		/// rectangle when the child area has no size or the element is not a child.
		/// </summary>
		protected internal override Rectangle GetElementArea(UIElement ctrl)
		{
			if (!IsScroller(ctrl))
			{
				Size clientSize = this.ChildrenArea;

				if (clientSize.Width > 0 && clientSize.Height > 0)
				{
					int index;
					if ((index = this.Children.IndexOf(ctrl)) >= 0)
					{
						Rectangle layout = new Rectangle(0, 0,
							m_cellSize.Width - m_childPadding.Horizontal,
							m_cellSize.Height - m_childPadding.Vertical);
						index += m_firsColumn;
						int row = index / m_columns;
						int col = index % m_columns;
						layout.X = m_childPadding.Left + col * m_cellSize.Width;
						layout.Y = m_childPadding.Top + row * m_cellSize.Height;
						return layout;
					}
				}
				return Rectangle.Empty;
			}
			return base.GetElementArea(ctrl);
		}
		internal override bool ChildPositionChanged(UIElement ctrl)
		{
			Rectangle elementArea = GetElementArea(ctrl);
			// An empty area means the element has no cell, so the move is reported as not handled.
			if (!elementArea.IsEmpty)
			{
				ctrl.SetGridPanelPosition(elementArea, true);
				return true;
			}
			return false;
		}
		protected override Size OnRearrange(Size contentSize)
		{
			int count = this.Children.Count;
			// Integer division drops the remainder: 305 pixels over 3 columns gives 101-pixel
			// cells and a 303-pixel grid. The cell size is updated even when there are no
			// children.
			m_cellSize = new Size(contentSize.Width / m_columns, contentSize.Height / m_rows);
			if (count == 0)
				return Size.Empty;
			int cellW = m_cellSize.Width;
			int cellH = m_cellSize.Height;
			// Hidden children still advance the column counter, so visible children keep fixed
			// cells no matter which siblings are hidden.
			int col = m_firsColumn;
			int row = 0;
			Rectangle layout = new Rectangle(0, 0, cellW - m_childPadding.Horizontal, cellH - m_childPadding.Vertical);
			for (int i = 0; i < count; i++)
			{
				UIElement child = this.Children[i];
				if (child.ElementIsVisible)
				{
					layout.X = m_childPadding.Left + col * cellW;
					layout.Y = m_childPadding.Top + row * cellH;
					child.SetGridPanelPosition(layout, false);
				}
				// Wrap at the last column. The row count keeps growing past Rows, so extra
				// children are laid out below the grid height that is reported.
				if (col == m_columns - 1)
				{
					col = 0;
					row++;
				}
				else
					col++;
			}
			// The reported size covers the whole grid of cells, not the extent of the children.
			contentSize.Width = cellW * m_columns;
			contentSize.Height = cellH * m_rows;
			return contentSize;
		}

		/// <summary>
		/// Walks the cells in the same order as OnRearrange, so each child is checked against the
		/// cell it was laid out in.
		/// </summary>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle clientArea)
		{
			int cellW = m_cellSize.Width;
			int cellH = m_cellSize.Height;
			int col = m_firsColumn;
			int row = 0;
			Rectangle clip = e.Clip.Rectangle;
			// set rectangle cell
			Rectangle layout = new Rectangle(0, 0, cellW - m_childPadding.Horizontal, cellH - m_childPadding.Vertical);
			// osetrenie posunu layoutu
			Point origin = clientArea.Location;
			Point scrolledorigin = ScrollPosition;
			Point shift = ViewOrigin;
			int count = this.Children.Count;

			clip.Intersect(clientArea);
			// The drawing origin is the client location minus the scroll position plus the view
			// origin, so cell rectangles and child bounds end up in the same drawing coordinates.
			scrolledorigin.Offset(shift.X, shift.Y);
			origin.Offset(-scrolledorigin.X, -scrolledorigin.Y);
			for (int i = 0; i < count; i++)
			{
				UIElement child = this.Children[i];
				if (child.ElementIsVisible)
				{
					Rectangle r = child.Bounds;
					r.Offset(origin.X, origin.Y);
					if (clientArea.IntersectsWith(clip))
					{
						layout.X = origin.X + m_childPadding.Left + col * cellW;
						layout.Y = origin.Y + m_childPadding.Top + row * cellH;

						// A clip is built only when the child overflows its padded cell, so
						// children that fit are drawn without the extra clip work.
						if (r.X < layout.X || r.Y < layout.Y || r.Right > layout.Right || r.Bottom > layout.Bottom)
						{
							UIClip oldClip = e.Clip;
							// The child's own clip is narrowed to its cell, or the cell alone
							// becomes the clip when there is no region. The previous clip is
							// restored after drawing so later children are not limited by it.
							UIClip childClip = m_actualDrawObjects.SetClip(e, r, false);
							if (childClip.Region != null)
								childClip.IntersectClip(e.Graphics, layout);
							else
								childClip = new UIClip(e, layout);
							e.SetClip(childClip);
							child.DrawElement(e, r.Location);
							e.SetClip(oldClip);
							childClip.Region.Dispose();
						}
						else
							child.DrawElement(e, r.Location);
					}
				}
				if (col == m_columns - 1)
				{
					col = 0;
					row++;
				}
				else
					col++;
			}
		}

		#endregion
	}
}
