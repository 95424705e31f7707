using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Renvaren.UIElements.Controls.Design
{
	/// <summary>
	/// Designer for UIElementPanelControl: sites the hosted panel in the control's nested
	/// container, so the panel gets its own designer and takes the dropped elements.
	/// </summary>
	public class UIElementPanelControlDesigner : UIElementControlDesigner
	{
		public UIElementPanelControlDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			IComponentChangeService changeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			if (changeService != null)
				changeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
			SitePanel();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IComponentChangeService changeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
				if (changeService != null)
					changeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The panel hosted by the control.
		/// </summary>
		public IComponent Panel
		{
			get { return ReflectionHelper.GetProperty(this.Component, "Panel") as IComponent; }
		}

		/// <summary>
		/// A new panel, made when the panel type changes, is sited like the first one.
		/// </summary>
		private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if (e.Component == this.Component)
				SitePanel();
		}

		private void SitePanel()
		{
			IComponent panel = this.Panel;
			if (panel == null || panel.Site != null)
				return;
			INestedContainer container = GetService(typeof(INestedContainer)) as INestedContainer;
			if (container != null)
				container.Add(panel, "Panel");
		}
	}
}
