using System;
using System.Drawing;
using System.ComponentModel;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Renvaren;
using Renvaren.Drawing;
using Renvaren.UIElements.Internals;

namespace Renvaren.UIElements.Themes
{
	///<summary>
	///Represents the style.
	///</summary>
	public class UIStyle : StyleValues
	{
		protected UIStyle m_parent;
		private UITheme m_theme;
		private UIElementAppearance m_baseAppearance;
		internal short m_roundedCornerRadius;
		internal Thickness m_padding = Thickness.Empty;
		internal System.Drawing.Size Size = System.Drawing.Size.Empty;
		internal Renvaren.Drawing.Alignment m_textAlignment = Renvaren.Drawing.Alignment.None;
		internal RoundedCornerStyles m_roundedCornerStyles = RoundedCornerStyles.All;

		/// <summary>
		/// Shared style with no parent; its theme is whichever theme is current when the class is
		/// first initialized.
		/// </summary>
		public static readonly UIStyle Empty = new UIStyle((UITheme)null);
		/// <summary>
		/// Cache of property descriptors per component type, shared by all styles so each type is
		/// described only once.
		/// </summary>
		private static Dictionary<Type, PropertyDescriptorCollection> m_typeProperties = new Dictionary<Type, PropertyDescriptorCollection>();
		/// <summary>
		/// These two arrays are indexed by ElementState from Normal to Focused, so their order must
		/// match that enum.
		/// </summary>
		internal static string[] bkgndNames = new string[] { "NormalBackground", "PressedBackground", "DisabledBackground", "FocusedBackground" };
		internal static string[] txtNames = new string[] { "NormalText", "PressedText", "DisabledText", "FocusedText" };

		//@cmember Creates a new style
		/// <summary>
		/// Creates a new UIStyle.
		/// </summary>
		/// <remarks>
		///The created style is empty, the Colors and Fonts of the theme (UIThemeManager.CurrentTheme when null) are used as default
		/// </remarks>
		/// <param name="theme">the theme of the style</param>
		public UIStyle(UITheme theme)
		{
			m_parent = null;
            m_theme = theme == null ? UIThemeManager.CurrentTheme : theme;
        }

		///<summary>
		/// Creates a new UIStyle.
		/// </summary>
		/// <remarks>
		/// The style has the same Colors and Fonts as its parent. The style does not copy style from the parent.
		/// </remarks>
		/// <param name="parent">the parent style</param>
		public UIStyle(UIStyle parent)
		{
			m_parent = parent;
            // A null parent, or a parent without a theme, falls back to the current theme instead
            // of leaving the theme null.
            m_theme = parent == null || parent.m_theme == null ? UIThemeManager.CurrentTheme : parent.m_theme;
		}

		public UITheme Theme
        {
            get
            {
				return m_theme;
			}
		}

		internal Colors DefaultColors
        {
			get
            {
				return m_theme.m_colors;
			}
		}

		internal Fonts DefaultFonts
		{
			get
            {
				return m_theme.m_fonts;
			}
		}
		
		//@cmember
		/// <summary>
		/// Gets the parent style.
		/// </summary>
		public UIStyle Parent
		{
			get
			{
				return m_parent;
			}
		}

		
		/// <summary>
		/// Copies the base values, then the layout values; an existing appearance is disposed and
		/// replaced by a clone of the source's, so the two styles never share one.
		/// </summary>
		internal override void Copy(StyleValues src)
		{
			base.Copy(src);
			
			if (src is UIStyle)
			{
				UIStyle src_ = (UIStyle)src;
				if (m_baseAppearance != null)
				{
					m_baseAppearance.Dispose();
					m_baseAppearance = null;
				}
				m_padding = src_.m_padding;
				Size = src_.Size;
				m_textAlignment = src_.m_textAlignment;
				m_roundedCornerStyles = src_.m_roundedCornerStyles;
				m_roundedCornerRadius = src_.m_roundedCornerRadius;

				if (src_.m_baseAppearance != null)
					m_baseAppearance = src_.m_baseAppearance.Clone();
			}
		}

		#region Create/Get of sub-styles

