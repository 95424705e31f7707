/*
 * Defines a bar item component, plus the event args used to report changes to one of its
 * properties. The item keeps its pressed, disabled and hidden states as bits in one flags field.
 * Its images live in a per-state icon set that is created on demand. When a property really
 * changes, the item calls OnItemPropertyChanged on the bar given to SetParent; with no bar set,
 * only the item's own state changes. WriteXml and ReadXml round-trip the flags, the text and a
 * nested Icons element.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Xml;
using System.ComponentModel.Design.Serialization;

using Renvaren.Drawing;
using Renvaren.UIElements.Design;
using Renvaren.Controls;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Carries the changed item and the name of the changed property. Inheriting CancelEventArgs
	/// gives handlers a settable Cancel flag.
	/// </summary>
	public class BarItemPropertyChangedEventArgs : CancelEventArgs
	{
		private BarItemPropertyName m_name;
		private UIBarItem m_item;

		public BarItemPropertyChangedEventArgs(UIBarItem item, BarItemPropertyName name)
		{
			m_name = name;
			m_item = item;
		}

		public BarItemPropertyName PropertyName { get { return m_name; } }
		public UIBarItem Item { get { return m_item; } }
	}

	[ToolboxItem(false), Designer(typeof(UIBarItemDesigner), typeof(IDesigner)), DesignTimeVisible(false)]
	public class UIBarItem : Component, IUISerializable
	{
		/// <summary>
		/// Disabled and Hidden are stored in inverted sense, so a zero value means enabled, visible
		/// and not pressed. This matches the DefaultValue(true) attributes below and lets WriteXml
		/// leave out the Flags attribute for a default item.
		/// </summary>
		internal UIBarItemFlags m_flags;
		/// <summary>
		/// Right is the sum of these two, so an item with position 10 and size 24 has Right 34.
		/// </summary>
		internal int m_position, m_size;
		/// <summary>
		/// Stays null until GetUIIcon or StateImages creates it; the getters below return defaults
		/// (null, -1, Transparent, StateIcon.None) while it is null.
		/// </summary>
		internal UIStateIcons m_stateImages;
		private UIBaseButtonBar m_parent;
		private string m_text = string.Empty;

		/// <summary>
		/// Builds the item entirely from XML, so the reader must be positioned on the item's
		/// element.
		/// </summary>
		internal UIBarItem(UIReader reader)
		{
			ReadXml(reader);
		}

		public UIBarItem()
		{
		}

		internal int Right { get { return m_position + m_size; } }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Check
		{
			get
			{
				return (m_flags & UIBarItemFlags.Pressed) != 0;
			}
			set
			{
				// The flag is flipped and the parent notified only when the value actually
				// differs, so setting the same value twice raises one notification.
				if (this.Check != value)
				{
					if ((m_flags & UIBarItemFlags.Pressed) != 0)
						m_flags &= (UIBarItemFlags)~UIBarItemFlags.Pressed;
					else
						m_flags |= UIBarItemFlags.Pressed;

					if (m_parent != null)
						m_parent.OnItemPropertyChanged(this, BarItemPropertyName.Check);
				}
			}
		}

		[Category("Behavior"), Description("Indicates whether the item is enabled."), DefaultValue(true)]
		public bool Enabled
		{
			get
			{
				return (m_flags & UIBarItemFlags.Disabled) == 0;
			}
			set
			{
				if (this.Enabled != value)
				{
					// Setting Enabled to false sets the Disabled bit, and setting it to true
					// clears that bit.
					if ((m_flags & UIBarItemFlags.Disabled) == 0)
						m_flags |= UIBarItemFlags.Disabled;
					else
						m_flags &= (UIBarItemFlags)~UIBarItemFlags.Disabled;

					if (m_parent != null)
						m_parent.OnItemPropertyChanged(this, BarItemPropertyName.Enabled);
				}
			}
		}
		[Category("Behavior"), Description("Indicates whether the item is visible."), DefaultValue(true)]
		public bool Visible
		{
			get
			{
				return (m_flags & UIBarItemFlags.Hidden) == 0;
			}
			set
			{
				if (this.Visible != value)
				{
					if ((m_flags & UIBarItemFlags.Hidden) == 0)
						m_flags |= UIBarItemFlags.Hidden;
					else
						m_flags &= (UIBarItemFlags)~UIBarItemFlags.Hidden;

					if (m_parent != null)
						m_parent.OnItemPropertyChanged(this, BarItemPropertyName.Visible);
				}
			}
		}

		[Localizable(true), Category("Appearance"), Bindable(true), Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(UITypeEditor)), DefaultValue("")]
		public virtual string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				// Returns early when both values are null or when a culture-sensitive,
				// case-sensitive compare finds them equal. A change between null and an empty
				// string still counts as a change. The parent is notified before TextChanged is
				// raised.
				if (m_text == null && value == null) return;
				if (m_text != null && value != null && String.Compare(m_text, value) == 0)
					return;

				m_text = value;

				if (m_parent != null)
					m_parent.OnItemPropertyChanged(this, BarItemPropertyName.Text);
				this.OnTextChanged(EventArgs.Empty);
			}
		}

		private UIStateIcons StateImages
		{
			get
			{
				if (m_stateImages == null)
					m_stateImages = new UIStateIcons();
				return m_stateImages;
			}
		}

		/// <summary>
		/// Creates the icon set on first use and asks it for the icon of the given state, passing
		/// OnImagePropertyChanged as the change handler. Any property getter that calls this, such
		/// as DisabledImage, allocates the icon set.
		/// </summary>
		private UIIcon GetUIIcon(ElementState state)
		{
			if (m_stateImages == null)
				m_stateImages = new UIStateIcons();
			return m_stateImages.GetValidStateIcon(state, new EventHandler(OnImagePropertyChanged));
		}

		[Category("Appearance"), Description("Gets or sets the image that is displayed on the bar item.")]
		public Image Image
		{
			// Reads without allocating: with no icon set this returns null instead of creating
			// one.
			get
			{
				if (m_stateImages == null)
					return null;
				return m_stateImages.GetStateImage(ElementState.Normal);
			}
			set
			{

				// Unlike Check or Text, this setter does not call the parent directly.
				// Notifications for icon changes go through OnImagePropertyChanged, which
				// GetUIIcon hands to the icon set.
				if (this.Image != value)
				{
					GetUIIcon(ElementState.Normal).Image = value;
				}
			}
		}

		protected virtual bool ShouldSerializeImage()
		{
			if (m_stateImages == null)
				return false;
			return m_stateImages.ShouldSerializeImage(ElementState.Normal);
		}

		public virtual void ResetImage()
		{
			if (m_stateImages != null)
			{
				m_stateImages.ResetImage(ElementState.Normal);
			}
		}

		[Category("Appearance"), Description("Indicates whether specified color should be used as transparent."), DefaultValue(typeof(Color), "Transparent")]
		public Color ImageTransparentColor
		{
			get
			{
				if (m_stateImages == null)
					return Color.Transparent;
				return m_stateImages.ImageTransparentColor;
			}
			set
			{
				// With no icon set the current value reads as Transparent, so assigning
				// Transparent to such an item neither creates the icon set nor notifies the
				// parent.
				if (value != this.ImageTransparentColor)
				{
					this.StateImages.ImageTransparentColor = value;
					if (m_parent != null)
						m_parent.OnItemPropertyChanged(this, BarItemPropertyName.ImageTransparentColor);
				}
			}
		}

		[Category("Appearance"), Description("Gets or sets the ImageList that contains the Image displayed on the bar item.")]
		public ImageListEx ImageList
		{
			get
			{
				if (m_stateImages == null)
					return null;
				return m_stateImages.ImageList;
			}
			set
			{
				if (this.ImageList != value)
				{
					StateImages.ImageList = value;
					if (m_parent != null)
						m_parent.OnItemPropertyChanged(this, BarItemPropertyName.ImageList);
				}
			}
		}

		protected virtual bool ShouldSerializeImageList()
		{
			// The list is serialized only when it exists and holds at least one image.
			if (this.ImageList != null && this.ImageList.Images.Count > 0) return true;
			else return false;
		}

		public virtual void ResetImageList()
		{
			// Resets through the ImageList setter, so the parent is notified when a list was set.
			// It does nothing when no icon set exists.
			if (m_stateImages != null)
			{
				this.ImageList = null;
			}
		}

		[Category("Appearance"), Description("Gets or sets the image list index value of the image displayed on the bar item.")]
		public int ImageIndex
		{
			get
			{
				if (m_stateImages == null)
					return -1;
				return m_stateImages.GetImageIndex(ElementState.Normal);
			}
			set
			{
				if (this.ImageIndex != value)
				{
					GetUIIcon(ElementState.Normal).ImageIndex = value;
				}
			}
		}

		[Category("Appearance - Image"), Description("Gets or sets the default state icon from build-in image manager."), System.Xml.Serialization.XmlIgnore]
		public StateIcon StateIcon
		{
			get
			{
				if (m_stateImages == null)
					return StateIcon.None;
				return m_stateImages.GetStateIcon(ElementState.Normal);
			}
			set
			{
				if (this.StateIcon != value)
				{
					GetUIIcon(ElementState.Normal).StateIcon = value;
				}
			}
		}

		[Category("Appearance - State Image"), Description("Gets or sets the image that is displayed on the disabled bar item."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIIcon DisabledImage
		{
			get
			{
				// Always returns the Disabled-state icon, creating it if needed. Content
				// visibility makes the designer serialize the icon's own properties instead of
				// assigning a new object.
				return GetUIIcon(ElementState.Disabled);
			}
		}
		protected virtual bool ShouldSerializeDisabledImage()
		{
			if (m_stateImages == null)
				return false;
			return m_stateImages.ShouldSerializeIcon(ElementState.Disabled);
		}

		public void ResetDisabledImage()
		{
			if (m_stateImages != null)
				m_stateImages.ResetIcon(ElementState.Disabled, new EventHandler(OnImagePropertyChanged));
		}

		[Category("Appearance - State Image"), Description("Gets or sets the image that is displayed on the pressed bar item."), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIIcon PressedImage
		{
			get
			{
				return GetUIIcon(ElementState.Pressed);
			}
		}

		protected virtual bool ShouldSerializePressedImage()
		{
			if (m_stateImages == null)
				return false;
			return m_stateImages.ShouldSerializeIcon(ElementState.Pressed);
		}
		public void ResetPressedImage()
		{
			if (m_stateImages != null)
				m_stateImages.ResetIcon(ElementState.Pressed, new EventHandler(OnImagePropertyChanged));
		}

		/// <summary>
		/// Sets the bar that receives OnItemPropertyChanged calls; passing null detaches the item
		/// so later changes notify nobody.
		/// </summary>
		internal void SetParent(UIBaseButtonBar p)
		{
			m_parent = p;
		}

		internal void OnImagePropertyChanged(object sender, EventArgs args)
		{
			if (m_parent != null)
				m_parent.OnItemPropertyChanged(this, BarItemPropertyName.StateImage);
		}

		public event EventHandler TextChanged;

		protected virtual void OnTextChanged(EventArgs e)
		{
			if (this.TextChanged != null)
				this.TextChanged(this, e);
		}

		#region Serialization

		public void ReadXml(UIReader reader)
		{
			// Captured before moving to attributes, because once the reader sits on an attribute
			// node IsEmptyElement no longer describes the element.
			bool isEmpty = reader.IsEmptyElement;
			// Existing icons are disposed and dropped so that only the XML supplies them. Flags
			// and Text keep their current values when their attributes are absent.
			if (m_stateImages != null)
			{
				m_stateImages.Dispose();
				m_stateImages = null;
			}

			while (reader.MoveToNextAttribute())
			{
				switch (reader.Name)
				{
					case "Flags":
						// Parsed as an unsigned integer, matching the (uint) cast in WriteXml.
						m_flags = (UIBarItemFlags)Convert.ToUInt32(reader.Value);
						break;
					case "Text":
						m_text = reader.Value;
						break;
				}
			}
			if (!isEmpty)
			{
				// Each Icons child element replaces m_stateImages with a set built from the
				// reader. Other elements are passed over, and the loop stops at the first end
				// element it meets.
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name.CompareTo("Icons") == 0)
							m_stateImages = new UIStateIcons(reader);
					}
					else if (reader.NodeType == XmlNodeType.EndElement)
					{
						break;
					}
				}
			}
		}

		public void WriteXml(UIWriter writer, string name)
		{
			// Flags is written only when nonzero and Text only when not empty, so a default item
			// is written as a bare element. The icon set writes itself with a null name.
			writer.WriteStartElement(name);

			if (m_flags != 0)
				writer.WriteAttributeString("Flags", ((uint)m_flags).ToString());
			if (m_text != string.Empty)
				writer.WriteAttributeString("Text", m_text);
			if (m_stateImages != null)
			{
				m_stateImages.WriteXml(writer, null);
			}

			writer.WriteEndElement();
		}
		#endregion
	}
}
