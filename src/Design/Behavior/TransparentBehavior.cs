using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;


namespace Renvaren.UIElements.Design.Behavior
{
	/// <summary>
	/// Behavior that ignores drag and drop operations.
	/// </summary>
	public class TransparentBehavior : System.Windows.Forms.Design.Behavior.Behavior
	{
		UIElementDesigner m_designer;

		/// <summary>
		/// TransparentBehavior ctor
		/// </summary>
		/// <param name="designer">designer we are helping</param>
		public TransparentBehavior(UIElementDesigner designer)
		{	
			// The designer is stored here; no method shown reads it.
			this.m_designer = designer;
		}
	
		/// <summary>
		/// overrided base-class method
		/// </summary>
		/// <param name="g">Glyph for this behavior</param>
		/// <param name="e">relevant Drag event args</param>
		public  override void OnDragDrop(Glyph g, DragEventArgs e) 
		{
		}

		/// <summary>
		/// overrided base-class method
		/// </summary>
		/// <param name="g">Glyph for this behavior</param>
		/// <param name="e">relevant Drag event args</param>
		public  override void OnDragEnter(Glyph g, DragEventArgs e) 
		{
		}

		/// <summary>
		/// overrided base-class method
		/// </summary>
		/// <param name="g">Glyph for this behavior</param>
		/// <param name="e">relevant event args</param>
		public  override void OnDragLeave(Glyph g, EventArgs e) 
		{
		}

		/// <summary>
		/// overrided base-class method
		/// </summary>
		/// <param name="g">Glyph for this behavior</param>
		/// <param name="e">relevant Drag event args</param>
		public  override void OnDragOver(Glyph g, DragEventArgs e) 
		{
		}

		/// <summary>
		/// overrided base-class method
		/// </summary>
		/// <param name="g">Glyph for this behavior</param>
		/// <param name="e">relevant feedback event args</param>
		public  override void OnGiveFeedback(Glyph g, GiveFeedbackEventArgs e) 
		{
		}
	}
}
