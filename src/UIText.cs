using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents the look of a text: fore colour, shadow colour and font. A colour with alpha 0 and
	/// a null font mean "not set", so the value is inherited.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIText : IUISerializable, ICloneable, ICopyable
	{
		internal Color m_foreColor = Color.Empty;
		internal Color m_foreShadow = Color.Empty;
		internal Font m_font;

		/// <summary>
		/// Occurs when a text attribute changes.
		/// </summary>
		public event EventHandler<UITextEventArgs> PropertyChanged;

		/// <summary>
		/// Initializes a new, empty instance of the <see cref="UIText"/> class.
		/// </summary>
		public UIText()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UIText"/> class with the values of src.
		/// </summary>
		public UIText(UIText src)
		{
			if (src != null)
			{
				m_foreColor = src.m_foreColor;
				m_foreShadow = src.m_foreShadow;
				m_font = src.m_font;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UIText"/> class with a fore colour.
		/// </summary>
		public UIText(Color foreColor)
		{
			m_foreColor = foreColor;
		}

		/// <summary>
		/// Gets or sets the fore colour.
		/// </summary>
		public Color ForeColor
		{
			get { return m_foreColor; }
			set
			{
				if (m_foreColor != value)
				{
					m_foreColor = value;
					OnPropertyChanged(TextProperty.ForeColor);
				}
			}
		}

		/// <summary>
		/// Gets or sets the colour of the text shadow; transparent draws no shadow.
		/// </summary>
		public Color ForeShadow
		{
			get { return m_foreShadow; }
			set
			{
				if (m_foreShadow != value)
				{
					m_foreShadow = value;
					OnPropertyChanged(TextProperty.ForeShadow);
				}
			}
		}

		/// <summary>
		/// Gets or sets the font.
		/// </summary>
		public Font Font
		{
			get { return m_font; }
			set
			{
				if (m_font != value)
				{
					m_font = value;
					OnPropertyChanged(TextProperty.Font);
				}
			}
		}

		/// <summary>
		/// The line height, in pixels, of the font on the control's screen; 0 without a font.
		/// </summary>
		internal int FontHeight(System.Windows.Forms.Control control)
		{
			if (m_font == null)
				return 0;
			if (control == null || !control.IsHandleCreated)
				return m_font.Height;
			using (Graphics g = control.CreateGraphics())
				return (int)Math.Ceiling(m_font.GetHeight(g));
		}

		/// <summary>
		/// Gets whether no attribute is set.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsEmpty
		{
			get { return m_foreColor.A == 0 && m_foreShadow.A == 0 && m_font == null; }
		}

		protected bool ShouldSerializeForeColor()
		{
			return m_foreColor.A != 0;
		}

		public void ResetForeColor()
		{
			ForeColor = Color.Empty;
		}

		protected bool ShouldSerializeForeShadow()
		{
			return m_foreShadow.A != 0;
		}

		public void ResetForeShadow()
		{
			ForeShadow = Color.Empty;
		}

		protected bool ShouldSerializeFont()
		{
			return m_font != null;
		}

		public void ResetFont()
		{
			Font = null;
		}

		/// <summary>
		/// Clears all attributes, raising one change for all of them.
		/// </summary>
		public void Reset()
		{
			if (!IsEmpty)
			{
				m_foreColor = Color.Empty;
				m_foreShadow = Color.Empty;
				m_font = null;
				OnPropertyChanged(TextProperty.All);
			}
		}

		/// <summary>
		/// Raises <see cref="PropertyChanged"/>.
		/// </summary>
		protected virtual void OnPropertyChanged(TextProperty property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new UITextEventArgs(property));
		}

		/// <summary>
		/// Implements <see cref="M:System.ICloneable.Clone"/>.
		/// </summary>
		public object Clone()
		{
			return new UIText(this);
		}

		/// <summary>
		/// Implements <see cref="M:ICopyable.Copy(object)"/>; a single change for all attributes is raised.
		/// </summary>
		public void Copy(object srcObject)
		{
			UIText src = srcObject as UIText;
			if (src == null)
				return;
			m_foreColor = src.m_foreColor;
			m_foreShadow = src.m_foreShadow;
			m_font = src.m_font;
			OnPropertyChanged(TextProperty.All);
		}

		public override bool Equals(object obj)
		{
			UIText t = obj as UIText;
			if (t == null)
				return false;
			return t.m_foreColor == m_foreColor && t.m_foreShadow == m_foreShadow && object.Equals(t.m_font, m_font);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return IsEmpty ? string.Empty : string.Format("{0}, {1}", m_foreColor.IsEmpty ? "" : m_foreColor.Name, m_font == null ? "" : m_font.Name);
		}

		#region serialization
		/// <summary>
		/// Implements <see cref="M:IUISerializable.WriteXml"/>.
		/// </summary>
		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteStartElement("Text");
			if (name != null)
				writer.WriteAttributeString("Name", name);
			if (m_foreColor.A != 0)
				writer.WriteAttributeString("ForeColor", System.ComponentModel.TypeConverterEx.ColorToString(m_foreColor));
			if (m_foreShadow.A != 0)
				writer.WriteAttributeString("ForeShadow", System.ComponentModel.TypeConverterEx.ColorToString(m_foreShadow));
			if (m_font != null)
				writer.WriteAttributeString("Font", System.ComponentModel.TypeConverterEx.FontToString(m_font));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Implements <see cref="M:IUISerializable.ReadXml"/>; the reader is on a Text element.
		/// </summary>
		public void ReadXml(UIReader reader)
		{
			bool empty = reader.IsEmptyElement;
			m_foreColor = Color.Empty;
			m_foreShadow = Color.Empty;
			m_font = null;
			while (reader.MoveToNextAttribute())
			{
				switch (reader.Name)
				{
					case "UseDefine":
						if (reader.GetStackObject(reader.Value) is UIText t)
						{
							m_foreColor = t.m_foreColor;
							m_foreShadow = t.m_foreShadow;
							m_font = t.m_font;
						}
						break;
					case "ForeColor":
						m_foreColor = reader.ToColor(reader.Value);
						break;
					case "ForeShadow":
						m_foreShadow = reader.ToColor(reader.Value);
						break;
					case "Font":
						m_font = System.ComponentModel.TypeConverterEx.ToFont(reader.Value) as Font;
						break;
				}
			}
			if (!empty)
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.EndElement)
						break;
				}
			}
			OnPropertyChanged(TextProperty.All);
		}
		#endregion
	}
}
