namespace Renvaren.UIElements
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using Renvaren.Drawing;
	using Renvaren.UIElements.Internals;

	/// <summary>
	/// Clip description.
	/// </summary>
	/// <remarks>Defines a structure describing paint operation region.</remarks>
	internal struct UIClip
	{
		public Rectangle Rectangle;
		public Region Region;

		/// <summary>
		/// Empty has a null Region; code that intersects or disposes the clip must test Region
		/// before use.
		/// </summary>
		public static readonly UIClip Empty = new UIClip((Region)null);

		/// <summary>
		/// Initializes a new instance of the <see cref="UIClip"/> class.
		/// </summary>
		/// <param name="reg">The new paint operation region.</param>
		public UIClip(Region reg)
		{
			Rectangle = Rectangle.Empty;
			Region = reg;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UIClip"/> class.
		/// </summary>
		/// <param name="e">An <see cref="UIPaintEventArgs"/> of the control and paint parameters.</param>
		/// <param name="reg">The new paint operation region.</param>
		public UIClip(UIPaintEventArgs e, Region reg)
		{
			// The passed region is modified in place and then owned by this clip.
			reg.Intersect(e.Clip.Region);
			RectangleF bounds = reg.GetBounds(e.Graphics);
			// Bounds are truncated to int, so a region bound of 10.7 starts the rectangle at 10.
			Rectangle = new Rectangle((int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height);
			Region = reg;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UIClip"/> class.
		/// </summary>
		/// <param name="e">An <see cref="UIPaintEventArgs"/> of the control and paint parameters.</param>
		/// <param name="reg">The new paint operation region.</param>
		public UIClip(UIPaintEventArgs e, Rectangle reg)
		{
			this.Region = new Region(reg);
			Region.Intersect(e.Clip.Region);
			RectangleF bounds = Region.GetBounds(e.Graphics);
			Rectangle = new Rectangle((int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UIClip"/> class.
		/// </summary>
		/// <param name="r">The new paint operation region.</param>
		public UIClip(Rectangle r)
		{
			this.Rectangle = r;
			Region = new Region(r);
		}

		/// <summary>
		/// Rectangle and Region are stored as given; the caller keeps them consistent.
		/// </summary>
		public UIClip(Region reg, Rectangle r)
		{
			this.Rectangle = r;
			this.Region = reg;
		}

		/// <summary>
		/// Intersects the region in place and recomputes the bounding rectangle so EmptyClip stays
		/// in step with the region.
		/// </summary>
		internal void IntersectClip(Graphics gx, Rectangle r)
		{
			Region.Intersect(r);
			RectangleF bounds = Region.GetBounds(gx);
			Rectangle = new Rectangle((int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height);
		}

		internal void IntersectClip(Graphics gx, Region reg)
		{
			Region.Intersect(reg);
			RectangleF bounds = Region.GetBounds(gx);
			Rectangle = new Rectangle((int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height);
		}

		internal bool EmptyClip
		{
			get
			{
				// A clip counts as empty when its bounding rectangle has no positive width or
				// height, even if the Region is not null.
				return Rectangle.Width > 0 && Rectangle.Height > 0 ? false : true;
			}
		}
	}

	/// <summary>
	/// Defines paint related event data.
	/// </summary>
	/// <remarks>
	/// <para>The <see cref="UIPaintEventArgs"/> class is used within drawing operations executed in the context of UI objects.
	/// It allows these objects to extend information about the expected paint operation beyond the information included in the <see cref="PaintEventArgs"/> class.</para>
	/// <para>The class can be used instead of a <see cref="PaintEventArgs"/> class which plays a similar role in base .NET Framework's paint handling mechanism.</para>
	/// <para>Generally,the associated <see cref="Clip"/> in the <see cref="UIPaintEventArgs"/> contains more precise information what has to be drawn than
	/// the associated <see cref="System.Windows.Forms.PaintEventArgs.ClipRectangle"/> in the <see cref="PaintEventArgs"/> provides.</para>
	/// </remarks>	
	public class UIPaintEventArgs : PaintEventArgs, IDisposable
	{
		private VirtualBitmap m_virtualBuffer;

		/// <summary>
		/// Initializes a new instance of the <see cref="UIPaintEventArgs"></see> class.
		/// </summary>
		/// <param name="graphics">The <see cref="Graphics"/> context into which all drawing should be performed.</param>
		/// <param name="clipRectangle">The rectangle to draw into.</param>
		[Obsolete("Contructor with clipRectangle is obsolete, use contructor with clip region instead.")]
		public UIPaintEventArgs(Graphics graphics, Graphics flushOutput, Rectangle clipRectangle) : base(graphics, clipRectangle)
		{
			// The virtual buffer is set only when a back buffer named "BackBuffer" is registered
			// and of type VirtualBackBuffer; otherwise VirtualBuffer stays null.
			object bmp = VirtualBackBufferManager.BackBuffers["BackBuffer"];
			OutGraphics = flushOutput;
			if (bmp != null && bmp is VirtualBackBuffer)
			{
				m_virtualBuffer = ((VirtualBackBuffer)bmp).GetImage(graphics);
			}
			Clip = new UIClip(new Region(clipRectangle), clipRectangle);
			// The Graphics clip is set from the clip region so drawing through this event is
			// limited to it.
			graphics.Clip = Clip.Region;
		}

		internal UIPaintEventArgs(Graphics graphics, Graphics flushOutput, UIClip clip)
			: base(graphics, clip.Rectangle)
		{
			object bmp = VirtualBackBufferManager.BackBuffers["BackBuffer"];
			OutGraphics = flushOutput;
			if (bmp != null && bmp is VirtualBackBuffer)
			{
				m_virtualBuffer = ((VirtualBackBuffer)bmp).GetImage(graphics);
			}
			Clip = clip;
			graphics.Clip = Clip.Region;
		}

		internal static UIPaintEventArgs Create(Graphics graphics, Graphics flushOutput)
		{
			// Empty is a struct copy, so assigning its fields here does not alter UIClip.Empty.
			UIClip clip = UIClip.Empty;
			RectangleF bounds = RectangleF.Empty;
			// Graphics.Clip returns a new Region, which becomes owned by this event and is
			// disposed with it.
			clip.Region = graphics.Clip;
			bounds = clip.Region.GetBounds(graphics);
			clip.Rectangle = new Rectangle((int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height);
			return new UIPaintEventArgs(graphics, flushOutput, clip);
		}

		internal static UIPaintEventArgs Create(Graphics graphics, Rectangle clip, Graphics flushOutput)
		{
			UIPaintEventArgs pe = Create(graphics, flushOutput);
			// Clip is a field, so the region and rectangle are changed in place on the event
			// instance.
			pe.Clip.Region.Intersect(clip);
			RectangleF bounds = pe.Clip.Region.GetBounds(graphics);
			pe.Clip.Rectangle = new Rectangle((int)bounds.Left, (int)bounds.Top, (int)bounds.Width, (int)bounds.Height);
			graphics.Clip = pe.Clip.Region;
			return pe;
		}

		internal void SetClip(UIClip clip)
		{
			Clip = clip;
			Graphics.Clip = Clip.Region;
		}

		/// <summary>
		/// The clip created here takes ownership of reg and intersects it with the current clip.
		/// </summary>
		internal UIClip SetClip(Region reg)
		{
			Clip = new UIClip(this, reg);
			Graphics.Clip = Clip.Region;
			return Clip;
		}

		/// <summary>
		/// A null region leaves the clip unchanged.
		/// </summary>
		internal void IntersectClip(Region reg)
		{
			if (reg != null)
			{
				Clip.IntersectClip(Graphics, reg);
				Graphics.Clip = Clip.Region;
			}
		}

		internal void IntersectClip(Rectangle r)
		{
			Clip.IntersectClip(Graphics, r);
			Graphics.Clip = Clip.Region;
		}

		/// <summary>
		/// Gets the clip used within the paint operation.
		/// </summary>
		/// <remarks><para>The <see cref="UIClip"/> property provides the control with a complex clip, described by either a rectangle or a region.</para>
		/// <para>The clip specifies a rectangle that encloses every point on the screen which will fall within the paint operation.
		/// </para>
		/// <para>The UIPaintEventArgs.<see cref="UIPaintEventArgs.Clip"/> property provides more accurate information about the clipped area, when compared to the <see cref="PaintEventArgs.ClipRectangle"/> property of the paint operation.</para>
		/// <para>The clip is generally calculated somewhere up in a hierarchical structure of <see cref="UITemplateCollection"/> objects and provides source data to many <see cref="UIPaintEventArgs"/> objects during the paint operation.</para>
		/// <para>It is recommended to check <c>Clip</c> before executing some costly paint operations, based on whether it is empty (<see cref="UIClip.EmptyClip"/> is <c>true</c>) or not.</para>
		/// </remarks>
		internal UIClip Clip = UIClip.Empty;

		internal Point ScrollPosition = Point.Empty;

		internal Graphics OutGraphics;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The clip is reset on the Graphics before the region it was set from is disposed.
				Graphics.ResetClip();
				if (Clip.Region != null)
				{
					Clip.Region.Dispose();
					Clip.Region = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets a <see cref="VirtualBitmap"/> in which all drawing could be performed.
		/// </summary>
		public VirtualBitmap VirtualBuffer
		{
			get { return m_virtualBuffer; }
		}

		internal int RoundClipCounter;
	}	
    /// <summary>
    /// Defines template action related event data.
    /// </summary>
    public class UITemplateActionEventArgs
	{
		private ElementAction m_action;
		private EventArgs m_eventArgs;

		/// <summary>
		/// Initializes a new instance of the <see cref="UITemplateActionEventArgs"></see> class.
		/// </summary>
		/// <param name="action">The <see cref="UIElements.ElementAction"/>of this event.</param>
		/// <param name="e">The event data provided with this event.</param>
		public UITemplateActionEventArgs(ElementAction action, EventArgs e)
		{
			m_action = action;
			m_eventArgs = e;
		}

		/// <summary>
		/// Gets an <see cref="UIElements.ElementAction"/>of this event.
		/// </summary>
		public ElementAction Action
		{
			get { return m_action; }
		}

		/// <summary>
		/// Gets an <see cref="EventArgs"/> of this event.
		/// </summary>
		public EventArgs EventArgs
		{
			get { return m_eventArgs; }
		}
	}
    /// <summary>
    /// Defines title related event data.
    /// </summary>
    public class UITextEventArgs : EventArgs
	{
		private TextProperty m_property;

		/// <summary>
		/// Initializes a new instance of the <see cref="UITextEventArgs"/> class.
		/// </summary>
		/// <param name="type">A <see cref="Renvaren.UIElements.TextProperty"/> specifying which text attribute has changed.</param>
		public UITextEventArgs(TextProperty type)
		{
			m_property = type;
		}

		[Obsolete("UITextEventArgs.All is obsolete")]
		public static readonly UITextEventArgs All = new UITextEventArgs(TextProperty.All);

		/// <summary>
		/// Gets information what text attribute has changed.
		/// </summary>
		public TextProperty Property
		{
			get { return m_property; }
		}
	}
}
