/*
 * Defines a panel used as a tab page whose caption is held by a UIBarItem that the page creates.
 * The Text getter reads the bar item. The setter writes both the panel's base text and the bar
 * item. The bar item's TextChanged handler copies changes made directly on the item back into the
 * base text, so the two stay in step either way. Several layout and placement properties are
 * redeclared only to forward to the base while being hidden from designer serialization and editor
 * browsing.
 */
using System;
using Renvaren.UIElements;

namespace Renvaren.UIElements
{
    using System.ComponentModel;
    using System.ComponentModel.Design;
	using System.Xml.Serialization;
	using System.Drawing;
	using System.Drawing.Design;
    using System.Windows.Forms;
    using Design;
	
	/// <summary>
	/// UITabPage class
	/// </summary>
	[Designer(typeof(UITabPageDesigner), typeof(IDesigner))]
	public class UITabPage : UIPanel
	{
		UIBarItem m_barItem;

		/// <summary>
		/// UITabPage constructor
		/// </summary>
		public UITabPage() : base()
		{
			// Subscribed at construction so that text set through ToolbarItem also reaches
			// base.Text.
			m_barItem = new UIBarItem();
			m_barItem.TextChanged += new EventHandler(OnBarItemTextChanged);
		}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

		/// <summary>
		/// Returns None regardless of what the base panel would report.
		/// </summary>
		public override LayoutBehaviorRules LayoutBehavior
		{
			get
			{
				return LayoutBehaviorRules.None;
			}
		}
		
		/// <summary>
		/// UIBarItem (same as used for UIBarItem).
		/// </summary>
		[XmlIgnore]
		[Category("ToolbarItem")]
        [FilterElement("Renvaren.UIElements.Design.FilterUITabPageBarItem")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public UIBarItem ToolbarItem
		{
			get
			{
				return m_barItem;
			}
		}

        /// <summary>
        /// UITabPage text.
        /// </summary>
        [XmlAttribute]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text
		{
			// The bar item is the source of truth for the caption; base.Text is kept as a copy of
			// it.
			get { return this.m_barItem.Text; }
			set 
			{
				base.Text = value;
				this.m_barItem.Text = value;
			}
		}
		
		/// <summary>
		/// If the bar item raises TextChanged for the Text setter's own write, this writes the same
		/// value to base.Text a second time.
		/// </summary>
		private void OnBarItemTextChanged(object sender, EventArgs e)
		{
			base.Text = m_barItem.Text;
		}

		/// <summary>
		/// This and the following properties only forward to the base member. The attributes keep
		/// them visible in the property grid but out of designer serialization and editor
		/// completion lists.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int TabIndex
		{
			get { return base.TabIndex; }
			set { base.TabIndex = value; }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new ElementLayout Layout
		{
			get { return base.Layout; }
			set { base.Layout = value; }
		}
		
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new Point Location
		{
			get { return base.Location; }
			set { base.Location = value; }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new Thickness Margin
		{
			get { return base.Margin; }
			set { base.Margin = value; }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new Size Size
		{
			get { return base.Size; }
			set { base.Size = value; }
		}

		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new HAlignment HorizontalAlignment
		{
			get { return base.HorizontalAlignment; }
			set { base.HorizontalAlignment = value; }
		}
		
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new VAlignment VerticalAlignment
		{
			get { return base.VerticalAlignment; }
			set { base.VerticalAlignment = value; }
		}
	}
}
