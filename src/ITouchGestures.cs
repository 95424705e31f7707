using System.ComponentModel;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Defines the touch gesture handling of an element.
	/// </summary>
    public interface ITouchGestures
    {
		#region Element events

        /// <summary>
        /// Occurs when the mouse drag started.
        /// </summary> 
        [Category("Mouse"), Description("Occurs when the mouse drag started.")]
        event UIMouseEventHandler MouseGestureStarted;


		#endregion

		/// <summary>
		/// Each member takes the GestureDirection in question, so an element can answer differently
		/// for horizontal and vertical gestures.
		/// </summary>
		void OnMouseGestureStarted(UIMouseEventArgs e,GestureDirection gesture);
		bool IsTouchGestureEnabled(UIMouseEventArgs e,GestureDirection gesture);
		Rectangle TouchGestureArea(GestureDirection gesture);
    }
}
