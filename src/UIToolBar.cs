/*
 * A button bar with one selected item, laid out by default along the bottom with the image above
 * the text. It has two scroll modes. In Default mode, a drag past a small threshold moves the
 * items freely. On release, FinishScroll turns that pixel offset into whole-item steps of
 * m_firstVisible and eases the rest back to zero. In Panoramatic mode, the nested PanoramaGesture
 * maps the scroll offset to the item under it, in proportion, and selects that item while the drag
 * is going on. Both modes work on the shared base fields m_scrollPos, m_firstVisible,
 * m_selectedIndex and m_focusedButton. All selection changes go through Select and OnSelect, which
 * raise the cancellable SelectedIndexChanging and then SelectedIndexChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Forms;
using Renvaren.Drawing;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Effects;
using Renvaren.UIElements.Themes;
using Renvaren.Controls.CommonControls;

namespace Renvaren.UIElements
{
	public class UIToolBar : UIBaseButtonBar
	{
		#region Private data

		private ToolbarScrollMode m_toolbarScrollMode;
		private PanoramaGesture m_panoramaGestures;
		/// <summary>
		/// Set to 0 on every mouse down. In Default mode it takes the value -diff at the moment a
		/// drag crosses the threshold, so scrolling starts from 0 instead of jumping. Example: the
		/// threshold is crossed at 12 px, so the offset is -12; a later diff of 20 gives
		/// m_scrollPos 8.
		/// </summary>
		private int m_gestureOffset;

		#endregion

		#region Constructor
        public UIToolBar()
            : this(null, null)
        {
        }

		/// <summary>
		/// These defaults match the values that the ShouldSerialize overrides below treat as not
		/// needing to be written.
		/// </summary>
		internal UIToolBar(UIStyle style, string name)
			: base(style, name)
		{
            this.m_separatorThickness = 0;
			this.m_textImageRelation = TextImageRelation.ImageAboveText;
            this.m_layout.HorizontalAlignment = HAlignment.Stretch;
			this.m_layout.VerticalAlignment = VAlignment.Bottom;
		}
		#endregion

		#region Public properties

		#region Texts and ImageAligns default values

		protected override bool ShouldSerializeTextImageRelation()
		{
			return (m_textImageRelation != TextImageRelation.ImageAboveText);
		}

		protected override bool ShouldSerializeSeparatorThickness()
		{
			return m_separatorThickness != 0;
		}

		#endregion

		#region ButtonSize property

		/// <summary> Size of the toolbar button. If set to 0 size is calculated automaticaly</summary>
		[DefaultValue(0), XmlAttribute]
		public int ButtonSize
		{
			get { return m_buttonSize; }
			set
			{
				if (m_buttonSize != value)
				{
					m_buttonSize = value;
					Rearrange();
				}
			}
		}
		#endregion

		#region ButtonSpacing property

		[DefaultValue(0), XmlAttribute]
		public int ButtonSpacing
		{
			get { return m_buttonSpacing; }
			set
			{
				if (m_buttonSpacing != value)
				{
					m_buttonSpacing = value;
					Rearrange();
				}
			}
		}
		#endregion

        #region ShowSelection property
        /// <summary>
        /// When false, OnSelect still raises its events but then clears m_selectedIndex. No item is
        /// then drawn as selected and SelectedIndex reads -1.
        /// </summary>
        private bool m_bShowSelection = true;
        [DefaultValue(true), XmlAttribute]
        public bool ShowSelection
        {
            get { return m_bShowSelection; }
            set { m_bShowSelection = value; }
        }
        #endregion

		#region SelectedIndex property

		/// <summary> Index of selected item (-1 if none selected)</summary>
		[Browsable(false), DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public int SelectedIndex
		{
			get { return m_selectedIndex; }
			set
			{
				// Goes through Select, so the value is clamped into the item range before it is
				// applied.
				if (m_selectedIndex != value)
					Select(value, 0);
			}
		}

        /// <summary>
        /// Holds the selection saved on an item's MouseDown. An ExternalCheck restores it, and
        /// MouseUp clears it to -1.
        /// </summary>
        private int oldSelection = -1;
		#endregion

		#region ScrollMode property

		[DefaultValue(ToolbarScrollMode.Default), XmlAttribute]
		public ToolbarScrollMode ScrollMode
		{
			get { return m_toolbarScrollMode; }
			set
			{
				if (m_toolbarScrollMode != value)
				{
					// The selection is forced to 0 so that Select reapplies oldSel under the new
					// mode. The gesture object is created first, so Select takes the panorama
					// path. If oldSel was 0, no change events fire.
					int oldSel = m_selectedIndex;
					m_toolbarScrollMode = value;
					m_selectedIndex = 0;
					m_firstVisible = 0;
					if (value == ToolbarScrollMode.Panoramatic)
						m_panoramaGestures = new PanoramaGesture(this);
					else
						m_panoramaGestures = null;
					Invalidate();
					Select(oldSel, 0);
				}
			}
		}

		#endregion

		#endregion

		#region Public methods

		public void Invalidate(int itemIndex)
		{
			if (itemIndex >= 0 && itemIndex < Items.Count)
				InvalidateContent(GetBounds(Items[itemIndex]));
		}

		protected internal override void OnLayoutUpdated()
		{
			base.OnLayoutUpdated();
			// Item positions may have moved, so the cached bar and content lengths are measured
			// again.
			if (m_panoramaGestures != null)
				m_panoramaGestures.Reset();
		}

		protected override void DrawItem(UIPaintEventArgs e, int index, UIBarItem item, Rectangle rect, bool bChecked)
		{
			bool bChange = index == m_selectedIndex;
			// In Default mode, while the mouse is down and no drag scroll has started, the pressed
			// (focused) button is drawn checked instead of the selected one.
			if (m_panoramaGestures == null && UIElementControl.MouseGesture.IsMouseDown)
				bChange = m_scrollPos == ResetedScrollPos ? index == m_focusedButton : bChange;
			base.DrawItem(e, index, item, rect, bChange);
		}

		/// <summary>
		/// Clamps index to 0..Count-1, which gives -1 only when there are no items. Returns true
		/// only when OnSelect actually changed the selection.
		/// </summary>
		public bool Select(int index, int animationDelay)
		{
			if (index < 0)
				index = 0;
			if (index >= Items.Count)
				index = Items.Count - 1;

			if (m_panoramaGestures != null)
			{
				// In panorama mode the scroll offset is moved to the item's own position before
				// selecting, so the strip shows the chosen item.
				if (m_panoramaGestures.ScrollPosToIndex(m_scrollPos) != index)
				{
					int oldPos = m_scrollPos;
					m_scrollPos = m_panoramaGestures.IndexToScrollPos(index);
					if (oldPos != m_scrollPos)
						Invalidate();
				}
				return OnSelect(index, animationDelay);
			}

			// The item is already selected but the strip is dragged out of place. The offset is
			// returned to rest instead, and false is returned.
			if (m_selectedIndex == index && m_scrollPos != ResetedScrollPos)
			{
				// instead canceling operation we need more animation
				if (animationDelay > 0)
					AnimateScroll(index, animationDelay);
				else
				{
					ResetScrollPos();
					InvalidateContent();
				}
			}
			else
				return OnSelect(index, animationDelay);
			return false;
		}

		#endregion

		#region External events

		internal override void OnItemPropertyChanged(UIBarItem item, BarItemPropertyName name)
		{
			// An item's Check property is turned into selection, so checking an item selects it
			// and unchecking the selected one goes through Select(-1).
			if (name == BarItemPropertyName.Check)
			{
				int idx = Items.IndexOf(item);
				if (idx >= 0)
				{
					if (item.Check)
						Select(idx, 0);
					else if (idx == m_selectedIndex)
						Select(-1, 0);
				}
			}
			base.OnItemPropertyChanged(item, name);
			if (ItemPropertyChanged != null)
				ItemPropertyChanged(this, new BarItemPropertyChangedEventArgs(item, name));
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Runs the cancellable change. m_selectedIndex is held at -1 while the old item is
		/// invalidated so it repaints as unselected. Then the new index is stored and
		/// m_firstVisible is adjusted to bring it into view. The Changed event fires before the
		/// ShowSelection clearing, so handlers see the new index.
		/// </summary>
		private bool OnSelect(int index, int animationDelay)
		{
			if (m_selectedIndex != index)
			{
				SelectedIndexChangingEventArgs e = new SelectedIndexChangingEventArgs(index, m_selectedIndex, ChangeAction.None);
				OnSelectedIndexChanging(e);
				if (!e.Cancel)
				{
					int oldSel = m_selectedIndex;
					int first = m_firstVisible < 0 ? 0 : m_firstVisible;
					m_selectedIndex = -1;
					if (animationDelay > 0)
						AnimateScroll(index, animationDelay);
					else if (oldSel >= 0)
						Invalidate(oldSel);
					ResetScrollPos();
					m_selectedIndex = index;
					int visible = VisibleCount;
					// The visible window runs from first through first+visible inclusive. Example:
					// with 10 items, 4 visible, and a selection of 8 outside it, first becomes 8.
					// Since 8+4 >= 10, it is pulled back to 10-1-4 = 5.
					if (!(first <= m_selectedIndex && m_selectedIndex <= first + visible))
					{
						m_firstVisible = m_selectedIndex;
						if (m_firstVisible + visible >= m_items.Count)
							m_firstVisible = m_items.Count - 1 - visible;
						if (m_firstVisible < 0)
							m_firstVisible = 0;
					}
					OnSelectedIndexChanged(EventArgs.Empty);
					if (!m_bShowSelection)
						m_selectedIndex = -1;
					if (index >= 0)
						Invalidate(index);
					Update();

					return true;
				}
			}
			return false;
		}

		#endregion

		#region Internal methods

		internal override void ResetScrollPos()
		{
			// Panoramatic mode keeps its offset, because there the offset itself shows which part
			// of the strip is on screen.
			if (m_toolbarScrollMode == ToolbarScrollMode.Default)
				m_scrollPos = ResetedScrollPos;
		}

		internal override void OnItemChecked(int itemIndex, CheckAction action)
		{
			UIBarItem item = Items[itemIndex];
			// In panorama mode every check action goes to the gesture object, and none of the
			// handling below runs.
			if (m_panoramaGestures != null)
				m_panoramaGestures.OnItemChecked(itemIndex, action);
			else if (action == CheckAction.MouseDown)
			{
				oldSelection = m_selectedIndex;
				Invalidate(item);
				if (m_selectedIndex != -1)
					Invalidate(m_selectedIndex);
			}
			else if (action == CheckAction.MouseUp)
			{
                oldSelection = -1;
                Invalidate(item);
                // OnSelect returns false when the index is unchanged or the change was cancelled.
                // The current selection is then repainted to drop the pressed look.
                if (!OnSelect(itemIndex, 0))
                    if (m_selectedIndex >= 0)
                        Invalidate(m_selectedIndex);
			}
			else if (action == CheckAction.ExternalCheck)
			{
				// Restores the selection saved at MouseDown. With ShowSelection off it restores -1
				// instead.
				OnSelect(m_bShowSelection ? oldSelection : -1, 0);
				Invalidate();
				return;
			}
			// With ShowSelection off, the tapped item is shown selected only while it is pressed.
			if (action == CheckAction.MouseUp && !m_bShowSelection)
				if (m_selectedIndex != -1)
				{
					m_selectedIndex = -1;
					Invalidate(item);
				}
		}

		#endregion


		#region Protected methods
		
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
			m_gestureOffset = 0;
			if (m_panoramaGestures != null)
				m_panoramaGestures.OnMouseDown(e);

			base.OnMouseDown(e);
		}

		protected internal override void OnMouseMove(UIMouseEventArgs e)
		{
			if (m_panoramaGestures != null)
			{
				m_panoramaGestures.OnMouseMove(e);
				return;
			}
			// The drag distance is measured along the bar's axis from where the mouse went down.
			int diff = m_orientation == Orientation.Horizontal ? e.Location.X - e.MouseDownLocation.X : e.Location.Y - e.MouseDownLocation.Y;
			// A drag starts only from rest, and only if the last item ends past the content length
			// and the pointer has moved at least 10 DPI-scaled pixels.
			if (m_scrollPos == ResetedScrollPos)
			{
				if (Items.Count <= 0)
					return;
				int size = m_orientation == Orientation.Horizontal ? ContentSize.Width : ContentSize.Height;
				if (Items[Items.Count - 1].Right <= size)
					return;
				if (Math.Abs(diff) < Constants.DPIScaleX(10))
					return;
				m_gestureOffset = -diff;
			}
			diff += m_gestureOffset;
			if (m_scrollPos != diff)
			{
				m_scrollPos = diff;
				Invalidate();
			}
		}

		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			if (m_panoramaGestures != null)
			{
				m_panoramaGestures.OnMouseUp(e);
				base.OnMouseUp(e);
				return;
			}

			// A drag that moved the strip ends by snapping it into place, and the base class does
			// not get the release as a click.
			if (m_scrollPos != ResetedScrollPos)
				FinishScroll();
			else
				base.OnMouseUp(e);
		}


		/// <summary>
		/// Turns the pixel offset into whole items. A positive offset (dragged toward the start)
		/// steps m_firstVisible back by item size plus spacing. A negative offset steps it forward.
		/// What is left of the offset is then eased to zero.
		/// </summary>
		private void FinishScroll()
		{
			int cnt = Items.Count;
			if (cnt > 0 && m_scrollPos != ResetedScrollPos)
			{
				if (m_scrollPos > 0)
				{
					if (m_firstVisible > 0)
						while (m_firstVisible > 0 && m_scrollPos > 0)
							m_scrollPos -= m_buttonSpacing + Items[--m_firstVisible].m_size;
				}
				else if (m_scrollPos < 0)
				{
					UIBarItem last = Items[cnt - 1];
					int last2 = cnt - 1;
					int visible = this.Orientation == Orientation.Horizontal ? this.ContentSize.Width : this.ContentSize.Height;
					int used = last.m_position + last.m_size;
					// Finds last2, the lowest first index whose trailing items still fit. Example:
					// ten 50 px items at 0..450 (used 500) with visible 180 gives spans 100, 150
					// and then 200, so last2 stops at 7.
					while (last2 > 0 && used - Items[last2 - 1].m_position < visible)
						last2--;
					while (m_firstVisible < last2 && m_scrollPos < 0)
						m_scrollPos += m_buttonSpacing + Items[m_firstVisible++].m_size;
				}
				ScrollToFirstItem();
			}
		}

		/// <summary>
		/// Eases m_scrollPos from its current value to 0 over 300 ms with a cubic curve, repainting
		/// at once on each change. It runs on the calling thread and returns only after that time
		/// has passed. At elapsed t the position is start + f(t)*(0-start)/f(300).
		/// </summary>
		private void ScrollToFirstItem()
		{
			if (m_scrollPos != ResetedScrollPos)
			{
				uint time = 300;
				if (m_firstVisible < 0)
					m_firstVisible = 0;
				IEffectMath func = new PositiveCubicFunc();
				double div;
				uint start = (uint)Environment.TickCount, cur = start, end = start + time;
				int endPos = 0, startPos = m_scrollPos;
				time = (uint)func.Function(time);
				div = (endPos - m_scrollPos) / (double)time;
				while ((cur = (uint)Environment.TickCount) < end)
				{
					int val = (int)func.Function(cur - start);
                    int draw = startPos + (int)(val * div);
					if (draw != m_scrollPos)
					{
						m_scrollPos = draw;
						InvalidateContent();
						Update();
					}
				}
				// The tick loop can end before the curve reaches its end, so the final zero is set
				// explicitly.
				if (m_scrollPos != 0)
				{
					m_scrollPos = 0;
					InvalidateContent();
				}
			}
		}

		/// <summary>
		/// Loops on the calling thread until animationTime ms pass, easing from startPos toward
		/// endPos, then calls ResetScrollPos. When animationTime &lt;= 0, only the reset runs. When
		/// there are no items, it returns early without a reset.
		/// </summary>
		private void AnimateScroll(int newSel, int animationTime)
		{
			if (animationTime > 0)
			{
				if (newSel < 0)
					newSel = 0;
				else if (newSel >= Items.Count)
					newSel = Items.Count - 1;
				if (newSel < 0)
					return;
				IEffectMath func = new PositiveCubicFunc();
				double div;
				int cur = Environment.TickCount, end;
				int oldPos = cur;
				int startPos = (m_scrollPos == ResetedScrollPos ? 0 : m_scrollPos), endPos = startPos;
				end = cur + animationTime;
				animationTime = (int)func.Function(animationTime);
				div = (endPos - startPos) / (double)animationTime;
				while ((cur = Environment.TickCount) < end)
				{
					int val = (int)func.Function(cur - oldPos);
					int draw = startPos + (int)(val * div);
					if (draw != startPos)
					{
						m_scrollPos = draw;
						InvalidateContent();
						Update();
					}
				}
			}
			ResetScrollPos();
		}
		#endregion

		#region Events
		public event SelectedIndexChangingEventHandler SelectedIndexChanging;
		/// <summary>
		/// Handlers can set e.Cancel to stop the change. OnSelect then leaves all state as it was.
		/// </summary>
		protected virtual void OnSelectedIndexChanging(SelectedIndexChangingEventArgs e)
		{
			if (SelectedIndexChanging != null)
				SelectedIndexChanging(this, e);
		}

		public event EventHandler SelectedIndexChanged;
		protected virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, e);
		}

		public event BarItemPropertyChangedEventHandler ItemPropertyChanged;
		#endregion

		#region Appearance

		/// <summary>
		/// Gives buttons the default look with no pressed or focused brush. The "ItemTemplate"
		/// child style gets a highlight gradient with white text for its pressed state. The style
		/// parameter is reused to hold that child style.
		/// </summary>
		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			Colors c = style.DefaultColors;
			m_textAlignment = Alignment.TopStretch;
			c.DefaultButtonAppearance(p, 1);
			p.Pressed.ResetBrush();
			p.Focused.ResetBrush();

			if ((style = style.AddElementStyle("ItemTemplate")) != null)
			{
				UIElementAppearance e = style.UIBaseAppearance;
				style.m_textAlignment = Alignment.TopStretch;

				GradientColor back = c.CreateGradient(c.Highlight, 15);
				UIAppearance.Set(ref e.Pressed,
					back, c.PressedBorder,
					Color.White,
					0);
			}
		}
		#endregion


		#region Panoramatic gesture

		/// <summary>
		/// Treats the whole strip as a panorama. The offset runs from 0 to -(content length - bar
		/// length), and each item has a position on that range in proportion to its centre.
		/// </summary>
		private class PanoramaGesture
		{
			#region Private data

			UIToolBar m_control;
			/// <summary>
			/// m_barSize is the visible length along the axis, and m_itemsSize is the end of the
			/// last item. m_mouseDownScrollPos is the offset at an item's MouseDown, which drags
			/// move from.
			/// </summary>
			int m_barSize, m_itemsSize, m_mouseDownScrollPos;

			#endregion

			#region Constructor

			public PanoramaGesture(UIToolBar bar)
			{
				m_control = bar;
				Reset();
			}

			#endregion

			#region Methods

			public void Reset()
			{
				int cnt = m_control.Items.Count;
				m_barSize = m_control.Orientation == Orientation.Horizontal ? m_control.ContentSize.Width : m_control.ContentSize.Height;
				if (cnt > 0)
				{
					UIBarItem item = m_control.Items[cnt - 1];
					m_itemsSize = item.m_position + item.m_size;
				}
				else
					m_itemsSize = 0;
			}

			/// <summary>
			/// Example: content 1000, bar 400, item at 250 with size 100. Its centre is 300, giving
			/// -(300*600/1000) = -180. The first item maps to 0 and the last to -600. If the
			/// content fits, every item maps to 0.
			/// </summary>
			public int IndexToScrollPos(int index)
			{
				if (index < 1 || m_itemsSize < m_barSize)
					return 0;
				else if (index >= m_control.Items.Count - 1)
					return -(m_itemsSize - m_barSize);

				UIBarItem i = m_control.Items[index];
				return -(int)(((i.m_position + i.m_size / 2) * (m_itemsSize - m_barSize)) / (double)m_itemsSize);
			}

			public int ScrollPosToIndex(int pos)
			{
				int cnt = m_control.Items.Count;
				if (cnt <= 0)
					return -1;

				int maxPos = m_itemsSize - m_barSize;
				if (maxPos > 0)
				{
					if (pos >= maxPos)
						return cnt - 1;
					// Inverse of IndexToScrollPos. An offset of -180 becomes -180*1000/-600 = 300,
					// and the first item whose Right exceeds 300 is returned.
					pos = (int)((pos * m_itemsSize) / (double)(-maxPos));
				}

				for (int i = 0; i < cnt; i++)
				{
					int right = m_control.Items[i].Right;
					if (pos < right)
						return i;
				}
				return cnt - 1;
			}

			public void OnMouseDown(UIMouseEventArgs e)
			{
				Reset();
			}

			public void OnMouseMove(UIMouseEventArgs e)
			{
				int cnt = m_control.Items.Count;
				int diff = m_control.Orientation == Orientation.Horizontal ? e.Location.X - e.MouseDownLocation.X : e.Location.Y - e.MouseDownLocation.Y;
				// This mode scrolls only by offset, so the first visible index is kept at 0.
				m_control.m_firstVisible = 0;
				if (cnt > 0 && diff != 0)
				{
					int oldPos = m_control.m_scrollPos;
					// The offset is clamped to run from 0 down to -(content length - bar length).
					int newPos = m_mouseDownScrollPos - diff;
					if (newPos > 0)
						newPos = 0;
					else
					{
						int min = -(m_itemsSize - m_barSize);
						if (newPos < min)
							newPos = min;
					}
					if (newPos != oldPos)
					{
						m_control.m_scrollPos = newPos;
						m_control.m_focusedButton = ScrollPosToIndex(newPos);
						m_control.m_activeItem = m_control.m_focusedButton >= 0 ? m_control.Items[m_control.m_focusedButton] : null;
						
						if (m_control.m_activeItem != null && m_control.m_activeItem.Enabled)
							m_control.Select(m_control.m_focusedButton, 0);
						m_control.m_scrollPos = newPos;
						m_control.Invalidate();
					}
				}
			}

			/// <summary>
			/// Nothing to do here; the snap on release happens in OnItemChecked on MouseUp.
			/// </summary>
			public void OnMouseUp(UIMouseEventArgs e)
			{
			}

			public void OnItemChecked(int itemIndex, CheckAction action)
			{
				if (action == CheckAction.MouseDown)
				{
					m_control.Select(itemIndex, 0);
					m_mouseDownScrollPos = m_control.m_scrollPos;
				}
				else if (action == CheckAction.MouseUp)
				{
					int oldPos = m_control.m_scrollPos;
					// On release, the strip snaps to the released item's own offset.
					m_control.m_scrollPos = IndexToScrollPos(itemIndex);
					if (m_control.m_scrollPos != oldPos)
						m_control.Invalidate();
				}
			}

			#endregion
		}

		#endregion
	}
}
