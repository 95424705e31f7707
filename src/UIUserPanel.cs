/*
 * Panel with auto-scaling in the style of Windows Forms. When the outermost ResumeLayout runs in
 * Dpi mode, PerformAutoScale scales the panel by the ratio of the current screen DPI to the stored
 * AutoScaleDimensions. It then stores the current DPI, so a later resume computes a factor of 1
 * and does not scale again. In the None and Inherit modes no scaling happens, and the default
 * style appearance is not applied.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Renvaren.UIElements.Design;
using SC = System.ComponentModel.Design;
using DS = System.ComponentModel.Design.Serialization;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	[Designer(typeof(UIUserPanelDocumentDesigner), typeof(SC.IRootDesigner))]
	[Designer(typeof(UIElementDesigner), typeof(SC.IDesigner))]
	[DS.DesignerSerializer(typeof(UIUserPanelCodeDomSerializer), typeof(DS.CodeDomSerializer))]
	public class UIUserPanel : UIPanel
	{
		#region members

		private SizeF m_autoScaleDimensions = SizeF.Empty;
		private AutoScaleMode m_autoScaleMode = AutoScaleMode.Inherit;
		#endregion

		public UIUserPanel()
			: base()
		{
		}
		/// <summary>
		/// Scaling runs while the suspend count is still 1, before the base resume, so only the
		/// outermost resume scales; the panel is invalidated once the count has reached zero.
		/// </summary>
		public override void ResumeLayout()
		{
			if (m_layoutSuspend == 1)
				PerformAutoScale(true, false);
			base.ResumeLayout();
			if (m_layoutSuspend == 0)
				Invalidate();
		}


		/// <summary>
		/// included and excluded pick which of Scale's two arguments gets the factor, and the other
		/// stays empty. Layout is suspended for the whole scaling pass and resumed in finally, even
		/// if Scale throws.
		/// </summary>
		private void PerformAutoScale(bool included, bool excluded)
		{
			bool changed = false;
			try
			{
				if (m_autoScaleMode == AutoScaleMode.Dpi)
				{
					this.SuspendAllLayout(this);
					changed = true;
					SizeF sizeIn = SizeF.Empty;
					SizeF sizeEx = SizeF.Empty;
					SizeF factor = AutoScaleFactor;
					if (included)
						sizeIn = factor;
					if (excluded)
						sizeEx = factor;
					Scale(sizeIn, sizeEx);
					m_autoScaleDimensions = this.CurrentAutoScaleDimensions;
				}
			}
			finally
			{
				if (changed)
					this.ResumeAllLayout(this);
			}
		}

		#region AutoScale Region
		[Category("Layout")]
		[Description("Determines how the element will scale when screen resolution change.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public AutoScaleMode AutoScaleMode
		{
			get { return m_autoScaleMode; }
			set
			{
				// Only None, Dpi and Inherit are accepted; any other value throws before the field
				// is touched.
				switch (value)
				{
					case AutoScaleMode.None:
					case AutoScaleMode.Dpi:
					case AutoScaleMode.Inherit:
						break;
					default:
						throw new ArgumentException();
				}
				if (m_autoScaleMode != value)
				{
					m_autoScaleMode = value;
				}
			}
		}
		[Localizable(true)]
		[Browsable(false)]
		[Category("Layout")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public SizeF AutoScaleDimensions
		{
			get { return m_autoScaleDimensions; }
			set
			{
				if (value.Width < 0 || value.Height < 0)
					throw new ArgumentException();
				m_autoScaleDimensions = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SizeF CurrentAutoScaleDimensions
		{
			get
			{
				// In Dpi mode this is the live screen DPI; in the other modes it is the stored
				// dimensions, which gives a factor of 1.
				if (m_autoScaleMode == AutoScaleMode.Dpi)
				{
					Size dpi = Renvaren.Drawing.GraphicsEx.CurrentDpi;
					return new SizeF(dpi.Width, dpi.Height);
				}
				return m_autoScaleDimensions;
			}
		}
		protected SizeF AutoScaleFactor
		{
			get
			{
				float widthFactor = 1f;
				float heightFactor = 1f;
				// Empty stored dimensions mean there is no reference, so the factor stays 1.
				// Example: designed at 96 by 96 and now running at 144 by 144 gives a factor of
				// 1.5 on each axis.
				if (!m_autoScaleDimensions.IsEmpty)
				{
					SizeF current = CurrentAutoScaleDimensions;
					widthFactor = current.Width / m_autoScaleDimensions.Width;
					heightFactor = current.Height / m_autoScaleDimensions.Height;
				}
				return new SizeF(widthFactor, heightFactor);
			}
		}
		#endregion

		internal override void SetDefaultAppearance(UIElementAppearance p, UIStyle style)
		{
			//leave original appearance
		}
	}
}