		//@cmember Creates a new sub-styles.
		/// <summary>
		/// Creates a sub-styles for an element with a certain sub-styled property.
		/// </summary>
		/// <remarks>
		/// 
		/// <example>
		/// <code>
		/// UIRoot ui;
		/// UIChart c;
		/// UITabControl tab;
		/// UIStyle s;
		/// 
		/// s = new UIStyle(ui.CurrentStyle);
		/// 
		/// s.AddElementStyle("Chart");
		/// s.ApplyStyle(c);
		/// 
		/// s.AddElementStyle("TabPages[0]");
		/// s.ApplyStyle(tab.TabPages[0]);
		/// </code>
		/// </example>
		/// </remarks>
		/// <param name="propertyName">
		/// Name of the sub-styled property. 
		/// </param>
		/// <returns>
		/// The new sub-style instance.
		/// </returns>
		public UIStyle AddElementStyle(Type propertyName)
		{
			UIStyle uis = new UIStyle(m_theme);
			m_styleValues.Add(new StyleValue(propertyName.ToString(), uis));
			return uis;
		}

		//@cmember Creates a new sub-styles.
		/// <summary>
		/// Creates a sub-styles for an element with a certain sub-styled property.
		/// </summary>
		/// <remarks>
		/// 
		/// <example>
		/// <code>
		/// UIRoot ui;
		/// UIChart c;
		/// UITabControl tab;
		/// UIStyle s;
		/// 
		/// s = new UIStyle(ui.CurrentStyle);
		/// 
		/// s.AddElementStyle("Chart");
		/// s.ApplyStyle(c);
		/// 
		/// s.AddElementStyle("TabPages[0]");
		/// s.ApplyStyle(tab.TabPages[0]);
		/// </code>
		/// </example>
		/// </remarks>
		/// <param name="propertyName">
		/// Name of the sub-styled property. 
		/// </param>
		/// <returns>
		/// The new sub-style instance.
		/// </returns>
		public UIStyle AddElementStyle(string propertyName)
		{
			UIStyle uis = new UIStyle(m_theme);
			m_styleValues.Add(new StyleValue(propertyName, uis));
			return uis;
		}

		//@cmember Gets a sub-style
		/// <summary>
		/// Gets an existing sub-style or creates a new one.
		/// </summary>
		/// <param name="propertyName">
		/// Name of the sub-styled property.
		/// </param>
		/// <returns>
		/// The new sub-style instance.
		/// </returns>
		/// <see cref="UIStyle.AddElementStyle" />
		public UIStyle GetOrCreateElementStyle(string propertyName)
        {
			// Set receives a new style each time, and the cast relies on it returning the stored
			// value for an existing name.
			return (UIStyle)Set(propertyName, new UIStyle(m_theme));
		}

		//@cmember Creates a UIBrushStyle
		/// <summary>
		/// Creates a UIBrushStyle.
		/// </summary>
		/// <remarks>
		/// 
		/// <example>
		/// <code>
		/// UIRoot ui;
		/// UIChart c;
		/// UIStyle s;
		/// 
		/// s = ui.CurrentStyle;
		/// 
		/// UIBrushStyle bs;
		/// bs = s.AddBrushStyle("BackgroundStyle");
		/// bs.Brush.FillMode = FillMode.Custom;
		/// bs.Brush.CustomFillMode.Image = Surface.FromImage(Bitmap.FromFile("backscreen1.bmp"));
		/// 
		/// s.ApplyStyle(c);
		/// </code>
		/// </example>
		/// </remarks>
		/// <param name="propertyName">The name of the appropriate style property of the object we will apply the style to - BackgroundStyle in the above example</param>
		/// <returns>The new UIBrushStyle</returns>
		public UIBrushStyle AddBrushStyle(string propertyName)
		{
			UIBrushStyle uibs = new UIBrushStyle();
			m_styleValues.Add(new StyleValue(propertyName, uibs));
			return uibs;
		}

		//@cmember Gets a UIBrushStyle
		/// <summary>
		/// Gets the current UIBrushStyle.
		/// </summary>
		/// <param name="propertyName">The name of the appropriate style property of the object we will apply the style to - BackgroundStyle in the above example</param>
		/// <returns>The current UIBrushStyle</returns>
		public UIBrushStyle GetBrushStyle(string propertyName)
		{
			object obj = Get(propertyName);
			return (obj is UIBrushStyle) ? (UIBrushStyle)obj : null;
		}

