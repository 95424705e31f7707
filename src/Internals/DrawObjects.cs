/*
 * Resolves and caches the background, border, corner and text drawing objects for one element in
 * one state, then paints with them. Initialize merges the element's base brush with its state
 * brush and, when the element is pressed and focused, the focused border. InitText walks a
 * fallback chain from the state appearance to the base appearance, then the parent, then defaults,
 * to find the font and colors. The Flags bits in m_flagsEx record the cached state and which parts
 * are stale; Initialize and InitDraw rebuild only stale parts, and Empty marks everything stale. A
 * paint pass calls StartDraw first, then FillRectangle, then DrawBorder, and these share the
 * per-pass border bits in m_tmpFlags so the border is drawn once.
 */
using Renvaren.Drawing;
using System.Drawing;

namespace Renvaren.UIElements.Internals
{
    // all the drawing objects of the element
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    class DrawObjects : UIBrushBase
    {

        /// <summary>
        /// The low two bits hold the cached ElementState, so StateMask equals Focused (3). The
        /// higher bits mark ownership of the fore brush and which drawing parts must be rebuilt.
        /// </summary>
        [System.Flags]
        internal enum Flags : ushort
        {
            Normal		= 0,
            Pressed		= 1,
            Disabled	= 2,
            Focused		= 3,
            StateMask	= 3,  
            /// <summary>
            /// Set only while m_foreBrush was created here; a brush borrowed from the parent leaves
            /// it clear, so that brush is never disposed here.
            /// </summary>
            DisposeForeBrush = 1 << 4,
            FontChanged = 1 << 6,
            BkgndChanged = 1 << 7,
            Empty = FontChanged|BkgndChanged|1 << 11,
            DrawChanged = FontChanged|BkgndChanged
        }

        /// <summary>
        /// Starts with both change bits set so the first Initialize or InitDraw builds everything.
        /// </summary>
        internal Flags m_flagsEx = Flags.DrawChanged;


        public Color BackColor
        {
            get { return m_brush.Color; }
        }

        internal void SetTempBackColor(Color col, SolidBrush brs)
        {
            m_brush = brs;
        }

        /// <summary>
        /// Releases the cached corner and shadow brush and disposes the fore brush only when it is
        /// owned. It then sets both change bits so the next Initialize recomputes everything from
        /// scratch.
        /// </summary>
        public void Empty()
        {
            m_flags = 0;
            if (m_corner != null)
                m_corner.Free();
            if (m_shadowForeBrush != null)
            {
                m_shadowForeBrush.Dispose();
                m_shadowForeBrush = null;
            }
            if (m_foreBrush != null && (m_flagsEx & Flags.DisposeForeBrush) != 0)
                m_foreBrush.Dispose();
            m_foreBrush = null;
            m_flagsEx = Flags.DrawChanged;
        }

        public void Initialize(UIElement element, ElementState style)
        {
            // Compares the stored low two bits with the requested state; a different state forces
            // a full rebuild even if nothing else changed.
            if (((ushort)(m_flagsEx) & (ushort)Flags.StateMask) != (ushort)style)
                m_flagsEx |= Flags.DrawChanged;

            if ((m_flagsEx & (Flags.DrawChanged)) != 0)
            {
                UIElement parent = element.Parent;

                // The parent is brought up to date first because InitText may copy the parent's
                // draw font, fore color and fore brush.
                if (parent != null && ((parent.m_actualDrawObjects.m_flagsEx & Flags.DrawChanged) != 0))
                    parent.m_actualDrawObjects.Initialize(parent, parent.State);
                // Children are told which parts changed so they rebuild too.
                element.ResetChildrenDrawObject(m_flagsEx & Flags.DrawChanged);
                if ((m_flagsEx & Flags.BkgndChanged) != 0)
                {
                    UIElementAppearance elementApp = element.m_baseAppearance;
                    UIBrush br = null;
                    UIAppearance app;

                    // Clearing the state bits before OR-ing in the new state keeps the low two
                    // bits a single state value.
                    m_flagsEx &= unchecked(~(Flags.BkgndChanged | Flags.StateMask)); // remove flags (have to be re-filled)
                    m_flagsEx |= (Flags)style;							    // set the element state


                    // The border is preset as done here; StartDraw recomputes these bits for each
                    // paint pass.
                    m_tmpFlags &= ~BrushFlagsEx.ExternBorderDraw;
                    m_tmpFlags |= BrushFlagsEx.BorderDone;

                    // -1 marks that no thickness has been set yet; it is clamped to 0 only after
                    // all brushes are merged.
                    m_borderThickness = -1;
                    m_borderBrush = null;
                    m_gradient = null;
                    m_brush = null;
                    m_imageBrush = null;

                    if ((br = elementApp.m_brush) != null)
                    {
                        m_borderThickness = br.m_borderThickness;
                        m_borderBrush = br.BorderBrush;
                        m_brush = br.m_brush;
                        m_gradient = br.m_gradient;
                        m_imageBrush = br.m_imageBrush;
                    }

                    // For a non-normal state the state brush overlays the base. Only a positive
                    // thickness or a non-default border brush replaces the base value, and a fill
                    // replaces the base fill as a whole (brush, gradient and image together).
                    // Example: a base with thickness 1 and a red fill, plus a pressed brush with
                    // thickness 0 and no fill, gives thickness 1 and the red fill.
                    if (style != ElementState.Normal)
                    {
                        if ((app = elementApp.Appearance(style)) != null)
                        {
                            if ((br = app.m_brush) != null)
                            {
                                if (br.m_borderThickness > 0)
                                    m_borderThickness = br.m_borderThickness;

                                if (!br.HasDefaultBorderBrush)
                                    m_borderBrush = br.BorderBrush;

                                if (br.HasFill)
                                {
                                    m_brush = br.m_brush;
                                    m_gradient = br.m_gradient;
                                    m_imageBrush = br.m_imageBrush;
                                }
                                else
                                {
                                    // br falls back to the base brush so the rounded-corner step
                                    // below uses the fill that is actually drawn.
                                    br = elementApp.m_brush;
                                }
                            }
                        }
                    }

                    // A pressed, focused element takes its border from the focused appearance.
                    // Here a thickness of 0 is accepted, so focus can remove the border.
                    if (!element.HasFlags(ElementInternalFlags.PassiveTemplate) && style == ElementState.Pressed && element.Focused)
                    {
                        UIBrush focBr = null;
                        app = elementApp.Focused;
                        if (app != null)
                        {
                            if ((focBr = app.m_brush) != null)
                            {
                                if (focBr.m_borderThickness >= 0)
                                    m_borderThickness = focBr.m_borderThickness;
                                if (!focBr.HasDefaultBorderBrush)
                                    m_borderBrush = focBr.BorderBrush;
                            }
                        }
                    }

                    // The corner is set before the checks below, which depend on whether m_corner
                    // is null.
                    SetCornerRound(element.GetCornerRoundRadius, element.RoundedCornerStyles);
                    if (m_borderThickness < 0) m_borderThickness = 0;
                    if (m_borderBrush == null)
                        m_borderBrush = m_emptyBrush;

                    // With rounded corners, a gradient or image fill needs clipping to the rounded
                    // area. A plain colored fill with no border instead gets a 1-pixel border in
                    // the fill's brush, so the rounded edge is drawn in the fill color.
                    if (m_corner != null)
                    {
                        if ((m_gradient != null && m_gradient.CanDraw) || (m_imageBrush != null && m_imageBrush.m_image != null))
                            m_tmpFlags |= BrushFlagsEx.NeedClipRoundedArea;
                        else if (m_borderThickness == 0 && br != null)
                        {
                            if (br.BackColor.A > 0)
                            {
                                m_borderBrush = br.FillBrush;
                                m_borderThickness = 1;
                            }
                        }
                    }

                    // Chooses the fill and border drawing routines from the values just set.
                    SetDelegates();
                }

                // Text objects are rebuilt separately from the background and only when the font
                // bit is set.
                if ((m_flagsEx & Flags.FontChanged) != 0)
                    InitText(element, style);
            }
        }


        /// <summary>
        /// Rebuilds the drawing values from an explicitly given brush instead of the element's
        /// appearance. It does so only when a change bit is set or the corner style or radius
        /// differs from the cached corner; with no cached corner, All and 0 count as current. Both
        /// change bits are cleared, so a later StartDraw does not call Initialize.
        /// </summary>
        internal void InitDraw(UIPaintEventArgs e, UIBrush brush, Renvaren.Drawing.RoundedCornerStyles style, int cornerRadius)
        {
            //draw method depends on border thickness and borderBrush, gradient and image
            RoundedCornerStyles curStyle = m_corner == null ? RoundedCornerStyles.All : m_corner.m_style;
            int curRound = m_corner == null ? 0 : m_corner.m_radius;

            if ((m_flagsEx & Flags.DrawChanged) != 0 || curStyle != style || curRound != cornerRadius)
            {
                //reset flags
                m_flagsEx &= unchecked(~Flags.DrawChanged);
                SetCornerRound(cornerRadius, style);

                m_borderThickness = brush.m_borderThickness;
                // A negative thickness from the brush means no border and is clamped to 0.
                if (m_borderThickness < 0)
                    m_borderThickness = 0;

                m_gradient = UIBrushBase.IsGradientBrush(brush) ? brush.m_gradient : null;
                m_brush = brush.m_brush;
                m_imageBrush = brush.m_imageBrush;
                m_borderBrush = brush.m_borderBrush;

                // An image brush with no image or a zero-width image is dropped, so no image
                // drawing is selected.
                if (m_imageBrush != null && (m_imageBrush.m_image == null || m_imageBrush.m_image.Width == 0))
                    m_imageBrush = null;

                // Without a virtual buffer the rounded corner is discarded, so drawing uses square
                // corners.
                if (e.VirtualBuffer == null)
                {
                    Color bkC = m_borderBrush.Color;
                    this.m_corner = null;
                    if (bkC.A > 0 && bkC.A < 255)
                        bkC = System.Drawing.Color.FromArgb(bkC.R, bkC.G, bkC.B);
                }

                SetDelegates();
            }
        }

        /// <summary>
        /// Runs at the start of each paint pass: it refreshes stale values, then resets the
        /// per-pass border bits. BorderDone is preset when there is no border to draw, so
        /// DrawBorder does nothing in that pass.
        /// </summary>
        internal void StartDraw(UIElement element)
        {
            //check colors
            if ((m_flagsEx & Flags.DrawChanged) != 0)
                this.Initialize(element, element.State);

            m_tmpFlags &= ~(BrushFlagsEx.ExternBorderDraw | BrushFlagsEx.BorderDone);

            if (m_borderThickness <= 0 || m_borderBrush == null)
                m_tmpFlags |= BrushFlagsEx.BorderDone;
        }

        internal void FillRectangle(UIPaintEventArgs e, Rectangle r, System.Drawing.Point origin)
        {
            // ExternBorderDraw means the border is drawn later through DrawBorder, so only the
            // fill is painted here. Otherwise Draw paints fill and border together and marks the
            // border done.
            if ((m_tmpFlags & BrushFlagsEx.ExternBorderDraw) != 0)
                Fill(e, r); //array of filling fuctions for different cases (used when borders are painted later)
            else
            {
                //array of filling fuctions for different cases (Border and Fill)
                Draw(e, r);
                m_tmpFlags |= BrushFlagsEx.BorderDone;
            }
        }

        internal void DrawBorder(UIPaintEventArgs e, Rectangle rect)
        {
            // Draws only when a border exists and neither FillRectangle nor StartDraw has marked
            // it done, so calling it after a combined Draw paints nothing. Rounded borders take
            // the rounded path, and others a solid frame.
            if ((m_flags & BrushFlags.HasBorder) != 0 && (m_tmpFlags & BrushFlagsEx.BorderDone) == 0)
            {
                if ((m_flags & BrushFlags.HasRound) != 0)
                    this.DrawRoundedRect(e, rect, false, true);
                else
                    SolidFrame(e, rect);
            }
        }

        internal bool HasRoundClip
        {
            get { return ((m_tmpFlags & BrushFlagsEx.HasRoundClip) != 0); }
        }

        Color m_foreColor;
        SolidBrush m_shadowForeBrush, m_foreBrush;
        Font m_font;

        public Color ForeColor
        {
            get { return m_foreColor; }
            set
            {
                // A borrowed brush is dropped without being disposed. An owned brush is recolored
                // in place when the new color is opaque; otherwise it is disposed, and ForeBrush
                // creates a new one on next use.
                if (m_foreColor != value)
                {
                    m_foreColor = value;
                    if ((m_flagsEx & Flags.DisposeForeBrush) == 0)
                        m_foreBrush = null;
                    if (m_foreBrush != null)
                    {
                        if (value.A != 255)
                        {
                            m_foreBrush.Dispose();
                            m_foreBrush = null;
                        }
                        else
                            m_foreBrush.Color = value;
                    }
                }
            }
        }

        public SolidBrush ShadowForeBrush  
        {
            get {return m_shadowForeBrush;}
        }
        public SolidBrush ForeBrush 
        {
            // Created lazily from m_foreColor and marked as owned, so Empty and InitText know to
            // dispose it.
            get 
            {
                if (m_foreBrush == null) {
                    m_foreBrush = new SolidBrush(m_foreColor);
                    m_flagsEx |= Flags.DisposeForeBrush;
                }
                return m_foreBrush;
            }
        }
        public Font Font 
        {
            get {return m_font;}
        }
        

        /// <summary>
        /// Resolves font, fore color and shadow color, treating a null font or zero alpha as not
        /// set (Color.Empty has alpha 0). The order is: state appearance, then base appearance for
        /// non-normal states, then the parent's draw values, then UIControl.DefaultFont and
        /// SystemColors.ControlText. The shadow is looked up further only while the font or fore
        /// color is still missing, and it may stay transparent.
        /// </summary>
        void InitText(UIElement element, ElementState state)
        {
            UIAppearance a = element.m_baseAppearance.Appearance(state);
            UIControl parent;
            SolidBrush parentBr = null;
            UIText text;
            Color cc = Color.Empty;
            Color cs = Color.Empty;
            Font f = null;

            if (a != null)
            {
                if ((text = a.m_text) != null)
                {
                    cc = text.ForeColor;
                    f = text.Font;
                    cs = text.ForeShadow;
                }
            }

            if (f == null || cc.A == 0)
            {
                if (state != ElementState.Normal)
                {
                    UIElementAppearance el = element.m_baseAppearance;
                    a = el;
                    if (el != null)
                    {
                        if ((text = a.m_text) != null)
                        {
                            if (f == null)
                                f = text.Font;
                            if (cc.A == 0)
                                cc = text.ForeColor;
                            if (cs.A == 0)
                                cs = text.ForeShadow;
                        }
                    }
                }

                if ((f == null || cc.A == 0) && (parent = element.Parent) != null)
                {
                    if (f == null)
                        f = parent.DrawFont;
                    if (cc.A == 0)
                    {
                        // Taking the parent's color also takes its brush, which is shared below
                        // instead of creating a new one.
                        cc = parent.DrawForeColor;
                        parentBr = parent.DrawForeBrush;
                    }
                    if (cs.A == 0)
                        cs = parent.ForeShadow;
                }

                if (f == null)
                    f = UIControl.DefaultFont;
                if (cc.A == 0)
                    cc = SystemColors.ControlText;
                
            }


            // Assigned through the property so an owned fore brush is recolored or released.
            this.ForeColor = cc;
            m_font = f;

            // A transparent shadow means no shadow, so the brush is disposed and the draw calls
            // receive null.
            if (cs.A == 0)
            {
                if (m_shadowForeBrush != null)
                {
                    m_shadowForeBrush.Dispose();
                    m_shadowForeBrush = null;
                }
            }
            else
            {
                if (m_shadowForeBrush == null)
                    m_shadowForeBrush = new SolidBrush(cs);
                else
                    m_shadowForeBrush.Color = cs;
            }

            // The parent's brush replaces any owned one, and the ownership bit is cleared so Empty
            // and ForeColor never dispose the parent's brush.
            if (parentBr != null)
            {
                if (m_foreBrush != null && (m_flagsEx & Flags.DisposeForeBrush) != 0)
                    m_foreBrush.Dispose();
                m_foreBrush = parentBr;
                m_flagsEx &= unchecked(~Flags.DisposeForeBrush);
            }

            // Clearing this bit stops Initialize from rerunning InitText until the font is marked
            // changed again.
            m_flagsEx &= unchecked(~Flags.FontChanged);
        }


        public void DrawString(UIElement element, System.Drawing.Graphics gx, string txt, Rectangle rect,
                Alignment textAlignment, DrawStringOptions drawOptions)
        {
            GraphicsEx.DrawAlignedString(gx, txt, m_font, this.ForeBrush, m_shadowForeBrush, rect, textAlignment, drawOptions);
        }

        /// <summary>
        /// A null foreBrush falls back to this object's ForeBrush, and no draw options are passed.
        /// </summary>
        public void DrawString(UIElement element, System.Drawing.Graphics gx, string txt, Rectangle rect, Brush foreBrush, Alignment textAlignment)
        {
            if (foreBrush == null)
                foreBrush = this.ForeBrush;
            GraphicsEx.DrawAlignedString(gx, txt, m_font, foreBrush, m_shadowForeBrush, rect, textAlignment, 0);
        }
    }
}
