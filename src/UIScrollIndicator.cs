using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using Renvaren.UIElements.Internals;


namespace Renvaren.UIElements 
{
	/// <summary>
	/// Basic class for scroll indicators classes.
	/// </summary>
	[Designer(typeof(Renvaren.UIElements.Design.UIScrollViewDesigner), typeof(IDesigner))]
	public class UIScrollIndicator : UIBaseScroller
	{
		/// <summary>
		/// initial default states for layout and internal flags
		/// </summary>
		public UIScrollIndicator() : this(Orientation.Horizontal)
		{
		}

		/// <summary>
		/// Drag handler for the thumb: captures the thumb's leading edge at mouse-down and maps
		/// each later pointer offset back to a scroll value.
		/// </summary>
		internal class ThumbMouseHandler : UIBaseScroller.IMouseHandler 
		{
			protected UIButton m_tracker;
			
			protected int downPosition;
			public ThumbMouseHandler (UIScrollIndicator ctrl, Rectangle trackerSize) : base(ctrl, trackerSize.Size)
			{
				this.m_tracker = ((UIScrollIndicator) m_scroller).Thumb;
				// Only the coordinate along the scroll axis is kept; the drag is measured relative
				// to this starting edge, not to the pointer.
				downPosition = (m_scroller.Orientation == Orientation.Vertical) ? trackerSize.Y : trackerSize.X;
			}			
			public override void ProcessMouseDown(UIMouseEventArgs e) 
			{
				// Checked state marks the thumb as pressed so it paints with the Pressed
				// appearance while dragging.
				m_tracker.Check = true;
				m_scroller.InvalidateContent ();				
			}

			public override void ProcessMouseUp(UIMouseEventArgs e) 
			{
				m_tracker.Check = false;
				m_scroller.InvalidateContent ();				
			}

			public override void ProcessMouseMove(UIMouseEventArgs e) 
			{
				int difference;
				if (m_scroller.Orientation == Orientation.Vertical) 
				{
					difference = e.Location.Y - e.MouseDownLocation.Y;
				} 
				else 
				{
					difference = e.Location.X - e.MouseDownLocation.X;
				}
				// New edge = start edge + pointer travel since mouse-down, e.g. edge 40 dragged 15
				// pixels gives 55 before conversion to a value.
				m_scroller.Value = CalculatePosition(downPosition + difference);
			}
		}

		private DrawObjects  m_trackerDrawObj = new DrawObjects();

		/// <summary>
		/// Basic class for button types in scroll indicator.
		/// </summary>
		internal enum ButtonType
		{
			/// <summary>
			/// Control tracker
			/// </summary>
			Thumb
			,
			/// <summary>
			/// Button that moves the content back
			/// </summary>
			UpButton
			,
			/// <summary>
			/// Button that moves the content forward
			/// </summary>
			DownButton
		}
		/// <summary>
		/// Sized to hold one slot per ButtonType, indexed by the enum value, so DownButton must
		/// stay the last member.
		/// </summary>
		internal TemplateList m_templates = new TemplateList((int) ButtonType.DownButton + 1);

		/// <summary>
		/// Different kind of initial states for layout and internal flags
		/// </summary>
		/// <param name="bOrientation">Orientation</param>
		public UIScrollIndicator(Orientation bOrientation) : base (bOrientation)
		{
            // Default minimum thumb length; ShouldSerializeMinimalThumbSize compares against the
            // DPI-scaled 20 instead.
            this.m_minTrackSize = 20;

			// Turns on rounded-bounds clipping and clears transparent-mouse so the indicator
			// receives mouse input.
			SetFlags(ElementInternalFlags.ClipRoundedBounds, ElementInternalFlags.TransparentMouse | ElementInternalFlags.ClipRoundedBounds);
		}

		/// <summary>
		/// UI basic control disposing.
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			if (disposing) 
			{
				if(!m_templates.IsDisposed)
				{
					// Detach from every template so the buttons no longer hold a reference back to
					// this disposed indicator.
					for (int i = 0; i < m_templates.List.Count; i++)
					{
						if (m_templates[i] != null)
							m_templates[i].Invalidated -=new UIInvalidateEventHandler( OnTemplateInvalidated );
					}
				}
				if (m_trackerDrawObj != null)
				{
					m_trackerDrawObj.Empty();
					m_trackerDrawObj = null;
				}
			}
			base.Dispose(disposing);
		}
		
