/*
 * Turns a StyleValues list into a UIBrush: reading Brush decodes entries past the watermark into
 * the owned brush, marks recognized names as known and flags the rest. Serialization writes and
 * reads the brush itself rather than the entries.
 */
using System;
using Renvaren.Drawing ;

namespace Renvaren.UIElements.Themes
{
	public class UIBrushStyle : StyleValues
	{
		/// <summary>
		/// Owned here and disposed with the style.
		/// </summary>
		private UIBrush m_brush = new UIBrush();

		public override void Dispose()
		{
			if (m_brush != null )
			{
				m_brush.Dispose();
				m_brush = null ;
			}
		}

		public UIBrush Brush
		{
			get
			{
				if (m_lastDecodedIndex < m_styleValues.Count)
					DecodeBrushStyle();
				return this.m_brush;
			}
		}

		private void DecodeBrushStyle()
		{
			for (int i = m_lastDecodedIndex; i < m_styleValues.Count;i++)
			{
				StyleValue element = m_styleValues[i];
				// Names must match exactly; the direct casts throw on an incompatible value, while
				// Gradient uses as and becomes null.
				switch (element.Name)
				{
					case "BackColor":
						this.m_brush.BackColor = (System.Drawing.Color)element.Value;
						element.KnownProperty = true;
						break;
					case "BorderThickness":
						this.m_brush.BorderThickness = (int)element.Value;
						element.KnownProperty = true;
						break;
					case "BorderColor":
						this.m_brush.BorderColor = (System.Drawing.Color)element.Value;
						element.KnownProperty = true;
						break;
					case "Gradient":
						this.m_brush.Gradient = element.Value as GradientColor;
						element.KnownProperty = true;
						break;
					case "Image":
                        // A non-image value is ignored but still marked known.
                        if (element.Value is System.Drawing.Image)
                        {
                            this.m_brush.Image = element.Value as System.Drawing.Image;
                            this.m_brush.SharedImage = true;
                        }
						element.KnownProperty = true;
						break;
					case "ImageProperties":
						this.m_brush.ImageBrushProperties = (ImageBrushProperties)element.Value ;
						element.KnownProperty = true;
						break;
					case "ImageLayout":
						this.m_brush.ImageLayout = (ImageLayout)element.Value ;
						element.KnownProperty = true;
						break;
				}
				if (!element.KnownProperty)
					m_flags |= InternalStyleFlags.HasUnknownStyles;
			}
			// Later Brush reads skip decoding until entries are added or changed.
			m_lastDecodedIndex = m_styleValues.Count;
		}

		public override void WriteXml(UIWriter writer, string name)
		{
			Renvaren.UIElements.UIBrush brush = Brush;
			if (!UIBrushBase.IsNull(brush))
				brush.WriteXml(writer, name);
		}
		public override void ReadXml(UIReader reader)
		{
			// Fills the brush directly; entries past the watermark still override it on the next
			// Brush read.
			m_brush.ReadXml(reader);
		}
	}
}
