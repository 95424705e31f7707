using System;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents an object used to paint backgrounds and borders.
	/// </summary>
	/// <seealso cref="T:Renvaren.UIElements.UIEmbeddedBrush"/>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public partial class UIBrush : UIBrushBase, IDisposable, IUISerializable, ICloneable, ICopyable
	{
		/// <summary>
		/// Represents a null <see cref="T:Renvaren.UIElements.UIBrush"/>. This value is read-only
		/// </summary>
		public static readonly UIBrush Empty = new UIBrush();

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.UIElements.UIBrush"/> class.
		/// </summary>
		public UIBrush() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.UIElements.UIBrush"/> class, with the specified values.
		/// </summary>
		/// <param name="src">The value used to initialize the brush.</param>
		public UIBrush(UIBrush src)
		{
			this.Copy(src);
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.UIElements.UIBrush"/> class, with the specified background color.
		/// </summary>
		/// <param name="bkgColor">The color used to draw the background region inside the bounds of the brush.</param>
		public UIBrush(Color bkgColor)
		{
			// A fully transparent colour keeps the shared empty brush instead of allocating a
			// SolidBrush, so BackColor and IsEmpty treat it as no background.
			m_brush = bkgColor.A == 0 ? m_emptyBrush : new SolidBrush(bkgColor);
			this.SetDelegates();
		}
		/// <summary>
		/// Builds the brush straight from the reader's current element; ReadXml resets state and
		/// sets the delegates itself.
		/// </summary>
		internal UIBrush(UIReader reader)
		{
			ReadXml(reader);
		}
		/// <summary>
		/// Gives a bordered brush with the WindowFrame system colour, no background and the
		/// thickness passed in unscaled.
		/// </summary>
		internal UIBrush(short borderThickness)
		{
			m_borderThickness = borderThickness;
			this.SetPen(SystemColors.WindowFrame);
			this.SetDelegates();
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.UIElements.UIBrush"/> class, with the specified background color and border.
		/// </summary>
		/// <param name="bkgColor">The color used to draw the background region inside the bounds of the brush.</param>
		/// <param name="borderColor">The color used to draw the border lines on the edge of the brush.</param>
		/// <param name="borderThickness">The width, in pixels, of the border line.</param>
		public UIBrush(Color bkgColor, Color borderColor, int borderThickness)
		{
			m_brush = bkgColor.A == 0 ? m_emptyBrush : new SolidBrush(bkgColor);
			m_borderThickness = (short)borderThickness;
			this.SetPen(borderColor);
			this.SetDelegates();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Renvaren.UIElements.UIBrush"/> class, with the specified gradient color.
		/// </summary>
		/// <param name="gradient">The gradient color used to draw the background region inside the bounds of the brush.</param>
		public UIBrush(GradientColor gradient)
		{
			m_gradient = gradient;
			this.SetDelegates();
		}

		#region IDisposable
		/// <summary>
		/// Implements <see cref="M:System.IDisposable.Dispose"/>
		/// </summary>
		public virtual void Dispose()
		{
			// Passing true for disposing suppresses every change event, so a disposed brush never
			// notifies its listeners.
			Reset(false, true);
		}
		#endregion

		#region ICloneable
		/// <summary>
		/// Implements <see cref="M:System.ICloneable.Clone"/>
		/// </summary>
		public object Clone()
		{
			return new UIBrush(this);
		}
		#endregion

		#region general properties	

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:Renvaren.UIElements.UIBrush"/> is drawable.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsEmpty
		{
			// Only the bits in BrushMask count; border and corner settings alone leave a brush
			// empty.
			get { return (m_flags & BrushFlags.BrushMask) == 0; }
		}
		#endregion

		#region background	

		/// <summary>
		/// Gets or sets the value of the alpha <see cref="P:System.Drawing.Color.A"/> of the background <see cref="T:System.Drawing.Color"/> specified by the opacity property of the brush
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Opacity
		{
			get { return this.BackColor.A; }
			set
			{
				Color c = this.BackColor;
				// Only writes when the alpha differs, so setting the same opacity raises no event.
				// Setting it drops any gradient, because it goes through BackColor.
				if (c.A != value)
					this.BackColor = Renvaren.Drawing.ColorEx.FromArgb(value, (int)c.R, (int)c.G, (int)c.B);
			}
		}
		/// <summary>
		/// Gets or sets the solid color used to draw the background region inside the bounds of the brush. The default setting is Color.Transparent [<see cref="P:System.Drawing.Color.Empty"/>].
		/// </summary>
		public Color BackColor
		{
			get
			{
				// The getter gives precedence to a solid brush, then the gradient start colour. A
				// brush with neither reads as Transparent, not Color.Empty.
				if (!ReferenceEquals(m_brush, m_emptyBrush))
					return m_brush.Color;
				if (m_gradient != null)
					return m_gradient.StartColor;
				return Color.Transparent;
			}
			set
			{
				BrushProperty n = BrushProperty.BackColor;
				// A solid colour and a gradient are exclusive; assigning BackColor unhooks and
				// drops the gradient and reports both properties in one event.
				if (m_gradient != null)
				{
					n |= BrushProperty.Gradiend;
					m_gradient.PropertyChanged -= OnGradientChanged;
					m_gradient = null;
				}
				if (this.SetBackBrush(value))
					this.OnPropertyChanged(n);
			}
		}
		/// <summary>
		/// This member supports the Renvaren.UIElements infrastructure and can not be used from the code.
		/// </summary>
		protected internal virtual bool ShouldSerializeBackColor()
		{
			return m_brush.Color.A != 0;
		}

		/// <summary>
		/// Gets or sets the value that indicates a gradient background color. The default setting is null.
		/// To enable a gradient the <see cref="P:Renvaren.UIElements.UIBrush.BackColor"/> property need to be set to Color.Transparent.
		/// </summary>		
		public GradientColor Gradient
		{
			get
			{
				// Reading Gradient creates one on demand and hooks it, so a read alone can give
				// the brush a gradient object. ReadXml relies on this to set gradient attributes
				// one at a time.
				if (m_gradient == null)
				{
					m_gradient = new GradientColor(FillDirection.LeftBottom);
					m_gradient.PropertyChanged += OnGradientChanged;
				}
				return m_gradient;
			}
			set
			{
				if (!ReferenceEquals(m_gradient, value))
				{
					if (m_gradient != null)
						m_gradient.PropertyChanged -= OnGradientChanged;
					m_gradient = value;
					if (m_gradient != null)
						m_gradient.PropertyChanged += OnGradientChanged;
					// The gradient can be replaced silently while a reset or load holds
					// IgnoreChangeEvent.
					if ((m_tmpFlags & BrushFlagsEx.IgnoreChangeEvent) == 0)
						this.OnPropertyChanged(BrushProperty.Gradiend);
				}
			}
		}
		/// <summary>
		/// This member supports the Renvaren.UIElements infrastructure and can not be used from the code.
		/// </summary>
		/// <returns>Returns true if the gradient should be serialized, else false.</returns>	
		protected internal bool ShouldSerializeGradient()
		{
			return (m_flags & BrushFlags.Gradient) == BrushFlags.Gradient;
		}
		/// <summary>
		/// Resets the underlying property back to default value.
		/// </summary>
		/// <seealso cref="M:Gradient"/>
		public void ResetGradient()
		{
			this.Gradient = null;
		}
		#endregion

		#region border

		/// <summary>
		/// Gets or sets the border size. The Default setting is <see cref="P:Renvaren.UIElements.Constants.DefaultBorderThickness"/> or -1
		/// </summary>
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue(-1)]
		public int BorderThickness
		{
			get { return m_borderThickness; }
			set
			{
				// An equal value still runs when the thickness is scaled, so an explicit set
				// always clears BorderScaled and stores the value as given.
				if (m_borderThickness != (short)value || (m_flags & BrushFlags.BorderScaled) != 0)
				{
					// Any negative thickness is kept as -1, the 'default thickness' marker.
					if (value < 0)
						value = -1;
					m_flags &= ~BrushFlags.BorderScaled;
					m_borderThickness = (short)value;
					this.OnPropertyChanged(BrushProperty.BorderThickness);
				}
			}
		}
		/// <summary>
		/// Gets or sets the color of border lines. The Default setting is <see cref="P:Renvaren.UIElements.Constants.DefaultBorderColor"/> or WindowFrame system color.
		/// </summary>
		[DefaultValue(typeof(Color), "WindowFrame")]
		public Color BorderColor
		{
			get
			{
				Color c = m_borderBrush.Color;
				if (c.A != 0)
					return c;
				return Color.Transparent;
			}
			set
			{
				if (this.SetPen(value))
					this.OnPropertyChanged(BrushProperty.BorderColor);
			}
		}
		/// <summary>
		/// <b>Obsolete.</b> Gets or sets value controlling whether the borders of an object using this brush should be scaled. The default setting is false.
		/// (Use the <seealso cref="P:Renvaren.UIElements.UIBrush.DisableBorderScale"/> property instead.)
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Obsolete("Use DisableBorderScale event instead.")]
		public bool DoNotScaleBorders
		{
			get { return DisableBorderScale; }
			set { DisableBorderScale = value; }
		}
		/// <summary>
		/// Gets or sets value controlling whether the borders of an object using this brush should be scaled. The default setting is false.
		/// </summary>
		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue(false)]
		public bool DisableBorderScale
		{
			get { return (m_flags & BrushFlags.DisableBorderScale) != 0; }
			set
			{
				if (DisableBorderScale != value)
				{
					if (value)
					{
						m_flags |= BrushFlags.DisableBorderScale;
						// Turning scaling off undoes a scale already applied, for example 3 at a
						// scale width of 1.5 becomes 2 after the short cast truncates.
						if ((m_flags & BrushFlags.BorderScaled) != 0 && m_borderThickness > 0)
						{
							m_flags &= ~BrushFlags.BorderScaled;
							m_borderThickness = (short)(m_borderThickness / Constants.ScaleFactor.Width);
							if ((m_tmpFlags & BrushFlagsEx.IgnoreChangeEvent) == 0)
							{ this.OnPropertyChanged(BrushProperty.BorderThickness); }
						}
					}
					else
					{
						m_flags &= ~BrushFlags.DisableBorderScale;
						// This branch runs only when BorderScaled is already set, and it
						// multiplies the stored thickness by the scale width again.
						if ((m_flags & BrushFlags.BorderScaled) != 0 && m_borderThickness > 0)
						{
							m_flags |= BrushFlags.BorderScaled;
							m_borderThickness = (short)(m_borderThickness * Constants.ScaleFactor.Width);
							if ((m_tmpFlags & BrushFlagsEx.IgnoreChangeEvent) == 0)
							{ this.OnPropertyChanged(BrushProperty.BorderThickness); }
						}
					}
				}
			}
		}
		#endregion

		#region public methods	
		/// <summary>
		/// Sets value of this UIBrush property to null.		
		/// </summary>
		public virtual void MakeNULL()
		{
			this.Reset(true, false);
		}
		/// <summary>
		/// bSendEvent false or bIsDisposing true mutes events raised during the reset, including
		/// the Gradient setter. Only a non-disposing call raises the combined event at the end.
		/// </summary>
		private BrushProperty Reset(bool bSendEvent, bool bIsDisposing)
		{
			if (!bSendEvent || bIsDisposing)
				m_tmpFlags |= BrushFlagsEx.IgnoreChangeEvent;
			BrushProperty ntf = this.ResetFill();
			m_borderThickness = -1;
			// The shared default pen is never disposed, only pens this brush created itself.
			if (!ReferenceEquals(m_borderBrush, m_defaultBorderBrush))
			{
				m_borderBrush.Dispose();
				m_borderBrush = m_defaultBorderBrush;
				ntf |= BrushProperty.BorderColor | BrushProperty.BorderThickness;
			}
			if (m_corner != null)
			{
				if (m_corner.m_radius > 0)
					ntf |= BrushProperty.CornerRadius;
				if (m_corner.m_style != RoundedCornerStyles.All)
					ntf |= BrushProperty.CornerStyle;
				m_corner.Free();
				m_corner = null;
			}
			if (ntf != BrushProperty.None && !bIsDisposing)
			{
				OnPropertyChanged(ntf);
			}
			// The flags are cleared last so no event handler running above sees a half-reset
			// brush.
			m_tmpFlags &= ~(BrushFlagsEx.IgnoreChangeEvent);
			m_flags &= ~BrushFlags.FillMask;
			return ntf;
		}
		/// <summary>
		/// Resets all brushes properties to the default values.
		/// </summary>
		/// <returns>The changed properties.</returns>
		public BrushProperty Reset()
		{
			return Reset(true, false);
		}
		/// <summary>
		/// Resets all background images to the default values.
		/// </summary>
		/// <returns>The changed properties.</returns>
		public BrushProperty ResetFill()
		{
			BrushProperty ntf = BrushProperty.None;
			if (!ReferenceEquals(m_brush, m_emptyBrush))
			{
				ntf |= BrushProperty.BackColor;
				m_brush.Dispose();
				m_brush = m_emptyBrush;
			}
			if (m_gradient != null)
			{
				// A gradient that cannot draw is dropped without being reported as a change.
				if (m_gradient.CanDraw)
					ntf |= BrushProperty.Gradiend;
				this.Gradient = null;
			}
			if (m_imageBrush != null)
			{
				// ResetAll clears the image bits in m_flags through the ref argument and reports
				// whether anything visible changed.
				if (m_imageBrush.ResetAll(ref m_flags))
					ntf |= BrushProperty.Image;
				m_imageBrush = null;
			}
			m_flags &= ~(BrushFlags.BrushMask);
			return ntf;
		}
		#endregion

		#region object overrides
		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current <see cref="T:Renvaren.UIElements.UIBrush"/>.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> has the same value as the <see cref="T:Renvaren.UIElements.UIBrush"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:Renvaren.UIElements.UIBrush"/> object.</param>
		/// <returns>true if the <paramref name="obj"/> is equal to the objects; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			UIBrush b = obj as UIBrush;
			if (b == null)
				return false;
			// Image and gradient are compared from whichever side is non-null. A gradient that
			// cannot draw counts as equal to no gradient.
			if (m_imageBrush != null)
			{
				if (!m_imageBrush.Equals(b.m_imageBrush))
					return false;
			}
			else if (b.m_imageBrush != null && !b.m_imageBrush.Equals(m_imageBrush))
				return false;
			if (m_gradient != null)
			{
				if (m_gradient.CanDraw && !m_gradient.Equals(b.m_gradient))
					return false;
			}
			else if (b.m_gradient != null && b.m_gradient.CanDraw && !b.m_gradient.Equals(m_gradient))
				return false;
			if (this.BackColor != b.BackColor || this.BorderColor != b.BorderColor)
				return false;
			// Thickness is compared before DPI scaling, so a scaled and an unscaled copy of the
			// same brush are equal.
			if (this.UnscaledBorderThickness != b.UnscaledBorderThickness)
				return false;
			return RoundCorner.Equals(m_corner, b.m_corner);
		}
		/// <summary>
		/// Implements <see cref="M:ICopyable.Copy(object)"/>
		/// </summary>
		public virtual void Copy(object obj)
		{
			UIBrush b = obj as UIBrush;
			// The reset is silent and the source flags are copied before the parts are rebuilt, so
			// the image copy sees them. A single All event is raised at the end.
			this.Reset(false, false);
			m_flags = b.m_flags;
			if (b.m_imageBrush != null)
				ImageBrush.Copy(b.m_imageBrush, ref m_flags);
			if (b.m_gradient != null && b.m_gradient.CanDraw)
				this.Gradient = new GradientColor(b.m_gradient);
			// A transparent source background maps to Transparent so SetBackBrush can keep the
			// shared empty brush.
			this.SetBackBrush(b.m_brush.Color.A == 0 ? Color.Transparent : b.m_brush.Color);
			this.SetPen(b.m_borderBrush.Color);
			m_borderThickness = b.m_borderThickness;
			if (m_corner != null)
			{
				m_corner.Free();
				m_corner = null;
			}
			if (b.m_corner != null)
				m_corner = new RoundCorner(b.m_corner.m_radius, b.m_corner.m_style);
			this.OnPropertyChanged(BrushProperty.All);
		}
		#endregion

		internal short UnscaledBorderThickness
		{
			get
			{
				// Divides only when the thickness was scaled and scaling is not disabled, for
				// example 6 at a DPI scale of 2 gives 3.
				if ((m_flags & (BrushFlags.BorderScaled | BrushFlags.DisableBorderScale)) == BrushFlags.BorderScaled)
				{
					return (short)((int)m_borderThickness / Constants.X_DPIScale);
				}
				return m_borderThickness;
			}
		}
		/// <summary>
		/// Each part is scaled at most once unless bForce is set; the Scaled flags guard against
		/// compounding, for example a radius of 4 going to 8 and then 16.
		/// </summary>
		internal void Scale(float dx, float dy, bool bForce)
		{
			if (bForce || (m_flags & BrushFlags.RoundScaled) == 0)
			{
				m_flags |= BrushFlags.RoundScaled;
				if (m_corner != null && m_corner.m_radius > 0)
					m_corner.m_radius = (short)(dx * m_corner.m_radius);
			}
			if (bForce || (m_flags & BrushFlags.BorderScaled) == 0)
			{
				m_flags |= BrushFlags.BorderScaled;
				// BorderScaled is set even when scaling is disabled, so later scale calls leave
				// the thickness as it is.
				if (m_borderThickness > 0 && (m_flags & BrushFlags.DisableBorderScale) == 0)
					m_borderThickness = (short)(dx * m_borderThickness);
			}
			if (bForce || (m_flags & BrushFlags.RepeatScaled) == 0)
			{
				m_flags |= BrushFlags.RepeatScaled;
				if (m_imageBrush != null)
				{
					Point repeat = m_imageBrush.m_imageBrushProperties.RepeatBlockCenter;
					Size size = m_imageBrush.m_imageBrushProperties.RepeatBlockSize;
					if (repeat.X > 0)
						repeat.X = (int)(dx * (repeat.X));
					if (repeat.Y > 0)
						repeat.Y = (int)(dy * (repeat.Y));
					// A block size of 0 or 1 is left unscaled, so those values are kept as they
					// are.
					if (size.Width > 1)
						size.Width = (int)(dx * size.Width);
					if (size.Height > 1)
						size.Height = (int)(dy * size.Height);
					m_imageBrush.m_imageBrushProperties.RepeatBlockCenter = repeat;
					m_imageBrush.m_imageBrushProperties.RepeatBlockSize = size;
				}
			}
		}
		//move resources from one brush to another
		internal void Move(UIBrush src)
		{
			this.Reset(false, true);
			m_flags = src.m_flags;
			m_imageBrush = src.m_imageBrush; src.m_imageBrush = null;
			m_gradient = src.m_gradient; src.m_gradient = null;;
			m_brush = src.m_brush;
			m_borderBrush = src.m_borderBrush;
			m_borderThickness = src.m_borderThickness;
			src.m_brush = UIBrushBase.m_emptyBrush;
			src.m_borderBrush = UIBrushBase.m_defaultBorderBrush;
			src.m_borderThickness = -1;
			this.SetDelegates();
		}


		void OnGradientChanged(object sender, EventArgs e)
		{
			this.OnPropertyChanged(BrushProperty.Gradiend);
		}
		internal void SetBrush(object col, Color border, int thickness, bool bSendNtf)
		{
			GradientColor g = col as GradientColor;
			BrushProperty p = BrushProperty.BorderColor;
			if (m_imageBrush != null)
				m_imageBrush.ResetAll(ref m_flags);
			// Any non-gradient col must be a Color, or the cast below throws.
			if (g != null)//gradient backcolor
			{
				p |= BrushProperty.Gradiend;
				this.SetBackBrush(Color.Transparent);
				m_gradient = g;
			}
			else
			{
				p |= BrushProperty.BackColor;
				if (m_gradient != null)
					m_gradient.Reset();
				this.SetBackBrush((Color)col);
			}
			this.SetPen(border);
			// A negative thickness leaves the current thickness and its scaled state untouched.
			if (thickness >= 0)
			{
				p |= BrushProperty.BorderThickness;
				m_flags &= ~BrushFlags.BorderScaled;
				m_borderThickness = (short)thickness;
			}
			if (bSendNtf)
				this.OnPropertyChanged(p);
			else
				this.SetDelegates();
		}
		#region serialization
		/// <summary>
		/// Implements <see cref="M:IUISerializable.ReadXml"/>.
		/// </summary>
		public virtual void ReadXml(UIReader reader)
		{
			// IsEmptyElement is read before attributes are visited, since moving to an attribute
			// changes what the reader reports.
			bool bEmptyElement = reader.IsEmptyElement;
			this.Reset(false, true);
			m_tmpFlags |= BrushFlagsEx.IgnoreChangeEvent;
			while (reader.MoveToNextAttribute())
			{
				string name = reader.Name;
				switch (name)
				{
					case "UseDefine":
						// UseDefine copies a named brush that is already loaded; attributes that
						// come after it override the copied values.
						if (reader.GetStackObject(reader.Value) is UIBrush b)
							Copy(b);
						break;
					case "BackColor":
						this.SetBackBrush(reader.ToColor(reader.Value));
						break;
					case "BorderColor":
						this.SetPen(reader.ToColor(reader.Value));
						break;
					case "DoNotScaleBorders":
					case "DisableBorderScale":
						this.DisableBorderScale = System.Convert.ToInt32(reader.Value) == 1;
						break;
					case "BorderThickness":
						m_borderThickness = (short)System.Convert.ToInt32(reader.Value);
						// When the reader is not scaling borders, the loaded thickness is marked
						// as already scaled so Scale leaves it alone.
						if (!reader.m_bScaleBorders)
							m_flags |= BrushFlags.BorderScaled;
						break;
					case "FillDirection":
						Gradient.FillDirection = (FillDirection)Enum.Parse(typeof(FillDirection), reader.Value, false);
						break;
					case "StartColor":
						Gradient.StartColor = reader.ToColor(reader.Value);
						break;
					case "MiddleColor1":
						Gradient.MiddleColor1 = reader.ToColor(reader.Value);
						break;
					case "MiddleColor2":
						Gradient.MiddleColor2 = reader.ToColor(reader.Value);
						break;
					case "EndColor":
						Gradient.EndColor = reader.ToColor(reader.Value);
						break;
					case "MiddleColor1Offset":
						Gradient.MiddleColor1Offset = System.Convert.ToInt32(reader.Value);
						break;
					case "MiddleColor2Offset":
						Gradient.MiddleColor2Offset = System.Convert.ToInt32(reader.Value);
						break;
					case "VistaColor":
						Gradient = new GradientColor(reader.ToColor(reader.Value), FillDirection.LeftBottom);
						break;
					case "Gradient":
						string gv = reader.Value;
						// A Gradient value beginning with '#' is a single colour; anything else
						// names a stored GradientColor, which is copied rather than shared. An
						// empty value throws.
						if (gv[0] == '#')
							Gradient = new GradientColor(reader.ToColor(gv), FillDirection.LeftBottom);
						else
						{
							if (reader.GetStackObject(reader.Value) is GradientColor g)
								Gradient = new GradientColor(g);
						}
						break;
				}
			}
			if (!bEmptyElement)
			{
				// Child elements are read until this element's own end tag.
				while (reader.Read())
				{
					XmlNodeType nodeType = reader.NodeType;
					if (nodeType == XmlNodeType.Element)
					{
						string name = reader.Name;
						switch (name)
						{
							case "Gradient":
								Gradient = (GradientColor)ReadGradient(reader);
								break;
							case "Image":
								m_imageBrush = UIImageBrush.Create(reader);
								break;
						}
					}
					else if (nodeType == XmlNodeType.EndElement)
						break;
				}
			}
			m_tmpFlags &= ~(BrushFlagsEx.IgnoreChangeEvent);
			this.SetDelegates();
		}
		static internal GradientColor ReadGradient(UIReader reader)
		{
			string value;
			if (!string.IsNullOrEmpty(value = reader.GetAttribute("UseDefine")))
			{
				object s = reader.GetStackObject(value);
				if (s is GradientColor)
					return new GradientColor((GradientColor)s);
			}
			if (!string.IsNullOrEmpty(value = reader.GetAttribute("VistaColor")))
			{
				FillDirection v = FillDirection.LeftBottom;
				Color c = reader.ToColor(value);
				if (!string.IsNullOrEmpty(value = reader.GetAttribute("FillDirection")))
					v = (FillDirection)Enum.Parse(typeof(FillDirection), value, false);
				return new GradientColor(c, v);
			}

			FillDirection gradientDir = FillDirection.LeftBottom;
			Color startCol = Color.Transparent;
			Color middleCol1 = Color.Transparent;
			Color middleCol2 = Color.Transparent;
			Color endCol = Color.Transparent;
			// 50 is the default offset that Write leaves out, so the two sides must agree.
			int middleCol1Offset = 50;
			int middleCol2Offset = 50;
			while (reader.MoveToNextAttribute())
			{
				switch (reader.Name)
				{
					case "FillDirection":
						gradientDir = (FillDirection)Enum.Parse(typeof(FillDirection), reader.Value, false);
						break;
					case "StartColor":
						startCol = reader.ToColor(reader.Value);
						break;
					case "MiddleColor1":
						middleCol1 = reader.ToColor(reader.Value);
						break;
					case "MiddleColor2":
						middleCol2 = reader.ToColor(reader.Value);
						break;
					case "EndColor":
						endCol = reader.ToColor(reader.Value);
						break;
					case "MiddleColor1Offset":
						middleCol1Offset = System.Convert.ToInt32(reader.Value);
						break;
					case "MiddleColor2Offset":
						middleCol2Offset = System.Convert.ToInt32(reader.Value);
						break;
				}
			}
			// With both middle colours transparent, a two-colour gradient is built and the offsets
			// are ignored.
			if (middleCol1.A == 0 && middleCol2.A == 0)
				return new GradientColor(startCol, endCol, gradientDir);
			return new GradientColor(startCol, middleCol1, middleCol2, endCol, middleCol1Offset, middleCol2Offset, gradientDir);
		}
		/// <summary>
		/// Implements <see cref="M:IUISerializable.WriteXml"/>.
		/// </summary>
		public virtual void WriteXml(UIWriter writer, string name)
		{
			writer.WriteStartElement("Brush");
			if (name != null)
				writer.WriteAttributeString("Name", name);
			// A transparent background writes nothing; ReadXml then leaves the empty brush.
			if (m_brush.Color.A != 0)
			{
				writer.WriteAttributeString("BackColor", System.ComponentModel.TypeConverterEx.ColorToString(m_brush.Color));
			}
			if (DisableBorderScale)
				writer.WriteAttributeString("DisableBorderScale", DisableBorderScale ? "1" : "0");
			// Colour and thickness are written together, so a thickness of -1 can appear next to a
			// custom colour.
			if (m_borderBrush.Color != m_defaultBorderColor || m_borderThickness > 0)
			{
				writer.WriteAttributeString("BorderColor", System.ComponentModel.TypeConverterEx.ColorToString(m_borderBrush.Color));
				writer.WriteAttributeString("BorderThickness", m_borderThickness.ToString());
			}
			// A drawable gradient wins over an image; when both are set, only the gradient is
			// saved.
			if (m_gradient != null && m_gradient.CanDraw)
				Write(writer, m_gradient);
			else
				if (m_imageBrush != null && m_imageBrush.m_image != null)
					m_imageBrush.WriteImage(writer, (m_flags & BrushFlags.ImageCreated) != 0);
			writer.WriteEndElement();
		}
		static internal void Write(UIWriter writer, GradientColor g)
		{
			writer.WriteStartElement("Gradient");
			// LeftBottom is left out because it is the default on load; every other direction is
			// written.
			if (g.FillDirection != FillDirection.LeftBottom)
				writer.WriteAttributeString("FillDirection", g.FillDirection.ToString());
			if (g.VistaColor.A != 0)
				writer.WriteAttributeString("VistaColor", String.Format("#{0:X}", g.VistaColor.ToArgb()));
			else
			{
				if (g.MiddleColor1.A != 0 || g.MiddleColor2.A != 0)
				{
					if (g.StartColor.A != 0)
						writer.WriteAttributeString("StartColor", String.Format("#{0:X}", g.StartColor.ToArgb()));
					if (g.MiddleColor1.A != 0)
						writer.WriteAttributeString("MiddleColor1", String.Format("#{0:X}", g.MiddleColor1.ToArgb()));
					if (g.MiddleColor2.A != 0)
						writer.WriteAttributeString("MiddleColor2", String.Format("#{0:X}", g.MiddleColor2.ToArgb()));
					if (g.EndColor.A != 0)
						writer.WriteAttributeString("EndColor", String.Format("#{0:X}", g.EndColor.ToArgb()));
					if (g.MiddleColor1Offset != 50)
						writer.WriteAttributeString("MiddleColor1Offset", g.MiddleColor1Offset.ToString());
					if (g.MiddleColor2Offset != 50)
						writer.WriteAttributeString("MiddleColor2Offset", g.MiddleColor2Offset.ToString());
				}
				else
				{
					if (g.StartColor.A != 0)
						writer.WriteAttributeString("StartColor", String.Format("#{0:X}", g.StartColor.ToArgb()));
					if (g.EndColor.A != 0)
						writer.WriteAttributeString("EndColor", String.Format("#{0:X}", g.EndColor.ToArgb()));
				}
			}
			writer.WriteEndElement();
		}

		#endregion

		#region property changed event

		/// <summary>
		/// Event handler declaration.
		/// </summary>
		public event UIBrushEventHandler PropertyChanged;
		/// <summary>
		/// This API supports the .Net Compact Framework infrastructure and is not intended to be used directly from your code.
		/// </summary>
		protected internal virtual void OnPropertyChanged(BrushProperty property)
		{
			this.SetDelegates();
			if (this.PropertyChanged != null && (m_tmpFlags & BrushFlagsEx.IgnoreChangeEvent) == 0)
				this.PropertyChanged(this, new UIBrushEventArgs(property));
		}
		internal bool HasPropertyChangedEvent
		{
			get { return PropertyChanged != null; }
		}
		#endregion
	}
}
