/*
 * Extends the scroll view designer for a list view with five template slots (data, alternate,
 * selected, header, footer), each exposed as a designer property that reads and writes the
 * component's property of the same name by reflection. The templates that have a UIElementDesigner
 * are gathered in a fixed order. They are kept top-aligned with no top margin, and they are laid
 * out as a vertical stack whose offsets ConvertTemplateBounds adds or removes. The templates are
 * painted with the list, outlined with a dashed pen, and recalculated when the layout or scroll
 * position changes. A component-change listener repaints the list whenever one of its descendants
 * changes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.UIElements.Design
{
	#region UIListView
	/// <summary>
	/// Designer for UIListView.
	/// </summary>
	public class UIListViewDesigner : UIScrollViewDesigner
	{
		#region Constructor

		public UIListViewDesigner() : base()
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Initializes the designer with the specified component.
		/// </summary>
		/// <param name="component">Component for which this object is a designer.</param>
		public override void Initialize(IComponent component)
		{
			base.Initialize (component);

			if (ComponentChangeService != null)
			{
				ComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
			}
		}

		/// <summary>
		/// Releases all resources used by the ParentControlDesigner.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && ComponentChangeService != null)
			{
				ComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
			}
			base.Dispose(disposing);
		}

		#region Design time properties

		/// <summary>
		/// Each of the five entries is replaced with a descriptor on this designer type, so the
		/// property grid reads and writes the template through the designer properties below rather
		/// than directly on the component.
		/// </summary>
		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties (properties);

			//hide base properties and show ours
			PreFilterDataTemplateProperty(properties, "DataTemplate");
			PreFilterDataTemplateProperty(properties, "SelectedDataTemplate");
			PreFilterDataTemplateProperty(properties, "AlternateDataTemplate");
			PreFilterDataTemplateProperty(properties, "HeaderTemplate");
			PreFilterDataTemplateProperty(properties, "FooterTemplate");
		}

		private void PreFilterDataTemplateProperty(IDictionary properties, string dataTemplateProperty)
        {
			// The descriptor is created with an empty attribute array and typed as IComponent, and
			// it names a property of UIListViewDesigner with the same name.
			properties[dataTemplateProperty] = TypeDescriptor.CreateProperty(typeof(UIListViewDesigner), dataTemplateProperty, typeof(IComponent), new Attribute[0]);
		}

		/// <summary>
		/// The base gets the first chance, and a true result from it is returned unchanged. This
		/// override claims only the list's own templates, returning true after removing their
		/// properties, and returns false for any other element.
		/// </summary>
		protected override bool PreFilterTemplateProperties(UIElementDesigner elementDesigner, IDictionary properties)
		{
			if (base.PreFilterTemplateProperties(elementDesigner, properties)) 
			{
				return true;
			}

			if (elementDesigner != null && elementDesigner.Component != null && AssociatedTemplates.Contains(elementDesigner.Component)) 
			{
				//remove "auto size" property from template, since it must not have it
				properties.Remove("AutoSize");
				
				//remove "vertical alignment" property from template, since it must have vertical alignment always top
				properties.Remove("VerticalAlignment");

				return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the layout rather than editing it in place. It keeps the horizontal alignment,
		/// the size and every margin except Top, and it forces top alignment with a zero top
		/// margin. Other elements are left untouched.
		/// </summary>
		protected override void UpdateTemplateLayout(UIElementDesigner templateDesigner)
		{
			if (templateDesigner != null && templateDesigner.Component != null && AssociatedTemplates.Contains(templateDesigner.Component)) 
			{
				ElementLayout layout = templateDesigner.ComponentLayout;

				Thickness margin = layout.Margin;
				margin.Top = 0;

				layout = new ElementLayout(
					layout.HorizontalAlignment, VAlignment.Top,
					margin, 
					layout.Size);

				templateDesigner.ComponentLayout = layout;
			}
		}

		/// <summary>
		/// Templates are stacked vertically in AssociatedTemplates order. For example, with data
		/// and alternate templates 40 and 30 high, the selected template gets yOffset 70. That
		/// offset is added when converting from the template to the parent and subtracted in the
		/// other direction.
		/// </summary>
		protected override Rectangle ConvertTemplateBounds(UIElementDesigner templateDesigner, Rectangle bounds, UIElementDesigner.ConvertTemplateBoundsType type)
		{
			bounds = base.ConvertTemplateBounds(templateDesigner, bounds, type);

			IList list = AssociatedTemplates;
			if (templateDesigner == null || templateDesigner.Component == null || !list.Contains(templateDesigner.Component)) 
			{
				return bounds;
			}

			int yOffset = 0;
			foreach (object obj in list) 
			{
				if (obj == templateDesigner.Component) 
				{
					break;
				}
				IComponent componentObj = obj as IComponent;
				if (componentObj != null) 
				{
					Rectangle templateBounds = (Rectangle) ReflectionHelper.GetProperty(componentObj, "Bounds");
					yOffset += templateBounds.Height;
				}
			}
			
			bounds.Offset(0, (type == UIElementDesigner.ConvertTemplateBoundsType.FromTemplateToParent ? yOffset : -yOffset));

			return bounds;
		}

		[Category("Templates")]
		[DefaultValue(null)]
		[TypeConverter(typeof(DataTemplateConverter))]
		public IComponent DataTemplate
		{
			get
			{
                // A template is returned only if it is sited in design mode. A template that is
                // unsited or not in design mode reads as null here, and so also counts as no old
                // template in the setter.
                IComponent componentValue = ReflectionHelper.GetProperty(Component, "DataTemplate") as IComponent;
                if (componentValue != null && componentValue.Site != null && componentValue.Site.DesignMode)
                {
                    return componentValue;
                }
				return null;
			}
			set
			{
				// The old template is captured before the new one is assigned. After the swap, its
				// Parent is set to this element's ParentElement rather than being left pointing at
				// the list.
				IComponent oldTemplate = DataTemplate;
				// The layout rules are applied to the incoming template before it is stored. A
				// null value, or a template without a UIElementDesigner, skips this step.
				ApplyTemplateLayout(value);
				ReflectionHelper.SetProperty(Component, "DataTemplate", value);
				if (oldTemplate != null)
				{
					ReflectionHelper.SetProperty(oldTemplate, "Parent", ParentElement);
				}
			}
		}
		
		[Category("Templates")]
		[DefaultValue(null)]
		[TypeConverter(typeof(DataTemplateConverter))]
		public IComponent AlternateDataTemplate
		{
			get
			{
                IComponent componentValue = ReflectionHelper.GetProperty(Component, "AlternateDataTemplate") as IComponent;
                if (componentValue != null && componentValue.Site != null && componentValue.Site.DesignMode)
                {
                    return componentValue;
                }
                return null;
			}
			set
			{
				IComponent oldTemplate = AlternateDataTemplate;
				ApplyTemplateLayout(value);
				ReflectionHelper.SetProperty(Component, "AlternateDataTemplate", value);
				if (oldTemplate != null)
				{
					ReflectionHelper.SetProperty(oldTemplate, "Parent", ParentElement);
				}
			}
		}
		
		[Category("Templates")]
		[DefaultValue(null)]
		[TypeConverter(typeof(DataTemplateConverter))]
		public IComponent SelectedDataTemplate
		{
			get
			{
                IComponent componentValue = ReflectionHelper.GetProperty(Component, "SelectedDataTemplate") as IComponent;
                if (componentValue != null && componentValue.Site != null && componentValue.Site.DesignMode)
                {
                    return componentValue;
                }
                return null;
			}
			set
			{
				IComponent oldTemplate = SelectedDataTemplate;
				ApplyTemplateLayout(value);
				ReflectionHelper.SetProperty(Component, "SelectedDataTemplate", value);
				if (oldTemplate != null)
				{
					ReflectionHelper.SetProperty(oldTemplate, "Parent", ParentElement);
				}
			}
		}
		
		[Category("Templates")]
		[DefaultValue(null)]
		[TypeConverter(typeof(DataTemplateConverter))]
		public IComponent HeaderTemplate
		{
			get
			{
                IComponent componentValue = ReflectionHelper.GetProperty(Component, "HeaderTemplate") as IComponent;
                if (componentValue != null && componentValue.Site != null && componentValue.Site.DesignMode)
                {
                    return componentValue;
                }
				return null;
			}
			set
			{
				IComponent oldTemplate = HeaderTemplate;
				ApplyTemplateLayout(value);
				ReflectionHelper.SetProperty(Component, "HeaderTemplate", value);
				if (oldTemplate != null)
				{
					ReflectionHelper.SetProperty(oldTemplate, "Parent", ParentElement);
				}
			}
		}
		
		[Category("Templates")]
		[DefaultValue(null)]
		[TypeConverter(typeof(DataTemplateConverter))]
		public IComponent FooterTemplate
		{
			get
			{
                IComponent componentValue = ReflectionHelper.GetProperty(Component, "FooterTemplate") as IComponent;
                if (componentValue != null && componentValue.Site != null && componentValue.Site.DesignMode)
                {
                    return componentValue;
                }
				return null;
			}
			set
			{
				IComponent oldTemplate = FooterTemplate;
				ApplyTemplateLayout(value);
				ReflectionHelper.SetProperty(Component, "FooterTemplate", value);
				if (oldTemplate != null)
				{
					ReflectionHelper.SetProperty(oldTemplate, "Parent", ParentElement);
				}
			}
		}

		#endregion

		/// <summary>
		/// The walk starts at the changed component's parent, so a change to the list itself does
		/// not match. If ElementContainer is null, the walk simply continues up the chain until the
		/// Parent lookup returns null.
		/// </summary>
		private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			IComponent component = e.Component as IComponent;
			while (component != null)
			{
				component = ReflectionHelper.GetProperty(component, "Parent") as IComponent;
				
				// component is our child
				if (component == Component && ElementContainer != null)
				{
					// refresh container
					ElementContainer.Invalidate(BoundsInContainer);
                    break;
                }
			}
		}

		#region Adornments

		/// <summary>
		/// Templates are drawn first, each through its own designer, with an empty rectangle
		/// argument. The base paint runs after them. Entries that have no UIElementDesigner are
		/// skipped.
		/// </summary>
		internal override void OnPaintElement(object sender, PaintEventArgs e, Rectangle rect)
		{
			// paint templates
			foreach (object obj in AssociatedTemplates)
			{
				IComponent comp = obj as IComponent;
				if (comp == null)
				{
					continue;
				}
				UIElementDesigner designer = DesignerHost.GetDesigner(comp) as UIElementDesigner;
				if (designer == null)
				{
					continue;
				}
				Utils.DrawElement(designer, e, Rectangle.Empty);
			}

			base.OnPaintElement (sender, e, rect);
		}

		/// <summary>
		/// Panel templates get no dashed outline. Bounds are shifted by the content rectangle's
		/// origin, and the width and height are reduced by one so the outline's right and bottom
		/// edges stay inside the template.
		/// </summary>
		protected internal override void OnPaintAdornments(PaintEventArgs pe)
		{
			Rectangle contRect = ContentRectangle;

			foreach (object obj in AssociatedTemplates)
			{
				IComponent comp = obj as IComponent;
				if (comp == null)
				{
					continue;
				}
				UIElementDesigner designer = DesignerHost.GetDesigner(comp) as UIElementDesigner;
				if (designer == null || designer is UIPanelDesigner)
				{
					continue;
				}

				Rectangle bounds = designer.Bounds;
				bounds.Offset(contRect.Location);
				bounds.Width --;
				bounds.Height --;
				pe.Graphics.DrawRectangle(BorderPen, bounds);
			}
			
			base.OnPaintAdornments (pe);
		}

		#endregion

		/// <summary>
		/// Every template recalculates its bounds before the base layout handling runs.
		/// </summary>
		protected override void OnLayoutChanged(object sender, EventArgs e)
		{
			foreach (object obj in AssociatedTemplates)
			{
				ReflectionHelper.InvokeMethod(obj, "RecalculateBounds", new Type[0], new object[0]);
			}

			base.OnLayoutChanged (sender, e);
		}

		/// <summary>
		/// After templates recalculate their layout for the new scroll position, the whole list is
		/// invalidated so the stacked templates are redrawn.
		/// </summary>
		protected override void OnScrollerChanged(EventArgs e)
		{
			foreach (object obj in AssociatedTemplates)
            {
				ReflectionHelper.InvokeMethod(obj, "RecalculateLayout", null);
			}

			Invalidate();

			base.OnScrollerChanged (e);
		}

		#endregion

		#region Properties

        /// <summary>
        /// Returns a new array made of the base's associated components followed by the current
        /// templates.
        /// </summary>
        public override System.Collections.ICollection AssociatedComponents
        {
            get
            {
                ArrayList list = new ArrayList(base.AssociatedComponents);
                list.AddRange(AssociatedTemplates);
                return list.ToArray();
            }
        }

		/// <summary>
		/// Builds a new list on each call, in the order data, alternate, selected, header, footer.
		/// That order is the stacking order that ConvertTemplateBounds relies on.
		/// </summary>
		protected virtual IList AssociatedTemplates
		{
			get 
			{
				System.Collections.ArrayList list = new ArrayList(3);

				AddTemplate(list, DataTemplate);
				AddTemplate(list, AlternateDataTemplate);
				AddTemplate(list, SelectedDataTemplate);
				AddTemplate(list, HeaderTemplate);
				AddTemplate(list, FooterTemplate);

				return list;
			}
		}

		/// <summary>
		/// The pen colour is chosen for contrast with the background. A background with brightness
		/// below 0.5 gets a lighter shade, and any other gets a darker one. The single cached
		/// dashed pen is recoloured on each read.
		/// </summary>
		protected virtual Pen BorderPen
		{
			get
			{
				Color color = (BackColor.GetBrightness() < 0.5 ? ControlPaint.Light(BackColor) : ControlPaint.Dark(BackColor));

				if (m_borderPen == null)
				{
					m_borderPen = new Pen(color);
					m_borderPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				}
				else
				{
					m_borderPen.Color = color;
				}

				return m_borderPen;
			}
		}

		#endregion

		#region Private

		private Pen m_borderPen;

		/// <summary>
		/// Skips null templates and templates whose designer is not a UIElementDesigner, so every
		/// list entry can be drawn and laid out by a UIElementDesigner.
		/// </summary>
		private void AddTemplate(System.Collections.ArrayList list, IComponent template)
		{
			if (template == null || !(DesignerHost.GetDesigner(template) is UIElementDesigner))
			{
				return;
			}

			list.Add(template);
		}

		private void ApplyTemplateLayout(IComponent template)
		{
			if (template == null) 
			{
				return;
			}

			UIElementDesigner designer = DesignerHost.GetDesigner(template) as UIElementDesigner;
			if (designer == null)
			{
				return;
			}

			UpdateTemplateLayout(designer);
		}
		#endregion 
	}
	#endregion
}
