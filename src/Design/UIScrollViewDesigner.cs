/*
 * This designer supports scrollable elements at design time. When the element is the primary
 * selection and its document is larger than its visible content, scrollbar glyphs are drawn over
 * it in the adorner window. Moving a glyph scrolls the element by calling its SetScrollPosition
 * method through reflection. VerticalScroller and HorizontalScroller are exposed as designer
 * properties that read and write the component's own properties of the same names. Layout-related
 * properties are hidden on the scroller template elements, and a verb makes the element fit its
 * parent. A change to ScrollBarsMode or to either scroller calls OnScrollerChanged. The glyphs and
 * their shared behavior are created lazily and disposed with the designer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Renvaren.UIElements;
using Renvaren.UIElements.Design.Behavior;


namespace Renvaren.UIElements.Design
{
	public class UIScrollViewDesigner : UIControlDesigner
	{
		#region Fields
		private const string H_SCROLLER = "HorizontalScroller";
		private const string V_SCROLLER = "VerticalScroller";

		ScrollbarBehavior				m_scrollbarBehavior = null;
		ScrollbarGlyph					m_vScrollbarGlyph = null;
		ScrollbarGlyph					m_hScrollbarGlyph = null;
		DesignerVerbCollection			m_verbs = null;
		#endregion

		public UIScrollViewDesigner()
		{

		}


		#region Public methods
		public override void Initialize(IComponent component)
		{
			base.Initialize (component);

			// Unsubscribed in Dispose. The handler ignores changes to any component other than
			// this designer's own.
			if (ComponentChangeService != null)
				ComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
		}
		#endregion


		#region Protected methods
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (ComponentChangeService != null)
					ComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);

				if (m_hScrollbarGlyph != null)
					m_hScrollbarGlyph.Dispose();
				if (m_vScrollbarGlyph != null)
					m_vScrollbarGlyph.Dispose();
			}

			// These are cleared even when not disposing, so the lazy getters would build fresh
			// glyphs if they were asked again.
			m_hScrollbarGlyph = null;
			m_vScrollbarGlyph = null;

			base.Dispose(disposing);
		}
		
		private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if ( e.Component == Component && e.Member != null && e.Member.Name == "ScrollBarsMode")
				OnScrollerChanged(EventArgs.Empty);
		}

		public override GlyphCollection GetGlyphs(GlyphSelectionType selectionType)
		{
			GlyphCollection glyphs = base.GetGlyphs(selectionType);

			if (selectionType == GlyphSelectionType.SelectedPrimary)
			{
				// Adding the container's position in the adorner window to the element's bounds in
				// its container gives the glyph rectangle in adorner-window coordinates.
				Rectangle glyphRect = BehaviorService.ControlRectInAdornerWindow(ElementContainer);
				Rectangle rect = BoundsInContainer;
				rect.Offset(glyphRect.Location);

				Size all = DocumentSize;
				Size copy = ContentSize;
				Point pos = ScrollPosition;

				// A scrollbar appears only when the document overflows the content on that axis.
				// For example, document height 500, content height 200 and LargeChange 50 give
				// Maximum 350.
				if ( all.Height - copy.Height > 0)
				{
					if (VScrollbarGlyph != null)
					{
						VScrollbarGlyph.SetBounds(rect);
						VScrollbarGlyph.Minimum = 0;
						VScrollbarGlyph.Maximum = all.Height - copy.Height + VScrollbarGlyph.LargeChange;
						VScrollbarGlyph.SetValue(pos.Y);
						// Inserting at index 0 places the glyph ahead of the base glyphs. Because
						// the horizontal glyph is inserted after the vertical one, it ends up
						// first.
						glyphs.Insert(0, VScrollbarGlyph);
					}
				}

				if ( all.Width - copy.Width > 0)
				{
					if (HScrollbarGlyph != null)
					{
						HScrollbarGlyph.SetBounds(rect);
						HScrollbarGlyph.Minimum = 0;
						HScrollbarGlyph.Maximum = all.Width - copy.Width + HScrollbarGlyph.LargeChange;
						HScrollbarGlyph.SetValue(pos.X);
						glyphs.Insert(0, HScrollbarGlyph);
					}
				}

			}
			return glyphs;
		}


		private void ScrollBarValueChanged(object sender, EventArgs e)
		{
			// Both glyph values are read on every change. A glyph that was never shown is created
			// by its getter, and its Value is used as the position on that axis.
			ReflectionHelper.InvokeMethod(Component, "SetScrollPosition", new Type[]{ typeof(Point), typeof(int)} , new object[]{ new Point(HScrollbarGlyph.Value, VScrollbarGlyph.Value), 0});
		}

		#endregion


		#region Properties
		protected ScrollbarBehavior ScrollbarBehavior
		{
			get
			{
				// A single behavior instance, built from the component's site, is shared by both
				// glyphs.
				if (m_scrollbarBehavior == null)
					m_scrollbarBehavior = new ScrollbarBehavior(Component.Site);

				return m_scrollbarBehavior;
			}
		}

		protected ScrollbarGlyph HScrollbarGlyph
		{
			get
			{
				if (m_hScrollbarGlyph == null)
				{
					m_hScrollbarGlyph = new ScrollbarGlyph(ScrollbarGlyphType.Horizontal, ScrollbarBehavior);
					m_hScrollbarGlyph.ValueChanged += new EventHandler(ScrollBarValueChanged);
				}

				return m_hScrollbarGlyph;
			}
		}

		protected ScrollbarGlyph VScrollbarGlyph
		{
			get
			{
				if (m_vScrollbarGlyph == null)
				{
					m_vScrollbarGlyph = new ScrollbarGlyph(ScrollbarGlyphType.Vertical, ScrollbarBehavior);
					m_vScrollbarGlyph.ValueChanged += new EventHandler(ScrollBarValueChanged);
				}

				return m_vScrollbarGlyph;
			}
		}

		public Point ScrollPosition
		{
			get
			{
				PropertyDescriptor descriptor = TypeDescriptor.GetProperties(Component)["ScrollPosition"];
				// A component without this property reads as Point.Empty.
				if (descriptor != null)
					return (Point)descriptor.GetValue(Component);
				else
					return Point.Empty;
			}
		}

		public Size DocumentSize
		{
			get
			{
				PropertyDescriptor descriptor = TypeDescriptor.GetProperties(Component)["DocumentSize"];
				if (descriptor != null)
					return (Size)descriptor.GetValue(Component);
				else
					return Size.Empty;
			}
		}

		[Category ("Scrollbars")]
		[DefaultValue(null)]
		[TypeConverter(typeof(UIBaseScrollerConverter))]
		public IComponent VerticalScroller
		{
			get
			{
				// A scroller counts only when it is sited in design mode. Otherwise it reads as
				// null, here and in AssociatedComponents.
				IComponent component = ReflectionHelper.GetProperty(Component, V_SCROLLER) as IComponent;
				if (component != null && component.Site != null && component.Site.DesignMode)
					return component;
				else
					return null;
			}

			set
			{
				// The comparison uses the filtered getter, so a scroller that is not in design
				// mode counts as null.
				IComponent oldScroller = VerticalScroller;
				if (oldScroller != value)
				{
					ReflectionHelper.SetProperty(Component, V_SCROLLER, value);

					if (oldScroller != null)
					{
						// The replaced scroller is reparented, to the component itself for panel
						// designers or to this element's parent otherwise, and then its layout is
						// recalculated.
						ReflectionHelper.SetProperty(oldScroller, "Parent", (this is UIPanelDesigner) ? Component : ParentElement);
						ReflectionHelper.InvokeMethod(oldScroller, "RecalculateLayout", null);
					}

					OnScrollerChanged(EventArgs.Empty);
				}
			}
		}

		[Category ("Scrollbars")]
		[DefaultValue(null)]
		[TypeConverter(typeof(UIBaseScrollerConverter))]
		public IComponent HorizontalScroller
		{
			get
			{
				IComponent component = ReflectionHelper.GetProperty(Component, H_SCROLLER) as IComponent;
				if (component != null && component.Site != null && component.Site.DesignMode)
					return component;
				else
					return null;
			}

			set
			{
				IComponent oldScroller = HorizontalScroller;
				if (oldScroller != value)
				{
					ReflectionHelper.SetProperty(Component, H_SCROLLER, value);

					if (oldScroller != null)
					{
						ReflectionHelper.SetProperty(oldScroller, "Parent", (this is UIPanelDesigner) ? Component : ParentElement);
						ReflectionHelper.InvokeMethod(oldScroller, "RecalculateLayout", null);
					}

					OnScrollerChanged(EventArgs.Empty);
				}
			}
		}
		#endregion


		#region Overriden methods
		/// <summary>
		/// This is an empty hook called after ScrollBarsMode or a scroller changes, for subclasses
		/// to override.
		/// </summary>
		protected virtual void OnScrollerChanged(EventArgs e)
		{

		}

		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties(properties);

			// The component's own scroller properties are replaced with properties bound to this
			// designer, so the property grid goes through the getters and setters above.
			properties[V_SCROLLER] = TypeDescriptor.CreateProperty(typeof(UIScrollViewDesigner), V_SCROLLER, typeof(IComponent), new Attribute[]{ });
			properties[H_SCROLLER] = TypeDescriptor.CreateProperty(typeof(UIScrollViewDesigner), H_SCROLLER, typeof(IComponent), new Attribute[]{ });
		}

		protected override bool PreFilterTemplateProperties(UIElementDesigner elementDesigner, IDictionary properties)
		{
			if (elementDesigner != null && elementDesigner.Component != null)
			{
				// Scroller templates are positioned by the scroll view, so their range, value and
				// layout properties are hidden. Returning true marks the set as handled, and
				// UITextBoxDesigner then skips its own filtering.
				if ( elementDesigner.Component == VerticalScroller || elementDesigner.Component == HorizontalScroller)
				{
					properties.Remove("Maximum");
					properties.Remove("Minimum");
					properties.Remove("Value");
					properties.Remove("AutoSize");
					properties.Remove("HorizontalAlignment");
					properties.Remove("VerticalAlignment");
					properties.Remove("Margin");
					properties.Remove("Location");
					properties.Remove("Size");
					properties.Remove("Layout");
					return true;
				}
			}

			return false;
		}

		public override ICollection AssociatedComponents
		{
			get
			{
				ArrayList components = new ArrayList(2);
				IComponent component = HorizontalScroller;
				if (component != null)
					components.Add(component);
				component = VerticalScroller;
				if (component != null)
					components.Add(component);

				return components.ToArray();
			}
		}

		public override DesignerVerbCollection Verbs
		{
			get
			{
				if (m_verbs == null)
				{
					// The verb is built once on first request. For the root component no verb is
					// made, null is returned, and the check runs again on each call.
					if ( DesignerHost == null || Component != DesignerHost.RootComponent )
						m_verbs = new DesignerVerbCollection(new DesignerVerb[]{ new DesignerVerb("Fit in parent container", new EventHandler(OnFitInParent))});
				}

				return m_verbs;
			}
		}

		protected virtual void OnFitInParent(object sender, EventArgs e)
		{
			PropertyDescriptor descriptor = TypeDescriptor.GetProperties(Component)["Layout"];
			if (descriptor != null)
				descriptor.SetValue(Component, new ElementLayout(0));

			// Resyncing the selection lets the adorners follow the new layout.
			BehaviorService.SyncSelection();
		}


		#endregion
	}
}