		//@cmember Creates a UITextStyle
		/// <summary>
		/// Creates a UITextStyle.
		/// </summary>
		/// <param name="propertyName">The name of the appropriate style property of the object we will apply the style to - BackgroundStyle in the above example</param>
		/// <returns>The new UITextStyle</returns>
		public UITextStyle AddTextStyle(string propertyName)
		{
			UITextStyle tbs = new UITextStyle();
			m_styleValues.Add(new StyleValue(propertyName, tbs));
			return tbs;
		}

		//@cmember Gets a UITextStyle
		/// <summary>
		/// Gets the current UITextStyle.
		/// </summary>
		/// <param name="propertyName">The name of the appropriate style property of the object we will apply the style to - BackgroundStyle in the above example</param>
		/// <returns>The current UITextStyle</returns>
		public UITextStyle GetTextStyle(string propertyName)
		{
			// A new UITextStyle is built on every call even when the name already exists; the cast
			// relies on Set returning the stored one.
			return (UITextStyle)Set(propertyName, new UITextStyle());
		}

		#endregion

		#region Apply / Reset
		// apply style


		///<summary>
		/// UIStyle will change the parameters of the object to comply with the style.
		///</summary> 
		/// <see cref="UIChart" />
		/// <see cref="UIStyle" />
		public void ApplyStyle(object component)
        {
			if (component == null)
				return;
			System.ComponentModel.PropertyDescriptorCollection propertyCollection = null;
			ApplyStyle(component, ref propertyCollection);
		}
		
		/// <summary>
		/// The parent is applied first so that this style's values override the inherited ones. The
		/// descriptor collection is passed by reference so one lookup serves the whole chain for
		/// the same component.
		/// </summary>
		protected void ApplyStyle(object component, ref System.ComponentModel.PropertyDescriptorCollection propertyCollection)
		{
			UIRectangle r = component as UIRectangle;
			
			if (m_parent != null)
				m_parent.ApplyStyle(component, ref propertyCollection);
			
			if (r != null)
			{
				// StyleApplying stays set from here until the element has taken the whole style,
				// unknown properties included.
				r.StyleApplying = true;

				// On first use the appearance is seeded from the element's defaults, and the
				// padding, corners and alignment are taken from the element as well.
				if (m_baseAppearance == null)
				{
					m_baseAppearance = new UIElementAppearance(this);
					r.SetDefaultAppearance(m_baseAppearance, this);
					if (m_styleValues.Count > 0)
						m_flags |= InternalStyleFlags.HasUnknownStyles;
					else
						m_flags &= ~InternalStyleFlags.HasUnknownStyles;
					m_padding = r.Padding;
					m_roundedCornerStyles = r.RoundedCornerStyles;
					m_roundedCornerRadius = r.m_roundedCornerRadius;
					if (r is UIControl)
						m_textAlignment = ((UIControl)r).TextAlignment;
				}
				
				// Any appearance style other than Default or None is reset to Default before the
				// element receives the style.
				if (	m_baseAppearance.AppearanceStyle != AppearanceStyle.Default		
					&&	m_baseAppearance.AppearanceStyle != AppearanceStyle.Custom)
												
				{
					m_baseAppearance.AppearanceStyle = AppearanceStyle.Default;
				}
				
				r.OnApplyStyle(this);
				
				// Properties that are not decoded into fields are assigned one by one through
				// SetUnknownProperties.
				if ((m_flags & InternalStyleFlags.HasUnknownStyles) != 0)
                {
					SetUnknownProperties(component, ref propertyCollection);
				}
				
				r.StyleApplying = false;
			}
			else
			{
				// Components that are not UIRectangle get only the theme object copied into them,
				// and only when it is a different instance.
				IThemeable t = component as IThemeable;
				if (t != null)
				if (m_themeObject != null && m_themeObject != t)
					t.Copy(m_themeObject);
			}
		}
		
		/// <summary>
		/// Moves an element's current look into this style, dropping any stored sub-values. A
		/// cloned appearance is moved over and the element then shares this style's instance.
		/// </summary>
		internal void ElementToStyle(UIElement element)
		{
			if (m_styleValues.Count > 0)
				m_styleValues.Clear();
			if (m_baseAppearance == null)
				m_baseAppearance = new UIElementAppearance(this);
			
			// padding
			m_padding = element.Padding;

			// rounded corners
			m_roundedCornerStyles = element.RoundedCornerStyles;
			m_roundedCornerRadius = (short)element.RoundedCornerRadius;

			if (element.IsAppearanceCloned)
			{
				m_baseAppearance.Move(element.m_baseAppearance);
				element.DisposeAppearance();
				element.m_baseAppearance = m_baseAppearance;
			}

			if (element is UIControl)
				m_textAlignment = ((UIControl)element).TextAlignment;
		}
		
