using System;
using System.Drawing;
using Renvaren.UIElements.Themes;

namespace Renvaren.UIElements
{
	/// <summary>
	/// The whole look of an element: the normal state (the base class) and the optional pressed,
	/// disabled and focused states. It is either shared with the style it came from or cloned for
	/// one element.
	/// </summary>
	internal class UIElementAppearance : UIAppearance
	{
		internal UIAppearance Pressed;
		internal UIAppearance Disabled;
		internal UIAppearance Focused;

		/// <summary>
		/// The largest border of all states; -1 means it must be computed again.
		/// </summary>
		internal int m_maxAvailableBorder = -1;

		private UIStyle m_style;
		private AppearanceStyle m_appearanceStyle = AppearanceStyle.Default;

		public UIElementAppearance(UIStyle style)
		{
			m_style = style;
			m_brush = new UIBrush();
			m_text = new UIText();
		}

		/// <summary>
		/// Gets the style this appearance belongs to.
		/// </summary>
		internal UIStyle Style
		{
			get { return m_style; }
		}

		public AppearanceStyle AppearanceStyle
		{
			get { return m_appearanceStyle; }
			set { m_appearanceStyle = value; }
		}

		public override void Dispose()
		{
			base.Dispose();
			if (Pressed != null)
			{
				Pressed.Dispose();
				Pressed = null;
			}
			if (Disabled != null)
			{
				Disabled.Dispose();
				Disabled = null;
			}
			if (Focused != null)
			{
				Focused.Dispose();
				Focused = null;
			}
		}

		/// <summary>
		/// The appearance of a state; the normal state is this object itself.
		/// </summary>
		internal UIAppearance Appearance(ElementState state)
		{
			switch (state)
			{
				case ElementState.Pressed:
					return Pressed;
				case ElementState.Disabled:
					return Disabled;
				case ElementState.Focused:
					return Focused;
				default:
					return this;
			}
		}

		/// <summary>
		/// The appearance of a state, created when it does not exist yet.
		/// </summary>
		internal UIAppearance ValidAppearance(ElementState state)
		{
			switch (state)
			{
				case ElementState.Pressed:
					if (Pressed == null)
						Pressed = NewStateAppearance();
					return Pressed;
				case ElementState.Disabled:
					if (Disabled == null)
						Disabled = NewStateAppearance();
					return Disabled;
				case ElementState.Focused:
					if (Focused == null)
						Focused = NewStateAppearance();
					return Focused;
				default:
					return this;
			}
		}

		private UIAppearance NewStateAppearance()
		{
			UIAppearance a = new UIAppearance();
			a.Attach(BrushChangedHandler, TextChangedHandler);
			return a;
		}

		/// <summary>
		/// Stores the brush object itself (not a copy), so a caller may still fill it afterwards.
		/// </summary>
		internal void SetBackground(ElementState state, UIBrush brush)
		{
			m_maxAvailableBorder = -1;
			if (state == ElementState.Normal)
				SetBrushObject(brush);
			else
				ValidAppearance(state).SetBrushObject(brush);
		}

		internal void SetText(ElementState state, UIText text)
		{
			if (state == ElementState.Normal)
				SetNotNull(text);
			else
				ValidAppearance(state).SetTextObject(text);
		}

		/// <summary>
		/// Sets the listeners of brush and text changes of every state, also of the brushes, texts
		/// and states created or set later; null removes them. An element attaches to the
		/// appearance it owns, so a change of it repaints the element.
		/// </summary>
		internal override void Attach(UIBrushEventHandler brushChanged, EventHandler<UITextEventArgs> textChanged)
		{
			base.Attach(brushChanged, textChanged);
			if (Pressed != null)
				Pressed.Attach(brushChanged, textChanged);
			if (Disabled != null)
				Disabled.Attach(brushChanged, textChanged);
			if (Focused != null)
				Focused.Attach(brushChanged, textChanged);
		}

		/// <summary>
		/// The widest border any state draws, so the content keeps clear of it whatever the state.
		/// </summary>
		internal int MaxAvailableBorder
		{
			get
			{
				if (m_maxAvailableBorder < 0)
				{
					int max = UIBrushBase.GetBorderThickness(m_brush);
					if (Pressed != null)
						max = Math.Max(max, UIBrushBase.GetBorderThickness(Pressed.m_brush));
					if (Disabled != null)
						max = Math.Max(max, UIBrushBase.GetBorderThickness(Disabled.m_brush));
					if (Focused != null)
						max = Math.Max(max, UIBrushBase.GetBorderThickness(Focused.m_brush));
					m_maxAvailableBorder = max < 0 ? 0 : max;
				}
				return m_maxAvailableBorder;
			}
		}

		/// <summary>
		/// True when focus changes the background or border, so focus changes need a repaint.
		/// </summary>
		internal bool HasFocusBkgnd
		{
			get { return Focused != null && !UIBrushBase.IsNull(Focused.m_brush); }
		}

		/// <summary>
		/// A deep copy that belongs to the same style.
		/// </summary>
		internal UIElementAppearance Clone()
		{
			UIElementAppearance a = new UIElementAppearance(m_style);
			a.CopyFrom(this);
			return a;
		}

