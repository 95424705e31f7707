/*
 * Designs UI elements that are components rather than controls and live inside a container
 * control. Initialize validates a license, then hooks the component's ParentChanged,
 * LayoutChanged, Paint and DataBindings CollectionChanged events by reflection, and Dispose
 * unhooks them. InitializeNewComponent places a newly dropped element into a panel designer,
 * creating or reusing a panel control when no panel designer is found. PreFilterProperties swaps
 * several component properties for shadow properties on this designer, and PostFilterProperties
 * gives them theme default values. GetElementGlyph, GetGlyphs and SelectionRules turn
 * BoundsInContainer and layout settings into adorner glyphs and move or resize rules. Many
 * component members are reached by name through ReflectionHelper, so the component type must
 * expose them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.Reflection;
using Microsoft.Win32;
using Renvaren.UIElements.Design.Behavior;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Summary description for UIElementDesigner.
	/// </summary>
    [System.ComponentModel.LicenseProvider("Renvaren.License.RenvarenLicenseProvider, Renvaren.License, Version=1.0.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9")]
    public class UIElementDesigner : ComponentDesigner
    {
        /// <summary>
        /// Sentinel point with both coordinates at Int32.MinValue, offered to derived designers as
        /// a marker value.
        /// </summary>
        protected static readonly Point InvalidPoint = new Point(Int32.MinValue, Int32.MinValue);

	    /// <summary>
	    /// Direction argument for ConvertTemplateBounds: template-local coordinates to parent
	    /// coordinates, or back.
	    /// </summary>
	    public enum ConvertTemplateBoundsType {FromTemplateToParent, FromParentToTemplate};

	    /// <summary>
	    /// Service caches, each filled lazily by its matching property on first use and reused
	    /// afterwards.
	    /// </summary>
	    private IDesignerHost m_designerHost;
	    private IComponentChangeService m_componentChangeService;
	    private ISelectionService m_selectionService;
	    private IMenuCommandService m_menuService;
	    private BehaviorService m_behaviorService;
	    private IToolboxService m_toolboxService;
	    /// <summary>
	    /// Backing value for the shadow Visible property; it starts true, and the setter changes
	    /// only this field, not the component's own Visible.
	    /// </summary>
	    private bool m_visible = true;
	    private SelectorBehavior m_moveSelectorBehavior;
	    private ResizeBehavior m_resizeBehavior;
	    private AlignmentBehavior m_alignmentBehavior;
	    /// <summary>
	    /// Backing value for the design-only Locked property added in PreFilterProperties;
	    /// SelectionRules and GetGlyphs read it.
	    /// </summary>
	    private bool m_locked;
	    /// <summary>
	    /// Theme style built once by GetElementStyle and reused for every later
	    /// PostFilterProperties pass.
	    /// </summary>
	    private Renvaren.UIElements.Design.Theme.DesignStyle m_elementStyle;
	    /// <summary>
	    /// Paint handler created in Initialize with the event's own delegate type, kept so Dispose
	    /// can remove exactly that instance.
	    /// </summary>
	    private Delegate m_paintEventHandler;
        private object m_dataBindings;             // System.ComponentModel.Design.DataBindingCollection
        private EventInfo m_collectionChangedEvent;      // <DataBindingCollection>.CollectionChanged event loaded by reflection
	    /// <summary>
	    /// Maps a binding's PropertyName to the binding object; OnDataBindingsChanged keeps it
	    /// current and Dispose clears it.
	    /// </summary>
	    private Dictionary<string, object> m_dataBindingsDcitionary;
	    /// <summary>
	    /// Set when the parent changes while the host is still loading, so
	    /// OnDesignerHostLoadComplete can replay the refresh once loading ends.
	    /// </summary>
	    private bool m_onParentChanged;
	    /// <summary>
	    /// Original component descriptors captured in PreFilterProperties; the shadow alignment
	    /// properties read and write the real values through them.
	    /// </summary>
	    private PropertyDescriptor m_horizontalAlignmentDescriptor;
	    private PropertyDescriptor m_verticalAlignmentDescriptor;
	    /// <summary>
	    /// Result flag for DoOnMouseDragMove; it is reset before each call and set by the base
	    /// OnMouseDragMove.
	    /// </summary>
	    private bool m_mouseDragMoveCancel;
	    /// <summary>
	    /// Created lazily by ActionGlyphControl and used as the component whose smart-tag glyph
	    /// GetGlyphs asks for; Dispose disposes it.
	    /// </summary>
	    private Renvaren.UIElements.Design.Internals.Element m_actionGlyphControl;

	    public UIElementDesigner()
        {
	    }
	
	    /// <summary>
	    /// Reverses everything Initialize and InitializeNewComponent hooked up: host and component
	    /// events, the data bindings listener, and membership in the parent panel designer.
	    /// </summary>
	    protected override void Dispose(bool disposing)
        {
		    if (disposing)
            {
			    if (this.DesignerHost != null)
				    this.DesignerHost.LoadComplete -= OnDesignerHostLoadComplete;

			    EventInfo eventInfo;
			    // unregister event handlers
			    eventInfo = this.Component.GetType().GetEvent("ParentChanged");
			    if (eventInfo != null)
				    eventInfo.RemoveEventHandler(this.Component, new EventHandler(this.OnParentChanged));

			    eventInfo = this.Component.GetType().GetEvent("LayoutChanged");
			    if (eventInfo != null)
				    eventInfo.RemoveEventHandler(this.Component, new EventHandler(this.OnLayoutChanged));

			    eventInfo = this.Component.GetType().GetEvent("Paint");
			    // The Paint handler was built with Delegate.CreateDelegate for the event's own
			    // type, so only the stored instance can be passed back.
			    if ((eventInfo != null) && (m_paintEventHandler != null))
				    eventInfo.RemoveEventHandler(this.Component, m_paintEventHandler);

			    // remove Data bindings designer
			    if ((m_collectionChangedEvent != null) && (m_dataBindings != null))
				    m_collectionChangedEvent.RemoveEventHandler(m_dataBindings, new CollectionChangeEventHandler(this.OnDataBindingsChanged));
			    if (m_dataBindingsDcitionary != null)
				    m_dataBindingsDcitionary.Clear();

			    // remove element from the parent 
			    if (this.ParentElement != null)
                {
				    // Removing the element from its panel designer keeps the panel from holding a
				    // reference to a disposed component.
				    UIPanelDesigner parentDesigner = this.DesignerHost.GetDesigner(this.ParentElement) as UIPanelDesigner;
				    if (parentDesigner != null)
					    parentDesigner.RemoveElement(this.Component);
			    }

			    if (m_actionGlyphControl != null)
				    m_actionGlyphControl.Dispose();
		    }
		
		    // Dipose managed resources
		    m_actionGlyphControl = null;
		    m_paintEventHandler = null;
		    m_collectionChangedEvent = null;
		    m_dataBindings = null;
		    m_dataBindingsDcitionary = null;

		    base.Dispose(disposing);
	    }
	

	    /// <summary>
	    /// base.Initialize must run first because every later step reads this.Component.
	    /// </summary>
	    public override void Initialize(IComponent component)
        {
		    base.Initialize (component);

		    // check license
            License license = null;
            try
            {
                // LicenseManager.Validate throws LicenseException when no valid license is
                // granted; an ArgumentException is treated as an absent license and turned into a
                // LicenseException below.
                license = LicenseManager.Validate(typeof(UIElementDesigner), this.Component);
            }
            catch (ArgumentException)
            {
                license = null;
            }
            if (license == null)
                throw new LicenseException(this.Component.GetType(), this.Component, this.Component.GetType().Name + ": License provider not found. Please reinstall Renvaren MobileForms Toolkit.");
		
		    // register event handlers
		    if (this.DesignerHost != null)
			    this.DesignerHost.LoadComplete += OnDesignerHostLoadComplete;

		    // Events are looked up by name so the designer can serve any component type; types
		    // without an event simply skip that handler.
		    if (this.Component != null) 
            {
			    EventInfo eventInfo;
			    // register event handler
			    eventInfo = this.Component.GetType().GetEvent("ParentChanged");
			    if (eventInfo != null)
				    eventInfo.AddEventHandler(this.Component, new EventHandler(this.OnParentChanged));

			    eventInfo = this.Component.GetType().GetEvent("LayoutChanged");
			    if (eventInfo != null)
				    eventInfo.AddEventHandler(this.Component, new EventHandler(this.OnLayoutChanged));

			    eventInfo = this.Component.GetType().GetEvent("Paint");
			    if (eventInfo != null) 
                {
				    // The component's Paint event must use a delegate type whose signature matches
				    // OnPaintElement (sender, PaintEventArgs, Rectangle), otherwise CreateDelegate
				    // throws.
				    MethodInfo mi = this.GetType().GetMethod("OnPaintElement", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
				    m_paintEventHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, mi);
				    eventInfo.AddEventHandler(Component, m_paintEventHandler);
			    }

			    m_dataBindings = ReflectionHelper.GetProperty(this.Component, "DataBindings");
			    // The null check on m_collectionChangedEvent keeps the CollectionChanged handler
			    // from being attached twice.
			    if ((m_dataBindings != null) && (m_collectionChangedEvent == null))
                {
				    m_collectionChangedEvent = m_dataBindings.GetType().GetEvent("CollectionChanged");
				    if (m_collectionChangedEvent != null)
					    m_collectionChangedEvent.AddEventHandler(m_dataBindings, new CollectionChangeEventHandler(this.OnDataBindingsChanged));
			    }
		    }
	    }
	
	    /// <summary>
	    /// Names the new element after its site, then attaches it to a panel designer; with no
	    /// default values it fills in a default size instead.
	    /// </summary>
	    public override void InitializeNewComponent(IDictionary defaultValues)
        {
		    // set the default Text property.
		    ISite site = this.Component.Site;
		    if (site != null)
            {
			    PropertyDescriptor textProperty = TypeDescriptor.GetProperties(this.Component)["Text"];
			    // Text is set only when it is a writable, browsable string property, so elements
			    // without a usable Text are left alone.
			    if ((textProperty != null) && (textProperty.PropertyType == typeof(String)) && !textProperty.IsReadOnly && textProperty.IsBrowsable)
				    textProperty.SetValue(this.Component, site.Name);
		    }
		
		    if (defaultValues != null)
            {
				// add into parent
                IComponent designerParent = (defaultValues.Contains("Parent")) ? defaultValues["Parent"] as IComponent : null;
			    if (designerParent != null && this.DesignerHost != null)
                {
				    // A drop onto a panel control is redirected to that control's inner Panel,
				    // whose designer is the UIPanelDesigner that accepts elements.
				    Renvaren.UIElements.Controls.Design.UIElementPanelControlDesigner controlDesigner = this.DesignerHost.GetDesigner(designerParent) as Renvaren.UIElements.Controls.Design.UIElementPanelControlDesigner;
				    if (controlDesigner != null)
					    designerParent = controlDesigner.Panel;

				    UIPanelDesigner panelDesigner = this.DesignerHost.GetDesigner(designerParent) as UIPanelDesigner;
				    // When the drop target has no panel designer, the search starts again from the
				    // primary selection.
				    if (panelDesigner == null && this.SelectionService != null)
                    {
					    designerParent = this.SelectionService.PrimarySelection as IComponent;
					    if (designerParent != null)
                        {
						    // Walks up through element designers via ParentComponent until a
						    // UIPanelDesigner is found; it stops as soon as a component's designer
						    // is neither kind.
						    for (; panelDesigner == null; )
                            {
							    IDesigner d = this.DesignerHost.GetDesigner(designerParent);
							    panelDesigner = d as UIPanelDesigner;
							    if (panelDesigner != null)
								    break;

							    UIElementDesigner elementDesigner = d as UIElementDesigner;
							    if (elementDesigner == null)
								    break;
                                designerParent = elementDesigner.ParentComponent;
						    }
					    }
				    }

				    if (panelDesigner != null)
					    panelDesigner.AddElement(this.Component, defaultValues);
				    else // create panel and element
				    {
					    // Type.GetType with a name that has no assembly part searches only the
					    // calling assembly and mscorlib; a null result sends control to the
					    // warning branch.
					    Type panelControlType = Type.GetType("Renvaren.UIElements.Controls.UIElementPanelControl");
					    if (panelControlType != null)
                        {
						    IComponent panelControl = null;
						    // Reuses the first panel control already in the container, so repeated
						    // drops share one panel instead of each creating a new one.
						    foreach (IComponent component in this.DesignerHost.Container.Components)
                            {
							    controlDesigner = this.DesignerHost.GetDesigner(component) as Renvaren.UIElements.Controls.Design.UIElementPanelControlDesigner;
							    if (controlDesigner != null)
                                {
								    panelControl = controlDesigner.Control;
								    break;
							    }
						    }

						    // CreateComponent adds the new panel to the container and creates its
						    // designer, which the following lines rely on.
						    if (panelControl == null)
							    panelControl = this.DesignerHost.CreateComponent(panelControlType);

						    if (panelControl != null)
                        {
							    if (panelControl is Control)
                                {
								    // set the docking property of the panel
								    ((Control)panelControl).Dock = DockStyle.Fill;
							    }

							    controlDesigner = this.DesignerHost.GetDesigner(panelControl) as Renvaren.UIElements.Controls.Design.UIElementPanelControlDesigner;
							    if (controlDesigner != null)
								    controlDesigner.InitializeNewComponent(defaultValues);

							    // The element is added to the panel control's inner Panel with a
							    // new dictionary that names that panel as Parent.
							    panelDesigner = this.DesignerHost.GetDesigner(controlDesigner.Panel) as UIPanelDesigner;
							    if (panelDesigner != null)
                            {
								    Hashtable hash = new Hashtable();
								    hash["Parent"] = panelDesigner.Component;

								    // set the correct location of the element								
								    if (defaultValues.Contains("Location"))
                                    {
									    Point point = (Point)defaultValues["Location"];
									    if (panelControl is Control)
                                        {
										    // The drop Location is treated as screen coordinates
										    // and converted into the panel's client space; for
										    // example, a panel client origin at screen (300,200)
										    // and a drop at (350,260) give (50,60).
										    point = ((Control)panelControl).PointToClient(point);
										    hash["Location"] = point;
									    }
								    }
								    if (defaultValues.Contains("Size"))
                                        hash["Size"] = defaultValues["Size"];

								    panelDesigner.AddElement(this.Component, hash);
							    }
						    }
					    }
                        else
                        {
                            // Let the user know that element has to be placed on UIElementPanelControl. 
                            object showWarnings = Utils.GetRegistrySetting("UIElements", "ShowDesignWarning", 1);
                            if (!(showWarnings is int) || (int)showWarnings > 0)
                            {
                                DialogResult result = DialogResult.None;
							    string caption = "Renvaren UIElements";
							    const string message = "Renvaren UIElement must be placed on UIElementPanelControl to get any visual effect.\r\n\r\n" +
								    "Click OK to continue to show this warning or CANCEL to don\'t show this warining again.";

							    // IUIService is preferred so the message is parented to the
							    // designer host's window; MessageBox is the fallback when the host
							    // offers no such service.
							    IUIService UIService = this.DesignerHost.GetService(typeof(IUIService)) as IUIService;
							    if (UIService != null)
								    result = UIService.ShowMessage(message, caption, MessageBoxButtons.OKCancel);
							    else
								    result = MessageBox.Show(message, caption, MessageBoxButtons.OKCancel);

							    // Cancel writes 0 as a DWORD, which turns the warning off for
							    // later drops.
							    if (result == DialogResult.Cancel)
								    Utils.SetRegistrySetting("UIElements", "ShowDesignWarning", 0, RegistryValueKind.DWord);
						    }
					    }
				    }
			    }
		    }
            else // calc default size
            {
                PropertyDescriptor property;
			    // Applies only when Size is a writable Size property whose current value is empty.
			    property = TypeDescriptor.GetProperties(this.Component)["Size"];
			    if ((property != null) && (property.PropertyType == typeof(Size)) && !property.IsReadOnly)
                {
				    Size size = (Size)property.GetValue(this.Component);
				    if (size.IsEmpty)
                    {
					    // DefaultSize is read through reflection as a non-public instance
					    // property, and its value is used only when both dimensions are positive.
					    PropertyInfo pi = this.Component.GetType().GetProperty("DefaultSize", BindingFlags.NonPublic | BindingFlags.Instance);
					    if (pi != null)
                        {
						    size = (Size)pi.GetValue(this.Component, null);
						    if ((size.Width > 0) && (size.Height > 0))
							    property.SetValue(this.Component, size);
					    }
				    }
			    }
		    }
		    // Base initialization runs last, after the element has been parented and sized.
		    base.InitializeNewComponent(defaultValues);
	    }
	
	
	    /// <summary>
	    /// Elements that sit inside another element are hidden from the component tray and marked
	    /// not design-time visible, so only top-level elements appear there.
	    /// </summary>
	    protected override void PreFilterAttributes(IDictionary attributes)
        {
		    base.PreFilterAttributes(attributes);
		    if (this.ParentElement != null)
            {
			    ComponentTray componentTray = GetService(typeof(ComponentTray)) as ComponentTray;
			    if (componentTray != null)
				    componentTray.SetTrayLocation(this.Component, Point.Empty);
			
			    attributes[typeof(DesignTimeVisibleAttribute)] = new DesignTimeVisibleAttribute(false);
		    }
	    }
	
	    /// <summary>
	    /// Shadow HorizontalAlignment; when the parent is an element designer, it rewrites margin
	    /// and width so the element keeps its current horizontal placement under the new alignment.
	    /// </summary>
	    protected virtual HAlignment HorizontalAlignment
        {
		    get { return (HAlignment)m_horizontalAlignmentDescriptor.GetValue(this.Component); }
		    set 
            { 
			    UIElementDesigner elementDesigner = this.DesignerHost.GetDesigner(this.ParentComponent) as UIElementDesigner;
			    if (elementDesigner != null)
                {
				    ElementLayout layout = this.ComponentLayout;
				    Thickness margin = layout.Margin;
				    Size size = layout.Size;
				    int contentSize = elementDesigner.ContentSize.Width;
                    // The switch uses the old alignment to fill in the margin the new alignment
                    // will need; for example, Left with content width 200, Margin.Left 20 and
                    // width 50 sets Margin.Right to 200-(20+50)=130.
                    switch (layout.HorizontalAlignment)
                    {
                        case HAlignment.Left: margin.Right = contentSize - (margin.Left + size.Width); break;
                        case HAlignment.Right: margin.Left = contentSize - (size.Width + margin.Right); break;
                        // With content 200, margins 20 and 30 and width 50, offset is
                        // (200-50-50)/2=50, so Margin.Left becomes 70 and Margin.Right becomes
                        // 200-(70+50)=80.
                        case HAlignment.Center:
                            int offset = (contentSize - margin.Horizontal - size.Width) / 2;
                            margin.Left += offset;
                            margin.Right = contentSize - (margin.Left + size.Width);
                            break;
                        // Stretch keeps the margins and sets the width to the space between them;
                        // 200-(20+30) gives 150.
                        case HAlignment.Stretch: size.Width = contentSize - margin.Horizontal; break;
                    }
				    // The recomputed layout is written before the alignment value, so the
				    // component never holds the new alignment with the old margins.
				    this.ComponentLayout = new ElementLayout(value, layout.VerticalAlignment, margin, size);
			    }
			    m_horizontalAlignmentDescriptor.SetValue(this.Component, (int)value); 
		    }
	    }
	
	
	    /// <summary>
	    /// Vertical twin of HorizontalAlignment, using content height with the Top, Bottom, Center
	    /// and Stretch cases.
	    /// </summary>
	    protected virtual VAlignment VerticalAlignment
        {
		    get { return (VAlignment)m_verticalAlignmentDescriptor.GetValue(this.Component); }
		    set 
            { 
			    UIElementDesigner elementDesigner = this.DesignerHost.GetDesigner(this.ParentComponent) as UIElementDesigner;
			    if (elementDesigner != null)
                {
				    ElementLayout layout = this.ComponentLayout;
				    Thickness margin = layout.Margin;
				    Size size = layout.Size;
				    int contentSize = elementDesigner.ContentSize.Height;
                    // With content height 100, Margin.Top 10 and height 30, the old Top case sets
                    // Margin.Bottom to 100-(10+30)=60.
                    switch (layout.VerticalAlignment)
                    {
                        case VAlignment.Top: margin.Bottom = contentSize - (margin.Top + size.Height); break;
                        case VAlignment.Bottom: margin.Top = contentSize - (size.Height + margin.Bottom); break;
                        case VAlignment.Center:
                            int offset = (contentSize - margin.Vertical - size.Height) / 2;
                            margin.Top += offset;
                            margin.Bottom = contentSize - (margin.Top + size.Height);
                            break;
                        case VAlignment.Stretch: size.Height = contentSize - margin.Vertical; break;
                    }
				    this.ComponentLayout = new ElementLayout(layout.HorizontalAlignment, value, margin, size);
			    }
			    m_verticalAlignmentDescriptor.SetValue(this.Component, (int)value); 
		    }
	    }
	
	    /// <summary>
	    /// Copies the original descriptor's attributes so the shadow property keeps its category,
	    /// description, browsability and other metadata.
	    /// </summary>
	    private Attribute[] CreateAttributes(PropertyDescriptor pd)
        {
		    Attribute[] attributes = new Attribute[pd.Attributes.Count];
		    pd.Attributes.CopyTo(attributes, 0);
		    return attributes;
	    }

	    /// <summary>
	    /// Replaces selected component properties with descriptors on this designer, so the
	    /// property grid and serializer go through the designer's shadow members.
	    /// </summary>
	    protected override void PreFilterProperties(IDictionary properties)
        {
		    base.PreFilterProperties(properties);

		    // Overload the Visible property
		    properties["Visible"] = TypeDescriptor.CreateProperty(typeof(UIElementDesigner), (PropertyDescriptor)properties["Visible"]);
		    // Add Locked property
		    properties["Locked"] = TypeDescriptor.CreateProperty(typeof(UIElementDesigner), "Locked", typeof(bool),
			    new Attribute[]{
							    new DefaultValueAttribute(false),
							    BrowsableAttribute.Yes,
							    CategoryAttribute.Design,
							    DesignOnlyAttribute.Yes,
							    new DescriptionAttribute("The Locked property determines if we can move or resize the element.")});

		    // Overload the Naame property to mark the field as /SerializationVisibility.Visible/ to be written in the code
		    properties["Name"] = TypeDescriptor.CreateProperty(typeof(UIElementDesigner), (PropertyDescriptor)properties["Name"],
                new Attribute[]{new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)});

            // Find the Horizontal alignment PropertyDescriptor
		    m_horizontalAlignmentDescriptor = properties["HorizontalAlignment"] as PropertyDescriptor;
		    // The alignment shadows are created only when the component exposes the property;
		    // otherwise the descriptor field stays null.
		    if (m_horizontalAlignmentDescriptor != null)
                properties["HorizontalAlignment"] = TypeDescriptor.CreateProperty(typeof(UIElementDesigner), "HorizontalAlignment", typeof(HAlignment), CreateAttributes(m_horizontalAlignmentDescriptor));

		    // Find the Vertical alignment PropertyDescriptor
		    m_verticalAlignmentDescriptor = properties["VerticalAlignment"] as PropertyDescriptor;
		    if (m_verticalAlignmentDescriptor != null)
                properties["VerticalAlignment"] = TypeDescriptor.CreateProperty(typeof(UIElementDesigner), "VerticalAlignment", typeof(VAlignment), CreateAttributes(m_verticalAlignmentDescriptor));

		    // Find the Layout PropertyDescriptor
		    PropertyDescriptor oldDescr = properties["Layout"] as PropertyDescriptor;
		    // The Layout descriptor is wrapped only to force Visible serialization, so layout
		    // values are written into the generated code.
		    if (oldDescr != null)
			    properties["Layout"] = TypeDescriptor.CreateProperty(oldDescr.ComponentType, oldDescr, new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible));

		    // process templates
		    UIElementDesigner parent = null;
		    // Template elements let their tree parent designer edit the property set as well.
		    if (this.IsTemplate)
            {
			    if ((parent = ((ITreeDesigner)this).Parent as UIElementDesigner) != null)
				    parent.PreFilterTemplateProperties(this, properties);
		    }
	    }
	
	    /// <summary>
	    /// Skipped for components in a nested site; for the rest, any property the theme style has
	    /// a value for gets that value as its DefaultValue.
	    /// </summary>
	    protected override void PostFilterProperties(IDictionary properties)
        {
		    if (!Utils.IsNestedSite(this.Component))
            {
			    // apply theme styles
			    object[] list = new object[properties.Count];
			    // The keys are copied to an array first because entries are replaced while
			    // iterating, which would break enumeration of the live Keys collection.
			    properties.Keys.CopyTo(list, 0);
                Theme.DesignStyle style = this.GetElementStyle(this.Component, properties);
			    for (int i=0; i < list.Length; i++) 
                {
				    PropertyDescriptor pd = properties[list[i]] as PropertyDescriptor;
				    string themeKey = Convert.ToString(list[i]);
				    if (pd != null)
                    {
					    object themeValue = style[themeKey];
					    if (themeValue != null)
                        {
						    // With the theme value as DefaultValue, a property equal to the theme
						    // value counts as default and is not serialized.
						    DefaultValueAttribute dva = new DefaultValueAttribute(themeValue);
						    properties[list[i]] = new Theme.StyledPropertyDescriptor(pd, this.DesignerHost, new Attribute[]{dva});
					    }
				    }
			    }

			    // Further filtering runs after theme defaults are applied, and base filtering runs
			    // last.
			    FilterElement.ApplyFilterProperties(this.Component.Site, this.Component, properties);
		    }

		    base.PostFilterProperties(properties);
	    }

	    /// <summary>
	    /// Adds child to the nested container service under the given name; returns false only when
	    /// no such service exists, and true if the child was already present or has now been added.
	    /// </summary>
	    protected bool EnableDesignMode(IComponent child, string name)
        {
            if (child == null)
                throw new ArgumentNullException("child");
            if (name == null)
                throw new ArgumentNullException("name");
            
            System.ComponentModel.INestedContainer extContainer = this.GetService(typeof(INestedContainer)) as INestedContainer;
            if (extContainer == null)
                return false;

            // Membership is checked with Equals to avoid adding the same child twice.
            for (int i = 0; i < extContainer.Components.Count; i++)
            {
                if (extContainer.Components[i].Equals(child))
				    return true;
            }
            extContainer.Add(child, name);
		    return true;
	    }

	    /// <summary>
	    /// Starts from the move cursor, lets the toolbox override it, and otherwise shows the
	    /// default cursor for locked or non-moveable elements.
	    /// </summary>
	    protected virtual void OnSetCursor()
        {
            Cursor.Current = Cursors.SizeAll;

            if (this.ToolboxService == null || this.ToolboxService.SetCursor() == false)
            {
                if (this.Locked || (this.SelectionRules & SelectionRules.Moveable) == 0)
                    Cursor.Current = Cursors.Default;
                else
                    Cursor.Current = Cursors.SizeAll;
            }
	    }

	    /// <summary>
	    /// Base hit test reports no hit; derived designers override it for their own regions.
	    /// </summary>
	    protected internal virtual bool GetHitTest(Point point)
        {
		    return false;
	    }

	    /// <summary>
	    /// Builds the body glyph that receives mouse input for the element, using the cursor
	    /// OnSetCursor just chose.
	    /// </summary>
	    public virtual ElementBodyGlyph GetElementGlyph(GlyphSelectionType selectionType)
        {
		    this.OnSetCursor();
		    Cursor cursor = Cursor.Current;

		    Rectangle rc = this.BehaviorService.ControlRectInAdornerWindow(ElementContainer);
		    Rectangle bounds = this.BoundsInContainer;

		    // Unselected elements are clipped to the parent's bounds and to the container's client
		    // area, both in container coordinates before the adorner offset is added.
		    if (selectionType == GlyphSelectionType.NotSelected)
            {
			    // Cut unselected elements into parent rectangle
			    if (this.ParentElement != null)
                {
				    UIElementDesigner parentDesigner = this.DesignerHost.GetDesigner(this.ParentElement) as UIElementDesigner;
				    if (parentDesigner != null)
					    bounds.Intersect(parentDesigner.BoundsInContainer);

				    bounds.Intersect(this.ElementContainer.ClientRectangle);			
			    }
		    }

		    // Offsetting by the container's position in the adorner window moves bounds from
		    // container coordinates into adorner coordinates.
		    bounds.Offset(rc.Location);

            ElementBodyGlyph hitTestGlyph = null;
            // The condition reduces to: has a parent element or is not in a nested site; only a
            // parentless element in a nested site gets the transparent behavior below.
            if (this.ParentElement != null || (this.ParentElement == null && !Utils.IsNestedSite(this.Component)))
                hitTestGlyph = new ElementBodyGlyph(bounds, cursor, this.Component, SelectorBehavior);	    

		    if (hitTestGlyph == null)
            {
			    TransparentBehavior movableBehavior = new TransparentBehavior(this);
			    hitTestGlyph = new ElementBodyGlyph(bounds, cursor, this.Component, movableBehavior);
		    }

		    return hitTestGlyph;
	    }

	    /// <summary>
	    /// Returns the selection glyphs; unselected elements get none, locked or read-only
	    /// inherited ones get only lock glyphs, and the rest get grab, alignment, border and
	    /// smart-tag glyphs.
	    /// </summary>
	    public virtual GlyphCollection GetGlyphs(GlyphSelectionType selectionType)
        {
		    GlyphCollection glyphs = new GlyphCollection();

		    if (selectionType == GlyphSelectionType.NotSelected)
			    return glyphs;
		    
		    bool isRootDesigner = (this.DesignerHost.RootComponent == this.Component);
		    bool primarySelection = (selectionType == GlyphSelectionType.SelectedPrimary);
		    SelectionRules selectionRules = this.SelectionRules;

		    // rootRect is the area the alignment glyphs measure against: the container's client
		    // area, or the parent element's bounds when there is one.
		    Rectangle rootRect = this.ElementContainer.ClientRectangle;
		    if (this.ParentElement != null)
            {
                UIElementDesigner parentDesigner = this.DesignerHost.GetDesigner(this.ParentElement) as UIElementDesigner;
			    if (parentDesigner != null)
				    rootRect = parentDesigner.BoundsInContainer;
            }

		    Rectangle adornerWindowRectangle = this.BehaviorService.ControlRectInAdornerWindow(this.ElementContainer);
		    Rectangle bounds = this.BoundsInContainer;
		    bounds.Offset(adornerWindowRectangle.Location);
		    rootRect.Offset(adornerWindowRectangle.Location);

		    // Locked and read-only inherited elements return early, so they never get grab or
		    // alignment handles.
		    if (this.Locked || this.InheritanceAttribute == InheritanceAttribute.InheritedReadOnly)
            {
			    glyphs.Add(new LockedHandleGlyph(bounds, primarySelection));
			    glyphs.Add(new LockedBorderGlyph(bounds, Behavior.SelectionBorderGlyphType.Top));
			    glyphs.Add(new LockedBorderGlyph(bounds, Behavior.SelectionBorderGlyphType.Bottom));
			    glyphs.Add(new LockedBorderGlyph(bounds, Behavior.SelectionBorderGlyphType.Left));
			    glyphs.Add(new LockedBorderGlyph(bounds, Behavior.SelectionBorderGlyphType.Right));
			    return glyphs;
		    }

		    // Grab handles
		    bool top = (selectionRules & SelectionRules.TopSizeable) != 0;
		    bool bottom = (selectionRules & SelectionRules.BottomSizeable) != 0;
		    bool left = (selectionRules & SelectionRules.LeftSizeable) != 0;
		    bool right = (selectionRules & SelectionRules.RightSizeable) != 0;

		    // If top or bottom sizing is allowed, corner handles are added on whichever sides also
		    // size horizontally, or center handles if none do; a fully sizeable element gets the
		    // four corners and no middle handles.
		    if (top || bottom)
            {
			    // horizontal sizing
			    if (top)
                {
				    if (left || right)
                    {
					    if (left)
						    glyphs.Add(new GrabHandleGlyph(bounds, GrabHandlePosition.TopLeft, this.ResizeBehavior, primarySelection));
					    if (right)
						    glyphs.Add(new GrabHandleGlyph(bounds, GrabHandlePosition.TopRight, this.ResizeBehavior, primarySelection));
				    }
				    else
					    glyphs.Add(new GrabHandleGlyph(bounds, GrabHandlePosition.TopCenter, this.ResizeBehavior, primarySelection));
			    }

			    if (bottom)
                {
				    if (left || right)
                    {
					    if (left)
						    glyphs.Add(new GrabHandleGlyph(bounds, GrabHandlePosition.BottomLeft, this.ResizeBehavior, primarySelection));
					    if (right)
						    glyphs.Add(new GrabHandleGlyph(bounds, GrabHandlePosition.BottomRight, this.ResizeBehavior, primarySelection));
				    }
				    else
					    glyphs.Add(new GrabHandleGlyph(bounds, GrabHandlePosition.BottomCenter, this.ResizeBehavior, primarySelection));
			    }
		    }
            else // vertical sizing
            {
			    if (left)
				    glyphs.Add(new GrabHandleGlyph(bounds, GrabHandlePosition.MiddleLeft, this.ResizeBehavior, primarySelection));
			    if (right)
				    glyphs.Add(new GrabHandleGlyph(bounds, GrabHandlePosition.MiddleRight, this.ResizeBehavior, primarySelection));
		    }
		
		    // The root component gets no alignment handles, and each axis gets them only when its
		    // alignment property is browsable.
		    if (!isRootDesigner)
            {
			    PropertyDescriptor p = TypeDescriptor.GetProperties(this.Component)["VerticalAlignment"];
			    if (p != null && p.Attributes.Contains(BrowsableAttribute.Yes))
                {
				    glyphs.Add(new AlignmentHandleGlyph(bounds, rootRect, this.ComponentLayout, GrabHandlePosition.TopCenter, this.AlignmentBehavior, primarySelection));
				    glyphs.Add(new AlignmentHandleGlyph(bounds, rootRect, this.ComponentLayout, GrabHandlePosition.BottomCenter, this.AlignmentBehavior, primarySelection));
			    }

			    p = TypeDescriptor.GetProperties(this.Component)["HorizontalAlignment"];
			    if (p != null && p.Attributes.Contains(BrowsableAttribute.Yes))
                {
				    glyphs.Add(new AlignmentHandleGlyph(bounds, rootRect, this.ComponentLayout, GrabHandlePosition.MiddleLeft, this.AlignmentBehavior, primarySelection));
				    glyphs.Add(new AlignmentHandleGlyph(bounds, rootRect, this.ComponentLayout, GrabHandlePosition.MiddleRight, this.AlignmentBehavior, primarySelection));
			    }
		    }

            // Border glyphs are always added and share ResizeBehavior, so dragging an edge resizes
            // the same way a grab handle does.
            glyphs.Add(new SelectionBorderGlyph(bounds, selectionRules, Behavior.SelectionBorderGlyphType.Top, this.ResizeBehavior));
            glyphs.Add(new SelectionBorderGlyph(bounds, selectionRules, Behavior.SelectionBorderGlyphType.Bottom, this.ResizeBehavior));
            glyphs.Add(new SelectionBorderGlyph(bounds, selectionRules, Behavior.SelectionBorderGlyphType.Left, this.ResizeBehavior));
            glyphs.Add(new SelectionBorderGlyph(bounds, selectionRules, Behavior.SelectionBorderGlyphType.Right, this.ResizeBehavior));

		    #region Design smart tags
		    // The designer action UI is read from BehaviorService by reflection; if it cannot be
		    // obtained, no smart-tag glyph is added.
		    object designerActionUI = ReflectionHelper.GetProperty(BehaviorService, "DesignerActionUI");
		    if (designerActionUI != null)
            {
                Renvaren.UIElements.Design.Internals.Element actionGlyphControl = this.ActionGlyphControl;
			    if (actionGlyphControl != null)
                {
				    actionGlyphControl.UpdateLayout();
				    
				    // get the action glyph
				    Glyph actionGlyph = ReflectionHelper.InvokeMethod(designerActionUI, "GetDesignerActionGlyph", 
					    new Type[] { typeof(IComponent) }, new object[] { actionGlyphControl }) as Glyph;

				    // Inserting at index 0 puts the smart-tag glyph ahead of the grab handles and
				    // borders in the collection.
				    if (actionGlyph != null)
					    glyphs.Insert(0, actionGlyph);
			    }
		    }
		    #endregion Design smart tags

		    return glyphs;
	    }
	
        /// <summary>
        /// Shows an exception through IUIService when the host offers it, otherwise in a message
        /// box over the element's container.
        /// </summary>
        protected void DisplayError(Exception e)
        {
            IUIService uiService = (IUIService)this.GetService(typeof(IUIService));
            if (uiService != null)
            {
                uiService.ShowError(e);
                return;
            }

            string msg = e.Message;
            // An empty message falls back to the exception's full ToString so the box never shows
            // blank text.
            if (String.IsNullOrEmpty(msg))
                msg = e.ToString();

            MessageBox.Show(this.ElementContainer, msg, null, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }
	
	    /// <summary>
	    /// Paint handler hooked in Initialize; it clips to the element's container bounds,
	    /// intersected with the parent element's bounds, and moves the origin to the element's
	    /// corner before calling OnPaintAdornments.
	    /// </summary>
	    internal virtual void OnPaintElement(object sender, PaintEventArgs e, Rectangle rect)
        {
		    Rectangle bounds = (Rectangle)ReflectionHelper.InvokeMethod(this.Component, "ElementToContainer", new Type[0], new object[0]);
            // Resetting first drops any incoming transform, so the bounds from ElementToContainer
            // act as absolute container coordinates.
            e.Graphics.ResetTransform();
            using (Region oldClip = e.Graphics.Clip) 
            {
                using (Region clip = new Region(bounds)) 
                {
                    Component parentElement = this.ParentElement;
                    if (parentElement != null) 
                    {
                        Rectangle parentRect = (Rectangle)ReflectionHelper.InvokeMethod(parentElement, "ElementToContainer", new Type[0], new object[0]);
                        clip.Intersect(parentRect);
                    }
                    e.Graphics.Clip = clip;
                    // After this translation, for an element at (40,30), adornments drawn at (0,0)
                    // land at (40,30) in the container.
                    e.Graphics.TranslateTransform(bounds.X, bounds.Y);
                    this.OnPaintAdornments(e);
                    e.Graphics.ResetTransform();
                }
                // The original clip is restored after painting so later Paint handlers draw
                // without this element's clip.
                e.Graphics.Clip = oldClip;
            }
	    }

        /// <summary>
        /// Empty hook for derived designers; it paints in element-local coordinates under the clip
        /// set by OnPaintElement.
        /// </summary>
        protected internal virtual void OnPaintAdornments(PaintEventArgs pe)
	    {
	    }
	
	    /// <summary>
	    /// Repaints the adorner window over the element's bounds; it does nothing while the
	    /// container or behavior service is unavailable.
	    /// </summary>
	    public void Invalidate()
        {
		    if ((this.ElementContainer != null) && (this.BehaviorService != null))
            {
			    Rectangle rc = this.BehaviorService.ControlRectInAdornerWindow(ElementContainer);
			    Rectangle bounds = this.BoundsInContainer;
			    bounds.Offset(rc.Location);
			    this.BehaviorService.Invalidate(bounds);
		    }
	    }
	
	    /// <summary>
	    /// A parent change can alter filtered attributes and properties, so the type descriptor
	    /// cache is refreshed; while the host is loading, the refresh is deferred to load
	    /// completion.
	    /// </summary>
	    private void OnParentChanged(object sender, EventArgs e)
        {
		    if ((this.DesignerHost == null) || (!this.DesignerHost.Loading))
            {
			    // IsDisposed is read by reflection and cast to bool, so the component must expose
			    // it; the refresh is skipped for disposed components.
			    if (!(bool)ReflectionHelper.GetProperty(this.Component, "IsDisposed"))
                {
				    TypeDescriptor.Refresh(this.Component);
                    // Querying the properties straight after Refresh rebuilds the descriptor
                    // cache, running the PreFilter and PostFilter passes again.
                    TypeDescriptor.GetProperties(this.Component);
			    }
		    }
            else
                m_onParentChanged = true;
	    }

	    /// <summary>
	    /// Replays at most one deferred parent-change refresh and then clears the flag.
	    /// </summary>
	    private void OnDesignerHostLoadComplete(object sender, EventArgs e)
        {
		    if (m_onParentChanged)
			    this.OnParentChanged(this.Component, EventArgs.Empty);

		    m_onParentChanged = false;
	    }

        /// <summary>
        /// Only layout changes of this designer's own template component are forwarded to the tree
        /// parent's UpdateTemplateLayout.
        /// </summary>
        protected virtual void OnLayoutChanged(object sender, EventArgs e)
        {
            UIElementDesigner elementDesigner = null;
            if (sender == this.Component && this.IsTemplate)
            {
                if ((elementDesigner = ((ITreeDesigner)this).Parent as UIElementDesigner) != null)
                    elementDesigner.UpdateTemplateLayout(this);
            }
        }
	    #region properties (protected)
	
	
	    /// <summary>
	    /// Cached lazily; while the service is unavailable the field stays null and each access
	    /// asks again.
	    /// </summary>
	    protected IDesignerHost DesignerHost
        {
		    get 
		    {
			    if (m_designerHost == null)
				    m_designerHost = (IDesignerHost)this.GetService(typeof(IDesignerHost));

			    return m_designerHost;
		    }
	    }
	
	
	    /// <summary>
	    /// Fetched from the designer host rather than from this designer's own site.
	    /// </summary>
	    protected IComponentChangeService ComponentChangeService
        {
		    get 
            {
			    if (m_componentChangeService == null)
				    m_componentChangeService = this.DesignerHost.GetService(typeof(IComponentChangeService)) as IComponentChangeService;

			    return m_componentChangeService;
		    }
	    }

	
	    protected ISelectionService SelectionService
        {
		    get 
            {
			    if (m_selectionService == null)
				    m_selectionService = this.GetService(typeof(ISelectionService)) as ISelectionService;

			    return m_selectionService;
		    }
	    }
	
	
	    protected BehaviorService BehaviorService
        {
		    get 
            {
			    if (m_behaviorService == null)
				    m_behaviorService = (BehaviorService)this.GetService(typeof(BehaviorService));

			    return m_behaviorService;
		    }
	    }


	    protected IMenuCommandService MenuService
        {
		    get 
            {
			    if (m_menuService == null)
				    m_menuService = this.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
			    return m_menuService;
		    }
	    }


	    protected IToolboxService ToolboxService
        {
		    get	
            {
			    if (m_toolboxService == null)
				    m_toolboxService = (IToolboxService)this.GetService(typeof(IToolboxService));

			    return m_toolboxService;
		    }
	    }

    
	    /// <summary>
	    /// One selector behavior per designer, created on demand and shared by every body glyph
	    /// built afterwards.
	    /// </summary>
	    protected Renvaren.UIElements.Design.Behavior.SelectorBehavior SelectorBehavior
        {
		    get
            {
			    if (m_moveSelectorBehavior == null)
				    m_moveSelectorBehavior = new Renvaren.UIElements.Design.Behavior.SelectorBehavior(this.Component, this.Component.Site);
			    
			    return m_moveSelectorBehavior;
		    }
	    }


	    /// <summary>
	    /// One resize behavior per designer, shared by all grab handles and border glyphs from
	    /// GetGlyphs.
	    /// </summary>
	    protected ResizeBehavior ResizeBehavior
        {
		    get
            {
			    if (m_resizeBehavior == null)
				    m_resizeBehavior = new ResizeBehavior(this.Component.Site);
			    
			    return m_resizeBehavior;
		    }
	    }


	    /// <summary>
	    /// One alignment behavior per designer, shared by all alignment handle glyphs.
	    /// </summary>
	    protected AlignmentBehavior AlignmentBehavior
        {
		    get
            {
			    if (m_alignmentBehavior == null)
				    m_alignmentBehavior = new AlignmentBehavior(this.Component.Site);
			    
			    return m_alignmentBehavior;
		    }
	    }


	    /// <summary>
	    /// Shadow target for the Locked property added in PreFilterProperties; SelectionRules reads
	    /// it back through TypeDescriptor.
	    /// </summary>
	    protected bool Locked
        {
		    get { return m_locked; }
		    set
                {
			    if (m_locked != value)
                {
				    m_locked = value;
                }
            }
        }

	    protected bool Visible
        {
		    get { return m_visible; }
		    set
            {
			    if (m_visible != value)
                {
				    m_visible = value;
			    }
		    }
	    }

        /// <summary>
        /// Shadow for the component's site name; writes are ignored while the host is loading, and
        /// reads require the component to be sited.
        /// </summary>
        protected string Name
        {
             get { return this.Component.Site.Name; }
             set
             {
                 if (this.DesignerHost == null || (this.DesignerHost != null && this.DesignerHost.Loading == false))
                 {
                     this.Component.Site.Name = value;
                 }
             }
        }

        #endregion

        #region properties (public)
        /// <summary>
        /// Works out the move and resize rules in priority order: Locked, then a read-only Layout,
        /// then LayoutBehavior, centering and property browsability.
        /// </summary>
        public virtual SelectionRules SelectionRules
        {
            get
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(Component);

                // check if Locked
                PropertyDescriptor property = properties["Locked"];
                if (property != null)
                {
                    object lockedProperty = property.GetValue(Component);
                    // A locked element can be selected but neither moved nor resized.
                    if (lockedProperty is bool && (bool)lockedProperty == true)
                        return SelectionRules.Visible | SelectionRules.Locked;
                }

                // check if layout is readonly
                property = properties["Layout"];
                // A read-only Layout allows selection only, overriding any LayoutBehavior value.
                if (property != null && property.IsReadOnly == true)
                    return SelectionRules.Visible;

                // look for behavior rules
                LayoutBehaviorRules lbr = LayoutBehaviorRules.MoveableAndSizeable;
                property = properties["LayoutBehavior"];
                if (property != null)
                    lbr = (LayoutBehaviorRules)property.GetValue(Component);

                // center at parent behavior
                ElementLayout layout = ComponentLayout;
                // An element centered on both axes loses both move flags, because its position
                // comes from centering rather than from dragging.
                if (layout.HorizontalAlignment == HAlignment.Center && layout.VerticalAlignment == VAlignment.Center)
                    lbr &= ~(LayoutBehaviorRules.HorizontalMoveable | LayoutBehaviorRules.VerticalMoveable);

                // translate into design time rules
                SelectionRules sr = SelectionRules.Visible;
                if ((lbr & LayoutBehaviorRules.HorizontalMoveable) == LayoutBehaviorRules.HorizontalMoveable ||
                    (lbr & LayoutBehaviorRules.VerticalMoveable) == LayoutBehaviorRules.VerticalMoveable)
                {
                    sr |= SelectionRules.Moveable;
                }
                if ((lbr & LayoutBehaviorRules.HorizontalSizeable) == LayoutBehaviorRules.HorizontalSizeable)
                    sr |= SelectionRules.LeftSizeable | SelectionRules.RightSizeable;
                if ((lbr & LayoutBehaviorRules.VerticalSizeable) == LayoutBehaviorRules.VerticalSizeable)
                    sr |= SelectionRules.TopSizeable | SelectionRules.BottomSizeable;

                // check stuff in property grid to be consistent
                property = properties["Margin"];
                // Rules are narrowed to match what the property grid exposes; for example, with
                // Margin hidden but Location and Size visible, a full rule set becomes Visible,
                // Moveable, RightSizeable and BottomSizeable.
                if (property == null || property.Attributes.Contains(BrowsableAttribute.No))
                {
                    sr &= ~(SelectionRules.TopSizeable | SelectionRules.LeftSizeable);

                    property = properties["Location"];
                    if (property == null || property.Attributes.Contains(BrowsableAttribute.No))
                        sr &= ~(SelectionRules.Moveable);

                    property = properties["Size"];
                    if (property == null || property.Attributes.Contains(BrowsableAttribute.No))
                        sr &= ~(SelectionRules.RightSizeable | SelectionRules.TopSizeable | SelectionRules.BottomSizeable);
                }

                return sr;
            }
        }

	    /// <summary>
	    /// Edge snap lines sit in element-local coordinates at low priority, so a 100 by 40 element
	    /// has Right at 100 and Bottom at 40; the padding lines from ContentRectangle always apply.
	    /// </summary>
	    public virtual SnapLine[] SnapLines
        {
		    get
            {
			    Rectangle element = this.BoundsInContainer;
			    Rectangle padding = this.ContentRectangle;
			    return new SnapLine[]
				    {
                        //constant snaplines
					    new SnapLine(SnapLineType.Left, 0, SnapLinePriority.Low),
					    new SnapLine(SnapLineType.Right, element.Width, SnapLinePriority.Low),
					    new SnapLine(SnapLineType.Top, 0, SnapLinePriority.Low),
					    new SnapLine(SnapLineType.Bottom, element.Height, SnapLinePriority.Low),
                        new SnapLine(SnapLineType.Vertical, padding.Left, "Padding.Left", SnapLinePriority.Always),
                        new SnapLine(SnapLineType.Vertical, padding.Right, "Padding.Right", SnapLinePriority.Always),
                        new SnapLine(SnapLineType.Horizontal, padding.Top, "Padding.Top", SnapLinePriority.Always),
                        new SnapLine(SnapLineType.Horizontal, padding.Bottom, "Padding.Bottom", SnapLinePriority.Always)
				    };
		    }
	    }

	    /// <summary>
	    /// Default lower limit of 10 by 10 for resizing; derived designers can override it.
	    /// </summary>
	    public virtual Size DefaultMinimumSize
        {
		    get { return new Size(10, 10); }
	    }
	
	    /// <summary>
	    /// Walks up the element's Parent chain to the first ancestor that has a designer, falling
	    /// back to the container control and then to the base result.
	    /// </summary>
	    protected override IComponent ParentComponent
        {
		    get
		    {
                IComponent parent = this.ParentElement;
			    while (parent != null)
                {
				    if (this.DesignerHost.GetDesigner(parent) != null)
					    break;

				    parent = ReflectionHelper.GetProperty(parent, "Parent") as Component;
			    }

                if (parent == null)
				    parent = this.ElementContainer;

                if (parent != null)
				    return parent;
            
                return base.ParentComponent;
            }
	    }

	    /// <summary>
	    /// The element's Parent as read by reflection; null when there is none or it is not a
	    /// Component.
	    /// </summary>
	    public Component ParentElement
        {
            get { return ReflectionHelper.GetProperty(this.Component, "Parent") as Component; }
	    }

	    /// <summary>
	    /// Uses the element's own container, or inherits it recursively through parent element
	    /// designers; it stays null when no ancestor supplies one.
	    /// </summary>
	    public Control ElementContainer
        {
            get
            {
			    Control container = ReflectionHelper.GetProperty(this.Component, "ElementContainer") as Control;

                if (container == null)
                {
                    // inherited from parent
                    if (this.ParentElement != null)
                    {
                        UIElementDesigner parentDesigner = this.DesignerHost.GetDesigner(ParentElement) as UIElementDesigner;
                        if (parentDesigner != null)
                            container = parentDesigner.ElementContainer;
                    }
                }

                return container;
            }
	    }

	    /// <summary>
	    /// A null result from the reflected IsTemplate read converts to false.
	    /// </summary>
	    public bool IsTemplate
        {
		    get { return Convert.ToBoolean(ReflectionHelper.GetProperty(this.Component, "IsTemplate")); }
	    }

        /// <summary>
        /// Takes the background color from the component's NormalBackground style, falling back to
        /// the system window color.
        /// </summary>
        public Color BackColor
        {
            get
            {
                // check active style
                object activeStyle = ReflectionHelper.GetProperty(this.Component, "NormalBackground");
                if (activeStyle != null)
                {
                    object color = ReflectionHelper.GetProperty(activeStyle, "BackColor");
                    if (color != null && color is Color)
                        return (Color)color;
                }

                return System.Drawing.SystemColors.Window;
            }
        }

        /// <summary>
        /// Bounds as the component reports them; template elements are converted into their
        /// parent's coordinates.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                Rectangle rect = (Rectangle)ReflectionHelper.GetProperty(this.Component, "Bounds");
                if (this.IsTemplate)
                    rect = ConvertTemplateBounds(rect, ConvertTemplateBoundsType.FromTemplateToParent);
                return rect;
            }
        }
        
	    /// <summary>
	    /// The element's rectangle in container-control coordinates, which glyphs, invalidation and
	    /// painting offset into the adorner window.
	    /// </summary>
	    public Rectangle BoundsInContainer
        {
            get 
            {
                Rectangle bounds = (Rectangle)ReflectionHelper.InvokeMethod(Component, "ElementToContainer", new Type[0], new object[0]);
                if (this.IsTemplate)
                    bounds = ConvertTemplateBounds(bounds, ConvertTemplateBoundsType.FromTemplateToParent);
                return bounds;
            }
	    }
	
	    /// <summary>
	    /// Available content size, used by the alignment setters as the space to distribute;
	    /// Size.Empty when the component has no ContentSize property.
	    /// </summary>
	    public Size ContentSize
        {
		    get 
            {
                PropertyDescriptor content = TypeDescriptor.GetProperties(this.Component)["ContentSize"];
                if (content != null)
				    return (Size)content.GetValue(this.Component);

                return Size.Empty;
            }
	    }

	    /// <summary>
	    /// Content rectangle that supplies the padding snap lines; Rectangle.Empty when the
	    /// component has no such property.
	    /// </summary>
	    public Rectangle ContentRectangle
        {
		    get
            {
			    PropertyDescriptor property = TypeDescriptor.GetProperties(this.Component)["ContentRectangle"];
			    if (property != null)
				    return (Rectangle)property.GetValue(this.Component);

			    return Rectangle.Empty;
		    }
	    }

	    /// <summary>
	    /// These wrappers cast the component to UIElement, so they throw InvalidCastException for
	    /// any other component type.
	    /// </summary>
	    public ElementLayout ComponentLayout
        {
		    get { return ((UIElement)this.Component).Layout; }
		    set { ((UIElement)this.Component).Layout = value; }
	    }
	    
	    public Thickness ComponentPadding
        {
		    get { return ((UIElement)this.Component).Padding; }
		    set { ((UIElement)this.Component).Padding = value; }
	    }
	
	    public bool ComponentVisible
        {
		    get { return ((UIElement)this.Component).Visible; }
		    set { ((UIElement)this.Component).Visible = value; }
	    }
	
	    #endregion

        #region methods (public)
        /// <summary>
        /// Coordinate conversions and z-order changes are forwarded to the component's own methods
        /// by reflection.
        /// </summary>
        public Point ContentFromContainer(Point point)
        {
            return (Point)ReflectionHelper.InvokeMethod(this.Component, "ContentFromContainer", new Type[] { typeof(Point) }, new object[] { point });
        }
        public Rectangle ContentFromContainer(Rectangle rect)
        {
            return (Rectangle)ReflectionHelper.InvokeMethod(this.Component, "ContentFromContainer", new Type[] { typeof(Rectangle) }, new object[] { rect });
        }
        public void BringToFront()
        {
            ReflectionHelper.InvokeMethod(this.Component, "BringToFront", new Type[0], new object[0]);
        }
        public void SendToBack()
        {
            ReflectionHelper.InvokeMethod(this.Component, "SendToBack", new Type[0], new object[0]);
        }
        #endregion

        #region methods (protected)
        /// <summary>
        /// Only the first call builds the style; later calls return that same instance and ignore
        /// their arguments.
        /// </summary>
        protected Renvaren.UIElements.Design.Theme.DesignStyle GetElementStyle(object component, IDictionary properties)
        {
		    if (m_elementStyle == null)
			    m_elementStyle = new Renvaren.UIElements.Design.Theme.DesignStyle(this.Component.Site, component, properties);

		    return m_elementStyle;
        }

        /// <summary>
        /// Drag hooks for derived designers, invoked through the internal DoOnMouseDrag methods.
        /// </summary>
        protected virtual void OnMouseDragBegin(int x, int y)
        {
        }

        protected virtual void OnMouseDragMove(int x, int y)
        {
            // The base move sets the flag, so DoOnMouseDragMove returns true unless an override
            // skips calling the base.
            m_mouseDragMoveCancel = true;
        }

        protected virtual void OnMouseDragEnd(bool cancel)
        {
        }

        internal void DoOnMouseDragBegin(int x, int y)
        {
            OnMouseDragBegin(x, y);
        }

        /// <summary>
        /// The flag is cleared before each call, so a value set during an earlier move does not
        /// carry over.
        /// </summary>
        internal bool DoOnMouseDragMove(int x, int y)
        {
            m_mouseDragMoveCancel = false;
            OnMouseDragMove(x, y);
            return m_mouseDragMoveCancel;
        }

        internal void DoOnMouseDragEnd(bool cancel)
        {
            OnMouseDragEnd(cancel);
        }

        // Template extensions
	    protected virtual bool PreFilterTemplateProperties(UIElementDesigner elementDesigner, IDictionary properties)
        {
		    return false;
	    }

        /// <summary>
        /// Hook called from a template child's OnLayoutChanged; the base does nothing.
        /// </summary>
        protected virtual void UpdateTemplateLayout(UIElementDesigner templateDesigner)
        {
        }

	    /// <summary>
	    /// Entry point for template conversion: a template asks its tree parent to convert, and a
	    /// non-template returns the bounds unchanged.
	    /// </summary>
	    protected Rectangle ConvertTemplateBounds(Rectangle bounds, ConvertTemplateBoundsType type)
        {
		    UIElementDesigner parent = null;
		    if (this.IsTemplate)
            {
			    if ((parent = ((ITreeDesigner)this).Parent as UIElementDesigner) != null)
				    bounds = parent.ConvertTemplateBounds(this, bounds, type);
		    }

		    return bounds;
	    }

        /// <summary>
        /// Default parent-side conversion; it makes no change itself and, if this designer is also
        /// a template, passes the request up to its own parent, so conversion climbs nested
        /// templates until an override handles it.
        /// </summary>
        protected virtual Rectangle ConvertTemplateBounds(UIElementDesigner templateDesigner, Rectangle bounds, ConvertTemplateBoundsType type)
        {
            UIElementDesigner parent = null;
            if (this.IsTemplate)
            {
                if ((parent = ((ITreeDesigner)this).Parent as UIElementDesigner) != null)
                    bounds = parent.ConvertTemplateBounds(this, bounds, type);
            }
            return bounds;
        }
        #endregion

        #region Design smart tags
        /// <summary>
        /// Created once per designer and passed to the designer action UI as the component for the
        /// smart-tag glyph.
        /// </summary>
        private Renvaren.UIElements.Design.Internals.Element ActionGlyphControl
        {
            get
            {
                if (m_actionGlyphControl == null)
                    m_actionGlyphControl = new Renvaren.UIElements.Design.Internals.Element(this);

                return m_actionGlyphControl;
            }
        }
        #endregion

        #region Data Bindings
        /// <summary>
        /// Keeps DataBindingsDictionary in step with the component's bindings: Refresh clears it,
        /// Add stores a binding under its PropertyName, and any other action removes that name.
        /// </summary>
        protected virtual void OnDataBindingsChanged(object sender, CollectionChangeEventArgs e)
        {
            if (e.Action == CollectionChangeAction.Refresh)
                this.DataBindingsDictionary.Clear();
            else
            {
                // get info
                PropertyDescriptor pd = TypeDescriptor.GetProperties(e.Element)["PropertyName"];
                if (pd != null)
                {
                    string propertyName = pd.GetValue(e.Element) as string;
                    // A second binding added for the same PropertyName replaces the first, and a
                    // null PropertyName makes the Dictionary indexer or Remove throw
                    // ArgumentNullException.
                    if (e.Action == CollectionChangeAction.Add)
                        this.DataBindingsDictionary[propertyName] = e.Element;
                    else
                        this.DataBindingsDictionary.Remove(propertyName);
                }
            }
        }

        /// <summary>
        /// Created on first access, so readers never see null, even before any binding has changed.
        /// </summary>
        public Dictionary<string, object> DataBindingsDictionary
        {
            get
            {
                if (m_dataBindingsDcitionary == null)
                    m_dataBindingsDcitionary = new Dictionary<string, object>();

                return m_dataBindingsDcitionary;
            }
        }
        #endregion
    }
}
