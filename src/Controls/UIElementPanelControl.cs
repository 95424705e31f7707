using System;
using System.ComponentModel;
using Renvaren.UIElements.Controls.Design;
using System.CodeDom;
using System.Windows.Forms.Design;
using System.Drawing;
using Renvaren.UIElements.Themes;
using Renvaren.UIElements.Utilities;

namespace Renvaren.UIElements.Controls
{
    /// <summary>
    /// Container with child elements.
    /// </summary>
    [Designer(typeof(UIElementPanelControlDesigner))]
    public class UIElementPanelControl : UIElementControl
    {
        private UIPanel m_panel;
        private PanelType m_panelType;

        /// <summary>
        /// Used when reading a saved layout; m_panel stays null here, so Children returns null and
        /// the other wrappers that dereference m_panel throw until Panel or UIControl is assigned.
        /// </summary>
        internal UIElementPanelControl(UIReader reader): base(reader)
        {
        }

        /// <summary>
        /// Creates new instance of UIElementPanelControl class
        /// </summary>
        public UIElementPanelControl()
            : base(new UIPanel())
        {
            // The base constructor stores the panel as UIControl, so the field is read back from
            // there rather than kept in a separate local.
            m_panel = (UIPanel)UIControl;
            // A fresh UIPanel gets the theme's window and text colours and the default appearance,
            // so an empty panel matches the current theme.
            m_panel.BackColor = UIThemeManager.ThemeStyle.Window;
            m_panel.ForeColor = UIThemeManager.ThemeStyle.Text;
            m_panel.m_baseAppearance.AppearanceStyle = AppearanceStyle.Default;
            Size = m_panel.DefaultSize;            
        }

        /// <summary>
        /// Creates new instance of UIElementPanelControl class with custom panel.
        /// </summary>
        public UIElementPanelControl(UIPanel panel)
            : base(panel)
        {
            // The supplied panel is used as it stands; theme colours are applied only when it has
            // no normal background brush, so a caller's own background is kept.
            m_panel = (UIPanel)UIControl;

            if (UIBrushBase.IsNull(m_panel.NormalBackground))
            {
                m_panel.BackColor = UIThemeManager.ThemeStyle.Window;
                m_panel.ForeColor = UIThemeManager.ThemeStyle.Text;
                m_panel.m_baseAppearance.AppearanceStyle = AppearanceStyle.Default;
            }
            Size = m_panel.DefaultSize;
        }

        /// <summary>
        /// Creates new instance of UIElementPanelControl class.
        /// </summary>
        /// <param name="panelType">The type of panel.</param>
        public UIElementPanelControl(PanelType panelType)
            : base(CreatePanel(panelType))
        {
            // CreatePanel has already applied any theme defaults, so only the type is stored and
            // the size is taken from the panel here.
            m_panel = (UIPanel)UIControl;
            m_panelType = panelType;
            Size = m_panel.DefaultSize;
        }

        /// <summary>
        /// Gets or sets the UIControl for the UIElementControl.
        /// </summary>
        public  override UIControl UIControl
        {
            get
            {
                return base.UIControl;
            }
            set
            {
                // Any control that is not a UIPanel is rejected; the assignment goes through Panel
                // so the old panel is disposed and the new one is wired up.
                if(value == null || !(value is UIPanel))
                {
                    throw new ArgumentException("ElementCtrl must be UIPanel");
                }
                Panel = (UIPanel)value;
            }
        }


        /// <summary>
        /// Returns or set encapsulated UIPanel.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public UIPanel Panel
        {
            get
            {
                return m_panel;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentException("Panel value can't be null.");
                }
                // The previous panel is disposed before it is replaced, so after this setter the
                // caller must not use the old panel again.
                if (m_panel != null )
                {
                    m_panel.Dispose();
                }
                m_panel = value;

                // Only a panel without its own background brush receives the theme window colour,
                // and unlike the constructors its ForeColor is left unchanged.
                if (UIBrushBase.IsNull(m_panel.NormalBackground))
                {
                    m_panel.BackColor = UIThemeManager.ThemeStyle.Window;
                    m_panel.m_baseAppearance.AppearanceStyle = AppearanceStyle.Default;
                }

                // The base element reference must point at the same object as m_panel, or
                // UIControl and Panel would return different panels.
                if (m_elementCtrl != null)
                    m_elementCtrl.TextChanged -= new EventHandler(OnUIControlTextChanged);
                m_elementCtrl = m_panel;
                m_panel.TextChanged += new EventHandler(OnUIControlTextChanged);
                // The new panel is attached to this control first and then rearranged, so its
                // layout uses this control as its container.
                m_panel.SetContainer(this, null);
                m_panel.OnParentBindingContextChanged(EventArgs.Empty);
                m_panel.Rearrange();
            }
        }

