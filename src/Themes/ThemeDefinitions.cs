/*
 * Holds theme data: a palette of named colors, a set of fonts, a set of colors and a name/value
 * style entry. Fonts and Colors start from system defaults and save their Font or Color properties
 * by reflection as child elements keyed by property name. They read them back by matching that
 * name to a property. Colors can also derive a colorized scheme from one base color and caches
 * background objects in SetBkgndObjects, which its constructors and ReadXml call after the colors
 * settle. The Default*Appearance methods copy these values into a UIElementAppearance and then
 * raise a brush change notification.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;

namespace Renvaren.UIElements.Themes
{
	using Renvaren.Drawing;

	/// <summary>
	/// Named opaque colors: FromArgb with three components gives alpha 255. The fields are static
	/// but not readonly, so assigning one changes it for every later reader.
	/// </summary>
	internal class ThemeColors
	{
		public static System.Drawing.Color Asparagus = System.Drawing.Color.FromArgb(135, 169, 107);
		public static System.Drawing.Color Amaranth = System.Drawing.Color.FromArgb(229, 43, 80);
		public static System.Drawing.Color Amethyst = System.Drawing.Color.FromArgb(153, 102, 204);
		public static System.Drawing.Color BabyBlueEyes = System.Drawing.Color.FromArgb(161, 202, 241);
		public static System.Drawing.Color BrightUbe = System.Drawing.Color.FromArgb(209, 159, 232);
		public static System.Drawing.Color BrilliantRose = System.Drawing.Color.FromArgb(255, 85, 163);
		public static System.Drawing.Color Buff = System.Drawing.Color.FromArgb(240, 220, 130);
		public static System.Drawing.Color BurlyWood = System.Drawing.Color.FromArgb(222, 184, 135);
		public static System.Drawing.Color CadetBlue = System.Drawing.Color.FromArgb(95, 158, 160);
		public static System.Drawing.Color Capri = System.Drawing.Color.FromArgb(0, 191, 255);
		public static System.Drawing.Color CaribbeanGreen = System.Drawing.Color.FromArgb(0, 204, 153);
		public static System.Drawing.Color Carmine = System.Drawing.Color.FromArgb(255, 0, 64);
		public static System.Drawing.Color CarolinaBlue = System.Drawing.Color.FromArgb(153, 186, 221);
		public static System.Drawing.Color CerisePink = System.Drawing.Color.FromArgb(236, 59, 131);
		public static System.Drawing.Color Corn = System.Drawing.Color.FromArgb(251, 236, 93);
		public static System.Drawing.Color DarkCyan = System.Drawing.Color.FromArgb(0, 139, 139);
		public static System.Drawing.Color DarkLavender = System.Drawing.Color.FromArgb(115, 79, 150);
		public static System.Drawing.Color DarkPastelPurple = System.Drawing.Color.FromArgb(150, 111, 214);
		public static System.Drawing.Color DarkPink = System.Drawing.Color.FromArgb(231, 84, 128);
		public static System.Drawing.Color DeepSaffron = System.Drawing.Color.FromArgb(255, 153, 51);
		public static System.Drawing.Color DeepCarrotOrange = System.Drawing.Color.FromArgb(233, 105, 44);
		public static System.Drawing.Color LavenderBlue = System.Drawing.Color.FromArgb(204, 204, 255);
		public static System.Drawing.Color LavenderIndigo = System.Drawing.Color.FromArgb(148, 87, 235);
		public static System.Drawing.Color UltramarineBlue = System.Drawing.Color.FromArgb(65, 102, 245);
		public static System.Drawing.Color UnitedNationsBlue = System.Drawing.Color.FromArgb(91, 146, 229);
	}

	/// <summary>
	/// Seven font roles, readable by anyone and settable only from this class or subclasses.
	/// </summary>
	internal class Fonts : IUISerializable
	{
		/// <summary>
		/// Shared instance built by the parameterless constructor, so it holds the built-in fonts.
		/// </summary>
		public static readonly Fonts Default = new Fonts();

		public Font Control
		{
			get;
			protected set;
		}

		public Font LinkLabel
		{
			get;
			protected set;
		}

		public Font Title
		{
			get;
			protected set;
		}

		public Font Toolbar
		{
			get;
			protected set;
		}
 
		public Font SelectedToolbar
		{
			get;
			protected set;
		}

		public Font OptionLabel
		{
			get;
			protected set;
		}

		public Font OptionText
		{
			get;
			protected set;
		}
		
		/// <summary>
		/// Defaults are set first, so any font the XML does not name keeps its default.
		/// </summary>
		public Fonts(UIReader reader) : this()
		{
			ReadXml(reader);
		}

		public Fonts()
		{
			string desktopName = "Microsoft Sans Serif";
			this.Control = new System.Drawing.Font(desktopName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LinkLabel = new System.Drawing.Font(desktopName, 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Title = new System.Drawing.Font(desktopName, 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.SelectedToolbar = new System.Drawing.Font(desktopName, 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			// Toolbar and OptionLabel share the Control Font object, and OptionText shares
			// Title's. WriteXml still writes each one as its own entry, and ReadXml gives each its
			// own Font.
			this.Toolbar = this.Control;
			this.OptionLabel = this.Control;
			this.OptionText = this.Title;
		}

		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteStartElement(name);
			
			// Only properties typed exactly as Font pass the filter below, so other public members
			// are never written.
			PropertyInfo[] theProperties = this.GetType().GetProperties() ;
			foreach( PropertyInfo pInfo in theProperties )
			{
				if( pInfo.PropertyType != typeof(System.Drawing.Font) )
					continue;
				MethodInfo method;
				if( (method = pInfo.GetGetMethod()) == null )
					continue;

				if( pInfo.GetValue(this, null) is System.Drawing.Font font )
				{
					// A getter is named like "get_Title", so Substring(4) yields "Title", the same
					// name ReadXml passes to GetProperty.
					string text = method.Name;
					
					writer.WriteStartElement("Font");
					writer.WriteAttributeString("Name", text.Substring(4) );
					writer.WriteAttributeString("Value", TypeConverterEx.FontToString(font) );
					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// The reader must sit on the container's start element. Element nodes are handled, other
		/// node kinds are skipped, and the first end tag stops the loop. Each Font entry must
		/// therefore be an empty element.
		/// </summary>
		public void ReadXml(UIReader reader)
		{
			XmlObjects stock = reader.StockObjects;
			object obj;
			System.Type	type = this.GetType();
			while( reader.Read() )
			{
				if(reader.NodeType == XmlNodeType.Element)
				{
					if( reader.Name == "Font" )
					{
						// Entries whose value does not convert to a Font, or whose name matches no
						// property, are skipped without error.
						if( ( obj = TypeConverterEx.ToFont(reader["Value"]) ) != null )
						{
							PropertyInfo	property;
							if( (property = type.GetProperty(reader["Name"])) != null)
								property.SetValue(this, obj , null );
						}
					}
					continue;
				}
				
				if(reader.NodeType == XmlNodeType.EndElement)
					break;

			}
		}

	}

	internal class Colors : IUISerializable
	{
		public static readonly Colors Default = new Colors();

		/// <summary>
		/// Darkening step for the end color of CreateGradient(Color). In the colorized style, a
		/// value of zero keeps buttons on plain colors instead of gradients.
		/// </summary>
		protected int	m_gradientShift;

		public Color Window
		{
			get;
			protected set;
		}

		public Color WindowText
		{
			get;
			protected set;
		}

		public Color Popup
		{
			get;
			protected set;
		}

		public Color Control
		{
			get;
			protected set;
		}

		public Color ControlDark
		{
			get;
			protected set;
		}

		public Color ControlDarkDark
		{
			get;
			protected set;
		}

		public Color ControlLight
		{
			get;
			protected set;
		}

		public Color ControlLightLight
		{
			get;
			protected set;
		}

		public Color ButtonFace
		{
			get;
			protected set;
		}

		public Color EditableControl
		{
			get;
			protected set;
		}

		public Color EditableText
		{
			get;
			protected set;
		}

		public Color Border
		{
			get;
			protected set;
		}

		public Color Text
		{
			get;
			protected set;
		}

		public Color DisabledBkgnd
		{
			get;
			protected set;
		}

		public Color DisabledBorder
		{
			get;
			protected set;
		}

		public Color DisabledText
		{
			get;
			protected set;
		}

		public Color FocusedBkgnd
		{
			get;
			protected set;
		}

		public Color FocusedBorder
		{
			get;
			protected set;
		}

		public Color FocusedText
		{
			get;
			protected set;
		}

		public Color PressedBkgnd
		{
			get;
			protected set;
		}

		public Color PressedBorder
		{
			get;
			protected set;
		}

		public Color PressedText
		{
			get;
			protected set;
		}

		public Color Highlight
		{
			get; protected set;
		}

		public Color HighlightText
		{
			get; protected set;
		}
		
		/// <summary>
		/// Factor applied to the normal border thickness for the focused state. A value of 1 keeps
		/// the same thickness.
		/// </summary>
		int m_focusedBorderMultiplier = 1;

		public Colors(UIReader reader) : this()
		{
			ReadXml(reader);
		}

		/// <summary>
		/// Stays Default unless the two-color constructor or the XML "Style" attribute changes it.
		/// SetBkgndObjects picks its branch from it.
		/// </summary>
		public AppearanceStyle Style	= AppearanceStyle.Default;

		/// <summary>
		/// Three states default to Transparent and the rest to system colors. The background cache
		/// is then built from them.
		/// </summary>
		public Colors()
		{
			m_gradientShift = 10;
			Control = System.Drawing.SystemColors.Control;
			ControlDark = System.Drawing.SystemColors.ControlDark;
			ControlDarkDark = System.Drawing.SystemColors.ControlDarkDark;
			ControlLight = System.Drawing.SystemColors.ControlLight;
			ControlLightLight = System.Drawing.SystemColors.ControlLightLight;
			ButtonFace = System.Drawing.SystemColors.ButtonFace;
			EditableControl = System.Drawing.SystemColors.Window;
			EditableText = System.Drawing.SystemColors.ControlText;
			Window = System.Drawing.SystemColors.Window;
			WindowText = System.Drawing.SystemColors.WindowText;
			Popup = System.Drawing.SystemColors.Window;
			Border = System.Drawing.SystemColors.ButtonShadow;
			Text = System.Drawing.SystemColors.ControlText;
			DisabledBorder = System.Drawing.SystemColors.InactiveBorder;
			DisabledText = System.Drawing.SystemColors.GrayText;
			FocusedBorder = System.Drawing.SystemColors.Highlight;
			PressedBkgnd = System.Drawing.SystemColors.GradientInactiveCaption;
			PressedBorder = System.Drawing.SystemColors.Highlight;
			PressedText = System.Drawing.SystemColors.WindowText;
			Highlight = System.Drawing.SystemColors.Highlight;
			HighlightText = System.Drawing.SystemColors.HighlightText;
			DisabledBkgnd = System.Drawing.Color.Transparent ;
			FocusedBkgnd = System.Drawing.Color.Transparent ;
			FocusedText = System.Drawing.Color.Transparent ;
			SetBkgndObjects();
		}

		/// <summary>
		/// A base color with zero alpha leaves the system scheme in place. Example: base (20,30,40)
		/// averages 30, below 40, so it is lifted by 48 to (68,78,88) with level 78. Border becomes
		/// (0,0,0) after clamping, and since 78 is not above 128, Text is lightened to
		/// (196,206,216).
		/// </summary>
		public Colors(Color baseColor, Color selectionColor) : this()
		{
			if( baseColor.A != 0 )
			{
				int	grayLevel = ( Convert.ToInt32(baseColor.R) + Convert.ToInt32(baseColor.G) + Convert.ToInt32(baseColor.B) ) / 3;
				// Pulling very dark or very light bases toward the middle leaves room for the ±37
				// and ±128 shifts below to stay visible.
				if( grayLevel < 40 )
				{
					baseColor = GetColor(48,baseColor);
					grayLevel += 48;
				}
				else if( grayLevel > 210 )
				{
					baseColor = GetColor(-48,baseColor);
					grayLevel -= 48;
				}

				Style = AppearanceStyle.Colorized;
				this.Control = baseColor;
				this.Border = GetColor(-128,baseColor);
				this.Text = grayLevel > 128 ? GetColor(-128,baseColor) : GetColor(128,baseColor);
				this.Window = System.Drawing.Color.White;
				this.WindowText = this.Border;
				this.DisabledText = System.Drawing.Color.DarkGray;
				this.DisabledBorder = System.Drawing.Color.Transparent;
				this.FocusedBkgnd = GetColor(-37,baseColor);
				this.FocusedBorder = this.FocusedBkgnd ;
				this.PressedBkgnd = this.FocusedBkgnd;
				this.PressedBorder = System.Drawing.Color.Transparent;
				this.Highlight = GetColor(-64,baseColor);
				this.HighlightText = GetColor(128,baseColor);
			}
			// The selection color is applied after the base scheme, so it overrides the
			// FocusedBorder, PressedBorder, Highlight and HighlightText set above.
			if( selectionColor.A != 0 )
			{
				this.HighlightColorMask = selectionColor;
			}
			// The cache is rebuilt here because this() built it before Style and Control changed.
			SetBkgndObjects();
		}

		/// <summary>
		/// The getter returns Highlight, and the setter updates four colors together. Example:
		/// (0,120,215) averages 111, below 128, so HighlightText becomes White.
		/// </summary>
		public Color HighlightColorMask
		{
			get
			{
				return this.Highlight ;
			}
			set
			{
				this.FocusedBorder = value;
				this.PressedBorder = value;
				this.Highlight = value;
				// Color equality also compares known-color identity. A color with the same ARGB
				// values but built another way therefore takes the average-brightness path.
				if( value == System.Drawing.SystemColors.Highlight)
				{
					this.HighlightText = System.Drawing.SystemColors.HighlightText;
					return;
				}
			
				int	grayLevel = ( Convert.ToInt32(value.R) + Convert.ToInt32(value.G) + Convert.ToInt32(value.B) ) / 3;
				this.HighlightText = grayLevel < 128 ? System.Drawing.Color.White : System.Drawing.Color.Black;

			}
		}

		internal void DefaultWindowAppearance(UIElementAppearance appearance, int border, bool bFocusable)
		{
			// The mask is computed before Set so it compares against the thickness in place
			// beforehand. 0x40 is added only when the new border differs.
			BrushProperty changed = (BrushProperty)(0x24 | (border != appearance.m_brush.BorderThickness ?  0x40 : 0));
			appearance.Set(this.Window, this.Border, this.WindowText, border);
			UIAppearance.Set(ref appearance.Disabled, System.Drawing.Color.Transparent, this.DisabledBorder, this.DisabledText, -1);
			// Non-focusable elements leave their Focused state untouched.
			if( bFocusable )
				UIAppearance.Set(ref appearance.Focused, System.Drawing.Color.Transparent, this.FocusedBorder, System.Drawing.Color.Transparent, border * m_focusedBorderMultiplier );
			appearance.m_maxAvailableBorder = -1;
			appearance.m_brush.OnPropertyChanged(changed);
		}

		internal void DefaultEditableAppearance(UIElementAppearance appearance)
		{
			// Editable elements always use thickness 1, so their focused thickness is just the
			// multiplier.
			BrushProperty changed = (BrushProperty)(0x24 | (appearance.m_brush.BorderThickness != 1 ? 0x40 : 0));
			appearance.Set(EditableControl, Border, EditableText, 1);
			UIAppearance.Set(ref appearance.Disabled, System.Drawing.Color.Transparent, this.DisabledBorder, this.DisabledText, -1);
			UIAppearance.Set(ref appearance.Focused, System.Drawing.Color.Transparent, this.FocusedBorder, System.Drawing.Color.Transparent, m_focusedBorderMultiplier);
			appearance.m_maxAvailableBorder = -1;
			appearance.m_brush.OnPropertyChanged(changed);
		}

		internal void DefaultControlAppearance(UIElementAppearance appearance, int border, bool bFocusable)
		{
			BrushProperty changed = (BrushProperty)(0x24 | (border != appearance.m_brush.BorderThickness ?  0x40 : 0));
			appearance.Set(this.Control, this.Border, this.Text, border);
			// Unlike the window style, the disabled state keeps the normal border and uses
			// DisabledBkgnd.
			UIAppearance.Set(ref appearance.Disabled, this.DisabledBkgnd, this.DisabledBorder, this.DisabledText, border);
			if( bFocusable )
				UIAppearance.Set(ref appearance.Focused, System.Drawing.Color.Transparent, this.FocusedBorder, System.Drawing.Color.Transparent, border * m_focusedBorderMultiplier);
			appearance.m_maxAvailableBorder = -1;
			appearance.m_brush.OnPropertyChanged(changed);
		}

		internal void DefaultButtonAppearance(UIElementAppearance appearance, int border)
		{
			BrushProperty changed = (BrushProperty)(0x24 | (border != appearance.m_brush.BorderThickness ?  0x40 : 0));
			// The background is the cached object, either a plain Color or a GradientColor, not
			// the ButtonFace color itself.
			appearance.Set(m_buttonBkgnd, this.Border, this.Text, border);
			UIAppearance.Set(ref appearance.Disabled, this.DisabledBkgnd, this.DisabledBorder, this.DisabledText, border);
			UIAppearance.Set(ref appearance.Focused, System.Drawing.Color.Transparent, this.FocusedBorder, System.Drawing.Color.Transparent, border * m_focusedBorderMultiplier);
			UIAppearance.Set(ref appearance.Pressed, m_pressedBkgnd, this.PressedBorder, this.PressedText, -1);
			appearance.m_maxAvailableBorder = -1;
			appearance.m_brush.OnPropertyChanged(changed);
		}

		internal void DefaultCheckBoxAppearance(UIElementAppearance appearance)
		{
			// The old border color is captured first so that a notification is raised only when
			// Set actually changed it.
			var oldBrdColor = appearance.m_brush.BorderColor;
			appearance.Set(System.Drawing.Color.Transparent, this.Border, this.WindowText, 0);
			UIAppearance.Set(ref appearance.Disabled, System.Drawing.Color.Transparent, this.DisabledBorder, this.DisabledText, 0);
			UIAppearance.Set(ref appearance.Focused, System.Drawing.Color.Transparent, this.FocusedBorder, System.Drawing.Color.Transparent, m_focusedBorderMultiplier);
			appearance.m_maxAvailableBorder = -1;
			if (oldBrdColor != appearance.m_brush.BorderColor)
				appearance.m_brush.OnPropertyChanged(BrushProperty.BorderColor);
		}

		/// <summary>
		/// Each holds either a Color or a GradientColor, depending on Style.
		/// </summary>
		private object m_controlBkgnd;
		private object m_buttonBkgnd;
		private object m_pressedBkgnd;
		
		/// <summary>
		/// Example for the colorized style with Control (100,150,200): the gradient runs from
		/// (137,187,237) to (63,113,163). The pressed gradient is the button gradient reversed, so
		/// it appears inverted. Otherwise, the button and pressed colors each get a slight downward
		/// gradient.
		/// </summary>
		private void SetBkgndObjects()
		{
			m_controlBkgnd = Control;
			m_buttonBkgnd = ButtonFace;
			m_pressedBkgnd = PressedBkgnd;
			if( Style == AppearanceStyle.Colorized )
			{
				m_controlBkgnd = new GradientColor(GetColor(37),GetColor(-37),FillDirection.Vertical);
				if( m_gradientShift != 0 )
				{
					m_buttonBkgnd = new GradientColor(GetColor(37), GetColor(-37), FillDirection.Vertical);
					GradientColor buttonGrad = m_buttonBkgnd as GradientColor;
					m_pressedBkgnd = new GradientColor(buttonGrad.EndColor, buttonGrad.StartColor, FillDirection.Vertical);
				}
			}
			else
			{
				m_buttonBkgnd = CreateGradient(ButtonFace);
				m_pressedBkgnd = CreateGradient(PressedBkgnd);
			}
		}
		
		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteStartElement(name);
			// Style is a field, not a Color property, so it is written as an attribute.
			if( Style != AppearanceStyle.Default )
				writer.WriteAttributeString("Style", Style.ToString());
			
			PropertyInfo[] theProperties = this.GetType().GetProperties() ;
			foreach( PropertyInfo pInfo in theProperties )
			{
				// HighlightColorMask is also a public Color property, so it is written. Its setter
				// also assigns FocusedBorder, PressedBorder, Highlight and HighlightText, so
				// ReadXml does not apply it.
				if( pInfo.PropertyType != typeof(System.Drawing.Color) )
					continue;
				MethodInfo method;
				if( (method = pInfo.GetGetMethod()) == null )
					continue;

				object val = pInfo.GetValue(this, null);
				if(val != null)
				{
					// Stripping the "get_" prefix gives the bare property name that ReadXml looks
					// up.
					string text = method.Name;
					text = text.Substring(4);
					writer.WriteStartElement("Color");
					writer.WriteAttributeString("Name", text);
					writer.WriteAttributeString("Value", TypeConverterEx.ColorToString((System.Drawing.Color)val));
					writer.WriteEndElement();
				}
			}
			
			writer.WriteEndElement();
		}

		public void ReadXml(UIReader reader)
		{
			XmlObjects stock = reader.StockObjects;
			object obj;
			System.Type type = this.GetType();
			// Style is taken from the container's attribute before the reader moves on. An unknown
			// name makes Enum.Parse throw.
			if( reader["Style"] != null )
				Style = (AppearanceStyle)Enum.Parse(typeof(AppearanceStyle), reader["Style"]);
			while( reader.Read() )
			{
				if(reader.NodeType == XmlNodeType.Element)
				{
					if( reader.Name == "Color" )
					{
						// Unconvertible values and unknown names are skipped. The same
						// empty-element rule as in Fonts.ReadXml applies.
						if( (obj = TypeConverterEx.ToColor(reader["Value"]) ) != null)
						{
							PropertyInfo property;
							if( (property = type.GetProperty(reader["Name"])) != null && property.Name != "HighlightColorMask" )
								property.SetValue(this,obj, null );
						}
					}
					continue;
				}

				if(reader.NodeType == XmlNodeType.EndElement)
					break;
			}
			// The backgrounds are rebuilt from the loaded style and colors.
			SetBkgndObjects();
		}

		/// <summary>
		/// Adds the same shift to R, G and B and clamps each to 0–255. The result is always opaque.
		/// Example: (250,10,128) shifted by 20 gives (255,30,148).
		/// </summary>
		internal static Color GetColor( int alpha, Color BaseColor )
		{
			System.Int32 newR = System.Convert.ToInt32(BaseColor.R) + alpha;
			System.Int32 newG = System.Convert.ToInt32(BaseColor.G) + alpha;
			System.Int32 newB = System.Convert.ToInt32(BaseColor.B) + alpha;
			if( newR < 0 )
				newR = 0;
			else if( newR > 255 )
				newR = 255;
			if( newG < 0 )
				newG = 0;
			else if( newG > 255 )
				newG = 255;
			if( newB < 0 )
				newB = 0;
			else if( newB > 255 )
				newB = 255;
			return Color.FromArgb(newR , newG , newB);
		}

		/// <summary>
		/// Shifts relative to the Control color, which SetBkgndObjects uses for the colorized
		/// gradients.
		/// </summary>
		internal Color GetColor( int alphaShift )
		{
			return GetColor(alphaShift, this.Control);
		}

		/// <summary>
		/// The gradient starts at c and ends at c darkened by m_gradientShift. With the default of
		/// 10, (240,240,240) ends at (230,230,230).
		/// </summary>
		internal GradientColor CreateGradient(System.Drawing.Color c)
		{
			return new GradientColor(c, System.Drawing.Color.Transparent, System.Drawing.Color.Transparent, GetColor(-m_gradientShift, c), FillDirection.Vertical);
		}

		/// <summary>
		/// The gradient runs from c darkened to c lightened by the same amount. Example: a shift of
		/// 20 on (100,100,100) gives (80,80,80) to (120,120,120).
		/// </summary>
		internal GradientColor CreateGradient(System.Drawing.Color c, int alphaShift)
		{
			Color d = GetColor(-alphaShift, c);
			return new GradientColor(d, System.Drawing.Color.Transparent, System.Drawing.Color.Transparent, GetColor(alphaShift, c), FillDirection.Vertical);
		}
	}

	/// <summary>
	/// A named style entry. Only the two-argument constructor sets Property to null, and neither
	/// constructor sets KnownProperty.
	/// </summary>
	internal class StyleValue : IUISerializable
	{
		public string Name;
		public object Value;
		public bool KnownProperty;
		public UIStyledProperty Property;

		public StyleValue(string name, object value)
		{
			Name = name;
			Value = value;
			Property = null;
		}

		public StyleValue(UIReader reader)
		{
			ReadXml(reader);
		}

		/// <summary>
		/// Value must be non-null, because GetType is called on it first. Nested StyleValues write
		/// themselves under the given name. Other IUISerializable values are wrapped in a Property
		/// element carrying Name and the type, and anything else goes through WriteProperty.
		/// </summary>
		public virtual void WriteXml(UIWriter writer, string name)
		{
			System.Type t = Value.GetType();
			if( Value is StyleValues sv )
			{
				sv.WriteXml(writer, name);				
				return;
			}
			if( Value is IUISerializable val )
			{
				writer.WriteStartElement("Property");
				writer.WriteAttributeString("Name", Name);
				writer.WriteAttributeString(t);
				val.WriteXml(writer, null);
				writer.WriteEndElement();
			}
			else writer.WriteProperty(name, Value, false);
		}

		/// <summary>
		/// Name is filled from the element through the out parameter, and any previous Property
		/// link is dropped.
		/// </summary>
		public virtual void ReadXml(UIReader reader)
		{
			Property = null;
			Value = reader.ReadPropertyElement(out Name);
		}
	}
}
