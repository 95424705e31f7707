/*
 * While designing a uniform grid with more than one column or row, this designer draws the cell
 * boundaries over the content area with the padding pen, offset by the current scroll position. It
 * then lets the base class paint its own adornments. Columns and Rows read the component's
 * properties of those names and fall back to 1.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Renvaren.UIElements;




namespace Renvaren.UIElements.Design
{
	public class UIUniformGridDesigner : UIPanelDesigner
	{
		public UIUniformGridDesigner()
		{
		}


		#region Overriden methods
		protected internal override void OnPaintAdornments(PaintEventArgs pe)
		{
			if (Component != null && Component.Site != null)
			{
				int columns = Columns;
				int rows = Rows;
				if (columns > 1 || rows > 1)
				{
					Point pos = ScrollPosition;
					Rectangle bounds = ContentRectangle;
					Size size = DocumentSize;

					// Each cell size is the larger of document size and visible content size,
					// divided evenly. For example, content width 300, document width 200 and 3
					// columns give 100, so lines fall at Left+100 and Left+200, minus the
					// horizontal scroll.
					size.Width = ( ( size.Width < bounds.Width ) ? bounds.Width : size.Width ) / columns;
					size.Height = ( ( size.Height < bounds.Height ) ? bounds.Height : size.Height ) / rows;

					// Only interior lines are drawn, starting at 1. Lines scrolled past the left
					// edge are skipped, and the loop stops at the first line beyond the right edge
					// because later lines lie further right.
					for (int i = 1; i < columns; i++)
					{
						int c = bounds.Left + size.Width * i - pos.X;
						if ( c >= bounds.Left )
						{
							if (c > bounds.Right)
								break;

							pe.Graphics.DrawLine(PaddingPen, c, bounds.Top, c, bounds.Bottom);
						}
					}

					for (int i = 1; i < rows; i++)
					{
						int r = bounds.Top + size.Height * i - pos.Y;
						if ( r >= bounds.Top )
						{
							if (r > bounds.Bottom)
								break;

							pe.Graphics.DrawLine(PaddingPen, bounds.Left, r, bounds.Right, r);
						}
					}
				}
			}

			base.OnPaintAdornments (pe);
		}
		#endregion


		#region Properties
		public int Columns
		{
			get
			{
				PropertyDescriptor descriptor = TypeDescriptor.GetProperties(Component)["Columns"];
				if (descriptor != null)
					return (int)descriptor.GetValue(Component);
				else
					return 1;
			}
		}

		public int Rows
		{
			get
			{
				PropertyDescriptor descriptor = TypeDescriptor.GetProperties(Component)["Rows"];
				if (descriptor != null)
					return (int)descriptor.GetValue(Component);
				else
					return 1;
			}
		}

		
		#endregion
	}
	
}
