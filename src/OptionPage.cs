/*
 * A page of the option view that owns its own section collection. It creates the collection on
 * first access and keeps its view owner in step with the page's parent collection. Disposing the
 * page disposes all of its sections.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using Renvaren.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Represents a page of <see cref="UIOptionView"/>.
	/// </summary>
	[Designer(typeof(Renvaren.UIElements.Design.OptionPageDesigner))]
	public class OptionPage : OptionBasePage
	{
		#region Construct/Destruct

		public OptionPage() : base(null)
		{
		}

		/// <summary>
		/// Adopts the given collection as is; its Owner changes only when the page's parent
		/// collection changes.
		/// </summary>
		internal OptionPage(OptionSectionCollection sections)
			: base(null)
		{
            this.m_sections = sections;
		}

		public OptionPage(string title) : base(title)
		{
		}

		public OptionPage(OptionLabelType type, string title, string subtitle)
			: base(type, title, subtitle)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_sections != null)
				{
					// Disposes sections from last to first, then clears the collection.
					for (int i = m_sections.Count - 1; i >= 0; i--)
						m_sections[i].Dispose();
					m_sections.Clear();
				}
			}
			// Reset even when not disposing, so a later read of Sections builds a new, empty
			// collection.
			m_sections = null;
			base.Dispose(disposing);
		}
		#endregion Construct/Destruct

		#region Design-Time

        [Category("Appearance")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public OptionSectionCollection Sections
        {
            get
            {
                if (m_sections == null)
                    m_sections = new OptionSectionCollection(this.ParentCollection != null ? this.ParentCollection.Owner : null);
                return m_sections;
            }
        }

        #endregion Design-Time

		#region Overriden from OptionItem

		protected override void
			OnParentCollectionChanged(EventArgs e)
		{
			// Reading Sections may create the collection here; SetOwner also re-attaches every
			// section's items so they reach the new view.
			this.Sections.SetOwner(this.ParentCollection != null ? this.ParentCollection.Owner : null);
			base.OnParentCollectionChanged (e);
		}

		#endregion

		#region Private Data Members

		private OptionSectionCollection m_sections;

		#endregion Private Data Members
	}
}