        /// <summary>
        /// Creates UIPanel of appropriate type. 
        /// </summary>
        /// <param name="type">Type of panel.</param>
        /// <returns>Created panel.</returns>
        internal static UIPanel CreatePanel(PanelType type)
        { 
            switch(type)
            {
                case PanelType.StackPanel:
                    return new UIStackPanel();
                case PanelType.WrapPanel:
                    return new UIWrapPanel();
                case PanelType.UniformGrid:
                    return new UIUniformGrid();
                case PanelType.Grid:
                    return new UIGridPanel();
                // Any value not listed, the plain panel type included, falls back to a UIPanel
                // with theme colours.
                default:
                    return new UIPanel()
                    {
                        BackColor = UIThemeManager.ThemeStyle.Window,
                        m_baseAppearance = { AppearanceStyle = AppearanceStyle.Default }
                    };
            }
        }


        /// <summary>
        /// Gets or sets the type of panel. Change of type keeps collection of children.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public PanelType PanelType
        {
            get
            {
                return m_panelType;
            }
            set
            {
                // Setting the same type again does nothing, so the current panel and its children
                // stay in place.
                if (m_panelType != value)
                {
                    UIPanel panel = null;
                    // The type is stored before the new panel is built; if a constructor below
                    // throws, the stored type no longer matches the panel in use.
                    m_panelType = value;
                    if (m_panelType == PanelType.StackPanel)
                    {
                        // The cast assumes the current panel is a UIScrollView; it is passed in so
                        // the new panel can take over its scroll state.
                        panel = new UIStackPanel((UIScrollView)m_panel);
                    }
                    else if (m_panelType == PanelType.WrapPanel)
                    {
                        panel = new UIWrapPanel((UIScrollView)m_panel);
                    }
                    else if (m_panelType == PanelType.UniformGrid)
                    {
                        panel = new UIUniformGrid((UIScrollView)m_panel);
                    }
                    else if (m_panelType == PanelType.Grid)
                    {
                        panel = new UIGridPanel((UIScrollView)m_panel);
                    }
                    else
                    {
                        panel = new UIPanel((UIScrollView)m_panel);
                    }
                    // Children are moved from the old panel before Panel is assigned, because that
                    // setter disposes the old panel.
                    panel.MoveElements(m_panel);
                    Panel = panel;
                }
            }
        }


