/*
 * Caches a height for each list row and measures rows lazily through the list view's templates.
 * Two anchor rows, the first and last visible, hold logical positions, so scrolling, hit-testing
 * and bounds lookups walk from a known row rather than from row 0. Data-change events shift, clear
 * or rebuild entries, and any mismatch with DataObjectCount forces a rebuild that keeps custom
 * heights. CalculateDraw runs per paint to find the first, drawn and end rows, and may correct the
 * document height. TemplateList keeps a fixed array of template controls and forwards bulk
 * operations to each non-null slot.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using Renvaren.UIElements.Internals;
using Renvaren.Controls.OutlookControls;


namespace Renvaren.UIElements
{
	internal class DynamicRowsList
	{
		UIBaseListView m_listView;
		ushort[] m_height;
		/// <summary>
		/// An entry packs the height in its low 14 bits with two flags: MeasuredHeight for a
		/// template measurement, CustomHeight for SetCustomHeight. Every flagless entry written
		/// here is 0, meaning the row still needs measuring. Example: a measured 40-pixel row is
		/// stored as 0x8000 | 40 = 0x8028.
		/// </summary>
		const ushort MeasuredHeight = 0x8000, CustomHeight = 0x4000, Mask = MeasuredHeight | CustomHeight;
		int m_contentWidth;
		ListRowInfo m_firstVisibleRow = ListRowInfo.Empty;
		ListRowInfo m_lastVisibleRow = ListRowInfo.Empty;
		/// <summary>
		/// Set by any non-negative SetCustomHeight; while false, ResetAllRows simply reallocates
		/// the array.
		/// </summary>
		bool m_bHasCustomHeights;

		public DynamicRowsList(UIBaseListView listView)
		{
			this.m_listView = listView;
			this.ResetAllRows();
		}

		public void Reset (int width, int row)
		{
			if(row < m_firstVisibleRow.Index)
			{
				m_firstVisibleRow = ListRowInfo.Empty;
				m_lastVisibleRow = ListRowInfo.Empty;
			}
			// A negative last-anchor index makes CalculateDraw recompute the last row and the
			// document height on the next paint.
			m_lastVisibleRow.Index = - 1;	// invalidate current setting

			// A width change or a row-count mismatch invalidates every measured height, so the
			// whole array is rebuilt instead of clearing one row.
			if (m_contentWidth != width || m_height.Length != m_listView.DataObjectCount)
			{
				m_contentWidth = width;
				this.ResetAllRows ();
				return;
			}
			if(0 <= row && row < this.m_height.Length)
			{
				// Entries that carry only the custom flag are kept, and measured entries are
				// cleared for remeasuring.
				if ((this.m_height[row] & Mask) != CustomHeight)
					this.m_height[row] = 0;
			}
		}
		public void OnDataChanged (ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.Reset :
					this.ResetAllRows ();
					break;
				case ListChangedType.ItemAdded :
					m_lastVisibleRow = m_firstVisibleRow = ListRowInfo.Empty;
					int newCount = this.m_listView.DataObjectCount; 
					int oldCount = this.m_height.Length;
					// A growth of exactly one is treated as a single insert, and any other
					// difference rebuilds. Example: length 3, count 4, NewIndex 1: entries 1 and 2
					// move to 2 and 3, and entry 1 becomes 0.
					if (newCount - oldCount == 1)
					{
						Array.Resize (ref this.m_height, newCount);
						for (int i = newCount - 1; i > e.NewIndex; i--)	// the added row
							this.m_height[i] = this.m_height[i- 1];

						this.m_height[e.NewIndex] = 0;	// must be initalized - measure next time	
					}
					else
						ResetAllRows ();
					break;
				case ListChangedType.ItemDeleted :
				{
					m_lastVisibleRow = m_firstVisibleRow = ListRowInfo.Empty;
					int count = this.m_listView.DataObjectCount;
					int length = this.m_height.Length;
					// Single delete: entries after NewIndex move up one, then the array is
					// trimmed. Example: length 4, count 3, NewIndex 1: entries 2 and 3 move to 1
					// and 2.
					if (length - count == 1)
					{
						for (int i = e.NewIndex; i < count; i++)	// the deleted row
							this.m_height[i] = this.m_height[i + 1];
						Array.Resize (ref this.m_height, count);
					}
					else
						ResetAllRows ();
					break;
				}
				case ListChangedType.ItemMoved :
					// Both indices now hold other items, so both lose non-custom heights.
					this.Reset (e.NewIndex);
					this.Reset (e.OldIndex);
					m_lastVisibleRow = m_firstVisibleRow = ListRowInfo.Empty;
					break;
				case ListChangedType.ItemChanged :
					this.Reset (e.NewIndex);
					m_lastVisibleRow = m_firstVisibleRow = ListRowInfo.Empty;
					break;
				default:
					if (m_height.Length != m_listView.DataObjectCount)
						ResetAllRows ();
					break;
			}
		}
		/// <summary>
		/// Drops both anchors and sizes the array to DataObjectCount. Once custom heights exist,
		/// the array is resized in place and only non-custom entries are zeroed, so custom heights
		/// at surviving indices stay; slots added by Array.Resize start at 0.
		/// </summary>
		public void ResetAllRows ()
		{
			int count = m_listView.DataObjectCount;
			m_lastVisibleRow = m_firstVisibleRow = ListRowInfo.Empty;

			if (!m_bHasCustomHeights || this.m_height == null)
			{
				this.m_height = new ushort[count];
			}
			else
			{
				int length = this.m_height.Length;
				if (count != length)	// resize array
					Array.Resize (ref this.m_height, count);
				for (int i = 0; i < count; i++)
				{
					if ((this.m_height[i] & Mask) != CustomHeight)	// not custom -> to be measured
						m_height[i] = 0;
				}
			}
		}
		/// <summary>
		/// With a known old size and a nonzero delta, anchor positions move by the delta. A row
		/// above the first anchor shifts both anchors, the first anchor's own row updates its
		/// height, and rows between the anchors shift only the last one. Example: row 2 goes from
		/// 30 to 50 with anchors at rows 5 and 9, so both positions move down 20. Content is
		/// invalidated in every case.
		/// </summary>
		void OnHeightChanged (int row, int newSize, int oldSize)
		{
			// The old flags are read before the delta, so a row whose old size was unknown takes
			// the unknown-size branch.
			bool bKnownSize = (oldSize & Mask) != 0;
			newSize &= ~Mask;
			oldSize &= ~Mask;
			int delta = newSize - oldSize;
			if (bKnownSize && delta != 0)
			{
				if(row < this.m_firstVisibleRow.Index)
				{
					m_firstVisibleRow.Position += delta;
					m_lastVisibleRow.Position += delta;
				}
				else if (row == m_firstVisibleRow.Index)
				{
					m_firstVisibleRow.Height = newSize;
					if (row == m_lastVisibleRow.Index)
						m_lastVisibleRow.Height = newSize;	// only one row
					else if (row < m_lastVisibleRow.Index)
						m_lastVisibleRow.Position += delta;
				}
				else if(row < this.m_lastVisibleRow.Index)
				{
					m_lastVisibleRow.Position += delta;
				}
				else if(row == m_lastVisibleRow.Index)
				{
					m_lastVisibleRow.Height = newSize;
				}
				// When the last anchor is the final data row, its bottom edge is the document
				// height.
				if (m_lastVisibleRow.Index >= 0 && m_lastVisibleRow.Index == m_listView.DataObjectCount - 1)
					m_listView.CorrectDocumentHeight(m_lastVisibleRow.Position + m_lastVisibleRow.Height);
			}
			else	// incognita
			{
				m_lastVisibleRow = ListRowInfo.Empty;
				if(m_firstVisibleRow.Index > row)
					m_firstVisibleRow = ListRowInfo.Empty;
			}
			m_listView.InvalidateContent ();
		}
		/// <summary>
		/// Only a flagless (zero) entry is measured, so oldSize is 0 here. Any nonzero measurement,
		/// such as 36 stored as 0x8024, calls OnHeightChanged(row, 36, 0), which takes the
		/// unknown-size branch and drops the last anchor.
		/// </summary>
		internal void OnTemplateSelected (int row, UIControl template)
		{
			if (m_listView.DataObjectCount != m_height.Length)
				ResetAllRows ();

			if (0 <= row && row < this.m_height.Length && (this.m_height[row] & Mask) == 0)
			{
				int size = m_listView.MeasureTemplateHeight (null, template);
				int oldSize = this.m_height[row];
				this.m_height[row] = (ushort)(size | MeasuredHeight);
				
				if(oldSize != (ushort)size)
					OnHeightChanged (row, size, oldSize);

			}
		}
		/// <summary>
		/// A negative height returns the row to unmeasured; otherwise the height is flagged custom
		/// so resets keep it. OnHeightChanged runs even when the value is unchanged.
		/// </summary>
		public void SetCustomHeight (int row, int height)
		{
			if (m_listView.DataObjectCount != m_height.Length)
				ResetAllRows ();
			if(0 <= row && row < this.m_height.Length)
			{
				int oldSize = this.m_height[row];
				int size;
				if (height < 0)
					size = 0;
				else
				{
					m_bHasCustomHeights = true;
					size = height | CustomHeight;
				}
				this.m_height[row] = (ushort)size;
				OnHeightChanged (row, size, oldSize);
			}
		}
		public void Reset (int row)
		{
			if (this.m_height.Length != m_listView.DataObjectCount)
				ResetAllRows ();
			if(0 <= row && row < this.m_height.Length)
			{
				ushort prev = m_height[row];
				// The selected row can be measured at an expanded height in CalculateRowHeight, so
				// changing it or the last anchor row invalidates the last anchor.
				if (row == m_listView.SelectedIndex || row == m_lastVisibleRow.Index)
					m_lastVisibleRow.Index = - 1;
				if ((prev & Mask) != CustomHeight)	// not custom -> to be measured
					this.m_height[row] = 0;
			}
		}
		public int Count 
		{ 
			get { return this.m_height.Length; } 
		}
		/// <summary>
		/// Returns the height without flags: 0 for an unmeasured row, -1 for an index out of range.
		/// </summary>
		public int this[int index]	// removes the measure bit
		{
			get 
			{
				if (0 <= index && index < this.m_height.Length)
					return this.m_height[index] & ~Mask;
				else
					return -1;
			}
		}
		/// <summary>
		/// Performs no bounds check, so callers clamp the index first; it measures and stores a
		/// zero entry, then returns the height without flags.
		/// </summary>
		int UnsafeRowHeight (Graphics gx, int iIndex)	// called internally, checked before
		{
			ushort val = this.m_height[iIndex];
			if ((val & Mask) == 0)	// needs measuring
			{
				UIControl template = m_listView.SelectTemplate (iIndex);
				this.m_height[iIndex] = val = (ushort)(m_listView.MeasureTemplateHeight(gx, template)	| MeasuredHeight);
			}
			return val & ~Mask;
		}
		
		/// <summary>
		/// A flagged entry whose height equals tmp.Height is returned at once. Otherwise the row is
		/// measured unless it is custom. The selected row with a non-stretching template is always
		/// measured but not stored, so its expanded height never replaces the cached one. Example:
		/// custom 60, tmp.Height 40, not selected: no measuring, returns 60.
		/// </summary>
		public int CalculateRowHeight (Graphics gx, UIControl tmp, int iIndex)
		{
			if(0 <= iIndex && iIndex < this.m_height.Length)
			{
				if (tmp == null)
					tmp = m_listView.SelectTemplate (iIndex);
				ushort val = this.m_height[iIndex];
				if ((val & Mask) != 0 && (val & ~Mask) == tmp.Height)	// already measured, gx parameter valid
					return val & ~Mask;	// return height field
				bool bExpanded = iIndex == m_listView.SelectedIndex && tmp.VerticalAlignment != VAlignment.Stretch;
				// measure it, custom only when template != active
				if ((val & CustomHeight) != CustomHeight || bExpanded)
				{
					val = (ushort)m_listView.MeasureTemplateHeight(gx, tmp);
					if (!bExpanded)	// do not save expanded height
						this.m_height[iIndex] = (ushort)(val | MeasuredHeight);
				}
				return val & ~Mask;	// return height field
			}
			return 0;
		}
		/// <summary>
		/// Sums the height plus paddingH of each row from iFirst to last after clamping to the
		/// array, and returns 0 for an empty range. Example: rows 40 and 30 with padding 4 give 78.
		/// </summary>
		int CalculateRowHeight (ref Graphics gx, int iFirst, int last, int paddingH)
		{
			int pos = 0;
			// lazy reset - can only happen through DataBinding
			if (m_listView.DataObjectCount != m_height.Length)
				ResetAllRows ();
			if (iFirst < 0)
				iFirst = 0;
			if (last >= m_height.Length)
				last = this.m_height.Length - 1;
			while (iFirst <= last)
			{
				int rowHeight = this.UnsafeRowHeight (gx, iFirst);
				pos += rowHeight + paddingH;
				iFirst++;
			}
			return pos;
		}

		public Rectangle GetCellBounds (int iIndex, ref ListViewInfo rowInfo)
		{
			if(iIndex < 0 || iIndex >= this.m_listView.DataObjectCount)
				return Rectangle.Empty;

			Size sRect = this.m_listView.CellSize;
			int pos;
			int paddingHeight = this.m_listView.CellPadding.Vertical;
			// Rows outside the current draw range get a uniform estimate. Example: cell height 20,
			// padding 4, index 10 gives pos 240. Rows inside the range are summed from
			// StartLogPos.
			if (iIndex < rowInfo.StartIndex || iIndex > rowInfo.EndIndex)
				pos =  iIndex * (sRect.Height + paddingHeight);
			else
			{
				Graphics gx = null;
				pos = rowInfo.StartLogPos;
				pos += this.CalculateRowHeight(ref gx, rowInfo.StartIndex, iIndex - 1, paddingHeight);
				sRect.Height = this.CalculateRowHeight (ref gx, iIndex, iIndex, 0);
				if (gx != null)
					gx.Dispose ();
			}
			return new Rectangle(this.m_listView.CellPadding.Left, m_listView.CellPadding.Top + pos, sRect.Width, sRect.Height);
		}

		// get row from row list
		void CalculateToEnd (ref ListRowInfo rowInfo, int count)
		{
			int vPad = m_listView.CellPadding.Vertical;
			int index = rowInfo.Index;
			
			if(0 <= index && index < count) // safe data lock
			{
				using (Graphics gx = m_listView.ElementContainer.CreateGraphics())
				{
					rowInfo.Height = UnsafeRowHeight(gx, index) + vPad;
					while((index = index + 1) < count)
					{
						int h = UnsafeRowHeight(gx, index);
						rowInfo.Position += rowInfo.Height;
						rowInfo.Height = h + vPad;
						rowInfo.Index = index;
					}
				}
			}
		}
		/// <summary>
		/// True only when index lies between the anchors, the first anchor starts at or below posY,
		/// and the last anchor ends by posY + ctrlHeight.
		/// </summary>
		public bool IsVisible (int index, int posY, int ctrlHeight)
		{
			// fast row size estimation by checking estimated row position
			if (index < this.m_firstVisibleRow.Index || this.m_firstVisibleRow.Position < posY)
				return false;

			posY +=  ctrlHeight;
			int end = m_lastVisibleRow.Position + m_lastVisibleRow.Height;
			if (index > this.m_lastVisibleRow.Index || end > posY)
				return false;

			return true;
		}

		/// <summary>
		/// Starts from the last anchor when index is past it, otherwise from the first anchor when
		/// index is past that, otherwise from row 0, then adds padded heights up to index. The
		/// anchors are not modified. Example: first anchor row 5 at 200 with height 44, and rows 6
		/// and 7 padded to 30 and 50, so row 7 sits at 274 with height 50.
		/// </summary>
		public ListRowInfo GetRowInfo (int index)
		{
			ListRowInfo bestRow;
			int vertPad = this.m_listView.CellPadding.Vertical;
			// limited data evaluation - only until 'index' know
			// compares with last or first visible row - which one is the closest to the optimal 'index'
			if(this.m_lastVisibleRow.Index >= 0 && index > this.m_lastVisibleRow.Index)
				bestRow = m_lastVisibleRow;
			else if(index > this.m_firstVisibleRow.Index)
				bestRow = m_firstVisibleRow;
			else
				bestRow = ListRowInfo.Empty;

			using (Graphics gx = m_listView.ElementContainer.CreateGraphics())
			{
				// The loop adds the current row's height before stepping, so row 0 has to be
				// measured before any rows are added.
				if (bestRow.Index == -1)
				{
					bestRow.Index = 0;
					bestRow.Position = 0;
					bestRow.Height = UnsafeRowHeight (gx, 0) + vertPad;
				}
				for (int i = bestRow.Index + 1; i <= index; i++)
				{
					bestRow.Position += bestRow.Height;
					bestRow.Height = UnsafeRowHeight (gx, i)+ vertPad;
				}
				bestRow.Index = index;
			}
			return bestRow;
		}
		/// <summary>
		/// Stores the row at scrollPos in m_firstVisibleRow. An equal position returns the anchor
		/// directly. Scrolling up walks backwards, measuring until a row ends before scrollPos.
		/// Otherwise it scans forward from the anchor or row 0 and stops at the row whose bottom
		/// passes scrollPos, or at the last row. Example: rows padded to 30 and scrollPos 75 give
		/// row 2 at 60.
		/// </summary>
		int FindIndexOnPosition (Graphics gx, int scrollPos, int count)
		{
			if (count == 0)
			{
				m_firstVisibleRow = ListRowInfo.Empty;
				return 0;
			}
			int pos = 0, index = 0;
			int vPad = m_listView.CellPadding.Vertical;
			if (m_firstVisibleRow.Index >= 0)
			{
				if (scrollPos == m_firstVisibleRow.Position)
					return m_firstVisibleRow.Index;
				index = m_firstVisibleRow.Index;
				pos = m_firstVisibleRow.Position;
				if(scrollPos < m_firstVisibleRow.Position)
				{
					while (pos + m_firstVisibleRow.Height >= scrollPos && index - 1 >= 0)
					{
						index--;
						int h = UnsafeRowHeight (gx, index);
						m_firstVisibleRow.Height = h + vPad;
						pos -= m_firstVisibleRow.Height;
					}
					m_firstVisibleRow.Index = index;
					m_firstVisibleRow.Position = pos;
					return index;
				}
			}
			while(true)
			{
				int h = UnsafeRowHeight (gx, index);
				m_firstVisibleRow.Height = h + vPad;
				if (pos + m_firstVisibleRow.Height > scrollPos || index + 1 >= count)
					break;	// found
				pos +=  m_firstVisibleRow.Height;
				index++;
			}
			m_firstVisibleRow.Index = index;
			m_firstVisibleRow.Position = pos;
			return index;

		}
		/// <summary>
		/// Advances while the current row ends at or before endPos; count-- makes the limit the
		/// last valid index. On exit, height holds the padded height of the row reached.
		/// </summary>
		void CalculateToEnd (Graphics gx, ref int startIndex, ref int startPos, ref int height, int endPos, int count)
		{
			int vPad = m_listView.CellPadding.Vertical;
			count --;
			while (startPos + height <= endPos && startIndex < count)	// until focused row found
			{
				startIndex++;
				startPos += height;
				int h = this.UnsafeRowHeight (gx, startIndex);
				height = h + vPad;
			}
		}
		public int CalculateDraw (Graphics gx, ref ListViewInfo rowInfo, ref ListViewDrawInfo draw, 
			int scrollPos, int viewOffset, int count, int minViewPos, int maxViewPos)
		{
			int clipOffset = 0;
			int newHeight = -1, iVar;
			if (count > (iVar = m_listView.DataObjectCount))
				count = iVar;

			// A visible data row count that differs from the cached heights means the cache is
			// stale, so it is rebuilt before any lookup.
			if (count != this.m_height.Length)
				ResetAllRows ();
			// Example: viewOffset 50 and scrollPos 20 give clipOffset 30 and scrollPos 0, while
			// scrollPos 120 becomes 70.
			if(scrollPos < viewOffset)
			{
				clipOffset += viewOffset - scrollPos;
				scrollPos = 0;
			}
			else
				scrollPos-=viewOffset;

			FindIndexOnPosition (gx, scrollPos, count);	// updates bounds of m_firstVisibleRow
			// Example: first row at 60 with scrollPos 75 gives clipOffset -15, so the partial row
			// is drawn 15 pixels above minViewPos.
			if (m_firstVisibleRow.Position < scrollPos)
				clipOffset -= scrollPos - m_firstVisibleRow.Position;

			rowInfo.StartIndex = m_firstVisibleRow.Index;
			rowInfo.StartLogPos = m_firstVisibleRow.Position;
			rowInfo.StartViewPos =  clipOffset + minViewPos;
			// calc what to draw
			draw.StartDrawIndex = rowInfo.StartIndex;
			draw.StartDrawPos = rowInfo.StartViewPos;
			int h = m_firstVisibleRow.Height;
			CalculateToEnd (gx, ref draw.StartDrawIndex, ref draw.StartDrawPos, ref h, draw.StartClipPos, count);

			rowInfo.EndIndex = draw.StartDrawIndex;
			rowInfo.EndViewPos = draw.StartDrawPos;
			CalculateToEnd (gx, ref rowInfo.EndIndex, ref rowInfo.EndViewPos, ref h, maxViewPos, count);
			// The full walk to the end runs only near the end, with fewer than 10 rows left, or
			// when 1.5 × StartLogPos exceeds the document height. Example: StartLogPos 800 gives
			// 1200 against 1000. The method then returns the corrected height, and otherwise -1.
			if (m_lastVisibleRow.Index < 0)	// unknown last row height, too many rows for now (rough check - 10+)
			{
				int oldViewHeight = rowInfo.StartLogPos * 3 / 2;	// to update more often than rowheight estimation
				int newViewHeight = m_listView.DocumentSize.Height;
				if (count - rowInfo.EndIndex < 10 || oldViewHeight > newViewHeight)
				{							
					ListRowInfo tmpRow = new ListRowInfo(rowInfo.StartIndex);
					tmpRow.Position = rowInfo.StartLogPos;
					CalculateToEnd (ref tmpRow, count);
					m_lastVisibleRow = tmpRow;
					m_listView.CorrectDocumentHeight (tmpRow.Position + tmpRow.Height);
					newHeight = m_listView.DocumentSize.Height;
				}
			}
			// h still holds the end row's padded height, so EndViewPos becomes that row's bottom.
			rowInfo.EndViewPos += h;
			return newHeight;
		}
		/// <summary>
		/// Walks from StartIndex adding padded heights. Example: StartLogPos 100, rows padded to
		/// 40, y 150 returns StartIndex + 1. A y above StartLogPos, or one past the last row, gives
		/// -1.
		/// </summary>
		public int GetRowAtPosition (int y, ref ListViewInfo rowInfo)
		{
			if (y >= rowInfo.StartLogPos)
			{
				Graphics gx = null;
				int vPad = m_listView.CellPadding.Vertical;
				int start = rowInfo.StartLogPos, index = rowInfo.StartIndex, end = m_listView.DataObjectCount;
				int foundIndex = index;	
				while (y > start)
				{
					int h = this.CalculateRowHeight (ref gx, index, index, vPad);
					foundIndex = index;	// intentionally a row before
					if (y < start + h)
						break;
					if (++index >= end) // last row
					{
						foundIndex = -1;
						break;
					}
					start += h;
				}
				if (gx != null)
					gx.Dispose ();
				return foundIndex;
			}
			return -1;
		}
	}

	/// <summary>
	/// Dispose, ResetDrawObjects and RegisterAsTemplate tolerate a disposed (null) list, but the
	/// other bulk methods iterate m_list directly and need the list undisposed.
	/// </summary>
	internal class TemplateList
	{
		/// <summary>
		/// Raised while most bulk operations iterate the templates and set false once they finish.
		/// </summary>
		public bool SuspendTemplateInvalidate;
		UIControl[] m_list;
		Rectangle[] m_rect;

		public TemplateList (int tmpCount)
		{
			m_list = new UIControl[tmpCount];
			m_rect = new Rectangle[tmpCount];
		}
		public void Dispose ()
		{
			if (m_list != null)
			{
				SuspendTemplateInvalidate = true;
				for (int i = 0; i < m_list.Length; i++)
				{
					if (m_list[i] != null)
					{
						m_list[i].Dispose ();
						m_list[i] = null;
					}
				}
				m_list = null;
				SuspendTemplateInvalidate = false;
			}
		}
		public bool IsDisposed
		{
			get { return m_list == null; }
		}
		public IList List
		{
			get { return m_list; }
		}
		public UIControl this[int index]
		{
			get { return m_list[index]; }
			set { m_list[index] = value; }
		}
		public void ResetDrawObjects (DrawObjects.Flags flags)
		{
			if (m_list != null)
			{
				SuspendTemplateInvalidate = true;
				for (int i = 0; i < m_list.Length; i++)
				{
					UIControl ctrl = m_list[i];
					if (ctrl != null)
					{
						// Flags.Empty clears the draw objects completely, and any other flag value
						// is OR-ed into m_flagsEx.
						if (flags == DrawObjects.Flags.Empty)
							ctrl.m_actualDrawObjects.Empty ();
						else
							ctrl.m_actualDrawObjects.m_flagsEx |= flags;
					}
				}
				SuspendTemplateInvalidate = false;
			}
		}
		public void RegisterAsTemplate (UIControl parent)
		{
			if (m_list != null)
			{
				SuspendTemplateInvalidate = true;
				foreach (UIControl ctrl in m_list)
				{
					if (ctrl != null)
						ctrl.RegisterAsTemplate (parent);
				}
				SuspendTemplateInvalidate = false;
			}
		}
		public void Enabled (bool bEnabled)
		{
			SuspendTemplateInvalidate = true;
			foreach (UIControl ctrl in m_list)
			{
				if (ctrl != null)
					ctrl.Enabled = bEnabled;
			}
			SuspendTemplateInvalidate = false;
		}
		public void Scale (SizeF includedFactor, SizeF excludedFactor)
		{
			SuspendTemplateInvalidate = true;
			foreach (UIControl ctrl in m_list)
			{
				if (ctrl != null)
					ctrl.Scale (includedFactor, excludedFactor);
			}
			SuspendTemplateInvalidate = false;
		}
		public void Scale (SizeF factor)
		{
			SuspendTemplateInvalidate = true;
			foreach (UIControl ctrl in m_list)
			{
				if (ctrl != null)
					ctrl.Scale (factor, factor);
			}
			SuspendTemplateInvalidate = false;
		}
		public void SetDataContext (object obj)
		{
			SuspendTemplateInvalidate = true;
			foreach (UIControl ctrl in m_list)
			{
				if (ctrl != null)
					ctrl.DataContext = obj;
			}
			SuspendTemplateInvalidate = false;
		}
		public void ResetFont ()
		{
			SuspendTemplateInvalidate = true;
			foreach (UIControl ctrl in m_list)
			{
				if (ctrl != null)
					ctrl.ResetFont ();
			}
			SuspendTemplateInvalidate = false;
		}
		/// <summary>
		/// Processes only the templates flagged as needing layout, and leaves
		/// SuspendTemplateInvalidate untouched.
		/// </summary>
		public void ApplyLayoutChanges ()
		{
			foreach (UIControl ctrl in m_list)
			{
				if (ctrl != null && ctrl.LayoutRecalculationNeeded)
					ctrl.ProcessLayoutUpdate ();
			}
		}
		public void SetContainer (Renvaren.UIElements.Controls.UIElementControl control, UIControl parent)
		{
			foreach (UIControl ctrl in m_list)
			{
				if (ctrl != null)
					ctrl.SetContainer (control, parent);
			}
		}
	}
}
