#if DESIGN

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel.Design;
using System.Windows.Forms.Design.Behavior;
using System.Windows.Forms.Design;

namespace Renvaren.UIElements.Design.Internals
{
	internal class Element : Control
	{
		private UIElementDesigner m_elementDesigner;
		private ISelectionService m_selectionService;
		private BehaviorService m_behaviorService;

		public Element(UIElementDesigner elementDesigner)
		{
			this.m_elementDesigner = elementDesigner;
			this.Visible = false;
			Site = m_elementDesigner.Component.Site;
			
			m_behaviorService = (BehaviorService)Site.GetService(typeof(BehaviorService));
			
			m_selectionService = (ISelectionService)Site.GetService(typeof(ISelectionService));
			if (m_selectionService!= null) 
				m_selectionService.SelectionChanged += new EventHandler(OnSelectionServiceSelectionChanged);

			IDesignerHost dh = (IDesignerHost)Site.GetService(typeof(IDesignerHost));
			Control rootDesignerControl = dh.RootComponent as Control;
			
			if(rootDesignerControl != null)
				this.Parent = rootDesignerControl.Parent;
			else 
			{
				UIElementDesigner rootDesigner = dh.GetDesigner(dh.RootComponent) as UIElementDesigner;
				if(rootDesigner != null && rootDesigner.ElementContainer != null)
					this.Parent = rootDesigner.ElementContainer.Parent;
			}

			System.Reflection.EventInfo layoutEvent = m_elementDesigner.Component.GetType().GetEvent("LayoutChanged");
			if (layoutEvent != null) layoutEvent.AddEventHandler(m_elementDesigner.Component, new EventHandler(OnLayoutChanged));
		
			System.Reflection.EventInfo parentEvent = m_elementDesigner.Component.GetType().GetEvent("ParentChanged");
			if (parentEvent != null) parentEvent.AddEventHandler(m_elementDesigner.Component, new EventHandler(OnParentChanged));
			
			UpdateLayout();
		}
		
		protected override void Dispose(bool disposing)
		{
			this.Site = null;
			base.Dispose (disposing);
		}

		private void OnSelectionServiceSelectionChanged(object sender, EventArgs e)
		{
			if (m_selectionService != null && m_selectionService.PrimarySelection == this)
				m_selectionService.SetSelectedComponents(new object[] {m_elementDesigner.Component}, SelectionTypes.Click);
		}
		
		public void UpdateLayout()
		{
			OnLayoutChanged(this, EventArgs.Empty);
		}
		
		private void OnLayoutChanged(object sender, EventArgs e)
		{
			if (m_behaviorService != null && m_elementDesigner.ElementContainer != null && Parent != null)
			{
				Rectangle boundsInParentContainer  = m_elementDesigner.BoundsInContainer;
				Point locationInContainer = m_elementDesigner.ElementContainer.PointToScreen(boundsInParentContainer.Location);
				Point locationInMyParent = this.Parent.PointToClient(locationInContainer);
				Bounds = new Rectangle(locationInMyParent, boundsInParentContainer.Size);
			}
		}

		/// <summary>
		/// ...when the designer is unloaded on the form, then the form can be constructed in runtime and then our parent is changed
		/// so we get trouble coordinates
		/// </summary>
		private void OnParentChanged(object sender, EventArgs e)
		{
			UpdateLayout();			
		}
	}
}
#endif
