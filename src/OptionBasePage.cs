using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using Renvaren.Drawing;
using Renvaren.UIElements.Themes;


namespace Renvaren.UIElements
{
	/// <summary>
	/// Base class for option item used for creating sub forms in option view.
	/// </summary>
	[System.ComponentModel.Designer(typeof(Renvaren.UIElements.Design.OptionItemDesigner), typeof(System.ComponentModel.Design.IDesigner))]	
	public class OptionBasePage : OptionLabel
	{
		#region constructors/destructors
		#region OptionBasePage
		/// <summary>
		/// The title is null when none is given.
		/// </summary>
		public OptionBasePage()
			: this(null)
		{
		}
		#endregion

		#region OptionBasePage
		/// <summary>
		/// Initializes a new instance of the <see cref="OptionBasePage"/> class.
		/// </summary>
		/// <param name="title">The title of first (bold) option item text line.</param>
		public OptionBasePage(string title)
			:
			base(title)
		{
		}
		#endregion

		#region OptionBasePage
		/// <summary>
		/// Initializes a new instance of the <see cref="OptionBasePage"/> class.
		/// </summary>
		/// <param name="type">Determines component behavior   option item text.</param>
		/// <param name="title">The title of first (bold) option item text line.</param>
		/// <param name="subtitle">The subtitle of the second (normal) option item text line. Only valid with OptionLabelType equal to OptionLabelType.Description.</param>
		public OptionBasePage(OptionLabelType type, string title, string subtitle)
			: base(type, title, subtitle)
		{
		}
		#endregion
		#endregion

		#region DrawRightControl
		/// <summary>
		/// Draws the element.
		/// </summary>
		/// <param name="e">Control PaintEventArgs for drawing.</param>
		/// <param name="rect">Option item part bounds.</param>
		/// <param name="pos">The associated option item position.</param>
		protected internal override void DrawRightControl(UIPaintEventArgs e, Rectangle rect, Point pos)
		{
			// Draws only the arrow bitmap at the right edge, vertically centered, inset by a
			// DPI-scaled 5-pixel margin.
			Bitmap img = ArrowBitmap;
			if (img != null)
			{
				int iw = img.Width;
				int ih = img.Height;
				const int margin = 5;
				Rectangle irect = new Rectangle(rect.Right - iw - Constants.DPIScaleX(margin), rect.Top + (rect.Height - ih) / 2, iw, ih);
				e.Graphics.DrawImageEx(img, irect, 0, 0, iw, ih, null);
			}
		}
		#endregion

		/// <summary>
		/// Indicates the arrow bitmap which will be shown on the right side.
		/// </summary>
		[Category("Appearance")]
		public virtual Bitmap ArrowBitmap
		{
			get
			{
				if (m_actionImage == null)
				{
					// Goes through the setter, so the first load also invalidates the item.
					ArrowBitmap = UIThemeManager.CurrentTheme.LoadImage(ResourceImagesName.ArrowRight);
				}

				return m_actionImage;
			}
			set
			{
				m_actionImage = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Determines whether <see cref="ArrowBitmap"/> property should persistent. 
		/// </summary>
		/// <returns>True if the property should be persisted, otherwise false.</returns>
		protected bool ShouldSerializeArrowBitmap()
		{
			// Persists the image only when it differs from the theme's right arrow. This is a
			// reference comparison, so it relies on the theme returning the same instance.
			return m_actionImage != null && m_actionImage != UIThemeManager.CurrentTheme.LoadImage(ResourceImagesName.ArrowRight);
		}

		#region GetForm
		/// <summary>
		/// Returns the sub-page to show for this item; null means the item opens no page.
		/// </summary>
		protected internal virtual UIBaseForm GetForm(UIOptionView view)
		{
			return null;
		}
		#endregion

		#region Private members
		private Bitmap m_actionImage;		
		/// <summary>
		/// Fields used by the option view to return to the parent page and restore its scroll
		/// position.
		/// </summary>
		internal OptionBasePage m_parent;
		internal UIScrollView m_scrollView;		
		internal Point m_lastScrollPos = Point.Empty;
		#endregion Private members
	}
}