		private void CopyFrom(UIElementAppearance src)
		{
			if (src.m_brush != null)
				Brush.Copy(src.m_brush);
			if (src.m_text != null)
				Text.Copy(src.m_text);
			Pressed = src.Pressed == null ? null : new UIAppearance(src.Pressed);
			Disabled = src.Disabled == null ? null : new UIAppearance(src.Disabled);
			Focused = src.Focused == null ? null : new UIAppearance(src.Focused);
			m_appearanceStyle = src.m_appearanceStyle;
			m_maxAvailableBorder = -1;
			Attach(BrushChangedHandler, TextChangedHandler);
		}

		/// <summary>
		/// Takes over the brushes and texts of src, which is left empty.
		/// </summary>
		internal void Move(UIElementAppearance src)
		{
			if (src == null || src == this)
				return;
			// The source's listeners (its element's) must not follow its brushes and states here.
			src.Attach(null, null);
			if (src.m_brush != null)
				Brush.Move(src.m_brush);
			if (src.m_text != null)
				Text.Copy(src.m_text);
			Pressed = src.Pressed; src.Pressed = null;
			Disabled = src.Disabled; src.Disabled = null;
			Focused = src.Focused; src.Focused = null;
			m_appearanceStyle = src.m_appearanceStyle;
			m_maxAvailableBorder = -1;
			// The moved states take this appearance's listeners instead of the source's.
			Attach(BrushChangedHandler, TextChangedHandler);
		}

		#region compare with the style

		/// <summary>
		/// The appearance of the style, or null when this is that appearance itself.
		/// </summary>
		private UIElementAppearance StyleAppearance
		{
			get
			{
				if (m_style == null)
					return null;
				UIElementAppearance a = m_style.UIBaseAppearance;
				return a == this ? null : a;
			}
		}

		/// <summary>
		/// True when the brush of the state differs from the style's.
		/// </summary>
		internal bool ShouldSerializeBrush(ElementState state)
		{
			UIAppearance mine = Appearance(state);
			UIBrush b = mine == null ? null : mine.m_brush;
			if (m_style != null && m_style.UIBaseAppearance == this)
				return false;
			UIElementAppearance sa = StyleAppearance;
			UIAppearance theirs = sa == null ? null : sa.Appearance(state);
			return !BrushEquals(b, theirs == null ? null : theirs.m_brush);
		}

		/// <summary>
		/// True when the text of the state differs from the style's.
		/// </summary>
		internal bool TextChanged(ElementState state)
		{
			UIAppearance mine = Appearance(state);
			UIText t = mine == null ? null : mine.m_text;
			if (m_style != null && m_style.UIBaseAppearance == this)
				return false;
			UIElementAppearance sa = StyleAppearance;
			UIAppearance theirs = sa == null ? null : sa.Appearance(state);
			UIText st = theirs == null ? null : theirs.m_text;
			if (t == null || t.IsEmpty)
				return !(st == null || st.IsEmpty);
			return !t.Equals(st);
		}

		private static bool BrushEquals(UIBrush a, UIBrush b)
		{
			if (UIBrushBase.IsNull(a))
				return UIBrushBase.IsNull(b);
			return a.Equals(b);
		}

		/// <summary>
		/// True when a named extra brush of the element differs from the brush the style holds
		/// under that name.
		/// </summary>
		internal bool ShouldSerialize(UIBrush brush, string name)
		{
			UIBrush styleBrush = null;
			if (m_style != null)
			{
				UIBrushStyle bs = m_style.GetBrushStyle(name);
				if (bs != null)
					styleBrush = bs.Brush;
			}
			return !BrushEquals(brush, styleBrush);
		}

		/// <summary>
		/// Gives a named extra brush of the element the style's value again.
		/// </summary>
		internal void Reset(UIBrush brush, string name)
		{
			if (brush == null)
				return;
			UIBrush styleBrush = null;
			if (m_style != null)
			{
				UIBrushStyle bs = m_style.GetBrushStyle(name);
				if (bs != null)
					styleBrush = bs.Brush;
			}
			if (styleBrush != null)
				brush.Copy(styleBrush);
			else
				brush.MakeNULL();
		}

		#endregion

		#region serialization

		/// <summary>
		/// Writes every state brush and text that is set (used by styles).
		/// </summary>
		internal void WriteAll(UIWriter writer)
		{
			for (ElementState state = ElementState.Normal; state <= ElementState.Focused; ++state)
			{
				UIAppearance a = Appearance(state);
				if (a == null)
					continue;
				if (!UIBrushBase.IsNull(a.m_brush) || (a.m_brush != null && a.m_brush.m_corner != null))
					a.m_brush.WriteXml(writer, UIStyle.bkgndNames[(int)state]);
				if (a.m_text != null && !a.m_text.IsEmpty)
					a.m_text.WriteXml(writer, UIStyle.txtNames[(int)state]);
			}
		}

		/// <summary>
		/// Writes the state brushes and texts that differ from the style (used by elements with a
		/// cloned appearance).
		/// </summary>
		internal void Write(UIWriter writer)
		{
			for (ElementState state = ElementState.Normal; state <= ElementState.Focused; ++state)
			{
				UIAppearance a = Appearance(state);
				if (a == null)
					continue;
				if (a.m_brush != null && ShouldSerializeBrush(state))
					a.m_brush.WriteXml(writer, UIStyle.bkgndNames[(int)state]);
				if (a.m_text != null && !a.m_text.IsEmpty && TextChanged(state))
					a.m_text.WriteXml(writer, UIStyle.txtNames[(int)state]);
			}
		}

		#endregion
	}
}
