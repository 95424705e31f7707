/*
 * Provides design-time support for a grid panel whose column and row line lists are read through
 * the component's property descriptors. Initialize takes a reference on the host's
 * GridLocationExtenderProvider and listens for component changes, and Dispose undoes both. A new
 * component with no lines gets a starter grid. At paint time the inner line positions are drawn as
 * adornments. When an element is dropped at a point, GetGridLocation maps that point to a column
 * and row index, and the panel's SetGridPosition is called before the element is added.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Renvaren.UIElements.Design
{
	#region UIGridPanel
	/// <summary>
	/// Designer for UIGridPanel.
	/// </summary>
	public class UIGridPanelDesigner : UIPanelDesigner
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public UIGridPanelDesigner()
		{
		}

		/// <summary>
		/// Releases all resources used by the ParentControlDesigner.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// The unsubscribe and Release happen only on a managed dispose, and they mirror the
			// subscribe and AddRef done in Initialize.
			if (disposing)
			{
				if (ComponentChangeService != null)
				{
					ComponentChangeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
				}
				if (DesignerHost != null)
				{
					GridLocationExtenderProvider.Release(DesignerHost);
				}
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Initializes the designer with the specified component.
		/// </summary>
		/// <param name="component">Component for which this object is a designer.</param>
		public override void Initialize(IComponent component)
		{
			base.Initialize (component);
			// The base initialization must run first, because DesignerHost and
			// ComponentChangeService come from the component's site, which base.Initialize sets
			// up.
			if (DesignerHost != null)
			{
				GridLocationExtenderProvider.AddRef(DesignerHost);
			}
			if (ComponentChangeService != null)
			{
				ComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
			}
		}

		/// <summary>
		/// Sets the specified component variable to the specified value.
		/// </summary>
		/// <param name="defaultValues">Name/value pairs of default property values.</param>
		public override void  InitializeNewComponent(System.Collections.IDictionary defaultValues)
		{
			base.InitializeNewComponent (defaultValues);

			// The starter grid is created only when both lists exist and both are empty, so a
			// component that already has lines keeps them.
			if (Rows != null && Rows.Count == 0 && Columns != null && Columns.Count == 0)
			{
				CreateEmptyGrid();
			}
		}

		/// <summary>
		/// Index 0 of each list is skipped, so the first column and row line is never drawn. The
		/// break assumes line positions ascend, because the first line beyond the visible area ends
		/// the loop.
		/// </summary>
		protected internal override void OnPaintAdornments(PaintEventArgs pe)
		{
			if (Component != null && Component.Site != null)
			{
				IList columns = Columns;
				IList rows = Rows;
				if (columns != null && rows != null)
				{
					Point offset = ScrollPosition;
					Rectangle rect = ContentRectangle;
					for (int i = 1; i < columns.Count; i++)
					{
						// Location is read by reflection and cast to int, and the scroll offset is
						// subtracted so the line follows the scrolled content.
						int xPos = (int) ReflectionHelper.GetProperty(columns[i], "Location") - offset.X;
						if (xPos < rect.Left)
						{
							continue;
						}
						if (xPos > rect.Right)
						{
							break;
						}
						pe.Graphics.DrawLine(PaddingPen, rect.Left + xPos, rect.Top, rect.Left + xPos, rect.Bottom);
					}
					for (int i = 1; i < rows.Count; i++)
					{
						int yPos = (int) ReflectionHelper.GetProperty(rows[i], "Location") - offset.Y;
						if (yPos < rect.Top)
						{
							continue;
						}
						if (yPos > rect.Bottom)
						{
							break;
						}
						pe.Graphics.DrawLine(PaddingPen, rect.Left, rect.Top + yPos, rect.Right, rect.Top + yPos);
					}
				}
			}
			base.OnPaintAdornments (pe);
		}

		public override void AddElement(IComponent newChild, IDictionary defaultValues, bool applyDefaults)
		{
			// The grid cell is set only when defaults are applied and a drop Location was
			// supplied. Otherwise the base adds the element without a grid position.
			bool hasPosition = defaultValues != null && defaultValues.Contains("Location");
            if (applyDefaults && hasPosition)
			{
                Point point = (Point)defaultValues["Location"];
				Point gridLocation = GetGridLocation(point);
                // UIElement is resolved from the assembly that defines the runtime type of
                // Columns, so SetGridPosition can be found with its exact parameter types.
                Type uiElementType = Columns.GetType().Assembly.GetType("Renvaren.UIElements.UIElement");
				// In the default method with the same name (see AddElement base) the "Component" property is used. 
				ReflectionHelper.InvokeMethod(Component, "SetGridPosition", 
					new Type[] {uiElementType, typeof(int), typeof(int)},
					new object[] {newChild, gridLocation.X, gridLocation.Y});
			}
            base.AddElement(newChild, defaultValues, applyDefaults);
		}

		#region Internals

		/// <summary>
		/// Each of the two columns and two rows is a separate instance created through
		/// TypeDescriptor with the host as service provider, so the new line objects are created by
		/// the designer host.
		/// </summary>
		private void CreateEmptyGrid()
		{
			if (Component != null)
			{
				Type linePosType = Columns.GetType().Assembly.GetType("Renvaren.UIElements.GridLinePosition");
				if (linePosType != null)
				{
					object linePos = TypeDescriptor.CreateInstance(DesignerHost, linePosType, new Type[0], new object[0]);
					Columns.Add(linePos);
					linePos = TypeDescriptor.CreateInstance(DesignerHost, linePosType, new Type[0], new object[0]);
					Columns.Add(linePos);
					linePos = TypeDescriptor.CreateInstance(DesignerHost, linePosType, new Type[0], new object[0]);
					Rows.Add(linePos);
					linePos = TypeDescriptor.CreateInstance(DesignerHost, linePosType, new Type[0], new object[0]);
					Rows.Add(linePos);
				}
			}
		}

		private Point GetGridLocation(Point location)
		{
			Point gridLocation = Point.Empty;
			if (Component != null && Component.Site != null)
			{
				IList columns = Columns;
				IList rows = Rows;
				if (columns != null && rows != null)
				{
					for (int i = 1; i < columns.Count; i++)
					{
						if ((int) ReflectionHelper.GetProperty(columns[i], "Location") > location.X)
						{
							break;
						}
						gridLocation.X = i;
					}
					for (int i = 1; i < rows.Count; i++)
					{
						if ((int) ReflectionHelper.GetProperty(rows[i], "Location") > location.Y)
						{
							break;
						}
						gridLocation.Y = i;
					}
				}
			}
			return gridLocation;
		}

		/// <summary>
		/// Only changes to this designer's own component that name Columns or Rows trigger a
		/// repaint. Changes with no member name are ignored.
		/// </summary>
		private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if (e.Component == Component && e.Member != null)
			{
				if (e.Member.Name == "Columns" || e.Member.Name == "Rows")
				{
					Invalidate();
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns null when the component exposes no Columns property. Callers such as
		/// OnPaintAdornments check for that, but AddElement and CreateEmptyGrid use the result
		/// directly.
		/// </summary>
		public IList Columns
		{
			get
			{
				// do not use ReflectionHelper since this property is filtred out
				PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this.Component)["Columns"];
				if(descriptor != null)
                {
					return (IList) descriptor.GetValue(Component);
                }
				return null;
			}
		}

		public IList Rows
		{
			get
			{
				// do not use ReflectionHelper since this property is filtred out
				PropertyDescriptor descriptor = TypeDescriptor.GetProperties(this.Component)["Rows"];
				if (descriptor != null)
				{
					return (IList) descriptor.GetValue(Component);
				}
				return null;
			}
		}

		#endregion
	}

	#endregion
}