		/// <summary>
		/// The element ends up sharing this style's appearance instance, after its own appearance
		/// has been disposed.
		/// </summary>
		internal void StyleToElement(UIElement element)
		{
			element.ResetActualDrawObjects(DrawObjects.Flags.DrawChanged);
			element.Padding = m_padding;
			
			// rounded corners
			element.RoundedCornerStyles = m_roundedCornerStyles;
			element.m_roundedCornerRadius = m_roundedCornerRadius;

			if (element is UIControl)
				((UIControl)element).m_textAlignment = m_textAlignment;

			element.DisposeAppearance();
			element.m_baseAppearance = m_baseAppearance;
		}
		
		/// <summary>
		/// Clears the Scaled flag on the normal, focused, disabled and pressed brushes, skipping
		/// any brush that is not set.
		/// </summary>
		internal void ResetScaleFlags()
        {
			if (m_baseAppearance != null)
            {
				if (m_baseAppearance.m_brush != null)
					m_baseAppearance.m_brush.m_flags &= ~BrushFlags.BorderScaled;
				if ((m_baseAppearance.Focused != null) && (m_baseAppearance.Focused.m_brush != null))
					m_baseAppearance.Focused.m_brush.m_flags &= ~BrushFlags.BorderScaled;
				if ((m_baseAppearance.Disabled != null) && (m_baseAppearance.Disabled.m_brush != null))
					m_baseAppearance.Disabled.m_brush.m_flags &= ~BrushFlags.BorderScaled;
				if ((m_baseAppearance.Pressed != null) && (m_baseAppearance.Pressed.m_brush != null))
					m_baseAppearance.Pressed.m_brush.m_flags &= ~BrushFlags.BorderScaled;
			}
		}
		
		#endregion

		#region Get / Set