		internal bool m_bLockUpdate = false;
		/// <summary>
		/// Scales the element with the factor passed in and updates the Size and applies scaling to children.
		/// </summary>
		/// <param name="factor">Contains the vertical and horizontal factors by which the object is scaled.</param>
		/// <param name="specified">Specifies which part of the element's bounds are affected by scaling.</param>
		protected override void ScaleElement(SizeF factor, BoundsSpecified specified) 
		{
			bool old = m_bLockUpdate;
			// Suppress template invalidations while the templates rescale, so each one does not
			// trigger its own repaint.
			m_bLockUpdate = true;
			m_templates.Scale(factor);
			m_bLockUpdate = old;
			base.ScaleElement(factor, specified);
		}

		/// <summary>
		/// Gets the default size for this UIScrollIndicator.
		/// </summary>
		protected internal override Size DefaultSize 
		{
			get 
			{
				return new Size(200, 17);
			}
		}

		internal override TemplateList Templates {get {return m_templates;}}

		/// <summary>
		/// Gets or sets the UIButton that is used to represent the thumb of the UIScrollIndicator.
		/// </summary>
		[Category("Buttons")]
		[TypeConverter(typeof(Renvaren.UIElements.Design.UIScrollThumbConverter))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIScrollThumb Thumb 
		{
			get 
			{
				// The thumb is created lazily on first access, so this getter never returns a
				// missing slot unless OnCreateButton returns null.
				if (m_templates[(int) ButtonType.Thumb] == null) 
				{
					CreateButton(ButtonType.Thumb);
				}
				return (UIScrollThumb) m_templates[(int) ButtonType.Thumb];
			}
		}
		/// <summary>
		/// Used internally to create element children.
		/// </summary>
		internal void CreateButton(ButtonType type) 
		{
			UIButton col = OnCreateButton(type);
			// Stored even when null so the slot reflects what the factory produced.
			m_templates[(int) type] = col;
			if (col != null) 
			{
				col.IsFocusable = false;
				col.RegisterAsTemplate(this);
				col.ScaleIfNotScaled();
				SetFlags(ElementInternalFlags.LayoutUpdated);
				col.Invalidated += new UIInvalidateEventHandler(OnTemplateInvalidated);
			}
		}

		/// <summary>
		///  Handles the Invalidated event of a template.
		/// </summary>
		public void OnTemplateInvalidated (Object sender, UIInvalidateEventArgs e)
		{
			// Thumb changes repaint the whole content because the thumb is drawn by the indicator;
			// other buttons only invalidate their own bounds.
			if (!m_bLockUpdate && sender is UIButton)
			{
				if (sender == m_templates[(int) ButtonType.Thumb])
				{
					InvalidateContent();
					return; 
				}
				Rectangle invalidate = ((UIElement) sender).Bounds;
                Invalidate(invalidate);
			}
		}


		/// <summary>
		/// Handles creation of template elements. Given a type it creates a UIElement that will be used with that type.
		/// </summary>
		/// <param name="type">Requested template element type</param>
		/// <returns>Element based</returns>
		internal virtual UIButton OnCreateButton(ButtonType type) 
		{
			if (type == ButtonType.Thumb)
				return new UIScrollThumb(ScrollBarThumbGripStyle.None);
            
            return null;
		}

		/// <summary>
		/// The minimal size of the thumb (pixels)
		/// </summary>
		[Category("Buttons")]
		[XmlAttribute]
		public int MinimalThumbSize 
		{
			get 
			{
				return this.m_minTrackSize;
			}
			set 
			{
				// Values below 1 are clamped to 1.
				if (value < 1)
				{
					value = 1;
				}
				if (this.m_minTrackSize != value) 
				{
					this.m_minTrackSize = value;
					// Clearing the cached thumb rectangle forces it to be measured again with the
					// new limit.
					this.m_trackerRect = Rectangle.Empty;
					this.InvalidateContent();
				}
			}
		}
		/// <summary>
		/// Synchronizes the MinimalTrkSize property with Designer and XmlSerialization.
		/// </summary>
		/// <returns>True if MinimalTrkSize needs serializing</returns>
		protected bool ShouldSerializeMinimalThumbSize() 
		{
			// Compares with the DPI-scaled default, while the constructor assigns an unscaled 20.
			return !(m_minTrackSize == Constants.DPIScaleX(20));
		}
		/// <summary>
		/// Maximum size (in pixels) of the thumb
		/// </summary>
		[DefaultValue(0)]
		[XmlAttribute]
		[Category("Buttons")]
		public int MaximalThumbSize 
		{
			get 
			{
				return this.m_maxTrackSize;
			}
			set 
			{
				if (this.m_maxTrackSize != value) 
				{
					this.m_maxTrackSize = value;
					this.m_trackerRect = Rectangle.Empty;
					this.InvalidateContent();
				}
			}
		}

		/// <summary>
		/// Updates the dimensions of the element when it is resized.
		/// </summary>
		protected override void OnResize (Size newCtrlSize) 
		{
			bool old = m_bLockUpdate;
			// Suppresses template invalidations during relayout; the previous lock state is
			// restored so nested calls keep working.
			m_bLockUpdate = true;
			this.UpdateLayout();
			m_bLockUpdate = old;
			base.OnResize (newCtrlSize);
		}

		/// <summary>
		/// Handles new layout of buttons if necessary.
		/// </summary>
		protected internal override void OnLayoutUpdated() 
		{
			base.OnLayoutUpdated();
			UIButton b;
			if ((b = (UIButton) m_templates[(int) ButtonType.Thumb]) != null) 
			{
				// Resets the thumb's cached layout so it is recomputed for the new bounds.
				b.m_layout = ElementLayout.Empty;
			}
		}

		/// <summary>
		///  Measures tracker size and position.
		/// </summary>
		protected override Rectangle MeasureTracker() 
		{
			Rectangle controlrect = ContentRectangle;
			// Smallest thumb length allowed when the value lies outside the range.
			int minsize = 8; 
			int range = (Maximum - Minimum);
			int position = Value - Minimum;
			int controlWidth = controlrect.Width;
			int controlHeight= controlrect.Height;
			// With no range to scroll, the thumb fills the whole content area.
			if (range <= 0) 
			{ // scrollbar with zero height
				return new Rectangle(0, 0, controlWidth, controlHeight);
			}
            if (this.Thumb.RoundedCornerRadius > 0)
            {
                // A rounded thumb needs room for both corners plus 2 pixels, e.g. radius 2 gives
                // 6.
                minsize = 2 * this.Thumb.RoundedCornerRadius + 2;
            }
			int controlSize;
			if (this.Orientation == Orientation.Horizontal) 
			{
				controlSize = controlWidth;
			} 
			else 
			{
				controlSize = controlHeight;
			}

			// When the track is no longer than the minimum, the thumb simply fills the content
			// area.
			if (controlSize <= minsize) 
			{ // scrollbar with too small width or height (TRICKY)
				return new Rectangle(0, 0, controlWidth, controlHeight);
			}
			// Thumb length shrinks by one pixel per unit of range, e.g. 200 pixels with range 150
			// gives 50, then clamped to the min and max.
			int trackSize = controlSize - range;
			if (trackSize < this.m_minTrackSize) 
			{
				trackSize = this.m_minTrackSize;
			} 
			else if (trackSize > this.m_maxTrackSize && this.m_maxTrackSize >= this.m_minTrackSize) 
			{
				trackSize = this.m_maxTrackSize;
			}
			int newPosition;
			if (position < 0) 
			{
				newPosition = 0;
				// Below Minimum the thumb stays at the start and shortens in proportion to the
				// overshoot, e.g. 50 * (200 - 20) / 200 = 45.
				trackSize = (trackSize * (controlSize + position)) / controlSize;
				if (trackSize < minsize)
				{
					trackSize = minsize;
				}
			} 
			else if (position > range) 
			{
				// Past Maximum the thumb shortens the same way and is pinned to the far end.
				trackSize = (trackSize * (controlSize - (position - range))) / controlSize;
				if (trackSize < minsize)
				{
					trackSize = minsize;
				} 
				newPosition = controlSize - trackSize;
			} 
			else 
			{
				// Linear mapping of position into the free track; the long cast prevents overflow
				// in the product, e.g. 75 * (200 - 50) / 150 = 75.
				newPosition = (int) (((long)position * (controlSize - trackSize)) / range);
			}
			if (this.Orientation != Orientation.Horizontal) 
			{
				return new Rectangle(0, newPosition, controlWidth, trackSize);
			} 
			else 
			{
				return new Rectangle(newPosition, 0, trackSize, controlHeight);
			}
		}

		/// <summary>
		/// Measures tracker and all buttons and prepares whole control for painting
		/// </summary>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect) 
		{
			UIButton u = this.Thumb;
			if (u != null) 
			{
				// The thumb paints pressed exactly while a mouse handler (a drag) is active.
				u.Check = (m_mouseHandler != null);
				if (m_trackerRect.Width > 0 && m_trackerRect.Height > 0) 
				{
					DrawFixedTemplate(e, u, m_trackerRect, rect.Location);
				}
			}
		}

		/// <summary>
		/// Gets the information for the hit test
		/// </summary>
		/// <param name="e">UIMouseEvent arg</param>
		/// <returns>information for the hit test</returns>
		internal override bool DoMouseHandle(UIMouseEventArgs e) 
		{
			Point location = e.Location;
			Point mylocation = Location;
			Point controllocation;
			Rectangle rect = ContentRectangle;
			controllocation = rect.Location;

			Size tracker = m_trackerRect.Size;
			// Measures the thumb on demand if no rectangle has been cached yet.
			if (tracker.IsEmpty) 
			{
				m_trackerRect = MeasureTracker();
			}
			int compare;
			if (this.Orientation == Orientation.Horizontal) 
			{
				// Converts the pointer into content coordinates before testing it against the
				// thumb; edges count as a hit on both sides.
				compare = location.X - mylocation.X - controllocation.X;
				return !(m_trackerRect.Left > compare || m_trackerRect.Right < compare);
			} 
			else 
			{
				int compareY = location.Y - mylocation.Y - controllocation.Y;
				return !(m_trackerRect.Top > compareY || m_trackerRect.Bottom < compareY);
			}
		}

		/// <summary>
		/// Handles the MouseDown event for the invokation of the respective mouse handler.
		/// </summary>
		protected override void OnMouseDown(UIMouseEventArgs e) 
		{
			// A drag already in progress keeps its handler; it only forwards the event.
			if (m_mouseHandler != null)
			{
				base.OnMouseDown(e);
				return;
			}
			if (this.Enabled) 
			{
				if (m_trackerRect.Size.IsEmpty) 
				{
					this.m_trackerRect = this.MeasureTracker();
				}
				// The handler starts from the thumb's current rectangle, measured first if none is
				// cached.
				m_mouseHandler = new ThumbMouseHandler(this, m_trackerRect);
				base.OnMouseDown(e);
			}
		}
		/// <summary>
		/// Sets the elements default style.
		/// </summary>
		/// <param name="p">The UIElement appearence</param>
		/// <param name="style">The UIStyle</param>
		internal override void SetDefaultAppearance(UIElementAppearance p, Themes.UIStyle style)
		{
			this.Padding = new Thickness(3);
			Themes.UIStyle td = style.AddElementStyle("Thumb");
			if (td != null) 
			{
				p = td.UIBaseAppearance;
				td.m_roundedCornerRadius = 2;
				// Thumb default is semi-transparent black, turning white when pressed; border
				// scaling is disabled for both states.
				p.Set(Color.FromArgb(0x40000000), Color.FromArgb(0x0,0x0,0x0), Color.Transparent, 1);
				UIAppearance.Set(ref p.Pressed, Color.White, Color.FromArgb(0x0,0x0,0x0), Color.Transparent, 1);
				p.Brush.DisableBorderScale = true;
				p.Pressed.m_brush.DisableBorderScale = true;
			}	
		}

	}
}
