/*
 * Draws a row, or a column, of equal square dots, one per page. The dot whose index equals Value
 * is drawn with the selected brush and the others with the unselected brush. Maximum is the dot
 * count, three by default. MeasureTracker centres the dot strip in the content area, and OnPaint
 * lays the dots out from that cached strip. Both brushes are created on first access and
 * subscribed so any change repaints the element; Dispose unsubscribes them and disposes them.
 */
namespace Renvaren.UIElements
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Renvaren.Drawing;
    using Renvaren.UIElements.Themes;
    using System.Xml.Serialization;
    using System.ComponentModel.Design.Serialization;

    /// <summary>
    /// Implements special scroller to display "Page x of y" 
    /// </summary>
	public class UIPageIndicator : UIBaseScroller
    {
        private UIBrush m_selectedDot;
        private UIBrush m_unselectedDot;
        /// <summary>
        /// By default all four corners of each dot are rounded.
        /// </summary>
        private RoundedCornerStyles m_dotsCornerStyle = (RoundedCornerStyles)(RoundedCornerStyles.RightUp | RoundedCornerStyles.LeftDown | RoundedCornerStyles.RightDown | RoundedCornerStyles.LeftUp);
        private Thickness m_dotsPadding = new Thickness(1);
        /// <summary>
        /// A negative value means the radius is worked out at paint time as half the dot size.
        /// </summary>
        private int m_dotsCornerRadius = -1;

        /// <summary>
        /// Initializes a new horizontal page indicator
        /// </summary>
		public UIPageIndicator() : this(Orientation.Horizontal) {}
        /// <summary>
        /// Initializes a new horizontal or vertical page indicator
        /// </summary>
        public UIPageIndicator(Orientation bOrientation) : base(bOrientation)
        {
            // Sets the field directly, so construction raises no property events.
            this.m_maximum = 3;
        }
        protected override void Dispose( bool disposing)
        {
            if(disposing)
            {
                // Each brush's change handler is detached before the brush is disposed, so the
                // disposed brush no longer holds this element.
                if(this.m_selectedDot!=null)
                {
                    this.m_selectedDot.PropertyChanged -= new UIBrushEventHandler(this.OnDotBrushChanged);
                    this.m_selectedDot.Dispose();
                    this.m_selectedDot = null;
                }
                if(this.m_unselectedDot!=null)
                {
                    this.m_unselectedDot.PropertyChanged -= new UIBrushEventHandler(this.OnDotBrushChanged);
                    this.m_unselectedDot.Dispose();
                    this.m_unselectedDot = null;
                }
            }
            base.Dispose(disposing);
        }
        internal override ElementInternalFlags DefaultFlags()
        {
            return base.DefaultFlags() | ElementInternalFlags.ClipContent;
        }
        protected internal override Size DefaultSize
        {
            get{
                // The base constructor uses the height, 8, as the scroller thickness.
                return new Size(200, 8);
            }
        }

        protected override void ScaleElement(SizeF factor, BoundsSpecified specified)
        {
            // The negative "automatic" radius is left unscaled so it keeps its meaning.
            if(this.m_dotsCornerRadius > 0)
                this.m_dotsCornerRadius = (int)(this.m_dotsCornerRadius * factor.Width);
            this.m_dotsPadding.Scale(factor.Width, factor.Height);
            // Going through the properties creates any missing brush before it is scaled.
            this.UnselectedIndicator.Scale(factor.Width, factor.Height, false);
            this.SelectedIndicator.Scale(factor.Width, factor.Height, false);
            base.ScaleElement(factor, specified);
        }
        [DefaultValue(-1)]
        public int DotsCornerRadius
        {
            get { return this.m_dotsCornerRadius; }
            set { 
                if(this.m_dotsCornerRadius != value)
                {
                    this.m_dotsCornerRadius = value;
                    this.InvalidateContent();
                }
            }
        }
        [DefaultValue(RoundedCornerStyles.LeftUp|RoundedCornerStyles.RightUp|RoundedCornerStyles.RightDown|RoundedCornerStyles.LeftDown)]
        public RoundedCornerStyles DotsRoundedCornerStyles
        {
            get { return this.m_dotsCornerStyle; }
            set {
                if(this.m_dotsCornerStyle != value)
                {
                    this.m_dotsCornerStyle = value;
                    this.InvalidateContent();
                }
            }
        }
        /// <summary>
        /// Margin for Dots
        /// </summary>
        public Thickness DotsPadding
        {
            get {
                return this.m_dotsPadding;
            }
            set {
                if(this.m_dotsPadding!=value)
                {
                    this.m_dotsPadding = value;
                    this.UpdateLayout();
                }
            }
        }
        protected bool ShouldSerializeDotsPadding()
        {
            // The padding is serialized only when it differs from a one-unit thickness after
            // Constants.DPIScaleThickness.
            return !(this.m_dotsPadding == Constants.DPIScaleThickness(1, 1, 1, 1));
        }
        /// <summary>
        /// Indicator look and feel
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIBrush SelectedIndicator
        {
            get{ 
                if(this.m_selectedDot == null)
                {
                    this.m_selectedDot	= new UIBrush();
                    this.m_selectedDot.PropertyChanged += new UIBrushEventHandler(this.OnDotBrushChanged);
                }
                return this.m_selectedDot;
            }
        }
        protected bool ShouldSerializeSelectedIndicator()
        {
            // Serialization and reset go through the base appearance under the same style names
            // that SetDefaultAppearance registers.
            return this.m_baseAppearance.ShouldSerialize(this.m_selectedDot, "SelectedIndicator");
        }
		public virtual void ResetSelectedIndicator(){
			this.m_baseAppearance.Reset(this.m_selectedDot, "SelectedIndicator");
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIBrush UnselectedIndicator
        {
            get{ 
                if(this.m_unselectedDot == null)
                {
                    this.m_unselectedDot	= new UIBrush();
                    this.m_unselectedDot.PropertyChanged += new UIBrushEventHandler(this.OnDotBrushChanged);
                }
                return this.m_unselectedDot;
            }
        }
        protected bool ShouldSerializeUnselectedIndicator()
        {
            return this.m_baseAppearance.ShouldSerialize(this.m_unselectedDot, "UnselectedIndicator");
        }
		public virtual void ResetUnselectedIndicator(){
			this.m_baseAppearance.Reset(this.m_unselectedDot, "UnselectedIndicator");
		}

        private void OnDotBrushChanged(object sender, UIBrushEventArgs e)
        {
            this.InvalidateContent();
        }
        protected override void OnResize(Size newCtrlSize)
        {
            this.m_trackerRect = Rectangle.Empty;
            base.OnResize (newCtrlSize);
        }

        protected override Rectangle MeasureTracker()
        {
            // The strip holds Maximum square dots whose side equals the content thickness, with
            // padding between neighbours, and is centred along the length. For example, content
            // 200x8, three dots and a horizontal padding of 2 give 8*3+2*2=28 pixels starting at
            // x=86. With Maximum at or below 0, the whole content area is returned.
            Size contentSize = this.ContentRectangle.Size;
            int width = contentSize.Width, height = contentSize.Height, maximum = this.Maximum;
            if(maximum<=0)
                return new Rectangle(0, 0, width, height);
            else if(this.Orientation == Orientation.Horizontal)
            {
                int trackerWidth = height * maximum + this.m_dotsPadding.Horizontal * (maximum-1);
                return new Rectangle((width - trackerWidth)/2, 0, trackerWidth, height);
            }
            else
            {
                int trackerHeight = width * maximum + this.m_dotsPadding.Vertical * (maximum-1);
                return new Rectangle(0, (height - trackerHeight)/2, width, trackerHeight);
            }
        }
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
        {
            int nMax = this.Maximum;
            if(nMax <= 0)
                return;
            // The cached tracker is relative to the content area, so it is shifted by the paint
            // rectangle's origin.
            Rectangle trackerRect = this.m_trackerRect;
            trackerRect.Offset(rect.X, rect.Y);
            if(!e.Clip.Rectangle.IntersectsWith(trackerRect))
                return;
            bool bHorizontal = this.Orientation == Orientation.Horizontal;
            Graphics g = e.Graphics;
            int dotSize, value = this.Value, padding, cornerRadius = this.m_dotsCornerRadius;
            Point pos = trackerRect.Location;
            if(bHorizontal)
            {
                // Dots are as large as the paint rectangle is thick, and each step advances by one
                // dot plus the padding.
                dotSize = rect.Height;
                padding = dotSize + this.m_dotsPadding.Horizontal;
            }
            else
            {
                dotSize = rect.Width;
                padding = dotSize + this.m_dotsPadding.Vertical;
            }
            // For example, an 8-pixel dot with the automatic radius gets a radius of 4.
            if(cornerRadius < 0)
                cornerRadius = dotSize/2;
            this.SelectedIndicator.SetCornerRound(cornerRadius, this.m_dotsCornerStyle);
            this.UnselectedIndicator.SetCornerRound(cornerRadius, this.m_dotsCornerStyle);
            // The dot fields are set here because the property getters just above created them.
            // Value can be anywhere from Minimum to Maximum while dot indexes run from 0 to
            // Maximum-1, so a Value equal to Maximum selects no dot.
            for(int i=0;i<nMax;i++)
            {
                Rectangle rectDot = new Rectangle(pos.X, pos.Y, dotSize, dotSize);
                if(i == value)
                    this.m_selectedDot.Draw(e, rectDot);
                else
                    this.m_unselectedDot.Draw(e, rectDot);
                if(bHorizontal)
                    pos.X += padding;
                else
                    pos.Y += padding;
            }
        }
    	internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
        {
            UIBrushStyle brushStyle;
            // Registers default selected and unselected brushes under the names used by
            // serialization and reset. A style that AddBrushStyle returns as null is skipped.
            if((brushStyle = style.AddBrushStyle("SelectedIndicator"))!=null)
            {
                UIBrush brush = brushStyle.Brush;
                brush.SetBrush(Color.DarkGray, Color.Black, 1, false);
                brush.DisableBorderScale = true;
            }
            if((brushStyle = style.AddBrushStyle("UnselectedIndicator"))!=null)
            {
                UIBrush brush = brushStyle.Brush;
                brush.SetBrush(Color.White, Color.DarkGray, 1, false);
                brush.DisableBorderScale = true;
            }
        }
    }
}