		//@cmember Gets an object from the style
		///<summary>
		/// Gets an object or an element from the style.
		///</summary> 
		/// <param name="propertyName">The name of the appropriate style property</param>
		/// <returns>The object from style</returns>
		/// <example>
		/// Shows a use of the UIStyle.Get Method
		/// <code>
		/// UIRoot ui;
		/// UIStyle s;
		/// int int_val = (int)s.Get("RoundedCornerRadius");
		/// </code>
		/// </example>
		public override object Get(string propertyName)
		{
			// Stored entries are searched first, so an entry named like a state brush hides the
			// decoded appearance value.
			for (int i = 0; i < m_styleValues.Count; i++)
			{
				StyleValue sv = (StyleValue)m_styleValues[i];
				if (string.Compare(propertyName, sv.Name) == 0)
					return sv.Value;
			}

			// Reading UIBaseAppearance also decodes any pending stored entries before the state
			// lookup.
			if (m_baseAppearance == null)
				m_baseAppearance = UIBaseAppearance;
			UIAppearance appearance;
			for (ElementState state = ElementState.Normal; state <= ElementState.Focused; ++state)
			{
				if (string.Compare(bkgndNames[(int)state], propertyName) == 0)
				{
					appearance = m_baseAppearance.Appearance(state);
					return appearance == null ? null : appearance.m_brush;
				}

				if (string.Compare(txtNames[(int)state], propertyName) == 0)
				{
					appearance = m_baseAppearance.Appearance(state);
					return appearance == null ? null : appearance.m_text;
				}
			}
			return null;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Lazily decodes stored entries from m_lastDecodedIndex onward into the appearance and the
		/// layout fields. Each entry is handled only once; entries that are still unknown set
		/// HasUnknownStyles.
		/// </summary>
		internal UIElementAppearance UIBaseAppearance
		{
			get
			{
				if (m_baseAppearance == null)
					m_baseAppearance = new UIElementAppearance(this);

				if (m_lastDecodedIndex < m_styleValues.Count)
				{
					for (int i = m_lastDecodedIndex; i < m_styleValues.Count; i++)
					{
						StyleValue sv = (StyleValue)m_styleValues[i];
						if (!sv.KnownProperty)
						{
							if (sv.Value is UIBrushStyle)
							{
								UIBrushStyle ubs = (UIBrushStyle)sv.Value;
								for (ElementState state = ElementState.Normal; state <= ElementState.Focused; ++state)
								{
									if (sv.Name == bkgndNames[(int)state])
									{
										m_baseAppearance.SetBackground(state, ubs.Brush);
										sv.KnownProperty = true;
										break;
									}
								}
							}
							else if (sv.Value is UITextStyle)
							{
								UITextStyle uts = (UITextStyle)sv.Value;
								for (ElementState state = ElementState.Normal; state <= ElementState.Focused; ++state)
								{
									if (sv.Name == txtNames[(int)state])
									{
										m_baseAppearance.SetText(state, uts.Text);
										sv.KnownProperty = true;
										break;
									}
								}
							}
							else if (string.Compare(sv.Name, "AppearanceStyle") == 0)
							{
								m_baseAppearance.AppearanceStyle = (AppearanceStyle)sv.Value;
								sv.KnownProperty = true;
							}
							else if (string.Compare(sv.Name, "RoundedCornerRadius") == 0)
							{
								// The value is unboxed as int and then narrowed, so a stored value
								// of any other type throws here.
								m_roundedCornerRadius = (short)(int)sv.Value;
								sv.KnownProperty = true;
							}
							else if (string.Compare(sv.Name, "RoundedCornerStyles") == 0)
							{
								m_roundedCornerStyles = (RoundedCornerStyles)sv.Value;
								sv.KnownProperty = true;
							}
							else if (string.Compare(sv.Name, "Padding") == 0)
							{
								m_padding = (Thickness)sv.Value;
								sv.KnownProperty = true;
							}
							else if (string.Compare(sv.Name, "Size") == 0)
							{
								System.Drawing.Size size = (System.Drawing.Size)sv.Value;
								Size = size;
								sv.KnownProperty = true;
							}
							else if (string.Compare(sv.Name, "TextAlignment") == 0)
							{
								m_textAlignment = (Renvaren.Drawing.Alignment)sv.Value;
								sv.KnownProperty = true;
							}
						}

						if (!sv.KnownProperty)
							m_flags |= InternalStyleFlags.HasUnknownStyles;
					}
					m_lastDecodedIndex = m_styleValues.Count;
				}
				return m_baseAppearance;
			}
		}

		/// <summary>
		/// True when any appearance or stored entry exists, or when a layout field differs from its
		/// default; a radius of zero or less counts as unset.
		/// </summary>
		bool IsModified
        {
			get
            {
				if (m_baseAppearance != null || m_styleValues.Count > 0)
					return true;

				if (m_padding == Thickness.Empty && m_textAlignment == Renvaren.Drawing.Alignment.None &&
						m_roundedCornerStyles == RoundedCornerStyles.All && m_roundedCornerRadius <= 0)
					return false;

				return true;
			}
		}
		
		#endregion

		#region Load / Save
		
		/// <summary>
		/// Implements reading from XML.
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadXml(UIReader reader)
		{
            // IsEmptyElement must be read now, because moving through the attributes changes the
            // reader's position.
            bool empty = reader.IsEmptyElement;
			string useDefineStyle = reader.GetAttribute("UseDefine");

			// A UseDefine attribute first copies a named style from the reader's stack, so
			// attributes and children that follow override it.
			if (useDefineStyle != null)
			{
				object refStyle = reader.GetStackObject(useDefineStyle);
				if (refStyle is UIStyle)
					this.Copy((UIStyle)refStyle);
			}

			UIElementAppearance ca = UIBaseAppearance;
			// read all attributes
			if (reader.AttributeCount > 1)
				while (reader.MoveToNextAttribute())
				{
					string localName = reader.Name;
					switch (localName)
					{
						case "DefaultWidth":
							Size.Width = Convert.ToInt32(reader.Value);
							break;
						case "DefaultHeight":
							Size.Height = Convert.ToInt32(reader.Value);
							break;
						case "Padding":
							// FromShortString changes the padding field in place.
							m_padding.FromShortString(reader.Value);
							break;
						case "TextAlignment":
							m_textAlignment = (Renvaren.Drawing.Alignment) Enum.Parse(typeof(Renvaren.Drawing.Alignment), reader.Value, false);
							break;
						case "RoundedCornerStyles":
							m_roundedCornerStyles = (RoundedCornerStyles)Enum.Parse(typeof(RoundedCornerStyles), reader.Value, false);
							break;
						case "RoundedCornerRadius":
							m_roundedCornerRadius = (short)Convert.ToInt32(reader.Value);
							break;
						case "NormalBackground":
							ca.SetNotNull(reader.ToUIBrush(reader.Value));
							break;
						case "PressedBackground":
							UIAppearance.SetNotNull(ref ca.Pressed, (reader.ToUIBrush(reader.Value)));
							break;
						case "DisabledBackground":
							UIAppearance.SetNotNull(ref ca.Disabled, (reader.ToUIBrush(reader.Value)));
							break;
						case "FocusedBackground":
							UIAppearance.SetNotNull(ref ca.Focused, (reader.ToUIBrush(reader.Value)));
							break;
						case "NormalText":
							ca.SetNotNull(reader.ToUIText(reader.Value));
							break;
						case "PressedText":
							UIAppearance.SetNotNull(ref ca.Pressed, (reader.ToUIText(reader.Value)));
							break;
						case "DisabledText":
							UIAppearance.SetNotNull(ref ca.Disabled, (reader.ToUIText(reader.Value)));
							break;
						case "FocusedText":
							UIAppearance.SetNotNull(ref ca.Focused, (reader.ToUIText(reader.Value)));
							break;
						case "Name":
						case "UseDefine":
							break;
					}
				}

			if (!empty)
			{
				// Reading stops at the end tag whose depth is not deeper than this element's, so
				// nested elements are consumed whole.
				int initial_depth = reader.Depth;
				while (reader.Read())
				{
					XmlNodeType node_type = reader.NodeType;

					if (node_type == XmlNodeType.Element)
					{
						string localName = reader.Name;
						string name = reader["Name"];

						if (localName == "Brush")
						{
							UIBrush ba = null;
							for (ElementState state = ElementState.Normal; state <= ElementState.Focused; ++state)
							{
								if (name == bkgndNames[(int)state])
								{
									ba = new UIBrush();
									ca.SetBackground(state, ba);
									ba.ReadXml(reader);
									break;
								}
							}
							// A Brush whose Name matches no state is kept as a named brush
							// sub-style.
							if (ba == null)
								AddBrushStyle(name).Brush.ReadXml(reader);
						}
						else if (localName == "Text")
						{
							UIText ta = null;
							for (ElementState state = ElementState.Normal; state <= ElementState.Focused; ++state)
							{
								if (name == txtNames[(int)state])
								{
									ta = new UIText();
									ta.ReadXml(reader);
									ca.SetText(state, ta);
									break;
								}
							}
							if (ta == null)
								AddTextStyle(name).Text.ReadXml(reader);
						}
						else if (localName == "Element")
						{
							AddElementStyle(name).ReadXml(reader);
						}
						else if (localName == "Property")
						{
							string sPropName;
							object sDel = reader.ReadPropertyElement(out sPropName);
							// A Property element is stored as a raw entry and is decoded later by
							// UIBaseAppearance.
							this.m_styleValues.Add(new StyleValue(sPropName, sDel));
						}

					}
					else if (node_type == XmlNodeType.EndElement)
					{
						if (reader.Depth <= initial_depth)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Implements writing to XML.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="name"></param>
		public override void WriteXml(UIWriter writer, string name)
		{
			// Unmodified styles write nothing at all.
			if (!IsModified)
				return;//empty

			m_baseAppearance = UIBaseAppearance;

			// Type-name prefixes are stripped before the Name is written, by fixed substring
			// offsets.
			if (name.StartsWith("Renvaren.UIElements."))
			{
				writer.WriteStartElement("Element");
				writer.WriteAttributeString("Name", name.Substring(20));
			}
			else if (name.StartsWith("Renvaren.UICharts."))
			{
				writer.WriteStartElement("Chart");
				writer.WriteAttributeString("Name", name.Substring(18));
			}
			else
			{
				writer.WriteStartElement("Element");
				writer.WriteAttributeString("Name", name);
			}
			
			if (m_padding != Thickness.Empty)
				writer.WriteAttributeString("Padding", m_padding.ToShortString(writer.X_DPIUnscale, writer.Y_DPIUnscale));
			if (Size.Width > 0)			
				writer.WriteAttributeString("DefaultWidth", Size.Width.ToString());
			if (Size.Height > 0)			
				writer.WriteAttributeString("DefaultHeight", Size.Height.ToString());
			
			if (m_textAlignment != Renvaren.Drawing.Alignment.None)
				writer.WriteAttributeString("TextAlignment", m_textAlignment.ToString());
			
			if (m_roundedCornerStyles != RoundedCornerStyles.All)
				writer.WriteAttributeString("RoundedCornerStyles", m_roundedCornerStyles.ToString());
			if (m_roundedCornerRadius > 0)
				writer.WriteAttributeString("RoundedCornerRadius", m_roundedCornerRadius.ToString());

			m_baseAppearance.WriteAll(writer);

			// write the unknown styles
			base.WriteXml(writer, null);

			writer.WriteEndElement();
		}

		#endregion

		//@cmember Applies the unknown property styles
		///<summary>
		/// When the objects do not implement the IStyled interface, all unknown properties are assigned by 
		/// a call to this method.
		///</summary> 
		///<param name="component">The object to which we apply the unapplied properties</param>
		///<param name="propertyCollection">
		/// The property collection of the object
		/// (Collecting property collection is expensive time-wise so we reuse the one collected before iff components are of the same type)
		/// </param>

		private void SetUnknownProperties(object component, ref System.ComponentModel.PropertyDescriptorCollection propertyCollection)
		{
			int count = m_styleValues.Count;

			for (int i = 0; i < count; i++)
			{
				StyleValue sv = (StyleValue)m_styleValues[i];
				if (sv != null)
				{
					if (!sv.KnownProperty)
					{
						try
						{
							UIStyledProperty sp = sv.Property;
							if (sp == null)
							{
								// The name is resolved once through the theme's StyledProperties,
								// with the default handler as fallback, and the result is cached
								// in the entry.
								sv.Property = m_theme.StyledProperties[sv.Name] as UIStyledProperty;
								if (sv.Property == null)
									sv.Property = UITheme.DefaultStyledProperty;
								sp = sv.Property;
							}
							System.ComponentModel.PropertyDescriptor prop = null;
							if (sp.RequirePropertyDescriptor)
							{
								// Descriptors are fetched only when the handler needs them, and
								// they are reused for later entries of the same call.
								if (propertyCollection == null)
								{
									Type t = component.GetType();
									m_typeProperties.TryGetValue(t, out propertyCollection);
									if (propertyCollection == null)
									{
										propertyCollection = System.ComponentModel.TypeDescriptor.GetProperties(component);
										m_typeProperties.Add(t, propertyCollection);
									}
								}

								prop = propertyCollection.Find(sv.Name, false);
							}
							object val = sv.Value;
							if (val is UIStyle)
							{
								// A nested style is either handed to the set handler, or applied
								// to the sub-object; when that sub-object is a collection, it is
								// applied to each of its items.
								if (sp.HasSetHandler)
									sp.SetValue(component, val, prop);
								else
								{
									UIStyle s = (UIStyle)val;
									object subComponent = sp.GetValue(component, prop);
									if (subComponent is IEnumerable)	//apply style for each object in collection
									{
										foreach (object o in (IEnumerable)subComponent)
											s.ApplyStyle(o);
									}
									else
										s.ApplyStyle(subComponent);
								}
							}
							else if (val is UITheme)
                            {
								UITheme theme = (UITheme)val;
								object subComponent = sp.GetValue(component, prop);
								if (subComponent is IEnumerable)    //apply style for each object in collection
                                {
									foreach (object o in (IEnumerable)subComponent)
										theme.ApplyStyle(o);
								}
								else
									theme.ApplyStyle(subComponent);
							}
							else if ((prop != null) && prop.IsReadOnly)
							{
								if (val is UIBrushStyle)
								{
									UIBrush dst = prop.GetValue(component) as UIBrush;
									UIBrush src = ((UIBrushStyle)val).Brush;
									if (src != null && dst != null)
										dst.Copy(src);
								}
								else if (val is UITextStyle)
								{
									UIText dst = prop.GetValue(component) as UIText;
									UIText src = ((UITextStyle)val).Text;
									if (src != null && dst != null)
										dst.Copy(src);
								}
							}
							else if (val is UIBrushStyle)
								sp.SetValue(component, ((UIBrushStyle)val).Brush, prop);
							else if (val is UITextStyle)
								sp.SetValue(component, ((UITextStyle)val).Text, prop);
							else
								sp.SetValue(component, val, prop);
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}
	}
}
