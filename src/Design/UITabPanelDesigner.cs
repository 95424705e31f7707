/*
 * Adds tab-page editing to the panel designer through two verbs and keeps the visible page in step
 * with the selection. Adding and removing a page each run inside a designer transaction, with
 * component changing and changed raised on the TabPages property so the change is undone and
 * serialized as one step. While initialized, the designer listens to SelectionChanged and, when an
 * element inside one of this panel's pages is selected, switches the panel to that page; Dispose
 * removes the handler.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Designer for UITabPanel: adds and removes tab pages, and shows the page that holds the
	/// selected element.
	/// </summary>
	public class UITabPanelDesigner : UIPanelDesigner
	{
		private DesignerVerbCollection m_verbs;

		public UITabPanelDesigner()
		{
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			// The handler is attached only if the selection service is available at
			// initialization, and Dispose detaches it under the same check.
			if (SelectionService != null)
				SelectionService.SelectionChanged += new EventHandler(OnSelectionChanged);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && SelectionService != null)
				SelectionService.SelectionChanged -= new EventHandler(OnSelectionChanged);
			base.Dispose(disposing);
		}

		public override DesignerVerbCollection Verbs
		{
			get
			{
				// The verbs are created once and reused on every later request.
				if (m_verbs == null)
					m_verbs = new DesignerVerbCollection(new DesignerVerb[]{ new DesignerVerb("Add Tab", new EventHandler(OnAddTab)),
																			 new DesignerVerb("Remove Tab", new EventHandler(OnRemoveTab)) });
				return m_verbs;
			}
		}

		protected virtual void OnAddTab(object sender, EventArgs e)
		{
			UITabPanel tabPanel = Component as UITabPanel;
			if (tabPanel == null || DesignerHost == null)
				return;
			// The transaction groups creation, insertion and selection into one undo step; without
			// Commit, disposing it rolls the work back.
			using (DesignerTransaction transaction = DesignerHost.CreateTransaction("Add Tab"))
			{
				PropertyDescriptor desc = TypeDescriptor.GetProperties(Component)["TabPages"];
				ComponentChangeService.OnComponentChanging(Component, desc);
				// Creating the page through the host gives it a site and a unique name, which then
				// becomes its text.
				UITabPage page = (UITabPage)DesignerHost.CreateComponent(typeof(UITabPage));
				page.Text = page.Site.Name;
				tabPanel.TabPages.Add(page);
				ComponentChangeService.OnComponentChanged(Component, desc, null, null);
				// The new page is shown after the change notification, as the last page in the
				// list.
				tabPanel.SelectedIndex = tabPanel.TabPages.Count - 1;
				transaction.Commit();
			}
		}

		protected virtual void OnRemoveTab(object sender, EventArgs e)
		{
			UITabPanel tabPanel = Component as UITabPanel;
			if (tabPanel == null || DesignerHost == null)
				return;
			// Only the page currently shown is removed; without one the verb does nothing.
			UITabPage page = tabPanel.SelectedPage;
			if (page == null)
				return;
			using (DesignerTransaction transaction = DesignerHost.CreateTransaction("Remove Tab"))
			{
				PropertyDescriptor desc = TypeDescriptor.GetProperties(Component)["TabPages"];
				ComponentChangeService.OnComponentChanging(Component, desc);
				tabPanel.TabPages.Remove(page);
				// The page is taken out of the collection before the host destroys it.
				DesignerHost.DestroyComponent(page);
				ComponentChangeService.OnComponentChanged(Component, desc, null, null);
				transaction.Commit();
			}
		}

		/// <summary>
		/// Walks up from the selected element to the page of this panel that holds it and shows
		/// that page.
		/// </summary>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			UITabPanel tabPanel = Component as UITabPanel;
			if (tabPanel == null || SelectionService == null || DesignerHost == null)
				return;
			IComponent selected = SelectionService.PrimarySelection as IComponent;
			UIElementDesigner designer = (selected != null) ? DesignerHost.GetDesigner(selected) as UIElementDesigner : null;
			// The walk follows ParentElement from the selection upward and ends when an element
			// has no designer or no parent.
			while (designer != null)
			{
				UITabPage page = designer.Component as UITabPage;
				// A page is only taken when its parent is this panel, so pages of a nested tab
				// panel are passed over on the way up.
				if (page != null && designer.ParentElement == Component)
				{
					int index = tabPanel.TabPages.IndexOf(page);
					// The panel is left alone when the page is already shown.
					if (index >= 0 && index != tabPanel.SelectedIndex)
					{
						tabPanel.SelectedIndex = index;
						// The glyphs are refreshed, since the shown page changed after the
						// selection was drawn.
						if (BehaviorService != null)
							BehaviorService.SyncSelection();
					}
					// The walk stops at the first matching page, whether or not the shown page had
					// to change.
					return;
				}
				IComponent parent = designer.ParentElement;
				designer = (parent != null) ? DesignerHost.GetDesigner(parent) as UIElementDesigner : null;
			}
		}
	}
}
