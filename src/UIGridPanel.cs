using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using Renvaren.UIElements.Design;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Panel that places each child in the grid cell given by its GridLocation. The cells are
	/// formed by the <see cref="Rows"/> and <see cref="Columns"/>; without lines the whole panel is
	/// one cell.
	/// </summary>
	[Designer(typeof(UIGridPanelDesigner))]
	public class UIGridPanel : UIPanel
	{
		/// <summary>
		/// A collection of grid lines that lays its panel out again when it changes.
		/// </summary>
		public class GridLineCollection : Collection<GridLinePosition>
		{
			private UIGridPanel m_owner;

			internal GridLineCollection(UIGridPanel owner)
			{
				m_owner = owner;
			}

			protected override void InsertItem(int index, GridLinePosition item)
			{
				base.InsertItem(index, item);
				m_owner.OnGridChanged();
			}

			protected override void SetItem(int index, GridLinePosition item)
			{
				base.SetItem(index, item);
				m_owner.OnGridChanged();
			}

			protected override void RemoveItem(int index)
			{
				base.RemoveItem(index);
				m_owner.OnGridChanged();
			}

			protected override void ClearItems()
			{
				base.ClearItems();
				m_owner.OnGridChanged();
			}
		}

		/// <summary>
		/// The children of a grid panel; an element can be added straight into a cell.
		/// </summary>
		[DesignerSerializer(typeof(UIGridPanelElementCollectionCodeDomSerializer), typeof(CodeDomSerializer))]
		public class UIGridElementCollection : UIElement.UIElementCollection
		{
			internal UIGridElementCollection(UIGridPanel owner)
				: base(owner)
			{
			}

			/// <summary>
			/// Adds an element into the cell at the given column and row.
			/// </summary>
			public int Add(UIElement value, int column, int row)
			{
				return Add(value, column, row, 1, 1);
			}

			/// <summary>
			/// Adds an element spanning the given number of columns and rows from the given cell.
			/// </summary>
			public int Add(UIElement value, int column, int row, int columnSpan, int rowSpan)
			{
				int index = Add(value);
				value.GridLocation = new GridLocation(column, row, columnSpan, rowSpan);
				return index;
			}

			/// <summary>
			/// Returns the cell location of an element.
			/// </summary>
			public GridLocation GetGridPosition(UIElement value)
			{
				return value.GridLocation;
			}
		}

		private GridLineCollection m_rows;
		private GridLineCollection m_columns;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIGridPanel"/> class.
		/// </summary>
		public UIGridPanel()
		{
			m_rows = new GridLineCollection(this);
			m_columns = new GridLineCollection(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UIGridPanel"/> class that takes over the scroll state of another panel.
		/// </summary>
		public UIGridPanel(UIScrollView src)
			: base(src)
		{
			m_rows = new GridLineCollection(this);
			m_columns = new GridLineCollection(this);
		}

		/// <summary>
		/// Gets the rows of the grid, from top to bottom.
		/// </summary>
		[Category("Layout")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GridLineCollection Rows
		{
			get { return m_rows; }
		}

		/// <summary>
		/// Gets the columns of the grid, from left to right.
		/// </summary>
		[Category("Layout")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GridLineCollection Columns
		{
			get { return m_columns; }
		}

		/// <exclude/>
		protected override UIElement.UIElementCollection CreateElementCollection()
		{
			return new UIGridElementCollection(this);
		}

		/// <summary>
		/// Places an element in the cell at the given column and row.
		/// </summary>
		public void SetGridPosition(UIElement element, int column, int row)
		{
			GridLocation location = element.GridLocation;
			element.GridLocation = new GridLocation(column, row, location.ColumnSpan, location.RowSpan);
		}

		/// <summary>
		/// Called when the grid location of a child changes.
		/// </summary>
		internal void UpdateGridPosition(UIElement element)
		{
			OnGridChanged();
		}

		private void OnGridChanged()
		{
			SetFlags(ElementInternalFlags.RearrangePanel);
			if (!IsLayoutSuspended)
				Rearrange();
		}

		/// <summary>
		/// Returns the area of the cells an element spans, in content coordinates.
		/// </summary>
		private Rectangle GetCellBounds(UIElement element, Size contentSize)
		{
			int[] heights = GridLinePosition.Arrange(m_rows, contentSize.Height);
			int[] widths = GridLinePosition.Arrange(m_columns, contentSize.Width);
			GridLocation location = element.GridLocation;
			int x = 0, y = 0, width = contentSize.Width, height = contentSize.Height;
			GetSpan(m_columns, widths, location.Column, location.ColumnSpan, ref x, ref width);
			GetSpan(m_rows, heights, location.Row, location.RowSpan, ref y, ref height);
			return new Rectangle(x, y, width, height);
		}

		/// <summary>
		/// Gets the position and size of a span of lines. A span past the last line is cut at the
		/// last line, and an index past it falls into the last line.
		/// </summary>
		private static void GetSpan(GridLineCollection lines, int[] sizes, int index, int span, ref int pos, ref int size)
		{
			if (lines.Count == 0)
				return;
			if (index >= lines.Count)
				index = lines.Count - 1;
			if (index < 0)
				index = 0;
			if (span < 1)
				span = 1;
			int end = Math.Min(lines.Count, index + span);
			pos = lines[index].Location;
			size = 0;
			for (int i = index; i < end; i++)
				size += sizes[i];
		}

		/// <exclude/>
		protected internal override Rectangle GetElementArea(UIElement element)
		{
			if (IsScroller(element))
				return base.GetElementArea(element);
			return GetCellBounds(element, ChildrenArea);
		}

		/// <summary>
		/// Places every child in its cell and returns the content size.
		/// </summary>
		protected override Size OnRearrange(Size contentSize)
		{
			foreach (UIElement child in Children)
				child.RecalculateBounds(GetCellBounds(child, contentSize), false);
			return contentSize;
		}
	}
}
