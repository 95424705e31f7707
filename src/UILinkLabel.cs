using System;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;

using Renvaren.Drawing;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a Windows element that displays the hyperlink style button element.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>UILinkLabel</b>(hyperlink label) refers to the end of a hyperlink.
	/// A hyperlink points to a source or destination. <b>UILinkLabel</b> (hyperlink label)
	/// resides on a Mobile Form and accepts user input.
	/// </para>
	/// <para>
	/// Example:
	/// <code>
	/// using System;
	/// using System.Collections.Generic;
	/// using System.Text;
	/// using System.Diagnostics;
	/// 
	/// using Renvaren.UIElements;
	/// using Renvaren.UIElements.Themes;
	/// using Renvaren.UIElements.Controls;
	/// 
	/// namespace WindowsApplication
	/// {
	///		class MyUILinkLabel : UILinkLabel
	///		{
	///			public MyUILinkLabel()
	///			{
	///				this.Name = "UILinkLabel";
	///				this.Text = "LinkLabel";
	///				this.TextAlignment = Renvaren.Drawing.Alignment.MiddleCenter;
	///				this.LinkVisited = false;
	///				this.ActiveLinkColor = Color.Red;
	///				this.VisitedLinkColor = Color.Purple;
	///				this.Clicked += new TouchControlEventHandler(MyClicked);
	///			}
	///	
	///			void MyClicked(object sender, TouchControlEventArgs e)
	///			{
	///				Process.Start("http://www.example.com");
	///				this.LinkVisited = true;
	///			}
	///		}
	///	}
	/// </code>
	/// </para>
	/// </remarks>
	public class UILinkLabel : UILabel
	{
		private bool m_linkVisited;
		private bool m_linkActivated;
		/// <summary>
		/// Set only by a press inside the link area. Cleared on mouse up or focus loss, so moves
		/// without a press never change the link state.
		/// </summary>
		private bool m_mouseDown;
		private Color m_activeLinkColor = System.Drawing.Color.Red;
		private Color m_visitedLinkColor = System.Drawing.Color.Purple;
		/// <summary>
		/// Empty until the first paint, so clicks before that are cancelled.
		/// </summary>
		private Rectangle m_linkArea = Rectangle.Empty;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="UILinkLabel"/> class.
		/// </summary>
		public UILinkLabel()
		{
			// Single line by default, so the clickable area is one line of text.
			this.WordWrap = false;
			this.m_layoutRules = LayoutBehaviorRules.Moveable;
		}

		internal override ElementInternalFlags DefaultFlags()
		{
			// Unlike the plain label, no TransparentMouse: the link gets mouse input and can also
			// be reached by focus and tab.
			return ElementInternalFlags.IsFocusable | ElementInternalFlags.AutoSizeMode | ElementInternalFlags.IsTabStop;
		}

		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			base.SetDefaultAppearance(p, style);
			UIText f = p.Text;
			f.ForeColor = Color.Blue;
			f.Font = style.DefaultFonts.LinkLabel;
		}

		/// <summary>
		/// Gets or sets the color of the button element when the user clicks the element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <see cref="ActiveLinkColor"/> property determines the color of
		/// the element when a user clicks the element (so that he or she can navigate
		/// to the link target). By default it is red. To specify a color 
		/// for links that you visited, use the <see cref="VisitedLinkColor"/>
		/// property. Changing the color to 
		/// <c>System.Drawing.Color.Blue</c> (if the default value 
		/// is be used) provides a high-contrast use for the label 
		/// element.
		/// </para>
		/// </remarks>
		[Category("Appearance")]
		[Description("Determines the color of the hyperlink when the user clicks the link.")]
		[DefaultValue(typeof(Color), "Red")]
		[XmlAttribute]
		public Color ActiveLinkColor
		{
			get
			{
				return m_activeLinkColor;
			}
			set
			{
				// Compared before the empty substitution, so assigning Color.Empty again when the
				// stored colour is already Red still stores Red.
				if (m_activeLinkColor != value)
				{
					if (value.IsEmpty)
					{
						// An empty colour falls back to Red, which is also the default.
						value = Color.Red;
					}
					m_activeLinkColor = value;
					this.InvalidateContent();
				}
			}
		}

		/// <summary>
		/// Gets or sets the hyperlink color of the hyperlink label element when 
		/// the link has been visited.
		/// </summary>
		/// <value>
		/// The hyperlink color of the hyperlink label element when the link 
		/// has been visited.
		/// </value>
		/// <remarks>
		/// <para>
		/// If <b>True</b>, the hyperlink is colored as if it had been visited;
		/// otherwise, the hyperlink is colored as if it has not been visited.
		/// </para>
		/// </remarks>
		[Category("Appearance")]
		[Description("Determines the color of the hyperlink when the LinkVisited property is set to true.")]
		[DefaultValue(typeof(System.Drawing.Color), "Purple")]
		[XmlAttribute]
		public Color VisitedLinkColor
		{
			get
			{
				return m_visitedLinkColor;
			}
			set
			{
				if (m_visitedLinkColor != value)
				{
					if (value.IsEmpty)
					{
						// An empty visited colour falls back to Blue, not to the Purple default.
						value = Color.Blue;
					}
					m_visitedLinkColor = value;
					this.InvalidateContent();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the element has been clicked.
		/// </summary>
		/// <returns><b>True</b> if the element has been clicked; otherwise, 
		/// <b>False</b>.
		/// </returns>
		/// <remarks>
		/// <para>
		/// This property is often used in conjunction with the <see cref="Clicked"/> 
		/// event on a element. For example, you can use this property 
		/// to set the <see cref="LinkVisited"/> property to <b>True</b> in the 
		/// <see cref="Clicked"/> event handler.
		/// </para>
		/// </remarks>
		[Category("Appearance")]
		[Description("Determines if the hyperlink should be rendered as visited.")]
		[DefaultValue(false)]
		[XmlAttribute]
		public bool LinkVisited
		{
			get
			{
				return m_linkVisited;
			}
			set
			{
				if (m_linkVisited != value)
				{
					m_linkVisited = value;
					InvalidateContent();
				}
			}
		}

		/// <exclude/>
		protected override void OnPaint(UIPaintEventArgs e, Rectangle rect)
		{
			// The fore colour is changed only for this paint and restored at the end, so the
			// stored appearance never keeps the active or visited colour.
			Color oldColor = ActualDrawObjects.ForeColor;
			// A press currently held on the link takes precedence over the visited colour.
			if (this.LinkActivated)
			{
				ActualDrawObjects.ForeColor = this.ActiveLinkColor;
			}
			else if (this.LinkVisited)
			{
				ActualDrawObjects.ForeColor = this.VisitedLinkColor;
			}
			Rectangle textRect = this.OnDrawImageAndText(e, rect, this.DisplayText, this.ImageToDraw);
			Rectangle container = ElementToContainer();
			// The text rectangle is shifted by the negated container origin before being stored,
			// and the mouse handlers test e.Location against it.
			textRect.Offset(-container.X, -container.Y);
			// Measured at the drawn width, so the hit area follows the wrapped or cut text rather
			// than the whole rectangle.
			Size size = this.MeasureString(e.Graphics, this.DisplayText, textRect.Width);
			m_linkArea = CalculateLinkArea(textRect, size);
			ActualDrawObjects.ForeColor = oldColor;
		}

		/// <exclude/>
		protected override void OnMouseDown(UIMouseEventArgs e)
		{
			// Only a press on the text itself activates the link. A press elsewhere cancels both
			// the click and the up event.
			if (!m_linkArea.IsEmpty && m_linkArea.Contains(e.Location))
			{
				this.LinkActivated = true;
				this.m_mouseDown = true;
			}
			else
			{
				e.ClickCanceled = true;
				e.UpEventCanceled = true;
			}
			base.OnMouseDown(e);
		}

		/// <exclude/>
		protected internal override void OnMouseMove(UIMouseEventArgs e)
		{
			if (this.m_mouseDown)
			{
				// While the button is held, dragging off the text cancels the click and drops the
				// active colour. Moving back onto the text restores both.
				e.ClickCanceled = m_linkArea.IsEmpty || !m_linkArea.Contains(e.Location);
				e.UpEventCanceled = e.ClickCanceled;
				LinkActivated = !e.ClickCanceled;
			}
			base.OnMouseMove(e);
		}

		/// <exclude/>
		protected internal override void OnMouseUp(UIMouseEventArgs e)
		{
			// Cleared before the base handler runs, so handlers raised by the base already see the
			// normal colour.
			this.m_mouseDown = false;
			this.LinkActivated = false;
			base.OnMouseUp(e);
		}

		/// <exclude/>
		protected internal override void OnLostFocus()
		{
			// Losing focus mid-press would otherwise leave the link drawn as active.
			this.m_mouseDown = false;
			this.LinkActivated = false;
			base.OnLostFocus();
		}

		private bool LinkActivated
		{
			get
			{
				return m_linkActivated;
			}
			set
			{
				// Repaints only on a real change, because mouse moves set this repeatedly.
				if (m_linkActivated != value)
				{
					m_linkActivated = value;
					this.InvalidateContent();
				}
			}
		}

		/// <summary>
		/// Narrows rect to the measured text size, placed per TextAlignment. Example: width 100,
		/// text 40, centred gives X+30 and width 40; right-aligned gives X+60.
		/// </summary>
		private Rectangle CalculateLinkArea(Rectangle rect, Size size)
		{
			Alignment alignment = this.TextAlignment;
			if ((alignment & Alignment.Left) != Alignment.Left)
			{
				// Text wider than the rectangle gets no offset and keeps the full width.
				int offset = size.Width < rect.Width ? rect.Width - size.Width : 0;
				if ((alignment & Alignment.Right) != Alignment.Right)
				{
					offset /= 2;
				}
				rect.X += offset;
			}
			if (size.Width < rect.Width)
			{
				rect.Width = size.Width;
			}
			if ((alignment & Alignment.Top) != Alignment.Top)
			{
				int offset = size.Height < rect.Height ? rect.Height - size.Height : 0;
				if ((alignment & Alignment.Bottom) != Alignment.Bottom)
				{
					offset /= 2;
				}
				rect.Y += offset;
			}
			if (size.Height < rect.Height)
			{
				rect.Height = size.Height;
			}
			return rect;
		}
	}
}
