/*
 * Extends the panel designer for a paged panel whose pages are content-width slices of the
 * document. Initialize sets AllowNewPage on the component and subscribes to selection changes, and
 * Dispose unsubscribes. The designer adds snap lines at page boundaries and draws a line at the
 * next page edge. When a descendant is selected, it switches SelectedPageIndex to the page that
 * contains that descendant and then resyncs the behavior service selection.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using System.Drawing;

namespace Renvaren.UIElements.Design
{
	#region UIPagePanel
	/// <summary>
	/// Designer for UIPagePanel.
	/// </summary>
	public class UIPagePanelDesigner : UIPanelDesigner
	{
		#region Constructor

		/// <summary>
		/// Constructs an instance of the UIPagePanelDesigner class.
		/// </summary>
		public UIPagePanelDesigner() : base()
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Releases all resources used by the ParentControlDesigner.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && SelectionService != null) 
			{
				SelectionService.SelectionChanged -= new EventHandler(OnSelectionChanged);				
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes the designer with the specified component.
		/// </summary>
		/// <param name="component">Component for which this object is a designer.</param>
		public override void Initialize(IComponent component)
		{
			base.Initialize (component);

			if (component != null)
			{
				// AllowNewPage is set through reflection on the component during designer setup.
				ReflectionHelper.SetProperty(component, "AllowNewPage", true);
			}

			if (SelectionService != null) 
			{
				SelectionService.SelectionChanged += new EventHandler(OnSelectionChanged);
			}
		}

		public override SnapLine[] SnapLines
		{
			get
			{
				ArrayList snapLines = new ArrayList(base.SnapLines);

				Rectangle contRect = ContentRectangle;
				Point offset = ScrollPosition;

				Size docSize = DocumentSize;
				// Page count is the whole number of content widths in the document width, and a
				// zero content width gives zero pages. For example, with width 200 and document
				// width 600 there are 3 pages, giving snap lines at Left+200 and Left+400 minus
				// the horizontal scroll.
				int pageCount = (contRect.Width == 0 ? 0 : docSize.Width / contRect.Width);
				for (int i = 0; i < pageCount - 1; i++)
				{
					int snapPos = contRect.Left + (i + 1) * contRect.Width - offset.X;
					snapLines.Add(new SnapLine(SnapLineType.Vertical, snapPos, SnapLinePriority.Always));
				}
				return (SnapLine[]) snapLines.ToArray(typeof(SnapLine));
			}
		}

		#endregion

		#region Internals

		protected internal override void OnPaintAdornments(PaintEventArgs pe)
		{
			if (Component != null && Component.Site != null)
			{
				Rectangle rect = ContentRectangle;
				Point offset = ScrollPosition;
				// For example, with width 200 and a horizontal scroll of 250, maxCoord is 50, so
				// the line is drawn at Right-50. When the scroll is an exact multiple of the
				// width, newPos equals Right and nothing is drawn.
				int maxCoord = (rect.Width == 0 ? 0 : offset.X % rect.Width);

				int newPos = rect.Right - maxCoord;
				if (newPos > rect.Left && newPos < rect.Right)
				{
					pe.Graphics.DrawLine(PaddingPen, newPos, rect.Top, newPos, rect.Bottom);
				}
			}
			base.OnPaintAdornments (pe);
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			if (SelectionService != null && DesignerHost != null) 
			{
				IComponent primary = SelectionService.PrimarySelection as IComponent;
				if (primary != null) 
				{
					UIElementDesigner designer = DesignerHost.GetDesigner(primary) as UIElementDesigner;
					if (designer != null) 
					{
						// The loop climbs the designer parent chain. When the parent is this
						// panel, the designer in hand is the direct child page that holds the
						// selection. A parent without a UIElementDesigner ends the loop.
						for (IComponent parent = designer.ParentElement; parent != null; parent = designer != null ? designer.ParentElement : null) 
						{
							if (parent == this.Component) 
							{
								int index = Children.IndexOf(designer.Component);
								// A page that is not found in Children stops the search without
								// changing the selected page.
								if (index < 0)
									break;
								SelectedPageIndex = index;
								return ;
							}
							designer = DesignerHost.GetDesigner(parent) as UIElementDesigner;
						}
					}
				}
			}
		}

		#endregion

		#region Properties

		public int SelectedPageIndex
		{
			get
			{
				return (int) ReflectionHelper.GetProperty(Component, "SelectedPageIndex");
			}
			set
			{
				// The behavior service selection is resynced after the page changes, so the
				// selection shown by the designer can follow the newly visible page.
				ReflectionHelper.SetProperty(Component, "SelectedPageIndex", value);
				if (BehaviorService != null)
				{
					BehaviorService.SyncSelection();
				}
			}
		}

		#endregion
	}
	#endregion
}
