/*
 * Lays text out into lines and draws it into a rectangle, with alignment, clipping, ellipsis,
 * vertical scrolling and selection highlight. WrapText splits text at line breaks and wraps any
 * line wider than the limit, preferring whitespace, into WrapTextData made of DrawLineData spans
 * with pixel sizes. Its results go into a static cache keyed by the text's hash code.
 * DrawAlignedString calls WrapText, works out which lines are visible, and renders each through an
 * IDrawText implementation, which draws an optional offset shadow before the text. MeasureString
 * and DesktopDrawText use the same TextRenderer flags, so measured widths match drawn text.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Renvaren.Drawing;
using System.Collections.Generic;
namespace Renvaren.UIElements
{
	internal static class DrawTextHelper
	{
		/// <summary>
		/// Lazily creates the shared cache, so callers never see a null table, even after
		/// ClearCache has set the field to null.
		/// </summary>
		private static Hashtable WrapTextCache
		{
			get
			{
				if (m_WrapTextCache == null)
				{
					m_WrapTextCache = new Hashtable();
				}

				return m_WrapTextCache;
			}
		}

        /// <summary>
        /// Empties the table and drops it; the next read of Cache or WrapTextCache creates a fresh
        /// one.
        /// </summary>
        public static void ClearCache()
        {
            if (m_WrapTextCache != null)
                m_WrapTextCache.Clear();
            m_WrapTextCache = null;
        }

        internal static Hashtable Cache
        {
            get
            {
                if (m_WrapTextCache == null)
                {
                    m_WrapTextCache = new Hashtable();
                }
                return m_WrapTextCache;
            }
        }
		/// <summary>
		/// The cache key is the hash code of the text, with null hashed as the empty string.
		/// Entries under one key are told apart by the fields checked in WrapText.
		/// </summary>
		private static object GetHashKey(string text)
		{
		    text = text ?? string.Empty;
		    return text.GetHashCode();
		}

		/// <summary>
		/// Returns null when there is no Graphics. Otherwise it returns either a cached layout or a
		/// new one, built by measuring whole lines first and then splitting the lines that are too
		/// wide.
		/// </summary>
		public static WrapTextData WrapText(Graphics gr, string text, Font font, int maxWidth, bool rtl, SizeF? scaleFactor = null)
		{
			if (gr == null)
			{
				return null;
			}

			// A negative limit is clamped to 0, so every non-empty line counts as too wide and is
			// wrapped.
			if (maxWidth < 0)
			{
				maxWidth = 0;
			}

			object oKey = GetHashKey(text);
			// Hashtable's indexer gives null for a missing key, so tcd is null on a first lookup.
			List<WrapTextData> tcd = (List<WrapTextData>)Cache[oKey];
			bool fdispose = false;
			Font scaledFont = font;
			try
			{
				// The font is rebuilt only when the scale height is not 1; for example, a 9pt font
				// with a height of 192 becomes 9 * 192 / 96 = 18pt. fdispose marks it for disposal
				// in the finally block.
				if (scaleFactor != null && scaleFactor.HasValue)
				{
					if (scaleFactor.Value.Height != 1)
					{
						scaledFont = new Font(font.Name, font.Size * scaleFactor.Value.Height / 96, font.Style);
						fdispose = true;
					}
				}

				// find aplicable data
				if (tcd != null)
				{
					// A cached layout is reused only if text length, width limit, font and
					// direction all match the request.
					for (int i = tcd.Count - 1; i >= 0; i--)
					{
						if (tcd[i].Font.GetHashCode() == 0)
						{
							tcd.RemoveAt(i);
							continue;
						}

						if (tcd[i].TextLength == text.Length
								&& tcd[i].MaxWidth == maxWidth
								&& tcd[i].Font.Equals(scaledFont)
								&& tcd[i].RightToLeft == rtl)
						{
							return tcd[i];
						}
					}
				}//foreach cache data

				// cache miss
				WrapTextData td = new WrapTextData(text.Length, scaledFont, maxWidth, rtl);

				Size Sz = MeasureString(gr, text, scaledFont);
				float E = Sz.Width;
				// Fast path: the whole text measures within the limit, so no wrapping is needed.
				// Only line breaks can split it.
				if (E <= maxWidth)
				{
					if (text.IndexOf('\n') == -1)
					{
						td.Width = (int)Math.Ceiling(E);
						if (Sz.Height == 0)
						{
							Sz = MeasureString(gr, "X", scaledFont);
						}
						td.Height = Sz.Height;
						td.LineHeight = td.Height;
						// A single span covers the whole text, and its height comes from the "X"
						// measurement when the text measured zero high, for example when it is
						// empty.
						td.Lines = new[] { new DrawLineData(0, text.Length, (int)Math.Ceiling(E)) };
					}
					else
					{
						int textLength = text.Length;
						int pi = 0;
						int pp = 0;
						int pl = 0;
						// Every line gets the height of "X", so the total height is that height
						// times the line count.
						int lineHeight = MeasureString(gr, "X", scaledFont).Height;

						ArrayList a = new ArrayList();

						do
						{
							// Each pass takes the text from pp up to the next '\n', or to the end,
							// and drops a trailing '\r'. For "ab\r\ncd" this gives spans (0,2) and
							// (4,2).
							pi = text.IndexOf('\n', pp);
							pl = pi == -1 ? textLength - pp : pi - pp;

							if (pl > 0 && text[pp + pl - 1] == '\r')
							{
								pl--;
							}

							string s = text.Substring(pp, pl);
							Sz = MeasureString(gr, s, scaledFont);
							int w = Sz.Width;
							a.Add(new DrawLineData(pp, pl, w));

							td.Width = w > td.Width ? w : td.Width;

							pp = pi + 1;
							if (pp >= textLength)
							{
								// Text that ends in a newline gets an extra empty span at
								// textLength, so the trailing blank line counts toward the height.
								a.Add(new DrawLineData(textLength, 0, 0));
								break;
							}

							// A '\r' right after '\n' is skipped when the character two back is
							// not '\r'. In "a\n\rb" this puts "b" at index 3; in "\r\n\r\n" the
							// '\r' is kept and later stripped as a trailing '\r'.
							if (text[pp] == '\r' && (pp - 2 < 0 || text[pp - 2] != '\r'))
							{
								pp++;
								if (pp >= textLength)
								{
									a.Add(new DrawLineData(textLength, 0, 0));
									break;
								}
							}
						} while (pi > -1); // foreach index
						td.Lines = (DrawLineData[])a.ToArray(typeof(DrawLineData));
						td.Height = lineHeight * td.Lines.Length;
						td.LineHeight = lineHeight;
					} // end if more lines
				}
				else
				{
					//wrap & emp lines

					int textLength = text.Length;
					int pi = 0;
					int pp = 0;
					int pl = textLength;
					int maxH = 0;

					ArrayList DLD = new ArrayList();

					//1.pass: mesure lines
					if ((pi = text.IndexOf('\n', pp)) == -1)
					{
						maxH = Sz.Height;
						DLD.Add(new DrawLineData(0, textLength, Sz.Width));
					}
					else
					{
						while (pi > -1)
						{
							pl = pi - pp;
							if (pl > 0 && text[pp + pl - 1] == '\r')
							{
								pl--;
							}
							string s = text.Substring(pp, pl);

							Sz = MeasureString(gr, s, scaledFont);
							maxH = System.Math.Max(maxH, Sz.Height);
							DLD.Add(new DrawLineData(pp, pl, Sz.Width));
							pp = pi + 1;
							if (pp >= textLength)
							{
								DLD.Add(new DrawLineData(textLength, 0, 0));
								break;
							}

							if (text[pp] == '\r' && (pp - 2 < 0 || text[pp - 2] != '\r'))
							{
								pp++;
								if (pp >= textLength)
								{
									DLD.Add(new DrawLineData(textLength, 0, 0));
									break;
								}
							}

							pi = text.IndexOf('\n', pp);
						} // while ((pi >= 0)

						// Text after the last newline forms the final piece; the loop above only
						// emits pieces that end in '\n'.
						if (pp < textLength)
						{
							pl = textLength - pp;
							string s = text.Substring(pp, pl);

							Sz = MeasureString(gr, s, scaledFont);
							maxH = System.Math.Max(maxH, Sz.Height);
							DLD.Add(new DrawLineData(pp, pl, Sz.Width));
						}
					}
					//2.pass: wrap lines
					ArrayList lines = new ArrayList(2 * DLD.Count);
					int count = DLD.Count;
					DrawLineData CDL, LDL;
					int length, index, indexMin, nchars, nmax;
					for (pp = 0; pp < count; pp++)
					{
						CDL = (DrawLineData)DLD[pp];
						length = CDL.Width;
						if (length <= maxWidth)
						{
							lines.Add(CDL);
							td.Width = length > td.Width ? length : td.Width;
							continue;
						}

						length = CDL.Length;
						// First guess at how many characters fit, in proportion to width: 40 chars
						// measuring 400px with a limit of 150 gives 40 * 150 / 400 = 15. The
						// integer division happens before Ceiling.
						int charWidth = (int)System.Math.Ceiling((double)(length * maxWidth / CDL.Width));

						// When not even one character is estimated to fit, a single character
						// becomes its own line. The rest is re-measured and revisited, so the loop
						// always moves forward.
						if (charWidth < 1)
						{
							Sz = MeasureString(gr, text.Substring(CDL.Index, 1), scaledFont);
							int w = Sz.Width;
							lines.Add(new DrawLineData(CDL.Index, 1, w));
							td.Width = w > td.Width ? w : td.Width;

							if (length > 1)
							{
								CDL.Index++;
								CDL.Length--;
								Sz = MeasureString(gr, text.Substring(CDL.Index, CDL.Length), scaledFont);
								CDL.Width = Sz.Width;
								pp--;
							}
							continue;
						}
						// The candidate slice starts at the beginning of the line for
						// left-to-right text and ends at the line's end otherwise.
						index = (!rtl) ? CDL.Index : length + CDL.Index - charWidth;
						indexMin = index;

						Sz = MeasureString(gr, text.Substring(index, charWidth), scaledFont);
						float ws = Sz.Width;

						// Too wide: the slice is cut one character at a time (from the front when
						// rtl) until it fits or is down to one character.
						if (ws > maxWidth)
						{
							//shrink until aplicable						
							while (charWidth > 1)
							{
								charWidth--;
								if (rtl)
								{
									index++;
								}
								Sz = MeasureString(gr, text.Substring(index, charWidth), scaledFont);
								ws = Sz.Width;
								if (ws <= maxWidth)
								{
									break;
								}
							}
						}
						else
						{
							//try to grow

							while (charWidth < length - 1)
							{
								// Fits: the slice grows by one character (toward the front when
								// rtl) for as long as the longer slice still fits.
								Sz = MeasureString(gr, text.Substring(rtl ? index - 1 : index, charWidth + 1), scaledFont);
								if (Sz.Width > maxWidth)
								{
									break;
								}
								charWidth++;
								if (rtl)
								{
									index--;
								}
								ws = Sz.Width;
							}
						}
						//aply att
						nmax = index + (!rtl ? charWidth : 0);
						if (char.IsWhiteSpace(text[nmax]))
						{
							if (!rtl)
							{
								nmax++;
							}
						}
						else
						{
							//find first white
							int n = 0;
							if (!rtl)
							{
								// Otherwise it looks for a space or tab inside the slice and
								// breaks just after it (left-to-right) or at it (rtl). When none
								// is found, the line is cut mid-word at nmax.
								n = text.LastIndexOfAny(new[] { ' ', '\t' }, nmax - 1, charWidth - 1);
							}
							else
							{
								n = text.IndexOfAny(new[] { ' ', '\t' }, nmax, charWidth);
							}

							if (n > 0)
							{
								nmax = n + (!rtl ? 1 : 0);
							}

						}
						// A break before the end of the piece emits a span flagged as wrapped,
						// with CutLength set to the measured slice length, and shrinks CDL to the
						// rest. Otherwise the whole piece becomes the last line.
						if (nmax < CDL.Index + length)
						{
							nchars = !rtl ? nmax - indexMin : CDL.Index + length - nmax;

							if (nchars > charWidth)
							{
								nchars = charWidth;
							}
							Sz = MeasureString(gr, text.Substring(!rtl ? indexMin : nmax, nchars), scaledFont);
							ws = Sz.Width;
							LDL = new DrawLineData(!rtl ? indexMin : nmax, nchars, (int)System.Math.Ceiling(ws), true);
							LDL.CutLength = charWidth;
							lines.Add(LDL);

							td.Width = LDL.Width > td.Width ? LDL.Width : td.Width;

							CDL.Index = !rtl ? nmax : CDL.Index;
							// For left-to-right the remainder starts at nmax and loses nmax -
							// indexMin characters; for rtl it keeps its start and ends at nmax.
							length += !rtl ? indexMin - nmax : -CDL.Index - length + nmax;
							CDL.Length = length;
							Sz = MeasureString(gr, text.Substring(CDL.Index, length), scaledFont);
							CDL.Width = Sz.Width;
							pp--;
							continue;
						}
						lines.Add(CDL);
						td.Width = CDL.Width > td.Width ? CDL.Width : td.Width;
					} // foreach

					td.Lines = (DrawLineData[])lines.ToArray(typeof(DrawLineData));
					// Every line uses the tallest height from the first pass.
					td.Height = maxH * td.Lines.Length;
					td.LineHeight = maxH;
				}

				//add to cache
				if (tcd == null)
				{
					// Each key holds a list of at most CacheCapacity layouts with the newest
					// first; a full list is emptied before the insert.
					tcd = new List<WrapTextData>(CacheCapacity) { td };
				}
				else
				{
					if (tcd.Count >= CacheCapacity)
					{
						tcd.Clear();
					}
					tcd.Insert(0, td);
				}

				// The outer table is emptied whenever it holds CacheCapacity keys, even when oKey
				// is already present.
				if (WrapTextCache.Count >= CacheCapacity)
				{
					WrapTextCache.Clear();
				}
				WrapTextCache[oKey] = tcd;
				return td;
			}
			finally
			{
				if (fdispose)
				{
					// Disposes the scaled font created above.
					scaledFont.Dispose();
				}
				scaledFont = null;
			} // finally			
		}

		public static Size MeasureString(Graphics gr, string text, Font font)
		{
			// NoPadding and NoPrefix match the flags DesktopDrawText draws with, so widths
			// computed here line up with rendered text.
			return TextRenderer.MeasureText(gr, text, font, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
		}

		/// <summary>
		/// Draws the text inside layoutRectangle and returns false when it could not all be shown,
		/// whether by height or, without wrapping, by width. ellipsisArea gets the rectangle
		/// covered by the drawn "..." area, or stays empty. selection supplies the highlight range
		/// and brushes.
		/// </summary>
		public static bool DrawAlignedString(UIPaintEventArgs e, string text, Font textFont, SolidBrush brush, SolidBrush shadowBrush, ref TextSelection selection, Rectangle layoutRectangle, Alignment alignment, DrawStringOptions options, SizeF? scaleFactor, Point scrollOffset, out Rectangle ellipsisArea)
		{
			Graphics gr = e.Graphics;
			ellipsisArea = Rectangle.Empty;

			if (string.IsNullOrEmpty(text))
			{
				return true;
			}

			int width = layoutRectangle.Width;
			int height = layoutRectangle.Height;
			if (((width < 1) || (height < 1)))
			{
				return true;
			}

			bool fWordEllipsis = (options & DrawStringOptions.WordEllipsis) == DrawStringOptions.WordEllipsis;
			bool fEllipsis = (options & DrawStringOptions.Ellipsis) == DrawStringOptions.Ellipsis;
			bool fWrap = !((options & DrawStringOptions.NoWrap) == DrawStringOptions.NoWrap);
			bool fClip = !((options & DrawStringOptions.NoClip) == DrawStringOptions.NoClip);

			int selStart = selection.StartIndex;
			int selLength = selection.Length;

			bool fCanFit = true;
			bool fdispose = false;

			Font font = textFont;

			SizeF originalDpi = new SizeF(1, 1);
			UIClip ec = e.Clip;
			UIClip clipRectangle = UIClip.Empty;

			IDrawText dt = new DesktopDrawText(gr, font, shadowBrush);						

			try
			{
				// Unless NoClip is set, drawing is clipped to the layout rectangle intersected
				// with the current clip. The finally block restores the old clip.
				if (fClip)
				{
					clipRectangle = new UIClip(layoutRectangle);
					clipRectangle.Region.Intersect(ec.Region);
					e.SetClip(clipRectangle);
				}

				if (scaleFactor != null && scaleFactor.HasValue)
				{
					if (scaleFactor.Value.Height != 1)
					{
						font = new Font(font.Name, font.Size * scaleFactor.Value.Height / 96, font.Style);
						fdispose = true;
						dt = new DesktopDrawText(gr, font, shadowBrush);
					}
				}

				// The font is already scaled here, so a 1x1 factor keeps WrapText from scaling it
				// again. Without wrapping, int.MaxValue as the limit keeps each logical line
				// whole.
				WrapTextData td = WrapText(gr, text, font, fWrap ? layoutRectangle.Width : int.MaxValue, fWordEllipsis, originalDpi);				

				if (td == null)
					return true;

				int nlines = td.Lines.Length;
				int lineHeight = td.LineHeight;
				int lineIndex = 0;

				// When the text is taller than the box, it counts whole lines that fit and adds
				// one partial line. With height 50 and line height 15 that is 3 full lines plus a
				// 4th one that gets clipped.
				if (height < td.Height)
				{
					nlines = height / lineHeight;
					if (nlines < 1)
					{
						nlines = 1;
						fCanFit = false;
					}

					fCanFit = fCanFit && !(td.Lines.Length > nlines);

					if ((nlines * lineHeight < height))
					{
						nlines++;
					}
				}
				
				if (!fWrap && td.Width > layoutRectangle.Width)
				{
					fCanFit = false;
				}

				int y = layoutRectangle.Y + scrollOffset.Y;
				int x = layoutRectangle.X + scrollOffset.X;

				int indent = 0;

				// A negative vertical scroll skips whole lines. With offset -40 and line height
				// 15, it skips 2 lines, y ends 10px above the box, and nlines grows by 3 to cover
				// the partly shown line.
				if (scrollOffset.Y < 0)
				{
					int offsetLines = -scrollOffset.Y / lineHeight;
					y += (offsetLines * lineHeight);
					lineIndex += offsetLines;
					nlines += (offsetLines + ((-scrollOffset.Y % lineHeight == 0) ? 0 : 1));
				}


				if (nlines > td.Lines.Length)
				{
					nlines = td.Lines.Length;
				}

				int yMax = layoutRectangle.Bottom;

				int lastindex = -1;

				// ai is 1 for the Near alignments, 3 for the Far ones and 0 otherwise. Bit 1 turns
				// on indenting by the free width, and value 3 halves that indent.
				int ai = 0;
				if ((alignment == Alignment.Near ||
					 alignment == Alignment.NearVCenter ||
					 alignment == Alignment.NearBelow))
				{
					ai = 1;
				}
				else if ((alignment == Alignment.FarAbove ||
						  alignment == Alignment.FarVCenter ||
						  alignment == Alignment.Far))
				{
					ai = 3;
				}

				for (; lineIndex < nlines; lineIndex++)
				{
					DrawLineData ld = td.Lines[lineIndex];
					int indentCorrection = 0;

					string line;
					int lineWidth;

					// fEllipsis
					if (!fCanFit && lineIndex == nlines - 1)
					{
						int lineLength = ld.Length;
						line = text.Substring(ld.Index, lineLength);
						lineWidth = lineLength == ld.Length ? ld.Width : width;
						if (fEllipsis && (fWrap || ld.Width > layoutRectangle.Width))
						{
							// remove last character until line + ellipsis can fit
							indentCorrection = MeasureString(gr, "...", font).Width;
							int w = width - indentCorrection;
							lineWidth = MeasureString(gr, line, font).Width;
							while (line.Length > 0 && lineWidth >= w)
							{
								line = line.Remove(line.Length - 1, 1);
								lineWidth = MeasureString(gr, line, font).Width;
							}

							int ellipsisIndent = 0;
							int areaWidth = fWordEllipsis ? indentCorrection : width - lineWidth;
							if ((ai & 1) == 1)
							{
								ellipsisIndent = width - (lineWidth + indentCorrection);
								if (ai == 3)
									ellipsisIndent /= 2;
								areaWidth += fWordEllipsis ? ellipsisIndent : -ellipsisIndent;
							}

							// With word ellipsis, "..." is drawn before the line and the text is
							// shifted right by its width; otherwise "..." follows the shortened
							// text.
							int ellipsisXpos = x + ellipsisIndent + (fWordEllipsis ? 0 : lineWidth);

							dt.DrawText(brush, "...", new Rectangle(ellipsisXpos, y, indentCorrection, lineHeight));
							ellipsisArea = new Rectangle(fWordEllipsis ? x : ellipsisXpos,
														 y, areaWidth, lineHeight);
							lineWidth += indentCorrection;
						}
					}
					else
					{
						line = text.Substring(ld.Index, ld.Length);
						lineWidth = ld.Width;
					}

					if ((ai & 1) == 1)
					{
						indent = width - lineWidth;
						if (ai == 3)
						{
							indent /= 2;
						}
					}

					if (fWordEllipsis)
					{
						indent += indentCorrection;
					}

					// A negative selection start means no selection. Otherwise the line is split
					// into an unselected prefix, a highlighted middle and an unselected suffix,
					// with x offsets taken from measured prefix widths.
					if (selStart >= 0)
					{
						int selEndIndex = selStart + selLength;
						int lineStart = ld.Index;
						lastindex = lineStart;
						int lineEnd = lastindex + line.Length;
						// draw selection
						if ((selEndIndex > lineStart) && (selStart < lineEnd))
						{
							// we have some selection to draw

							// has a first unselected part
							int ii = selStart - lastindex;
							// ii > 0 means the selection starts inside this line; otherwise it
							// started at or before the line's first character.
							if (ii > 0)
							{
								// draw first part
								string text1 = line.Substring(0, ii);
								dt.DrawText(brush, text1, new Rectangle(x + indent, y, lineWidth, lineHeight));
								Size textextent;
								textextent = MeasureString(gr, text1, font);
								int textwidth = textextent.Width;

								// has selected part
								if (ii + selLength < line.Length)
								{
									//  draw second part - selection
									text1 = line.Substring(ii, selLength);
									// measure first two parts to set correct offsets
									textextent = MeasureString(gr, text1, font);

									int fullwidth = textextent.Width;
									gr.FillRectangle(selection.BackBrush, x + indent + textwidth, y, fullwidth, lineHeight);
									dt.DrawText(selection.ForeBrush, text1, new Rectangle(x + indent + textwidth, y, lineWidth - textwidth, lineHeight));

									textwidth += fullwidth;

									// draw third part - unselected
									text1 = line.Substring(ii + selLength, line.Length - (ii + selLength));
									dt.DrawText(brush, text1, new Rectangle(x + indent + textwidth, y, lineWidth - textwidth, lineHeight));
								}
								else
								{
									//  draw second part - all to end
									text1 = line.Substring(ii, lastindex + line.Length - selStart);


									gr.FillRectangle(selection.BackBrush, x + indent + textwidth, y, lineWidth - textwidth, lineHeight);
									dt.DrawText(selection.ForeBrush, text1, new Rectangle(x + indent + textwidth, y, lineWidth - textwidth, lineHeight));
								}
							}
							else
							{

								// has first part selected
								// measure first part to set correct layout
								string text1;
								if (ii + selLength < line.Length)
								{
									text1 = line.Substring(0, ii + selLength);
								}
								else
								{
									text1 = line;
								}
								Size textextent;
								// measure first part to set correct layout
								textextent = MeasureString(gr, text1, font);
								int textwidth = textextent.Width;

								gr.FillRectangle(selection.BackBrush, x + indent, y, textwidth, lineHeight);
								dt.DrawText(selection.ForeBrush, text1, new Rectangle(x + indent, y, lineWidth, lineHeight));

								if (ii + selLength < line.Length)
								{
									//  draw second part - all to end
									text1 = line.Substring(selLength + ii, line.Length - (selLength + ii));
									dt.DrawText(brush, text1, new Rectangle(x + indent + textwidth, y, lineWidth - textwidth, lineHeight));
								}
							}
						}
						else
						{
							// no valid selection
							dt.DrawText(brush, line, new Rectangle(x + indent, y, lineWidth, lineHeight));
						}
					}
					else
					{
						// no selection
						dt.DrawText(brush, line, new Rectangle(x + indent, y, lineWidth, lineHeight));
					}

					y += lineHeight;
					// Stops once the next line would start below the layout rectangle.
					if (y > yMax)
					{
						break;
					}
				}
				return fCanFit;
			}
			finally
			{
				if (fdispose)
				{
					font.Dispose();
				}
				font = null;
				// A region exists only when a clip was built above. The caller's clip is put back
				// before that region is disposed.
				if (clipRectangle.Region != null)
				{
					e.SetClip(ec);
					clipRectangle.Region.Dispose();
				}
			}
		}

		#region WrapTextData

		/// <summary>
		/// A span of the source text: Index and Length in characters, Width in pixels. Wrap marks a
		/// span ended by wrapping rather than a line break, and CutLength stores the slice length
		/// measured when it was cut.
		/// </summary>
		public class DrawLineData
		{
			public int Index;
			public int Length;
			public int Width;
			public int CutLength;
			public bool Wrap;

			public DrawLineData(int index, int length, int width)
			{
				Index = index;
				Length = length;
				Width = width;
				CutLength = length;
				Wrap = false;
			}

			public DrawLineData(int index, int length, int width, bool wrap)
			{
				Index = index;
				Length = length;
				Width = width;
				CutLength = length;
				Wrap = wrap;
			}
		}

		/// <summary>
		/// A cached layout. TextLength, Font, MaxWidth and RightToLeft identify which request it
		/// answers; Width is the widest line, and Height is LineHeight times the number of Lines.
		/// </summary>
		public class WrapTextData
		{
			public int TextLength;
			public bool RightToLeft;
			public Font Font;
			public int MaxWidth;
			public int Width;
			public int Height;
			public int LineHeight;
			public DrawLineData[] Lines;
			public WrapTextData(int textLength, Font font, int maxWidth, bool rtl)
			{
				TextLength = textLength;
				Font = font;
				RightToLeft = rtl;
				Width = 0;
				MaxWidth = maxWidth;
				Height = 0;
				LineHeight = 0;
				Lines = null;
			}
		}

		#endregion/WrapTextData

		public static int ShadowOffset = 1;

		/// <summary>
		/// Limits both the number of cache keys and the layouts kept per key.
		/// </summary>
		public static int CacheCapacity = 16;
		private static Hashtable m_WrapTextCache = null;

		internal enum VerticalAlignment
		{
			Top,
			Bottom,
			Middle
		}
		#region obsolete

		public static void DrawString(UIPaintEventArgs e, string text, Font font, SolidBrush brush, SolidBrush shadowBrush, Rectangle rect, StringFormat sf)
		{
			IDrawText dt = new DesktopDrawText(e.Graphics, font, shadowBrush);
			dt.DrawText(brush, text, rect);
		}
		#endregion // obsolete

	}

	#region Drawing:IDrawText

	/// <summary>
	/// Draws with GDI+ Graphics.DrawString; with no StringFormat given, it uses NoWrap and NoClip
	/// so each call draws a single unclipped line.
	/// </summary>
	internal struct SimpleDrawText : IDrawText
	{
		Font font;
		SolidBrush shadowBrush;
		StringFormat stringFormat;
		Graphics graphics;
		public SimpleDrawText(Graphics gr, Font fnt, SolidBrush shadowBrsh, StringFormat sf)
		{
			font = fnt;
			graphics = gr;
			shadowBrush = shadowBrsh;
			stringFormat = sf;
			if (stringFormat == null)
			{
				stringFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
			}
		}
		/// <summary>
		/// The shadow is drawn first, shifted by ShadowOffset in both directions, so the main text
		/// lands on top of it.
		/// </summary>
		public void DrawText(SolidBrush brush, string text, Rectangle rect)
		{
			if (shadowBrush != null)
			{
				Rectangle r = rect;
				r.Offset(DrawTextHelper.ShadowOffset, DrawTextHelper.ShadowOffset);
				graphics.DrawString(text, font, shadowBrush, r, stringFormat);
			}
			graphics.DrawString(text, font, brush, rect, stringFormat);
		}
	}

	/// <summary>
	/// Draws through a reflected static method (hence the null target), passing graphics, text,
	/// font, origin point, color and flags. Only the rectangle's top-left corner is used.
	/// </summary>
	internal struct DrawTextWithInvoke : IDrawText
	{
		Font font;
		SolidBrush shadowBrush;
		Graphics graphics;
		int m_flags;
		MethodInfo m_drawString;
		public DrawTextWithInvoke(Graphics gr, MethodInfo drawString, Font fnt, SolidBrush shadowBrsh, int flags)
		{
			font = fnt;
			graphics = gr;
			m_flags = flags;
			m_drawString = drawString;
			shadowBrush = shadowBrsh;
		}
		public void DrawText(SolidBrush brush, string text, Rectangle rect)
		{
			if (shadowBrush != null)
			{
				m_drawString.Invoke(null, new object[] { graphics, text, font, new Point(rect.X + DrawTextHelper.ShadowOffset, rect.Y + DrawTextHelper.ShadowOffset), shadowBrush.Color, m_flags });
			}
			m_drawString.Invoke(null, new object[] { graphics, text, font, new Point(rect.X, rect.Y), brush.Color, m_flags });
		}
	}

	/// <summary>
	/// Draws with TextRenderer. PreserveGraphicsClipping keeps the clip set by DrawAlignedString in
	/// force.
	/// </summary>
	internal struct DesktopDrawText : IDrawText
	{
		Font font;
		SolidBrush shadowBrush;
		Graphics graphics;
		public DesktopDrawText(Graphics gr, Font fnt, SolidBrush shadowBrsh)
		{
			font = fnt;
			graphics = gr;
			shadowBrush = shadowBrsh;
		}
		public void DrawText(SolidBrush brush, string text, Rectangle rect)
		{
			if (shadowBrush != null)
			{
				Rectangle r = rect;
				r.Offset(DrawTextHelper.ShadowOffset, DrawTextHelper.ShadowOffset);
				TextRenderer.DrawText(graphics, text, font, r, shadowBrush.Color, TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
			}
			TextRenderer.DrawText(graphics, text, font, rect, brush.Color, TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
		}
	}

	#endregion


}
