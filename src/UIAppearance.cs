using System;
using System.Drawing;

namespace Renvaren.UIElements
{
	/// <summary>
	/// The look of an element in one state: its background brush and its text. A part that is null
	/// is taken from the normal state.
	/// </summary>
	internal class UIAppearance : IDisposable
	{
		internal UIBrush m_brush;
		internal UIText m_text;
		// Listeners attached to the brush and text, also to those created or set later.
		private UIBrushEventHandler m_brushChanged;
		private EventHandler<UITextEventArgs> m_textChanged;

		public UIAppearance()
		{
		}

		internal UIAppearance(UIAppearance src)
		{
			if (src.m_brush != null)
				m_brush = new UIBrush(src.m_brush);
			if (src.m_text != null)
				m_text = new UIText(src.m_text);
		}

		public virtual void Dispose()
		{
			Attach(null, null);
			if (m_brush != null)
			{
				m_brush.Dispose();
				m_brush = null;
			}
			m_text = null;
		}

		/// <summary>
		/// Gets the brush, creating an empty one when there is none.
		/// </summary>
		public UIBrush Brush
		{
			get
			{
				if (m_brush == null)
					SetBrushObject(new UIBrush());
				return m_brush;
			}
		}

		/// <summary>
		/// Gets the text, creating an empty one when there is none.
		/// </summary>
		public UIText Text
		{
			get
			{
				if (m_text == null)
					SetTextObject(new UIText());
				return m_text;
			}
		}

		internal UIBrush GetBrush()
		{
			return m_brush;
		}

		/// <summary>
		/// Sets background (a Color or a GradientColor), border and text colour; a negative
		/// thickness keeps the current one. The brush raises no event, callers notify once.
		/// </summary>
		internal void Set(object bkgnd, Color border, Color text, int thickness)
		{
			Brush.SetBrush(bkgnd, border, thickness, false);
			if (text.A != 0 || m_text != null)
				Text.ForeColor = text;
		}

		internal void Set(object bkgnd, Color border, Color text)
		{
			Set(bkgnd, border, text, -1);
		}

		internal void SetText(Font font, Color foreColor)
		{
			UIText t = Text;
			t.Font = font;
			t.ForeColor = foreColor;
		}

		/// <summary>
		/// Takes the values of brush when it is not null; an existing brush is kept and copied into,
		/// so its listeners stay attached.
		/// </summary>
		internal void SetNotNull(UIBrush brush)
		{
			if (brush == null)
				return;
			if (m_brush == null)
				SetBrushObject(brush);
			else if (m_brush != brush)
				m_brush.Copy(brush);
		}

		internal void SetNotNull(UIText text)
		{
			if (text == null)
				return;
			if (m_text == null)
				SetTextObject(text);
			else if (m_text != text)
				m_text.Copy(text);
		}

		/// <summary>
		/// Clears the background and border of the brush.
		/// </summary>
		internal void ResetBrush()
		{
			if (m_brush != null)
				m_brush.Reset();
		}

		/// <summary>
		/// Replaces the brush, moving the listeners from the old brush to the new one.
		/// </summary>
		internal void SetBrushObject(UIBrush brush)
		{
			if (m_brush != null && m_brushChanged != null)
				m_brush.PropertyChanged -= m_brushChanged;
			m_brush = brush;
			if (m_brush != null && m_brushChanged != null)
				m_brush.PropertyChanged += m_brushChanged;
		}

		/// <summary>
		/// Replaces the text, moving the listeners from the old text to the new one.
		/// </summary>
		internal void SetTextObject(UIText text)
		{
			if (m_text != null && m_textChanged != null)
				m_text.PropertyChanged -= m_textChanged;
			m_text = text;
			if (m_text != null && m_textChanged != null)
				m_text.PropertyChanged += m_textChanged;
		}

		/// <summary>
		/// Sets the listeners of brush and text changes (null removes them).
		/// </summary>
		internal virtual void Attach(UIBrushEventHandler brushChanged, EventHandler<UITextEventArgs> textChanged)
		{
			if (m_brush != null && m_brushChanged != null)
				m_brush.PropertyChanged -= m_brushChanged;
			if (m_text != null && m_textChanged != null)
				m_text.PropertyChanged -= m_textChanged;
			m_brushChanged = brushChanged;
			m_textChanged = textChanged;
			if (m_brush != null && m_brushChanged != null)
				m_brush.PropertyChanged += m_brushChanged;
			if (m_text != null && m_textChanged != null)
				m_text.PropertyChanged += m_textChanged;
		}

		internal UIBrushEventHandler BrushChangedHandler
		{
			get { return m_brushChanged; }
		}

		internal EventHandler<UITextEventArgs> TextChangedHandler
		{
			get { return m_textChanged; }
		}

		#region static helpers for the optional state appearances

		internal static void Set(ref UIAppearance a, object bkgnd, Color border, Color text, int thickness)
		{
			if (a == null)
				a = new UIAppearance();
			a.Set(bkgnd, border, text, thickness);
		}

		internal static void Set(ref UIAppearance a, object bkgnd, Color border, Color text)
		{
			Set(ref a, bkgnd, border, text, -1);
		}

		internal static void SetForeColor(ref UIAppearance a, Color foreColor)
		{
			if (a == null)
				a = new UIAppearance();
			a.Text.ForeColor = foreColor;
		}

		internal static void SetNotNull(ref UIAppearance a, UIBrush brush)
		{
			if (brush == null)
				return;
			if (a == null)
				a = new UIAppearance();
			a.SetNotNull(brush);
		}

		internal static void SetNotNull(ref UIAppearance a, UIText text)
		{
			if (text == null)
				return;
			if (a == null)
				a = new UIAppearance();
			a.SetNotNull(text);
		}

		internal static bool HasBrush(UIAppearance a)
		{
			return a != null && !UIBrushBase.IsNull(a.m_brush);
		}

		internal static UIBrush GetBrush(UIAppearance a)
		{
			return a == null ? null : a.m_brush;
		}

		#endregion
	}
}
