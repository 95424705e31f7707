/*
 * Runs a user panel as a top-level Windows Forms design document. Initialize wraps the designed
 * panel in a container control built by reflection and hosts it in a designer frame. It then
 * registers the frame, behavior, selection, inheritance and internal framework services with the
 * designer host; the load-complete handler selects the root component, and Dispose unregisters and
 * disposes everything again. Components that are design-time visible and have no element designer
 * go to a component tray, created on first need and torn down when it empties. Toolbox picks are
 * forwarded to the panel designer of the current selection, and editors below paint a brush swatch
 * or adjust collection items.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.Drawing;
using System.ComponentModel.Design;
using System.Collections;
using System.Reflection;
using System.Design;
using System.Collections.Generic;

namespace Renvaren.UIElements.Design
{
    /// <summary>
    /// An empty filter string with the Custom filter type makes the toolbox ask this designer's
    /// IToolboxUser.GetToolSupported whether each item is allowed.
    /// </summary>
    [ToolboxItemFilter("", ToolboxItemFilterType.Custom)]
    public class UIUserPanelDocumentDesigner : UIPanelDesigner, IRootDesigner, System.Drawing.Design.IToolboxUser
    {
        #region Fields
        /// <summary>
        /// True only while base.Initialize runs, so both ShouldSerialize methods below report false
        /// during that call.
        /// </summary>
        bool m_initializing = false;

        /// <summary>
        /// Wrapper control around the designed panel, created through its constructor by reflection
        /// in Initialize; stays null if the panel type, container type or constructor is not found.
        /// It is released through its DisposeInternal method rather than Dispose.
        /// </summary>
        System.Windows.Forms.Control m_elementContainer;
        /// <summary>
        /// Frame control returned as the designer view by GetView; it is also registered as the
        /// overlay and split-window service.
        /// </summary>
        Control m_frame;

        /// <summary>
        /// Created lazily by the RootComponentDesignerHost property.
        /// </summary>
        RootComponentDesignerHost m_rootComponentDesignerHost;

        /// <summary>
        /// Extender object from Utils, held as object and disposed through a reflected Dispose
        /// call.
        /// </summary>
        object m_designerExtenders;
        System.Windows.Forms.Design.Behavior.BehaviorService m_behaviorService;
        InheritanceService m_inheritanceService;

        /// <summary>
        /// Both are held only as IDisposable so Dispose can release them without knowing their
        /// concrete types.
        /// </summary>
        IDisposable m_selectionManager;
        IDisposable m_commandSet;

        /// <summary>
        /// Set once the tray has been suspended during loading, so OnLoadComplete knows it must
        /// resume the tray layout.
        /// </summary>
        bool m_trayLayoutSuspended = false;
        ComponentTray m_componentTray;

        /// <summary>
        /// Service keys resolved by name in Initialize, or taken from the created selection
        /// manager's runtime type; Dispose removes the registrations with these same keys.
        /// </summary>
        Type m_eventHandlerServiceType, m_selectionManagerType, m_overlayServiceType, m_splitWindowServiceType; // internal .NET types

        /// <summary>
        /// Backing values for the AutoScale properties that PreFilterProperties shadows onto this
        /// designer; Inherit is the mode that is not written out.
        /// </summary>
        System.Drawing.SizeF m_autoScaleDimensions = System.Drawing.SizeF.Empty;
        System.Windows.Forms.AutoScaleMode m_autoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        /// <summary>
        /// Matched against each toolbox item's filters in GetToolSupported to reject items meant
        /// for the Windows Forms namespace.
        /// </summary>
        ToolboxItemFilterAttribute m_windowsFormsFilter = new ToolboxItemFilterAttribute("System.Windows.Forms");
        #endregion


        #region Construction/Destruction
        public UIUserPanelDocumentDesigner()
            : base()
        {
        }

        /// <summary>
        /// Undoes Initialize: it detaches the event handlers, disposes the created services and
        /// controls, and then removes every service registration before calling the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IDesignerHost host = (IDesignerHost)this.GetService(typeof(IDesignerHost));
                if (host != null)
                {
                    // The tray registration is dropped while the host is still at hand, before the
                    // tray itself is disposed further down.
                    if (m_componentTray != null)
                        ((IServiceContainer)host).RemoveService(typeof(System.Windows.Forms.Design.ComponentTray));
                    IComponentChangeService cs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                    if (cs != null)
                    {
                        cs.ComponentAdded -= new ComponentEventHandler(this.OnComponentAdded);
                        cs.ComponentChanged -= new ComponentChangedEventHandler(this.OnComponentChanged);
                        cs.ComponentRemoved -= new ComponentEventHandler(this.OnComponentRemoved);
                    }
                }

                ISelectionService selSvc = (ISelectionService)GetService(typeof(ISelectionService));
                if (selSvc != null) selSvc.SelectionChanged -= new EventHandler(this.OnSelectionChanged);

                if (m_behaviorService != null) m_behaviorService.Dispose();
                m_behaviorService = null;

                if (m_selectionManager != null) m_selectionManager.Dispose();
                m_selectionManager = null;

                // The tray is taken out of the split window first, through a reflected
                // RemoveSplitWindow call because the service interface is not public, and only
                // then disposed.
                if (m_componentTray != null)
                {
                    object splitWindowSvc = GetService(m_splitWindowServiceType);
                    if (splitWindowSvc != null)
                    {
                        MethodInfo removeSplitWindow = m_splitWindowServiceType.GetMethod("RemoveSplitWindow");
                        if (removeSplitWindow != null)
                            removeSplitWindow.Invoke(splitWindowSvc, new object[] { m_componentTray });
                    }

                    m_componentTray.Dispose();
                }

                m_componentTray = null;

                if (m_frame != null)
                    m_frame.Dispose();
                m_frame = null;

                // The container is released through its DisposeInternal method, invoked by
                // reflection.
                if (m_elementContainer != null)
                    ReflectionHelper.InvokeMethod(m_elementContainer, "DisposeInternal", null);
                m_elementContainer = null;

                if (m_commandSet != null) m_commandSet.Dispose();
                m_commandSet = null;

                if (m_inheritanceService != null) m_inheritanceService.Dispose();
                m_inheritanceService = null;

                if (m_designerExtenders != null)
                    ReflectionHelper.InvokeMethod(m_designerExtenders, "Dispose", new Type[0], new object[0]);
                m_designerExtenders = null;

                // Each service added in Initialize is removed under the same key it was added
                // with.
                if (host != null)
                {
                    ((IServiceContainer)host).RemoveService(typeof(System.Windows.Forms.Design.Behavior.BehaviorService));
                    ((IServiceContainer)host).RemoveService(m_selectionManagerType);
                    ((IServiceContainer)host).RemoveService(typeof(IInheritanceService));

                    ((IServiceContainer)host).RemoveService(m_eventHandlerServiceType);
                    ((IServiceContainer)host).RemoveService(m_overlayServiceType);
                    ((IServiceContainer)host).RemoveService(m_splitWindowServiceType);
                }
            }

            base.Dispose(disposing);
        }
        #endregion


        #region Initialization/Loading/Loaded        
        public override void Initialize(IComponent component)
        {
            // create fake root component as placeholder for container
            if (component != null)
            {
                // find designed panel type                
                Type panelType = component.GetType();
                // Walks up the base types comparing full names only, so a panel type from any
                // assembly version still matches.
                while (panelType != null && panelType.FullName != "Renvaren.UIElements.UIPanel") // ignore assembly and version
                    panelType = panelType.BaseType;
                if (panelType != null)
                {
                    // The container type is looked up in the same assembly as the matched panel
                    // type, and its constructor must take exactly that panel type.
                    Type containerType = panelType.Assembly.GetType("Renvaren.UIElements.Controls.UIElementPanelControl");
                    if (containerType != null)
                    {
                        ConstructorInfo ctor = containerType.GetConstructor(new Type[] { panelType });
                        if (ctor != null)
                        {
                            m_elementContainer = ctor.Invoke(new object[] { component }) as System.Windows.Forms.Control;
                            // The designed panel's BackColor is set to Transparent by reflection
                            // once the container wraps it.
                            ReflectionHelper.SetProperty(component, "BackColor", System.Drawing.Color.Transparent);
                        }
                    }
                }
            }

            // Flag brackets the base initialization so the AutoScale properties are not reported
            // as needing serialization while it runs.
            m_initializing = true;

            // designed component
            base.Initialize(component);

            m_initializing = false;

            // retrieve extender service
            IExtenderProviderService extenderProviderService = GetService(typeof(IExtenderProviderService)) as IExtenderProviderService;
            if (extenderProviderService != null)
            {
                // create property extenders
                m_designerExtenders = Utils.CreateDesignerExtenders(extenderProviderService);
            }

            // do not call when not sited
            if (this.DesignerHost != null)
            {
                // create designer frame (invisible control to wrap the base designer view) and provide all subservices to it
                m_frame = Utils.CreateDesignerFrame(component.Site);
                // The internal service interfaces are resolved by name from the assembly that
                // defines DocumentDesigner; the event handler service wraps the frame.
                m_eventHandlerServiceType = typeof(DocumentDesigner).Assembly.GetType("System.Windows.Forms.Design.IEventHandlerService");
                EventHandlerService eventHandlerService = new EventHandlerService(m_frame);
                ((IServiceContainer)DesignerHost).AddService(m_eventHandlerServiceType, eventHandlerService);
                // The frame itself serves as both the overlay service and the split-window
                // service.
                m_overlayServiceType = typeof(DocumentDesigner).Assembly.GetType("System.Windows.Forms.Design.IOverlayService");
                ((IServiceContainer)DesignerHost).AddService(m_overlayServiceType, m_frame);
                m_splitWindowServiceType = typeof(DocumentDesigner).Assembly.GetType("System.Windows.Forms.Design.ISplitWindowService");
                ((IServiceContainer)DesignerHost).AddService(m_splitWindowServiceType, m_frame);

                // create behavior and selection service for correct cross panel selection
                m_behaviorService = Utils.CreateBehaviorService(Component.Site, m_frame);
                ((IServiceContainer)DesignerHost).AddService(typeof(BehaviorService), m_behaviorService);

                // selection manager accepts only root designer host                
                m_selectionManager = Utils.CreateSelectionManager(this.RootComponentDesignerHost, m_behaviorService);
                // The selection manager is registered under its own runtime type, which is stored
                // so Dispose can remove it again.
                m_selectionManagerType = m_selectionManager.GetType();
                ((IServiceContainer)DesignerHost).AddService(m_selectionManagerType, m_selectionManager);

                // These three subscriptions are undone in Dispose.
                IComponentChangeService cs = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                if (cs != null)
                {
                    cs.ComponentAdded += new ComponentEventHandler(this.OnComponentAdded);
                    cs.ComponentChanged += new ComponentChangedEventHandler(this.OnComponentChanged);
                    cs.ComponentRemoved += new ComponentEventHandler(this.OnComponentRemoved);
                }

                // inheritance service for inherited components
                m_inheritanceService = new DocumentInheritanceService(this);
                ((IServiceContainer)DesignerHost).AddService(typeof(IInheritanceService), m_inheritanceService);
                // Scans the designed component for inherited members and adds them to the site
                // container, using the IgnoreInheritedMember rules below.
                m_inheritanceService.AddInheritedComponents(component, component.Site.Container);

                // OnLoadComplete detaches itself, so it runs only once per load.
                DesignerHost.LoadComplete += new System.EventHandler(OnLoadComplete);
            }

            // replaces base control command handler service with transparent command handler
            m_commandSet = Utils.CreateControlCommandSet(component.Site);

            // inner element container
            if (ElementContainer != null)
                EnableDesignMode(ElementContainer, "ElementContainer");

            // add element container into designer frame
            ReflectionHelper.InvokeMethod(m_frame, "Initialize", new Type[] { typeof(Control) }, new object[] { ElementContainer });
            // Hooking the parent's Paint draws the border around the container; OnLayoutChanged
            // invalidates the same parent.
            if (ElementContainer != null && ElementContainer.Parent != null)
                ElementContainer.Parent.Paint += new PaintEventHandler(OnPaint);

        }

        /// <summary>
        /// Finds the panel designer that should receive a toolbox pick. It prefers the primary
        /// selection if that has an element designer, otherwise the first selected component that
        /// has one, then climbs ParentElement until a UIPanelDesigner is met. For example, an
        /// element selected inside a nested panel resolves to that nested panel's designer; with
        /// nothing usable selected it falls back to this designer.
        /// </summary>
        UIPanelDesigner GetSelectedPanelDesigner()
        {
            UIPanelDesigner editedPanelDesigner = null;
            if (this.SelectionService != null && this.DesignerHost != null)
            {
                IComponent comp = this.SelectionService.PrimarySelection as IComponent;
                if (comp == null || DesignerHost.GetDesigner(comp) as UIElementDesigner == null)
                {
                    comp = null;
                    foreach (object o in this.SelectionService.GetSelectedComponents())
                    {
                        IComponent selected = o as IComponent;
                        if (selected != null && DesignerHost.GetDesigner(selected) as UIElementDesigner != null)
                        {
                            comp = selected;
                            break;
                        }
                    }
                }
                if (comp != null)
                {
                    while (comp != null)
                    {
                        UIElementDesigner elementDesigner = DesignerHost.GetDesigner(comp) as UIElementDesigner;
                        if (elementDesigner as UIPanelDesigner != null)
                        {
                            editedPanelDesigner = elementDesigner as UIPanelDesigner;
                            break;
                        }
                        else
                            comp = elementDesigner == null ? null : elementDesigner.ParentElement;
                    }
                }
            }

            if (editedPanelDesigner == null)
                editedPanelDesigner = this;

            return editedPanelDesigner;
        }

        // disables member drag and drop
        public override SelectionRules SelectionRules
        {
            get
            {
                // Clearing Moveable, TopSizeable and LeftSizeable keeps the root anchored at its
                // top-left corner. For example, Visible plus AllSizeable plus Moveable becomes
                // Visible plus BottomSizeable plus RightSizeable.
                SelectionRules selectionRules = base.SelectionRules;
                selectionRules &= ~(SelectionRules.Moveable | SelectionRules.TopSizeable | SelectionRules.LeftSizeable);
                return selectionRules;
            }
        }

        // hides unwanted properties
        protected override void PreFilterProperties(System.Collections.IDictionary properties)
        {
            base.PreFilterProperties(properties);

            // serialize size property
            PropertyDescriptor sdProp = properties["Size"] as PropertyDescriptor;

            if (sdProp != null)
            {
                List<Attribute> attrs = new List<Attribute>();
                // Copies every Size attribute but swaps any serialization-visibility attribute for
                // Visible, so Size is always written for the root panel.
                for (int i = 0; i < sdProp.Attributes.Count; i++)
                {
                    Attribute attr = sdProp.Attributes[i];
                    if (attr is DesignerSerializationVisibilityAttribute)
                        attr = new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible);
                    attrs.Add(attr);
                }

                properties["Size"] = TypeDescriptor.CreateProperty(sdProp.ComponentType, sdProp, attrs.ToArray());
            }

            // Alignment, Location and Margin only position an element inside a parent, so they are
            // dropped for the root panel.
            properties.Remove("HorizontalAlignment");
            properties.Remove("VerticalAlignment");
            properties.Remove("Location");
            properties.Remove("Margin");

            // hide unnecessary properties
            sdProp = properties["Layout"] as PropertyDescriptor;
            if (sdProp != null)
            {
                // Layout is neither shown in the grid nor serialized.
                properties["Layout"] = TypeDescriptor.CreateProperty(sdProp.ComponentType, sdProp,
                    new Attribute[]{
                                new BrowsableAttribute(false),
                                new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden),
                            });
            }

            // hide Children property (it is serialized as container)
            sdProp = properties["Children"] as PropertyDescriptor;
            if (sdProp != null)
            {
                // Children is hidden from the grid but serialized as Content, so its items are
                // written out one by one.
                properties["Children"] = TypeDescriptor.CreateProperty(sdProp.ComponentType, sdProp,
                    new Attribute[]{
                                new BrowsableAttribute(false),
                                new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content),
                            });
            }

            // document designer properties
            sdProp = properties["AutoScaleDimensions"] as PropertyDescriptor;
            if (sdProp != null)
            {
                Attribute[] attributes = new Attribute[]
				{
					System.ComponentModel.BrowsableAttribute.No,
					System.ComponentModel.DesignerSerializationVisibilityAttribute.Visible,
					new Renvaren.UIElements.Design.Theme.NoStylePropertyAttribute()
				};
                // Recreating the descriptor with this designer type as the component type shadows
                // the property onto this designer's private AutoScaleDimensions; it is serialized
                // but not browsable.
                properties["AutoScaleDimensions"] = TypeDescriptor.CreateProperty(typeof(UIUserPanelDocumentDesigner), sdProp, attributes);
            }

            sdProp = properties["AutoScaleMode"] as PropertyDescriptor;
            if (sdProp != null)
            {
                Attribute[] attributes = new Attribute[]
				{
					System.ComponentModel.BrowsableAttribute.Yes,
					System.ComponentModel.DesignerSerializationVisibilityAttribute.Visible,
					new Renvaren.UIElements.Design.Theme.NoStylePropertyAttribute()
				};
                // Same shadowing for AutoScaleMode, which unlike AutoScaleDimensions stays visible
                // in the property grid.
                properties["AutoScaleMode"] = TypeDescriptor.CreateProperty(typeof(UIUserPanelDocumentDesigner), sdProp, attributes);
            }
        }

        /// <summary>
        /// Runs once after loading: it resumes tray layout if loading suspended it, starts
        /// listening for selection changes, and makes the designed component the sole selection.
        /// </summary>
        void OnLoadComplete(object sender, EventArgs e)
        {
            ((IDesignerHost)sender).LoadComplete -= new System.EventHandler(OnLoadComplete);

            // resume component tray layout if necessary
            if (m_trayLayoutSuspended && m_componentTray != null)
                m_componentTray.ResumeLayout();

            ISelectionService selSvc = (ISelectionService)GetService(typeof(ISelectionService));
            if (selSvc != null)
            {
                selSvc.SelectionChanged += new EventHandler(this.OnSelectionChanged);
                selSvc.SetSelectedComponents(new object[] { Component }, SelectionTypes.Replace);
            }
        }

        void OnSelectionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Draws a one-pixel border just outside the container. With bounds (10,10,100,50),
        /// inflating gives (9,9,102,52) and the decrement gives (9,9,101,51), so the lines fall on
        /// x 9 and 110 and on y 9 and 60, one pixel beyond the container edges.
        /// </summary>
        void OnPaint(object sender, PaintEventArgs e)
        {
            if (ElementContainer != null)
            {
                using (Pen p = new Pen(SystemColors.ControlDark))
	            {
                    Rectangle r = ElementContainer.Bounds;
                    r.Inflate(1, 1);
                    r.Width -= 1;
                    r.Height -= 1;
                    e.Graphics.DrawRectangle(p, r);
	            }
            }
        }

        /// <summary>
        /// Invalidating the container's parent makes OnPaint redraw the border at the new bounds.
        /// </summary>
        protected override void OnLayoutChanged(object sender, EventArgs e)
        {
            base.OnLayoutChanged(sender, e);
            if (ElementContainer != null && ElementContainer.Parent != null)
                ElementContainer.Parent.Invalidate(false);
        }
        #endregion


        #region Events
        /// <summary>
        /// Adds design-time-visible components that have no element designer to the component tray,
        /// creating the tray on first need.
        /// </summary>
        void OnComponentAdded(object sender, ComponentEventArgs e)
        {
            IDesignerHost host = DesignerHost;
            if (host == null)
                return;

            IComponent comp = e.Component;
            // The container control itself never goes to the tray.
            if (comp == null || comp.Equals(ElementContainer))
                return;

            // do not display components from panel designer (may be displayed as inherited componens)
            if (host.GetDesigner(comp) as UIElementDesigner != null)
                return;

            // add visible components to component tray
            if (TypeDescriptor.GetAttributes(comp).Contains(DesignTimeVisibleAttribute.Yes))
            {
                // The tray is created only when the split-window service exists; it is docked
                // through a reflected AddSplitWindow call and registered as a ComponentTray
                // service.
                if (m_componentTray == null)
                {
                    object splitWindowSvc = GetService(m_splitWindowServiceType);
                    if (splitWindowSvc != null)
                    {
                        m_componentTray = new ComponentTray(this, Component.Site);
                        MethodInfo addSplitWindow = m_splitWindowServiceType.GetMethod("AddSplitWindow");
                        if (addSplitWindow != null)
                            addSplitWindow.Invoke(splitWindowSvc, new object[] { m_componentTray });

                        m_componentTray.Height = 80;
                        m_componentTray.ShowLargeIcons = false;
                        m_componentTray.AutoArrange = false;
                        ((IServiceContainer)host).AddService(typeof(ComponentTray), m_componentTray);
                    }
                }

                if (m_componentTray != null)
                {
                    // While the host is loading, tray layout is suspended once, and OnLoadComplete
                    // resumes it after all components are added.
                    if (host != null && host.Loading && !m_trayLayoutSuspended)
                    {
                        m_trayLayoutSuspended = true;
                        m_componentTray.SuspendLayout();
                    }

                    m_componentTray.AddComponent(comp);
                }
            }
        }

        /// <summary>
        /// Element types never enter the tray, so they are skipped here as well.
        /// </summary>
        void OnComponentRemoved(object sender, ComponentEventArgs e)
        {
            if (m_componentTray != null && DesignerHost != null && !Utils.IsUIElementType(e.Component))
            {
                m_componentTray.RemoveComponent(e.Component);

                // When the last component leaves, the tray is undocked, unregistered, disposed and
                // set to null, so the next added component builds a new one.
                if (m_componentTray.ComponentCount == 0)
                {
                    object splitWindowSvc = GetService(m_splitWindowServiceType);
                    if (splitWindowSvc != null)
                    {
                        MethodInfo removeSplitWindow = m_splitWindowServiceType.GetMethod("RemoveSplitWindow");
                        if (removeSplitWindow != null)
                            removeSplitWindow.Invoke(splitWindowSvc, new object[] { m_componentTray });
                    }

                    ((IServiceContainer)DesignerHost).RemoveService(typeof(ComponentTray));
                    m_componentTray.Dispose();
                    m_componentTray = null;
                }
            }
        }

        void OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
        }
        #endregion


        #region Overriden
        /// <summary>
        /// Lazily wraps the designer host on first access; Initialize hands this wrapper to the
        /// selection manager.
        /// </summary>
        protected IDesignerHost RootComponentDesignerHost
        {
            get
            {
                if (m_rootComponentDesignerHost == null)
                    m_rootComponentDesignerHost = new RootComponentDesignerHost(this.DesignerHost);
                return m_rootComponentDesignerHost;
            }
        }

        #endregion


        #region IRootDesigner interface
        object IRootDesigner.GetView(ViewTechnology technology)
        {
            // Only Default and WindowsForms views are supported; any other technology throws
            // ArgumentException.
            if (technology != ViewTechnology.Default && technology != ViewTechnology.WindowsForms)
                throw new ArgumentException();
            return m_frame;
        }

        ViewTechnology[] IRootDesigner.SupportedTechnologies
        {
            get
            {
                return new ViewTechnology[] { ViewTechnology.Default, ViewTechnology.WindowsForms };
            }
        }
        #endregion


        #region IToolboxUser interface
        /// <summary>
        /// Rejects toolbox items whose filters match the Windows Forms namespace filter, and items
        /// whose type name resolves in the Control assembly to a Control subclass. For example, a
        /// standard button item resolves to a Control subclass and is refused; every other item is
        /// accepted.
        /// </summary>
        protected virtual bool GetToolSupported(System.Drawing.Design.ToolboxItem tool)
        {
            bool supported = true;
            if (supported)
            {
                // ignore windows forms components
                foreach (ToolboxItemFilterAttribute filter in tool.Filter)
                {
                    if (m_windowsFormsFilter.Match(filter))
                        return false;
                }

                Type compType = typeof(Control).Assembly.GetType(tool.TypeName);
                if (compType != null && typeof(Control).IsAssignableFrom(compType))
                    return false;
            }
            return supported;
        }

        /// <summary>
        /// Activates the host, picks the target panel designer from the selection and lets it
        /// create the tool, then reports the toolbox item as used.
        /// </summary>
        protected virtual void ToolPicked(System.Drawing.Design.ToolboxItem tool)
        {
            IDesignerHost host = DesignerHost;
            if (host != null)
                host.Activate();

            try
            {
                UIPanelDesigner designer = GetSelectedPanelDesigner();
                // skip read-only inherited designers
                if (!InvokeGetInheritanceAttribute(designer as ComponentDesigner).Equals(System.ComponentModel.InheritanceAttribute.InheritedReadOnly))
                {
                    designer.CreateTool(tool);

                    if (this.ToolboxService != null)
                        this.ToolboxService.SelectedToolboxItemUsed();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user, and only exceptions Utils classifies as critical
                // are rethrown.
                DisplayError(ex);
                if (Utils.IsCriticalException(ex))
                    throw;
            }
        }

        /// <summary>
        /// The explicit interface members forward to the protected virtual versions, which
        /// subclasses can override.
        /// </summary>
        bool System.Drawing.Design.IToolboxUser.GetToolSupported(System.Drawing.Design.ToolboxItem tool)
        {
            return GetToolSupported(tool);
        }

        void System.Drawing.Design.IToolboxUser.ToolPicked(System.Drawing.Design.ToolboxItem tool)
        {
            ToolPicked(tool);
        }
        #endregion


        #region AutoScale properties
        /// <summary>
        /// Shadow of the panel's AutoScaleDimensions, bound through the descriptor built in
        /// PreFilterProperties.
        /// </summary>
        System.Drawing.SizeF AutoScaleDimensions
        {
            get { return m_autoScaleDimensions; }
            set { m_autoScaleDimensions = value; }
        }

        /// <summary>
        /// Dimensions are written only outside initialization and only for a real scaling mode. For
        /// example, Font or Dpi mode serializes them, while None or the default Inherit does not.
        /// </summary>
        bool ShouldSerializeAutoScaleDimensions()
        {
            return !m_initializing && ShouldSerializeAutoScaleMode() && (m_autoScaleMode != AutoScaleMode.None) && (m_autoScaleMode != AutoScaleMode.Inherit);
        }

        /// <summary>
        /// Shadow of the panel's AutoScaleMode, bound the same way.
        /// </summary>
        System.Windows.Forms.AutoScaleMode AutoScaleMode
        {
            get { return m_autoScaleMode; }
            set { m_autoScaleMode = value; }
        }

        bool ShouldSerializeAutoScaleMode()
        {
            return !m_initializing;
        }
        #endregion


        #region InheritanceService
        // inheritance service enables referencing of inherited components with its names.
        // all inherited properties not valid for designer and have to be checked here by MemberInfo
        // private members are defined in DocumentInheritanceService
        class DocumentInheritanceService : InheritanceService
        {
            /// <summary>
            /// Designer whose component supplies the base type checked against inherited member
            /// types.
            /// </summary>
            UIUserPanelDocumentDesigner m_designer;
            Type m_uiElementType;

            public DocumentInheritanceService(UIUserPanelDocumentDesigner designer)
            {
                m_designer = designer;
                // Walks up to the type whose full name is UIElement, ignoring assembly and
                // version.
                m_uiElementType = m_designer.Component.GetType();
                while (m_uiElementType != null && m_uiElementType.FullName != "Renvaren.UIElements.UIElement") // ignore assembly and version
                    m_uiElementType = m_uiElementType.BaseType;
            }

            /// <summary>
            /// Decides which inherited fields and methods are skipped. Null members, members
            /// declared in an assembly whose full name contains the given token, and anything other
            /// than a field or method are ignored. A private or internal member whose type is an
            /// element type is kept when its value's Parent chain reaches the designed component.
            /// All remaining members fall to the base rule.
            /// </summary>
            protected override bool IgnoreInheritedMember(MemberInfo member, System.ComponentModel.IComponent component)
            {
                // ignore system members
                if (member == null || member.DeclaringType.Assembly.FullName.Contains("PublicKeyToken=7444f602060105f9"))
                    return true;

                // speed up  - ignore non-private member
                bool bPrivateMember = false;
                Type memberType = null;

                FieldInfo fieldInfo = member as FieldInfo;
                MethodInfo methodInfo = member as MethodInfo;
                if (fieldInfo != null)
                {
                    // Internal members count as private here as well.
                    bPrivateMember = fieldInfo.IsPrivate || fieldInfo.IsAssembly;
                    memberType = fieldInfo.FieldType;
                }
                else if (methodInfo != null)
                {
                    bPrivateMember = methodInfo.IsPrivate || methodInfo.IsAssembly;
                    memberType = methodInfo.ReturnType;
                }
                else
                    return true; // no method and attributes here

                if (bPrivateMember && m_uiElementType.IsAssignableFrom(memberType))
                {
                    // ignore private members with same root as designed component (accept only references to inherited components)

                    IComponent memberVal = null;
                    if (fieldInfo != null)
                        memberVal = (IComponent)fieldInfo.GetValue(component);
                    else if (methodInfo != null)
                        memberVal = (IComponent)methodInfo.Invoke(component, null);

                    IComponent designedComp = m_designer.Component;
                    // Follows Parent through reflection until the chain ends or reaches the
                    // designed component; a non-null result means the value sits inside this
                    // panel's element tree.
                    for (; memberVal != null && !object.ReferenceEquals(memberVal, designedComp); memberVal = ReflectionHelper.GetProperty(memberVal, "Parent") as IComponent) ;

                    if (memberVal != null)
                        return false;
                }

                return base.IgnoreInheritedMember(member, component);
            }
        }
        #endregion
    }

    /// <summary>
    /// Type editor that shows a swatch of a brush value's TransparentColor in the property grid and
    /// offers no editing UI.
    /// </summary>
    public class ImageBrushPropertiesEditor : System.Drawing.Design.UITypeEditor
    {
        public ImageBrushPropertiesEditor()
        {
        }

        public override void PaintValue(System.Drawing.Design.PaintValueEventArgs e)
        {
            // Values that are null or lack a TransparentColor property get the base painting
            // instead.
            if (e.Value != null)
            {
                PropertyDescriptorCollection pc = TypeDescriptor.GetProperties(e.Value);
                if (pc != null)
                {
                    PropertyDescriptor pd = pc["TransparentColor"];
                    if (pd != null)
                    {
                        using (SolidBrush brush = new SolidBrush((Color)pd.GetValue(e.Value)))
                            e.Graphics.FillRectangle(brush, e.Bounds);
                        return;
                    }
                }
            }
            base.PaintValue(e);
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            // Returning true makes the property grid reserve space for the swatch painted in
            // PaintValue.
            return true;
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.None;
        }
    }

    // editors for collections with standard editor
    public class OptionItemCollectionEditor : CollectionEditor
    {
        public OptionItemCollectionEditor(Type type) : base(type) { }
        /// <summary>
        /// Retitles the standard collection form by replacing OptionLabel with OptionItem in its
        /// caption.
        /// </summary>
        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm form = base.CreateCollectionForm();
            if (form != null)
                form.Text = form.Text.Replace("OptionLabel", "OptionItem"); // OptionLabelCollectionEditor
            return form;
        }

        /// <summary>
        /// Extends the creatable types with every type from the first item type's assembly that
        /// derives from it and has a public parameterless constructor, appended after the base
        /// types without duplicates.
        /// </summary>
        protected override Type[] CreateNewItemTypes()
        {
            Type[] types = base.CreateNewItemTypes();
            if (types != null && types.Length > 0 && types[0] != null)
            {
                Type rootType = types[0];
                Type[] alltypes = rootType.Assembly.GetTypes();
                List<Type> all = new List<Type>(types);
                foreach (Type type in alltypes)
                    if (rootType.IsAssignableFrom(type) && !all.Contains(type) && IsOptionItemSupported(type))
                        all.Add(type);
                return all.ToArray();
            }
            return types;
        }

        bool IsOptionItemSupported(Type type)
        {
            // GetConstructor with an empty type array finds only a public instance constructor
            // taking no arguments.
            return type.GetConstructor(new Type[0]) != null;
        }
    }
    /// <summary>
    /// Collection editor whose new items are hidden at design time.
    /// </summary>
    public class UIBarItemCollectionEditor : CollectionEditor
    {
        public UIBarItemCollectionEditor(Type type) : base(type) { }
        /// <summary>
        /// Exposes the protected CollectionItemType to outside callers.
        /// </summary>
        public Type ItemType
        {
            get { return this.CollectionItemType; }
        }

        protected override object CreateInstance(Type itemType)
        {
            // Tagging each new item with DesignTimeVisible(false) keeps it out of the component
            // tray, because OnComponentAdded only trays components carrying
            // DesignTimeVisible(true).
            object obj = base.CreateInstance(itemType);
            if (obj != null)
                TypeDescriptor.AddAttributes(obj, new Attribute[] { new System.ComponentModel.DesignTimeVisibleAttribute(false) });
            return obj;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return base.EditValue(context, provider, value);
        }
    }

    /// <summary>
    /// Same hidden-item behavior as the bar item editor, for roller collections.
    /// </summary>
    public class UIRollerCollectionEditor : CollectionEditor
    {
        public UIRollerCollectionEditor(Type type) : base(type) { }
        public Type ItemType
        {
            get { return this.CollectionItemType; }
        }

        protected override object CreateInstance(Type itemType)
        {
            // New roller items also get DesignTimeVisible(false) and so stay out of the component
            // tray.
            object obj = base.CreateInstance(itemType);
            if (obj != null)
                TypeDescriptor.AddAttributes(obj, new Attribute[] { new System.ComponentModel.DesignTimeVisibleAttribute(false) });
            return obj;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return base.EditValue(context, provider, value);
        }
    }
}