        /// <summary>
        /// Gets the collection of child UIElements.
        /// </summary>
        // Declared after PanelType, so the designer's code sets the panel type before it adds the
        // children.
        [Browsable(false)]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content)]
        public UIElement.UIElementCollection Children
        { 
            get
            {
                // Returns null rather than throwing while no panel is attached, so designer
                // serialization of Children can run before a panel exists.
                if (m_panel == null)
                {
                    return null;
                }
                return m_panel.Children;
            }
        }

        /// <summary> 
        /// Gets or sets a value indicating physical friction applied to content movement. 
        /// </summary> 
        [Category("Scrollbars")]
        [Description("Specifies the physical friction that influences the speed of scrolling.")]
        public int TouchScrollFriction
        {
            get { return m_panel.TouchScrollFriction; }
            set { m_panel.TouchScrollFriction = value; }
        }

        /// <summary> 
        /// Gets or sets a value indicating sensitivity factor applied to content movement. 
        /// </summary> 
        [Category("Scrollbars")]
        [Description("Parametric value for touch scroll.")]
        [System.Xml.Serialization.XmlIgnore]
        public int TouchScrollSensitivity
        {
            get { return m_panel.TouchScrollSensitivity; }
            set { m_panel.TouchScrollSensitivity = value; }
        }

        /// <summary> 
        /// Gets or sets allowed scroll directions of the ScrollableView 
        /// </summary> 
        [Category("Scrollbars")]
        [Description("Define allowed scroll directions.")]
        [DefaultValue(ScrollDirection.Both)]
        public ScrollDirection AllowedScrollDirection
        {
            get { return m_panel.AllowedScrollDirection; }
            set { m_panel.AllowedScrollDirection = value; }
        }

        /// <summary> 
        /// Gets or sets the bounce mode on document edges.
        /// </summary> 
        [Category("Scrollbars")]
        [DefaultValue(BounceMode.BothSides)]
        [Description("Specifies the bounce mode on document edges.")]
        public BounceMode BounceMode
        {
            get { return m_panel.BounceMode; }
            set { m_panel.BounceMode = value; }
        }

        /// <summary> 
        /// Gets or sets a value indicating whether scrollbars will appear only on mouse over and fade-out after timer. 
        /// </summary> 
        [Category("Scrollbars")]
        [Obsolete("Use property \"ScrollBarsMode=ScrollBarsMode.AutoHide\" instead of \"AutoHideScrollers\" ",false)]
        public bool AutoHideScrollers
        {
            get { return m_panel.AutoHideScrollers; }
            set { m_panel.AutoHideScrollers = value; }
        }

        /// <summary>
        /// Gets or sets the scrollbars mode.
        /// </summary>
        [Category("Scrollbars")] 
        public ScrollBarsMode ScrollBarsMode
        {
            get { return m_panel.ScrollBarsMode; }
            set { m_panel.ScrollBarsMode = value; }
        }

        /// <summary> 
        /// Gets or sets a value indicating the visiblity of scrollbars.
        /// </summary>
        [Category("Scrollbars")]
        public System.Windows.Forms.ScrollBars ScrollBarsVisibility
        {
            get { return m_panel.ScrollBarsVisibility; }
            set { m_panel.ScrollBarsVisibility = value; }
        }

        /// <summary>
        /// Gets or sets a height of horizontal scroll bar.
        /// </summary>
        [Category("Scrollbars")]
        public int HorizontalScrollBarSize
        {
            get { return m_panel.HorizontalScrollBarSize; }
            set { m_panel.HorizontalScrollBarSize = value; }
        }
        /// <summary>
        /// Designer support method
        /// </summary>
        /// <returns>True if value differs from theme default.</returns>           
        protected bool ShouldSerializeHorizontalScrollBarSize()
        {
            return m_panel.ShouldSerializeHorizontalScrollBarSize();
        }

        /// <summary>
        /// Gets or sets a width of vertical scroll bar.
        /// </summary>
        [Category("Scrollbars")]
        public int VerticalScrollBarSize
        {
            get { return m_panel.VerticalScrollBarSize; }
            set { m_panel.VerticalScrollBarSize = value; }
        }
        /// <summary>
        /// Designer support method
        /// </summary>
        /// <returns>True if value differs from theme default.</returns>  
        protected bool ShouldSerializeVerticalScrollBarSize()
        {
            return m_panel.ShouldSerializeVerticalScrollBarSize();
        }

        /// <summary>
        /// Gets and sets smallest size of scrollable area. Only scroll directions with 
        /// width higher than 0 can have content bigger then physical panel size 
        /// </summary>
        [Category("Layout")]
        [Description("Get or set the smallest size of content area.")]
        public System.Drawing.Size DocumentMinSize
        {
            get { return m_panel.DocumentMinSize; }
            set { m_panel.DocumentMinSize = value; }
        }

        /// <summary> 
        /// Gets or sets the shortcut context menu for the encapsulated panel.
        /// </summary>
        public override System.Windows.Forms.ContextMenu ContextMenu
        {
            get
            {
                if (m_panel != null)
                {
                    return m_panel.ContextMenu;
                }
                return null;
            }
            set 
            { 
                if (m_panel != null)
                {
                    m_panel.ContextMenu = value;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified key is a regular input key or a special key that requires preprocessing.
        /// </summary>
        protected override bool IsInputKey(System.Windows.Forms.Keys keyData)
        {
            bool result = base.IsInputKey(keyData);

            // With Shift stripped, Shift plus an arrow key is also treated as input; for example
            // Shift+Up reduces to Up and returns true, so the arrow reaches the panel for
            // scrolling instead of moving focus.
            if ((keyData & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift)
            {
                keyData &= ~System.Windows.Forms.Keys.Shift;
            }
            return result || keyData == System.Windows.Forms.Keys.Up || keyData == System.Windows.Forms.Keys.Down || keyData == System.Windows.Forms.Keys.Left || keyData == System.Windows.Forms.Keys.Right;
        }
    }
}
