using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Renvaren.UIElements.Themes
{
	/// <summary>
	/// Represents a theme: the colours, fonts and roller look that elements take their defaults
	/// from, the styles of the element types, and the images of check boxes and switch buttons.
	/// </summary>
	public class UITheme : IUISerializable, IDisposable
	{
		/// <summary>
		/// Applies a styled value through the property descriptor when no own handler is registered.
		/// </summary>
		internal static readonly UIStyledProperty DefaultStyledProperty = new UISDefaultStyledProperty();

		internal Colors m_colors;
		internal Fonts m_fonts;
		internal UIRollerStyle m_roller;
		private int m_defaultCornerRadius = -1;
		private Dictionary<string, UIStyle> m_styles = new Dictionary<string, UIStyle>();
		private Hashtable m_styledProperties = new Hashtable();
		private ThemeStateBitmaps m_checkBoxBitmaps = new ThemeStateBitmaps();
		private ThemeStateBitmaps m_switchButtonBitmaps = new ThemeStateBitmaps();
		private Dictionary<ResourceImagesName, Bitmap> m_images = new Dictionary<ResourceImagesName, Bitmap>();

		/// <summary>
		/// Creates a theme with the system colours and the default fonts.
		/// </summary>
		public UITheme()
		{
			m_colors = new Colors();
			m_fonts = Fonts.Default;
			m_roller = new UIRollerStyle(0, 239);
			m_switchButtonBitmaps.SetSource(CheckBoxType.Checked, "Controls.SwitchOn");
			m_switchButtonBitmaps.SetSource(CheckBoxType.Unchecked, "Controls.SwitchOff");
			m_switchButtonBitmaps.SetSource(CheckBoxType.Disabled, "Controls.SwitchDisabled");
			// A roller's "Title" element style styles its title label.
			m_styledProperties["Title"] = new UIStyledProperty(delegate(object c) { return c is UIRoller ? ((UIRoller)c).TitleTemplate : null; }, null);
		}

		/// <summary>
		/// Creates a theme whose colours are derived from a base colour and a selection colour; an
		/// empty colour keeps the system colours.
		/// </summary>
		public UITheme(Color baseColor, Color selectionColor) : this()
		{
			m_colors = new Colors(baseColor, selectionColor);
		}

		public virtual void Dispose()
		{
			foreach (UIStyle s in m_styles.Values)
				s.Dispose();
			m_styles.Clear();
			m_checkBoxBitmaps.Dispose();
			m_switchButtonBitmaps.Dispose();
			m_images.Clear();
		}

		internal Colors DefaultColors
		{
			get { return m_colors; }
		}

		internal Fonts DefaultFonts
		{
			get { return m_fonts; }
		}

		/// <summary>
		/// Gets or sets the corner radius elements get by default; a negative value leaves theirs.
		/// </summary>
		public int DefaultCornerRadius
		{
			get { return m_defaultCornerRadius; }
			set { m_defaultCornerRadius = value; }
		}

		/// <summary>
		/// Handlers of styled values by property name, used for values the styles do not decode.
		/// </summary>
		internal Hashtable StyledProperties
		{
			get { return m_styledProperties; }
		}

		#region styles

		/// <summary>
		/// Gets the style of an element type or sub-style name, creating an empty one.
		/// </summary>
		internal UIStyle GetOrCreateElementStyle(string name)
		{
			UIStyle style;
			if (!m_styles.TryGetValue(name, out style))
			{
				style = new UIStyle(this);
				m_styles.Add(name, style);
			}
			return style;
		}

		/// <summary>
		/// Gets the style stored under name, or null.
		/// </summary>
		internal UIStyle FindElementStyle(string name)
		{
			UIStyle style;
			m_styles.TryGetValue(name, out style);
			return style;
		}

		/// <summary>
		/// Applies the style of the component's type. An element always gets one: a type without a
		/// stored style gets a new style, filled from the element's defaults on first use.
		/// </summary>
		public void ApplyStyle(object component)
		{
			if (component == null)
				return;
			string key = component.GetType().FullName;
			UIStyle style = component is UIRectangle ? GetOrCreateElementStyle(key) : FindElementStyle(key);
			if (style != null)
				style.ApplyStyle(component);
		}

		/// <summary>
		/// The key of a style read from XML, the reverse of UIStyle.WriteXml: a Chart lost the chart
		/// namespace, an Element the element namespace when it named one of its types (the reader
		/// resolves type names the same way); any other name was written whole.
		/// </summary>
		private static string StyleKey(string nodeName, string name)
		{
			if (nodeName == "Chart")
				return "Renvaren.UICharts." + name;
			if (typeof(UITheme).Assembly.GetType("Renvaren.UIElements." + name) != null)
				return "Renvaren.UIElements." + name;
			return name;
		}

		#endregion

		#region roller

		internal RollerBkgnd RollerBkgnd
		{
			get { return UIThemeManager.ResourceImages.GetRollerBkgnd(m_roller); }
		}

		internal RollerBkgnd CreateRollerBkgnd(int height)
		{
			return new RollerBkgnd(height, m_roller);
		}

		#endregion

		#region images

		/// <summary>
		/// Loads a resource image once; later calls return the same instance.
		/// </summary>
		internal Bitmap LoadImage(ResourceImagesName name)
		{
			Bitmap bmp;
			if (!m_images.TryGetValue(name, out bmp))
			{
				bmp = UIThemeManager.ResourceImages.LoadImage(name);
				m_images[name] = bmp;
			}
			return bmp;
		}

		internal ThemeStateBitmaps CheckBoxBitmaps
		{
			get { return m_checkBoxBitmaps; }
		}

		internal ThemeStateBitmaps SwitchButtonBitmaps
		{
			get { return m_switchButtonBitmaps; }
		}

		private ThemeStateBitmaps StateBitmapsOf(UICheckBox button)
		{
			return button is UISwitchButton ? m_switchButtonBitmaps : m_checkBoxBitmaps;
		}

		/// <summary>
		/// Loads the theme image of a type into bitmaps, when bitmaps is still the theme's shared
		/// array and the theme names a source for that type.
		/// </summary>
		internal void LoadStateIconIfThemeSource(Bitmap[] bitmaps, UICheckBox button, CheckBoxType type)
		{
			ThemeStateBitmaps set = StateBitmapsOf(button);
			if (bitmaps == set.StateIcons)
				set.Load(type);
		}

		/// <summary>
		/// True when img is the image the theme gives the type.
		/// </summary>
		internal bool StateIconsEqual(Bitmap img, UICheckBox button, CheckBoxType type)
		{
			return img == StateBitmapsOf(button).StateIcon(type);
		}

		/// <summary>
		/// A copy of the theme's images for a button that changes one of them.
		/// </summary>
		internal Bitmap[] CloneStateIcons(UICheckBox button)
		{
			ThemeStateBitmaps set = StateBitmapsOf(button);
			for (CheckBoxType t = CheckBoxType.Checked; t <= CheckBoxType.Indeterminated; t++)
				set.Load(t);
			return (Bitmap[])set.StateIcons.Clone();
		}

		#endregion

		/// <summary>
		/// Clears the scaled marks of the style brushes, so a scaled load scales them again.
		/// </summary>
		internal void ResetScaleFlags()
		{
			foreach (UIStyle s in m_styles.Values)
				s.ResetScaleFlags();
		}

		#region serialization

		private static readonly string[] m_stateIconNames = { "Checked", "Unchecked", "Disabled", "Indeterminated" };

		public virtual void WriteXml(UIWriter writer, string name)
		{
			writer.WriteStartElement(name == null ? "Theme" : name);
			writer.WriteAttributeString(GetType());
			if (m_defaultCornerRadius >= 0)
				writer.WriteAttributeString("DefaultCornerRadius", m_defaultCornerRadius.ToString());
			m_colors.WriteXml(writer, "Colors");
			m_fonts.WriteXml(writer, "Fonts");
			m_roller.WriteXml(writer, "Roller");
			WriteStateBitmaps(writer, "CheckBoxImages", m_checkBoxBitmaps);
			WriteStateBitmaps(writer, "SwitchButtonImages", m_switchButtonBitmaps);
			foreach (KeyValuePair<string, UIStyle> kv in m_styles)
				kv.Value.WriteXml(writer, kv.Key);
			writer.WriteEndElement();
		}

		private static void WriteStateBitmaps(UIWriter writer, string name, ThemeStateBitmaps set)
		{
			bool any = false;
			for (CheckBoxType t = CheckBoxType.Checked; t <= CheckBoxType.Indeterminated; t++)
				any |= set.GetSource(t) != null;
			if (!any)
				return;
			writer.WriteStartElement(name);
			for (CheckBoxType t = CheckBoxType.Checked; t <= CheckBoxType.Indeterminated; t++)
				if (set.GetSource(t) != null)
					writer.WriteAttributeString(m_stateIconNames[(int)t], set.GetSource(t));
			writer.WriteEndElement();
		}

		public virtual void ReadXml(UIReader reader)
		{
			bool empty = reader.IsEmptyElement;
			while (reader.MoveToNextAttribute())
			{
				if (reader.Name == "DefaultCornerRadius")
					m_defaultCornerRadius = Convert.ToInt32(reader.Value);
			}
			if (empty)
				return;
			int depth = reader.Depth;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "Colors":
							m_colors = new Colors(reader);
							break;
						case "Fonts":
							m_fonts = new Fonts(reader);
							break;
						case "Roller":
							m_roller = new UIRollerStyle(0, 239);
							m_roller.ReadXml(reader);
							break;
						case "CheckBoxImages":
							ReadStateBitmaps(reader, m_checkBoxBitmaps);
							break;
						case "SwitchButtonImages":
							ReadStateBitmaps(reader, m_switchButtonBitmaps);
							break;
						case "Element":
						case "Chart":
							string styleName = reader["Name"];
							if (styleName != null)
								GetOrCreateElementStyle(StyleKey(reader.Name, styleName)).ReadXml(reader);
							break;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth <= depth)
					break;
			}
		}

		private static void ReadStateBitmaps(UIReader reader, ThemeStateBitmaps set)
		{
			while (reader.MoveToNextAttribute())
			{
				int i = Array.IndexOf(m_stateIconNames, reader.Name);
				if (i >= 0)
					set.SetSource((CheckBoxType)i, reader.Value);
			}
		}

		#endregion
	}
}
