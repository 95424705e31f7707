/*
 * Implements a bar of clickable items laid out in a single row or column, drawing every item
 * through one shared button template rather than a child control per item. Adding, removing or
 * hiding items, resizing and orientation or font changes all call Rearrange, and OnLayoutUpdated
 * then computes each item's m_position and m_size along the bar. Painting, hit testing and
 * invalidation all turn those positions into content coordinates the same way: subtract the first
 * visible item's position and add m_scrollPos unless it holds the ResetedScrollPos sentinel. Mouse
 * and key handling track a focused index and an active item and report clicks through the
 * OnItemChecked hook.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Renvaren.UIElements.Internals;
using Renvaren.Controls;
using Renvaren.UIElements.Themes;
using System.ComponentModel;
using Renvaren.UIElements.Design;
using System.Xml.Serialization;

namespace Renvaren.UIElements
{
	#region UIBaseButtonBar class implementation
	/// <summary>
	/// Base class for UIButtonBar and UICenturionBar.
	/// Custom controls that are inherited from this control can receive user actions.
	/// </summary>
	[Designer(typeof(UIBaseButtonBarDesigner))]
	public class UIBaseButtonBar : UIControl
	{
		/// <summary>
		/// Indexes into m_templates; Count is not a template and only sizes the list.
		/// </summary>
		internal enum Template
		{
			Item,
			LeftArrow,
			RightArrow,
			Count
		}

		internal TemplateList		m_templates = new TemplateList((int)Template.Count);
		internal Orientation		m_orientation;
		internal TextImageRelation	m_textImageRelation = TextImageRelation.ImageBeforeText;
		/// <summary>
		/// Index used to restore the focused button once a mouse release has been handled.
		/// </summary>
		internal int				m_selectedIndex = -1;
		private ImageListEx         m_imageList;
		private Color				m_imageTransparentColor = System.Drawing.Color.Transparent;
		private int					m_textImageSpacing;
		/// <summary>
		/// -1 means no explicit thickness: painting then falls back to BorderOffset and draws the
		/// line one thickness earlier.
		/// </summary>
		internal int				m_separatorThickness = -1;

		internal int				m_buttonSpacing;
		/// <summary>
		/// When positive, every visible item gets exactly this size; when zero or less,
		/// OnLayoutUpdated divides the content length among the visible items.
		/// </summary>
		internal int				m_buttonSize;

		internal Point				m_originOffset = Point.Empty;
		internal int				m_scrollPos = ResetedScrollPos;
		/// <summary>
		/// int.MinValue marks "no scroll offset"; every reader treats it as 0 rather than using it
		/// in arithmetic.
		/// </summary>
		internal static int			ResetedScrollPos = int.MinValue;
		/// <summary>
		/// Index of the item the layout is drawn from; clamped into the item range and moved onto a
		/// visible item by OnLayoutUpdated and FirstVisible.
		/// </summary>
		internal int				m_firstVisible;
		internal int				m_focusedButton = -1;
		/// <summary>
		/// Set only while a mouse press on an enabled item is in progress, so OnMouseUp can ignore
		/// releases that began elsewhere.
		/// </summary>
		internal UIBarItem			m_activeItem;
		internal UIBarItemCollection m_items;

		public UIBaseButtonBar()
			: this( null, null )
		{
		}
		internal UIBaseButtonBar( Renvaren.UIElements.Themes.UIStyle style, string name )
			: base( style, name )
		{
		}

		internal override ElementInternalFlags DefaultFlags()
		{
			return ElementInternalFlags.IsFocusable | ElementInternalFlags.ClipContent | ElementInternalFlags.ClipRoundedBounds |
				ElementInternalFlags.IsTabStop;
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing && m_items != null )
				m_items.DisposeAndClear();
			m_items = null;

			base.Dispose( disposing );
		}

		#region Public Properties
		internal override TemplateList Templates
		{
			get { return m_templates; }
		}
		[Category("Items")]
		[FilterElement("Renvaren.UIElements.Design.FilterUIBaseButtonBarItemTemplate")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIButton ItemTemplate
		{
			get	
			{
				// Built lazily on first access, marked non-focusable and registered as a template
				// of this bar, and its Invalidated event repaints the whole bar, since every item
				// is drawn with it.
				UIButton itemTemplate = (UIButton)m_templates[(int)Template.Item];
				if( itemTemplate == null )
				{
					itemTemplate = OnCreateItemTemplate();
					itemTemplate.IsFocusable = false;
					itemTemplate.RegisterAsTemplate( this );
					itemTemplate.Invalidated += new UIInvalidateEventHandler(ItemInvalidated);
					m_templates[(int)Template.Item] = itemTemplate;
				}
				return itemTemplate;
			}
		}

		protected internal override Size DefaultSize
		{
			get
			{
				return new Size( 200, 30 );
			}
		}

		protected override Size OnCalculateDesiredContentSize()
		{
			// With a parent the bar fills the parent's content length along its orientation and is
			// 30 pixels across.
			if( Parent != null )
			{
				if( m_orientation == Orientation.Horizontal )
					return new Size( Parent.ContentSize.Width, 30 );
				else
					return new Size( 30, Parent.ContentSize.Height);
			}
			return base.OnCalculateDesiredContentSize ();
		}

		public override Renvaren.Drawing.Alignment TextAlignment
		{
			get
			{
				// The bar's alignment lives on the item template, so the getter reads it from
				// there and the setter writes both the template and the base value.
				return (Renvaren.Drawing.Alignment)ItemTemplate.TextAlignment;
			}
			set
			{
				ItemTemplate.TextAlignment = (Renvaren.Drawing.Alignment)value;
				base.TextAlignment = value;
			}
		}

		[Category("Appearance")]
		[DefaultValue(Orientation.Horizontal)]
		[XmlAttribute]
		public Orientation Orientation
		{
			get { return m_orientation; }
			set
			{
				if( m_orientation != value )
				{
					// The hook runs before Rearrange so subclasses can adjust state before
					// positions are recomputed along the new axis.
					m_orientation = value;
					OnOrientationChanged();
					Rearrange();
				}
			}
		}

		[Category("Appearance")]
		[Description("Gets or sets the position of text and image relative to each other.")]
		[XmlAttribute]
		public TextImageRelation TextImageRelation
		{
			get { return m_textImageRelation; }
			set
			{
				if( m_textImageRelation != value )
				{
					m_textImageRelation = value;
					SetAutoSizeInvalid();
					Invalidate ();
				}
			}
		}
		protected virtual bool ShouldSerializeTextImageRelation()
		{
			return m_textImageRelation != TextImageRelation.ImageBeforeText;
		}
		
		[Category("Appearance")]
		[Description("Gets or sets the ImageList that contains the Images displayed on the bar item.")]
		public ImageListEx ImageList
		{
			get { return m_imageList; }
			set	
			{
				if( m_imageList != value )
				{
					// Items that have their own image list keep it; only items with none, or with
					// the bar's old list, follow the bar to the new list.
					foreach( UIBarItem item in Items )
					{
						ImageListEx il = item.ImageList;
						if( il == null || il == m_imageList )
							item.ImageList = value;
					}

					m_imageList = value;
					SetAutoSizeInvalid();
					Invalidate ();
				}
			}
		}
		protected virtual bool ShouldSerializeImageList()
		{
			return m_imageList != null && m_imageList.Images.Count > 0;
		}
		public virtual void ResetImageList()
		{
			if( m_imageList != null )
				m_imageList = null;
		}

		[Category("Appearance - Image")]
		[Description("Gets or sets the spacing between text and image.")]
		[DefaultValue(0)]
		[XmlAttribute]
		public int TextImageSpacing
		{
			get { return m_textImageSpacing; }
			set 
			{
				if( m_textImageSpacing != value )
				{
					m_textImageSpacing = value;
					Invalidate ();
				}
			}
		}

		[Category("Appearance - Section")]
		[Description("Indicates whether specified color should be used as transparent.")]
		[DefaultValue(typeof(System.Drawing.Color), "Transparent")]
		[XmlAttribute]
		public Color ImageTransparentColor
		{
			get { return m_imageTransparentColor; }
			set 
			{
				// An empty color is stored as Transparent so the default and the serialized value
				// match.
				if( value.IsEmpty )
					value = Color.Transparent;
				if( value != m_imageTransparentColor )
				{
					m_imageTransparentColor = value;
					// Only items still sharing the bar's image list take the bar's transparent
					// color.
					foreach( UIBarItem item in Items )
					{
						if( item.ImageList == m_imageList ) 
							item.ImageTransparentColor = value;
					}
					Invalidate();
				}
			}
		}
		[Category("Appearance")]
		[XmlAttribute]
		public int SeparatorThickness
		{
			get { return m_separatorThickness; }
			set
			{
				if( m_separatorThickness != value )
				{
					m_separatorThickness = value;
					InvalidateContent();
				}
			}
		}
		protected virtual bool ShouldSerializeSeparatorThickness()
		{
			// Serialized only when it differs from the -1 "fall back to BorderOffset" value.
			return m_separatorThickness != -1;
		}
		#endregion  //Public Properties
		
		#region virtual methods
		protected virtual UIButton OnCreateItemTemplate()
		{
			UIButton item = new UIButton();
			// Zero pressed offset keeps item content from shifting while the button is pressed.
			item.PressedContentOffset = 0;
			return item;
		}

		protected virtual void OnOrientationChanged()
		{
		}
		#endregion //virtual methods

		/// <summary>
		/// Returns the index of the visible item under pt in content coordinates, or -1 when there
		/// are no items, the point is outside the content or it falls in a gap. Items are measured
		/// relative to the first visible one, shifted by any scroll offset: with the first visible
		/// item at position 70, no scroll and pt.X = 30, an item at 70 with size 60 gives p = 0 and
		/// 0 &lt;= 30 &lt; 60, so that item is returned.
		/// </summary>
		public virtual int GetItemAtPoint( Point pt)
		{
			Size size = this.ContentSize;
			Rectangle rect = new Rectangle(0, 0, size.Width, size.Height);
			int itemCount = Items.Count;

			if( itemCount <= 0)
				return -1;
			if( !rect.Contains( pt ) )
				return -1;

			int m = 0, lineSize = 0;
			if( m_orientation == Orientation.Horizontal )
			{
				m = pt.X;
				lineSize = rect.Width;
			}
			else 
			{
				m = pt.Y;
				lineSize = rect.Height;
			}
			
			if( m >= 0 && m < lineSize )
			{
				int offset = this.FirstVisible.m_position;
				if( m_scrollPos != ResetedScrollPos)
					offset -= m_scrollPos;
				
				// The search starts at the first visible index, so items before it can never be
				// hit.
				for( int i = m_firstVisible; i < itemCount; i++ )
				{
					UIBarItem ui = this.Items[i];
					if( !ui.Visible ) 
						continue;
					int p = ui.m_position - offset;
					if (p > m || p + ui.m_size <= m)
						continue;

					return i;
				}
			}

			return -1;
		}

		#region Public methods
		// The first visible item is the item from which the algorithm that puts items into the container starts at the beginning
		// It is necessary to instantly know this item if user wants to scroll the container
		protected UIBarItem FirstVisible
		{
			get
			{
				int itemCount = Items.Count;
				if( itemCount > 0)
				{
					// Clamps the stored index as a side effect, so later readers see a valid
					// index.
					if( m_firstVisible < 0 )
						m_firstVisible = 0;
					else if( m_firstVisible >= itemCount )
						m_firstVisible = itemCount - 1;
					return (UIBarItem)m_items[m_firstVisible];
				}
				return null;
			}
		}
		// firstVisible. argument is necessary because sometimes there are items that have size 0 -
		// - and so have the same position as their neighbours have.	
		internal int VisibleCount
		{
			get
			{
				// The result is how many items after the first visible one start within the
				// content length: with width 200 and positions 0, 70, 140, 210, item 3 exceeds it
				// and 3 - 1 - 0 = 2 is returned.
				int firstVisible = (m_firstVisible < 0) ? 0 : m_firstVisible;

				int itemCount = Items.Count;
				if( itemCount <= 0)
					return 0;

				int contSide = (Orientation == Orientation.Horizontal) ? ContentSize.Width : ContentSize.Height;

				int startPosition = m_items[firstVisible].m_position;
				for( int i = firstVisible; i < itemCount; i++ )
				{
					if( contSide < m_items[i].m_position - startPosition )
						return (i - 1 - firstVisible);
				}

				return (itemCount - 1 - firstVisible);
			}
		}	
		#endregion //Public methods

		#region Invalidation
		// Find the rectangle to invalidate.
		public void Invalidate(UIBarItem item)
		{
			// Hidden items have no area on screen, so nothing is invalidated for them.
			if (item.Visible)
				InvalidateContent( GetBounds( item ) );
		}
		private void ItemInvalidated(object sender, UIInvalidateEventArgs e)
		{
			Invalidate();
		}
		protected virtual Rectangle GetBounds( UIBarItem item )
		{
			UIBarItem firstVisible = FirstVisible;
			if( firstVisible != null )
			{
				// Same mapping as hit testing and painting: position relative to the first visible
				// item plus the scroll offset, spanning the full cross-axis extent.
				int offset = ( m_scrollPos == ResetedScrollPos ) ? 0: m_scrollPos;
				if( m_orientation == Orientation.Horizontal )
					return new Rectangle( item.m_position - firstVisible.m_position + offset, 0, item.m_size, ContentSize.Height );
				else
					return new Rectangle( 0, item.m_position - firstVisible.m_position + offset, ContentSize.Width, item.m_size );
			}
			return Rectangle.Empty;
		}
		#endregion //Invalidation

		protected override void OnForegroundChanged(object sender, UITextEventArgs e)
		{
			// Cached draw objects of the templates depend on text settings, so they are dropped
			// before the base handler runs.
			m_templates.ResetDrawObjects( DrawObjects.Flags.FontChanged );
			base.OnForegroundChanged (sender, e);
		}
		protected internal override void OnFontChanged( UIElement fontOwner, System.Drawing.Font font )
		{
			m_templates.ResetDrawObjects( DrawObjects.Flags.FontChanged );
			base.OnFontChanged (fontOwner, font);
			// Item sizes may depend on the font, so positions are recomputed.
			this.Rearrange();
		}
		/// <summary>
		/// Paints one item by borrowing the shared template: the item's state images, text, check
		/// and enabled state are loaded onto it, it is drawn at rect, and its own state images are
		/// put back afterwards. Text, Check and Enabled are not restored, so each call must set
		/// them all before drawing.
		/// </summary>
		protected virtual void DrawItem(UIPaintEventArgs e, int index, UIBarItem item, Rectangle rect, bool bChecked)
		{
			UIButton itemTemplate = this.ItemTemplate;
			if( item.m_stateImages != null )
			{
				item.m_stateImages.TextImageRelation = this.m_textImageRelation;
				item.m_stateImages.TextImageSpacing = this.m_textImageSpacing; 
				item.m_stateImages.ImageAlignment = itemTemplate.ImageAlignment;
			}

			UIStateIcons tempIcon = itemTemplate.m_stateImages;
			itemTemplate.m_stateImages = item.m_stateImages;

			itemTemplate.Text = item.Text;
			itemTemplate.Check = bChecked;
			itemTemplate.Enabled = item.Enabled;
			itemTemplate.DrawElement( e, rect.Location, rect.Size );

			itemTemplate.m_stateImages = tempIcon;
		}
		protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
		{
			// Only a positive thickness is scaled, which keeps the -1 sentinel intact; spacing and
			// size use the width factor whatever the orientation.
			if( this.m_separatorThickness > 0 )
				this.m_separatorThickness = (int)(this.m_separatorThickness * factor.Width);
			
			this.m_buttonSpacing = (int)(m_buttonSpacing * factor.Width);
			this.m_buttonSize = (int)(m_buttonSize * factor.Width);

			base.ScaleElement (factor, specified);
		}
		protected override void OnResize(Size newCtrlSize)
		{
			base.OnResize(newCtrlSize);
			Rearrange();
		}
		internal virtual void Rearrange()
		{
			// Marks the layout as out of date and repaints the content.
			SetFlags( ElementInternalFlags.LayoutUpdated );
			InvalidateContent();
		}
		/// <summary>
		/// Assigns m_position and m_size to every item along the bar; hidden items get size 0 and
		/// take no space. With a fixed m_buttonSize of 50, spacing 4 and separator 2, visible items
		/// start at 0, 56 and 112.
		/// </summary>
		protected internal override void OnLayoutUpdated()
		{
			int position = 0;
			int itemCount = this.Items.Count;
			if( itemCount > 0 )
			{
				int separatorThickness = ( m_separatorThickness > 0 ) ? this.m_separatorThickness : 0;

				if( m_buttonSize > 0)
				{
					foreach( UIBarItem item in this.Items )
					{
						item.m_position = position;
						if( item.Visible )
						{
							item.m_size = this.m_buttonSize;
							position += (item.m_size + this.m_buttonSpacing + separatorThickness);
						}
						else
							item.m_size = 0;
					}
				}
				else
				{
					int actualButtonSize;
					// Without a fixed size the content length is shared: width 200 and three
					// visible items with no spacing give size 200 / 3 = 66 at positions 0 and 66,
					// and the last item gets 200 - 132 = 68 so the rounding remainder is absorbed.
					int containerSize = (this.m_orientation == Orientation.Horizontal) ? ContentSize.Width : ContentSize.Height;

					int countVisible = 0;
					foreach(UIBarItem item in Items)
						if( item.Visible ) countVisible++;
						else {item.m_position = 0; item.m_size = 0;}

					if( countVisible > 0 )
					{
						int buttonSpacing;
						if( this.m_buttonSpacing > 0 )
						{	//assuming that's what the user want
							buttonSpacing = this.m_buttonSpacing;
							// With spacing 10, width 200 and three items: (200 - 2 * 10) / 3 = 60,
							// placing items at 0, 70 and 140 with the last one 200 - 140 = 60
							// wide.
							actualButtonSize = (containerSize-(countVisible-1)*buttonSpacing)/countVisible;
							//find optimal buttonSpacing
							if( countVisible > 1 )
								buttonSpacing = (containerSize-countVisible*actualButtonSize)/(countVisible-1);
						}
						else
						{
							actualButtonSize = containerSize/countVisible;
						}

						int j = 0;
						for( int i = 0 ; i < itemCount; i++ )
						{
							UIBarItem item = this.Items[i];
							item.m_position = position;
							if( item.Visible )
							{
								item.m_size = (j < countVisible-1) ? actualButtonSize : containerSize - position;
								position += (item.m_size + this.m_buttonSpacing + separatorThickness);
								j++;
							}
							else
								item.m_size = 0;
						}
					}
				}

				// Keeps the first visible index valid after items were added or removed.
				if( m_firstVisible < 0 )
					m_firstVisible = 0;
				else if( m_firstVisible >= itemCount )
					m_firstVisible = itemCount-1;

				if( !m_items[m_firstVisible].Visible )
				{
					int tempFirst = m_firstVisible;
					while( ++m_firstVisible < itemCount && !m_items[m_firstVisible].Visible );
					if( m_firstVisible == itemCount )
					{
						m_firstVisible = tempFirst;
						while( --m_firstVisible > 0 && !m_items[m_firstVisible].Visible );
						if( m_firstVisible < 0 )
							m_firstVisible = 0;
					}
				}
			}
			base.OnLayoutUpdated();
		}
		internal virtual void ResetScrollPos()
		{
			m_scrollPos = ResetedScrollPos;
		}

		private void DrawLine(UIPaintEventArgs e, Rectangle r, Color lineColor, SolidBrush lineBrush)
		{
			// Drawing is limited to the part of the line inside the clip rectangle.
			r.Intersect( e.Clip.Rectangle );
			// An opaque brush paints directly; without one the line color is blended into the
			// virtual buffer, which keeps partial alpha.
			if( lineBrush != null )
				e.Graphics.FillRectangle( lineBrush, r );
			else
				e.VirtualBuffer.BlendRect( r, lineColor );
		}
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			int maxIndex = (this.m_items != null) ? this.m_items.Count : 0;
			// Reset on every paint and recomputed below from the scroll offset and first visible
			// item.
			this.m_originOffset = Point.Empty;
			if( this.m_items != null && maxIndex > 0 )
			{
				Rectangle r = e.Clip.Rectangle;
				Point p = rect.Location;	
				SolidBrush lineBrush = null;

				Color lineColor = this.BorderColor;

				int offset = (this.m_scrollPos == ResetedScrollPos) ? 0 : this.m_scrollPos;
				int separatorThickness = this.m_separatorThickness;
				int gapAdjustment = 0;
				// A negative setting uses BorderOffset as the thickness and shifts each line back
				// by that amount so it overlaps the item's trailing edge.
				if( separatorThickness < 0 )
				{
					separatorThickness = this.BorderOffset;
					gapAdjustment = -separatorThickness;
				}

				// A brush is created when the color is fully opaque or when there is no virtual
				// buffer to blend into; otherwise DrawLine blends.
				if( separatorThickness > 0 && (lineColor.A == 255 || e.VirtualBuffer == null) ) 
					lineBrush = new SolidBrush( lineColor );

				UIBarItem firstVisible = this.FirstVisible;
				r.Intersect( rect );

				if( this.Orientation == Orientation.Horizontal )
				{
					// Item positions are turned into screen x coordinates by this origin, so items
					// before the first visible one get negative coordinates and are skipped by the
					// clip test.
					this.m_originOffset.X = offset - firstVisible.m_position;
					int cornerX = p.X + this.m_originOffset.X;
					int top = p.Y;
					int height = rect.Height;

					//find the visible elements
					for (int i = 0; i < maxIndex; i++)
					{
						UIBarItem 		uiItem = this.Items[i];
						bool bChecked	= uiItem.Check;
						if( !uiItem.Visible )
							continue;

						int left = cornerX + uiItem.m_position;
						
						//the right border of the first visible item is not in the clipped area
						if( left > r.Right )
							break;
						if( left + uiItem.m_size <= r.Left)
							continue;

						Rectangle itemRect = new Rectangle( left, top, uiItem.m_size, height );

						this.DrawItem( e, i, uiItem, itemRect, bChecked );

						// A separator follows every visible item except the one with the last
						// index.
						if( separatorThickness > 0 && i < maxIndex - 1 )
						{ 
							itemRect = new Rectangle( itemRect.Right + gapAdjustment, rect.Top, separatorThickness, height );
							DrawLine( e, itemRect, lineColor, lineBrush);
						}
					}
					
				}
				else
				{
					// Same mapping as the horizontal case, applied to y.
					this.m_originOffset.Y = offset - firstVisible.m_position;
					int left = rect.X;
					int cornerY = p.Y + this.m_originOffset.Y;
					int width = rect.Width;
					//find the visible elements
					for (int i = 0; i < maxIndex; i++)
					{
						UIBarItem 		uiItem = this.Items[i];
						bool bChecked	= uiItem.Check;
						if( !uiItem.Visible )
							continue;

						int top = cornerY + uiItem.m_position;

						//the bottom border of the first visible item is not in the clipped area
						if( top > r.Bottom )
							break;
						if( top + uiItem.m_size <= r.Top)
							continue;

						Rectangle itemRect = new Rectangle( left, top, width, uiItem.m_size );

						this.DrawItem( e, i, uiItem, itemRect, bChecked );

						if( separatorThickness > 0 && i < maxIndex - 1 )
						{
							itemRect = new Rectangle( itemRect.Left, itemRect.Bottom + gapAdjustment, width, separatorThickness );
							DrawLine( e, itemRect, lineColor, lineBrush);
						}
					}
				}

				// The brush is created per paint and disposed here once all separators are drawn.
				if( lineBrush != null)
				{
					lineBrush.Dispose();
					lineBrush = null;
				}

			}
		}
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
			// Any scroll offset is dropped before hit testing, so the press is located against the
			// unscrolled layout.
			this.ResetScrollPos();
			this.m_focusedButton = this.GetItemAtPoint(e.ContentLocation);
			// Only an enabled item under the pointer becomes active; otherwise the press is
			// ignored by this bar.
			this.m_activeItem = m_focusedButton >= 0 && this.Items[m_focusedButton].Enabled ? this.Items[this.m_focusedButton] : null;
			if (this.m_activeItem != null)
			{
				//send the message first, in the message control could use the SetContentDown etc, 
				OnItemChecked(this.m_focusedButton, CheckAction.MouseDown );
				Update();
			}
			base.OnMouseDown(e);
		}
		// ItemChecked is send from here or from the OnUp from the buttons
		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			if( m_activeItem != null )//there can be a down from a button before this element gets pressed - from previous screen
			{
				int itemIndex = this.GetItemAtPoint((Point)e.ContentLocation);

				// Releasing outside the bar or over another item cancels the click of the pressed
				// item.
				if( itemIndex < 0 || this.m_focusedButton != itemIndex )
				{
					e.UpEventCanceled = true;
					this.OnItemChecked( m_focusedButton, CheckAction.Canceled);
				}
				else
					this.OnItemChecked( itemIndex, CheckAction.MouseUp);

				// After a release, focus returns to the selected index whether the click completed
				// or was cancelled.
				this.m_focusedButton = this.m_selectedIndex;
				this.m_activeItem = null;
				Update();
			}
			base.OnMouseUp (e);
		}
		internal virtual void OnItemPropertyChanged(UIBarItem item, BarItemPropertyName name )
		{
			// Visibility changes move other items, so they need a full layout; other changes
			// repaint only the item, and only when it occupies space.
			if( name == BarItemPropertyName.Visible )
				Rearrange();
			else 
				if( item.Visible && item.m_size > 0)
				Invalidate(item);
		}
		internal virtual void OnItemChecked(int itemIndex, CheckAction action)
		{
		}

		/// <summary>
		/// Left and Right move the focused index by one without wrapping and mark the key handled
		/// only when it moved.
		/// </summary>
		protected override void OnKeyDown( KeyEventArgs e)
		{
			base.OnKeyDown (e);
			if( e.Handled )
				return;

			switch( e.KeyCode )
			{
				case Keys.Left:
					if( m_focusedButton - 1 >= 0)
					{
						m_focusedButton--;
						e.Handled = true;
					}
					break;
				case Keys.Right:
					if( m_focusedButton + 1 < Items.Count)
					{
						m_focusedButton++;
						e.Handled = true;
					}
					break;
				case Keys.Space:
				case Keys.Enter:
					if( m_focusedButton >= 0 && m_focusedButton < Items.Count )
					{
						UIBarItem item = Items[m_focusedButton];
						e.Handled = true;
					}
					break;
			}
		}
		#region Public interface
		#region UIBarItemCollection
		public delegate void UIBarItemEventHandler(object sender, UIBarItemEventArgs e);
		/// <summary>
		/// Collection of UIBarItems.
		/// </summary>
		[Editor(typeof(UIBarItemCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public class UIBarItemCollection : System.Collections.CollectionBase, IUISerializable
		{
			/// <summary>
			/// Cast to UIBaseButtonBar on insert and remove, so a non-null owner must be a bar.
			/// </summary>
			internal UIControl m_owner;
			public UIBarItemCollection( UIControl owner )
			{
				this.m_owner = owner;
			}
			public int GetChildIndex( UIBarItem child )
			{
				return base.List.IndexOf( child );
			}
			public int IndexOf( UIBarItem value)
			{
				return base.List.IndexOf(value);
			}

			public bool Contains(UIBarItem value)
			{
				return base.List.Contains(value);
			}

			public int Add( UIBarItem value)
			{
				return base.List.Add(value);
			}

			public void Insert(int index, UIBarItem value)
			{
				base.List.Insert(index, value);
			}

			public void Remove(UIBarItem value)
			{
				base.List.Remove(value);
			}

			public UIBarItem this[int index]
			{
				get
				{
					// Out-of-range indexes return null instead of throwing, and the setter
					// silently ignores them.
					if( index >= 0 && index < base.List.Count )
						return (UIBarItem)(base.InnerList[index]);
					return null;
				}
				set
				{
					if( index >= 0 && index < base.List.Count )
						base.List[index] = value;
				}
			}
			protected override void OnInsertComplete(int index, object value)
			{
				// Each inserted item is reported to the owning bar, which attaches it and triggers
				// a new layout.
				UIBarItem item = value as UIBarItem;
				if( item != null && this.m_owner != null )
					((UIBaseButtonBar)m_owner).OnButtonAdded(new UIBarItemEventArgs( item ));
				base.OnInsertComplete (index, value);
			}
			protected override void OnRemoveComplete(int index, object value)
			{
				UIBarItem item = value as UIBarItem;
				if( item != null && this.m_owner != null )
					((UIBaseButtonBar)m_owner).OnButtonRemoved(new UIBarItemEventArgs( item ));
				base.OnRemoveComplete (index, value);
			}
			protected override void OnClear()
			{
				// Each item is reported as removed before the list is emptied, so the owner
				// detaches it just as with a single removal.
				for( int i = 0; i < this.Count; i++ )
				{
					if( InnerList[i] != null )
						OnRemoveComplete(i, InnerList[i]);
				}
				base.OnClear ();
			}
			/// <summary>
			/// Like OnClear but also disposes each item; it is used when the bar is disposed and
			/// before reading items from XML.
			/// </summary>
			internal void DisposeAndClear()
			{
				for( int i = 0; i < this.Count; i++ )
				{
					if( this.InnerList[i] != null )
					{
						OnRemoveComplete(i, InnerList[i]);
						UIBarItem element = this.InnerList[i] as UIBarItem;
						if( element != null )
							element.Dispose();
					}
				}
				base.OnClear ();
				this.InnerList.Clear();
			}
			public void ReadXml(UIReader reader)
			{
				// Existing items are detached and disposed first, so reading replaces the
				// collection instead of appending to it.
				DisposeAndClear();
				reader.ReadCollection(this, "BarItem", typeof(UIBarItem));
			}
			public void WriteXml(UIWriter writer, string name)
			{
				writer.WriteCollection(this, name, "BarItem", false);
			}
		}

		public class UIBarItemEventArgs
		{
			private UIBarItem item;
			public UIBarItemEventArgs( UIBarItem element)
			{
				this.item = element;
			}
			public UIBarItem Item
			{
				get { return this.item; }
			}
		}
		#endregion //UIBarItemCollection

		[Category("Items")]
		[Editor( typeof(UIBarItemCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlIgnore]
		public UIBarItemCollection Items
		{
			get
			{
				// Created on first access, including after Dispose has set the field to null.
				if( m_items == null )
					m_items = new UIBarItemCollection( this );
				return m_items;
			}
		}

		[Browsable(false)]
		[XmlAttribute]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
			}
		}
		#endregion //Public interface

		#region Serialization
		protected internal override bool OnReadDescendantElement(UIReader reader, string elementName)
		{
			if( elementName == "Items" )
			{
				this.Items.ReadXml( reader );
				return true;
			}
			else
				return base.OnReadDescendantElement(reader, elementName);
		}
		protected internal override void OnWriteXml(UIWriter writer)
		{
			base.OnWriteXml(writer);
			// Items are not written when the bar sits inside a UITabPanel, and an empty collection
			// writes nothing.
			if( Items.Count > 0 && !(Parent is UITabPanel) )
				this.Items.WriteXml( writer, "Items" );
		}
		#endregion //Serialization

		#region Setting Defaults
		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style )
		{
			base.SetDefaultAppearance( p, style );
			// Bars default to top-left text, overriding the alignment set by the base appearance.
			this.m_textAlignment = Renvaren.Drawing.Alignment.TopLeft;
		}
		#endregion //Setting Defaults

		#region Indexers
		protected internal virtual void OnButtonAdded(UIBarItemEventArgs e)
		{
			UIBarItem item = e.Item;

			// An item without its own image list inherits the bar's list and transparent color.
			if( item.ImageList == null && m_imageList != null)
			{
				item.ImageList = this.m_imageList;
				item.ImageTransparentColor = this.m_imageTransparentColor;
			}

			item.SetParent(this);
			Rearrange ();
		}
		protected internal virtual void OnButtonRemoved(UIBarItemEventArgs e)
		{
			UIBarItem item = e.Item;

			// Only the bar's shared list is removed from a leaving item; a list the item brought
			// with it stays.
			if( item.ImageList == m_imageList )
				item.ImageList = null;

			item.SetParent(null);
			Rearrange ();
		}
		#endregion //Indexer
		#region Helper Enums
		internal enum CheckAction
		{
			Canceled,
			MouseDown,
			MouseUp,
			/// <summary>
			/// ExternalCheck shares the value of Canceled, so the two cannot be told apart by
			/// value.
			/// </summary>
			ExternalCheck = Canceled,
		}
		#endregion //Helper Enums
	}
	#endregion //UIBaseButtonBar class implementation
}
