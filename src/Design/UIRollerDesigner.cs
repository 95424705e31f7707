/*
 * Designer for a roller element: it passes a type-name string and a list of property names to the
 * base control designer. After the designer creates a component, it fills that component's
 * StringData property with three placeholder items. This happens only when the component's full
 * type name matches the roller name, compared case-insensitively.
 */
namespace Renvaren.UIElements.Design
{
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Designer for <see cref="UIRoller" />
	/// </summary>
	public class UIRollerDesigner : UIControlDesigner
	{
		/// <summary>
		/// Property names handed to the base constructor along with the panel type name; being
		/// static, one array is shared by every designer instance.
		/// </summary>
		private static string[] ignoreProperties = new string[] {    "Font",
																	 "SelectedFont",
																	 "AppearanceStyle", 
																	 "BackColor", 
																	 "BackgroundImage", 
																	 "BackgroundImageLayout", 
																	 "BackgroundImageProperties", 
																	 "BackgroundGradient", 
																	 "BorderColor", 
																	 "BorderThickness", 
																	 "RoundedCornerRadius", 
																	 "RoundedCornerStyles", 
																	 "IsFocusable", 
																	 "DocumentMinSize", 
																	 "BounceMode", 
																	 "TabIndex", 
																	 "TabStop", 
																	 "EnableAutoResizeCell", 
																	 "AutoSize", 
																	 "Location", 
																	 "Size", 
																	 "Layout",
																	 "Margin",
																	 "HorizontalAlignment", 
																	 "VerticalAlignment",
																	 };
		/// <summary>
		/// Initializes a new instance of UIRollerDesigner.
		/// </summary>
		public UIRollerDesigner() : base("Renvaren.UIElements.UIRollerPanel", ignoreProperties)
		{
		}

		/// <summary>
		/// Adds default values for roller after element creation via designer interface.
		/// </summary>
		protected override void AddDefaultData()
		{
			// Default data is added only to the roller itself.
			if (string.Compare(this.Component.GetType().FullName, "Renvaren.UIElements.UIRoller", true) != 0)
				return;

			// Properties are looked up by name through TypeDescriptor, so the roller type is never
			// referenced directly. A missing StringData property leaves the component unchanged.
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this.Component);
			if (props != null)
			{
				PropertyDescriptor setProp = props["StringData"];
				if (setProp != null)
				{
					// Three starter entries so a newly placed roller shows content on the design
					// surface.
					string[] defStringData = new string[3] { "Item 1", "Item 2", "Item 3"};
					setProp.SetValue(this.Component, defStringData);
				}
			}
		}
	}
}
