namespace Renvaren.UIElements
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.ComponentModel.Design.Serialization;
    using Renvaren.Drawing;

    using System.Xml;
    using System.Windows.Forms;

    using Renvaren.UIElements.Internals;

    internal class Constants
    {
		public static bool IsQVGA
		{
			// True only when the horizontal resolution is exactly 96 DPI, the unscaled base.
			get { return GraphicsEx.CurrentDpi.Width == 96; }
		}
		public static SizeF ScaleFactor
		{
			get
			{
				return new SizeF(GraphicsEx.CurrentDpi.Width / 96f, GraphicsEx.CurrentDpi.Height / 96f);
			}
		}

		public static int DPIScaleX(int x)
		{
			// Integer math multiplies before dividing to keep precision, e.g. 10 at 144 DPI gives
			// 10 * 144 / 96 = 15; results are truncated toward zero.
			return x * GraphicsEx.CurrentDpi.Width / 96;
		}

		public static int DPIScaleY(int y)
		{
			return y * GraphicsEx.CurrentDpi.Height / 96;
		}

		public static Size DPIScaleSize(int x, int y)
		{
			return new Size(x * GraphicsEx.CurrentDpi.Width / 96, y * GraphicsEx.CurrentDpi.Height / 96);
		}

		public static Size DPIScaleSize(Size sz)
		{
			return new Size(sz.Width * GraphicsEx.CurrentDpi.Width / 96, sz.Height * GraphicsEx.CurrentDpi.Height / 96);
		}

		public static Thickness DPIScaleThickness(int l, int t, int r, int b)
		{
			// Left and right scale by horizontal DPI, top and bottom by vertical DPI.
			return new Thickness(l * GraphicsEx.CurrentDpi.Width / 96, t * GraphicsEx.CurrentDpi.Height / 96, r * GraphicsEx.CurrentDpi.Width / 96, b * GraphicsEx.CurrentDpi.Height / 96);
		}

		/// <summary>
		/// Computed once at type load; unlike ScaleFactor these do not follow later changes of
		/// CurrentDpi.
		/// </summary>
		public static float X_DPIScale = GraphicsEx.CurrentDpi.Width / 96f;
		public static float Y_DPIScale = GraphicsEx.CurrentDpi.Height / 96f;

		public static Renvaren.UIElements.ePlatforms Platform = ePlatforms.Desktop;
    }

    internal static class ArrayEx
    {
        public static void Resize<T>(ref T[] array, int newSize)
        {
            Array.Resize<T>(ref array, newSize);
        }
    }

    /// <summary>
    /// Provides a collection of <see cref="UIElements.UIElement"/> objects that can be cast to any type derived from UIElement.
    /// </summary>
    public class UITemplateCollection : CollectionBase, IUISerializable
    {
        /// <summary>
        /// Gets the container which owns this collection.
        /// </summary>
        internal UIControl m_owner;

        /// <summary>
        /// Array of rectangles populated during <see cref="UITemplateCollection.Draw(UIPaintEventArgs, Rectangle)"/> operation.
        /// </summary>
        private Rectangle[] m_ctrlR = new Rectangle[0];

        /// <summary>Initializes a new instance of the <see cref="UITemplateCollection"></see> class.</summary>
		/// <param name="owner">UIElement that shell own current collection.</param>
        public UITemplateCollection(UIControl owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Fills the list with count null entries, which callers are expected to replace before any
        /// method casts entries to UIElement.
        /// </summary>
        internal UITemplateCollection(UIControl owner, int count)
        {
            m_owner = owner;
            for (int i = 0; i < count; i++)
            {
                this.List.Add(null);
            }
        }

		/// <summary>
		/// Retrieves the index of the specified child within this <see cref="UITemplateCollection">collection</see>.
		/// </summary>
		/// <param name="child">The <see cref="UIElements.UIElement"/> being searched for.</param>
		/// <returns>The index of the specified child within this <see cref="UITemplateCollection">collection</see>, if the child is found; otherwise, -1.</returns>
		public int GetChildIndex(UIElement child)
        {
            return this.List.IndexOf(child);
        }

		/// <summary>
        /// Obsolete. Searches for the specified <see cref="UIElements.UIElement"/> and returns the zero-based index of the first occurrence within the entire <see cref="UITemplateCollection"/>.
		/// </summary>
		/// <param name="value">The <see cref="UIElements.UIElement"/>> to locate in the <see cref="UITemplateCollection"/>.</param>
		/// <returns>The zero-based index of the first occurrence of <i>value</i> within the entire <see cref="UITemplateCollection"/>, if found; otherwise, -1.</returns>
		public int IndexOf(UIElement value)
		{
			return this.List.IndexOf(value);
		}

		/// <summary>
		/// Determines whether the <see cref="UITemplateCollection"/> contains a specific value.
		/// </summary>
		/// <param name="value">The <see cref="UIElements.UIElement"/> to locate in the <see cref="UITemplateCollection"/>.</param>
		/// <returns>true if the <see cref="UITemplateCollection"/> contains the specified value; otherwise, false.</returns>
		[Obsolete("Obsolete. Use GetChildIndex instead.", false)]
		public bool Contains(UIElement value)
		{
			return this.List.Contains(value);
		}

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void OnClear()
        {
            int count = this.Count;
            if (count > 0)
            {
                bool suspendState = m_owner.SuspendedRedraw;
  				// Redraw is suspended during removal so the owner is invalidated once at the end
  				// instead of per child.
  				m_owner.SuspendedRedraw = true;
              for (int i = count - 1; i >= 0; i--)
                {
                    this.RemoveAt(i);
                }
                m_owner.SuspendedRedraw = suspendState;
                // Only invalidates when redraw was not already suspended by the caller and the
                // owner is still alive.
                if (!suspendState && !m_owner.m_isDisposed)
                {
                    m_owner.Invalidate();
                }
            }
        }

		internal static void Copy(UITemplateCollection sourceList, int sourceIndex, UITemplateCollection destinationList, int destinationIndex, int length) 
		{
			
			// When the target lies after the source, copying runs backward so overlapping ranges
			// within one list are not overwritten before they are read, e.g. moving 3 items from 0
			// to 1 copies index 2 to 3 first.
			if (sourceIndex < destinationIndex) 
			{
				sourceIndex += length;
				destinationIndex += length;
				while (length > 0)
				{
					destinationList.InnerList[--destinationIndex] = sourceList.InnerList[--sourceIndex];
					length--;
				}
			}
			else 
			{
				while (length > 0)
				{
					destinationList.InnerList[destinationIndex++] = sourceList.InnerList[sourceIndex++];
					length--;
				}
			}
		}

   		internal virtual void DisposeAndClear() 
		{
			// Children are disposed in reverse order before the list is cleared.
			for (int i = Count-1; i >= 0; i--)
			{
				((UIElement)InnerList[i]).Dispose();
			}

			Clear();
		}

        internal void SetFlags(ElementInternalFlags flags, ElementInternalFlags mask)
        {
            for (int i = 0; i < Count; i++)
            {
                ((UIElement)InnerList[i]).SetFlags(flags, mask);
            }
        }

        /// <summary>
        /// Calculates clipping areas from of child elements relative to owner's elements (un-scrolled) client area.
        /// </summary>
        /// <param name="e">Paint event data targeted on current collection owner.</param>
        /// <param name="location">Location inside of paint graphics, where the drawing should occur.</param>
        /// <param name="count">Count of items in the collection.</param>
        internal void GetVisibleRects(UIPaintEventArgs e, Point location, int count)
        {
            // For a scroll view, children are placed in document space, so the scroll position
            // plus view origin is subtracted from the drawing location.
            if (m_owner is UIScrollView)
            {
                var scrollPos = ((UIScrollView)m_owner).ScrollPosition;
                var viewOrigin = ((UIScrollView)m_owner).ViewOrigin;
                scrollPos.Offset(viewOrigin.X, viewOrigin.Y);
                location.Offset(-scrollPos.X, -scrollPos.Y);
            }
            // The rectangle cache is resized only when the child count changed.
            if (m_ctrlR.Length != count)
            {
                ArrayEx.Resize(ref m_ctrlR, count);
            }
            Graphics gx = e.Graphics;
            if (gx != null)
            {
                IntPtr hDC = gx.GetHdc();
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        UIElement child = (UIElement)InnerList[i];
                        if (!child.ElementIsVisible)
                        {
                            m_ctrlR[i] = Rectangle.Empty;
                        }
                        else
                        {
                            m_ctrlR[i] = child.Bounds;
                            m_ctrlR[i].Offset(location.X, location.Y);
                            HDCApi.RECT r = new HDCApi.RECT(m_ctrlR[i]);
                            // RectVisible returns 0 when no part of the rectangle lies in the
                            // device context clip; such children are marked empty and skipped by
                            // Draw.
                            if (HDCApi.RectVisible(hDC, ref r) == 0)
                            {
                                m_ctrlR[i] = Rectangle.Empty;
                            }
                        }
                    }
                }
                finally
                {
                    // The device context must be released before the Graphics is used again, so it
                    // is released even if a child throws.
                    gx.ReleaseHdc(hDC);
                }
            }
            else
            {
                Rectangle clip = e.ClipRectangle;
                for (int i = 0; i < count; i++)
                {
                    UIElement child = (UIElement)InnerList[i];
                    Rectangle r = Rectangle.Empty;
                    if (child.ElementIsVisible)
                    {
                        r = child.Bounds;
                        r.Offset(location.X, location.Y);
                        // Without a Graphics, a child is kept only if it overlaps the clip
                        // rectangle.
                        if (!clip.IntersectsWith(r))
                        {
                            r = Rectangle.Empty;
                        }
                    }
                    m_ctrlR[i] = r;
                }
            }               
        }

        /// <summary>
        /// Draws all elements which overlap with <e>clipRectangle</e> in paint interface.
        /// </summary>
        /// <param name="e">
        /// A paint event argument with painting parameters.  The <see cref="UIElements.UIPaintEventArgs.ClipRectangle"/> property contains a drawing rectangle calculated by an owner,
        /// the <see cref="UIElements.UIPaintEventArgs.Clip"/> property defines a possibly more precise drawing area (starting from version 2.6).
        /// </param>
        /// <param name="clientArea">An offset of element's client area (including borders) which begins collection of actual elements.</param>
        internal void Draw(UIPaintEventArgs e, Rectangle clientArea)
        {
            UIClip clip = e.Clip;
            int count = Count;
            // An empty clip skips computing visible rectangles and drawing entirely.
            if (clip.EmptyClip)
            {
                return;
            }
            GetVisibleRects(e, clientArea.Location, count);
            for (int i = 0; i < count; i++)
            {
                UIElement child = (UIElement)InnerList[i];
                // Children whose rectangle was emptied as invisible or clipped have zero width and
                // are not drawn.
                if (m_ctrlR[i].Width > 0) 
                {
                        child.DrawElement(e, m_ctrlR[i].Location);
                }
            }
        }

        /// <summary>
        /// Called when the layout has been updated.
        /// </summary>
        internal void OnLayoutUpdated()
        {
            // If the owner's layout was updated, every child is marked updated too before its own
            // layout is processed.
            bool propagate = m_owner.HasFlags(ElementInternalFlags.LayoutUpdated);
            for (int i = 0; i < Count; i++)
            {
                UIElement el = (UIElement)InnerList[i];
                if (propagate)
                {
                    el.SetFlags(ElementInternalFlags.LayoutUpdated);
                }
                if (el.LayoutRecalculationNeeded) 
                {
                    el.ProcessLayoutUpdate();
                }
            }
        }

        internal void Scale(SizeF includedFactor, SizeF excludedFactor)
        {
            for (int i = 0; i < Count; i++)
            {
                ((UIElement)InnerList[i]).Scale(includedFactor, excludedFactor);
            }
        }

        internal void ResetForeColor()
        {
            for (int i = 0; i < Count; i++)
            {
                UIElement o = (UIElement)InnerList[i];
                if (o is UIControl)
                {
                    o.ResetActualDrawObjects(DrawObjects.Flags.FontChanged);
                    ((UIControl)o).ResetForeColor();
                }
            }
        }

        internal void SetContainer(Renvaren.UIElements.Controls.UIElementControl control, UIControl parent)
        {
            for (int i = 0; i < Count; i++)
            {
                ((UIElement)InnerList[i]).SetContainer(control, parent);
            }
        }

        internal void OnFontChanged(UIElement fontOwner, Font font)
        {
            for (int i = 0; i < Count; i++)
            {
                UIElement c = (UIElement)InnerList[i];
                if (c is UIControl)
                {
                    c.ResetActualDrawObjects(DrawObjects.Flags.FontChanged);
                    if ( c.AutoSize )
                    {
                        c.SetAutoSizeInvalid();
                    }
                    // The font change is passed on only to children without a font of their own;
                    // all controls still have their draw objects reset.
                    if (!((UIControl)c).HasOwnFont)
                    {
                        ((UIControl)c).OnFontChanged(fontOwner, font);
                    }
                }
            }
        }

		/// <summary><p>Provides a method for deserializing UITemplateCollection data. This method is called by a <see cref="UIElements.UIReader"></see>when serializing data from
		/// a Xml into an object of UITemplateCollection class.</p></summary>
		/// <param name="reader">Instance of a reader to use to serialize a control.</param>
		public void ReadXml(UIReader reader)
		{
			// Reading replaces the contents: existing children are disposed and removed first.
			DisposeAndClear();
			reader.ReadCollection(this, "Element", null);
		}
		
		/// <summary>
		/// <p>Provides a method for serializing UITemplateCollection data. This method is called by a class which inherits <see cref="UIElements.UIWriter"></see>when serializing data from
		/// an object of UITemplateCollection class into a Xml.</p>
		/// </summary>
		/// <param name="writer">An object of <see cref="UIElements.UIWriter"></see> which controls the serialization of properties for current element.</param>
		/// <param name="name">Property name associated with the serialized value</param>
		public void WriteXml(UIWriter writer, string name)
		{
			writer.WriteCollection(this, name, "Element", false);
		}
    }     
}
