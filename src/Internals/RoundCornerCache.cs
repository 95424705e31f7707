/*
 * Keeps one process-wide list of reference-counted corner items (regions and corner or triangle
 * bitmaps) that elements share by index. Slot 0 holds a placeholder added by the constructor, so a
 * stored index of 0 means no item and searches start at 1. The AddRef helpers return the index of
 * an equal item of the same type with its count raised; otherwise they store the new item in the
 * first empty slot or at the end. DelRef lowers the count, frees the item at zero and trims
 * trailing empty slots. CreateRoundClipRegion builds a rounded-corner clip region from a cached
 * region item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Renvaren.UIElements.Internals
{
    class RoundCornerCache: List<BaseCaheItem> , IDisposable
	{
		internal static RoundCornerCache m_cache = new RoundCornerCache();

		public RoundCornerCache(): base()
		{
			this.Add(new BaseCaheItem());
		}

		/// <summary>
		/// Frees every item, including the placeholder, and empties each slot, but the list keeps
		/// its length.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < this.Count; i++)
			{
				BaseCaheItem item = this[i];
				if (item != null)
				{
					item.Free();
					this[i] = null;
				}
			}
		}
        
		//helper methods
		public static Region CreateRoundClipRegion(Rectangle rect, Rectangle clip, ref short regionID, int borderThickness, int R, Renvaren.Drawing.RoundedCornerStyles style) 
		{
			// With R = 10, R/√2 − 0.5 ≈ 6.57 truncates to 6, and 10 − 6 = 4. A border of 4 or more
			// covers the arc's inset at 45 degrees, so no clip region is returned.
			if(R>0 && (R - (int)(Math.Sqrt((R*R)/2.0) - 0.5))<=borderThickness)
				return null;

			if (R > 0) 
			{
                // Rleft to Rbottom bound the part of rect that the rounded corners do not touch; a
                // clip that lies fully inside it needs no region.
                int Rleft = rect.Left, Rtop = rect.Top, Rright = rect.Right, Rbottom = rect.Bottom;
                if ((style & (Renvaren.Drawing.RoundedCornerStyles.TopLeft | Renvaren.Drawing.RoundedCornerStyles.BottomLeft)) != 0)
                    Rleft += R;
                if ((style & (Renvaren.Drawing.RoundedCornerStyles.TopRight | Renvaren.Drawing.RoundedCornerStyles.BottomRight)) != 0)
                    Rright -= R;
                if ((style & (Renvaren.Drawing.RoundedCornerStyles.TopLeft | Renvaren.Drawing.RoundedCornerStyles.TopRight)) != 0)
                    Rtop += R;
                if ((style & (Renvaren.Drawing.RoundedCornerStyles.BottomLeft | Renvaren.Drawing.RoundedCornerStyles.BottomRight)) != 0)
                    Rbottom -= R;
				if ((clip.Left < Rleft || clip.Right > Rright || clip.Top < Rtop ||	clip.Bottom > Rbottom))
				{
					if (borderThickness > 0) 
					{
						// The region is built inside the border less one pixel, and the radius
						// shrinks by the same amount. Example: thickness 3 inflates rect by −2 and
						// turns R = 10 into 8.
						borderThickness--;
						rect.Inflate(-borderThickness, -borderThickness);
					}     
					R -= borderThickness;
					// The caller's regionID is reused only if it still refers to a region of this
					// radius; otherwise its reference is released and a new one is taken.
					if (regionID == 0) 
						regionID = RoundCornerCache.RegionAddRef(R);
					else if (!IsValidRegion(regionID, R)) 
					{
						RoundCornerCache.DelRef(ref regionID);
						regionID = RoundCornerCache.RegionAddRef(R);
					}
					if (regionID > 0) 
					{
						Region reg = ((RoundRegion)Get(regionID)).Calculate(rect, style);
						reg.Intersect(clip);
						return reg;
					}
				}
			}
			return null;
		}

		public static short RegionAddRef(int round)
		{
			return m_cache.AddRef(new RoundRegion(round));			
		}

		/// <summary>
		/// Raises the count of an existing slot; an out-of-range index gives 0.
		/// </summary>
		public static short AddRef(short iIndex)
		{
			if (iIndex >= 0 && iIndex < RoundCornerCache.m_cache.Count) 
			{
				m_cache[iIndex].m_refCount++;
				return iIndex;
			}
			return 0;
		}

		public static short TriangleAddRef(int width, Color backColor, CacheItemType type)
		{
			return m_cache.AddRef(new BitmapItem(width, backColor, type));
		}

		public static short BitmapAddRef(int round, int thickness, Color border, Color backColor)
		{
			return m_cache.AddRef(new CornerBitmapItem(round, thickness, border, backColor));
		}

		public static BaseCaheItem Get(short index)
		{
			return (RoundCornerCache.m_cache[index]);
		}

		/// <summary>
		/// Always resets the caller's index to 0, even for an invalid index. Index 0 is never
		/// released.
		/// </summary>
		public static void DelRef(ref short index)
		{
			if (index > 0 && index < RoundCornerCache.m_cache.Count) 
			{
				BaseCaheItem item = RoundCornerCache.m_cache[index];
				if (item != null) 
				{
					item.m_refCount--;
					if (item.m_refCount <= 0) 
					{
						item.Free();
                        RoundCornerCache.m_cache[index] = null;
						// Trailing empty slots are removed down to index 1, so the placeholder
						// stays; empty slots in the middle remain for reuse by AddRef.
						for (int i = RoundCornerCache.m_cache.Count - 1; i > 0; i--) 
						{
							if (RoundCornerCache.m_cache[i] == null)
								RoundCornerCache.m_cache.RemoveAt(i);
							else
								break;
						}
					}
				}
			}
			index = 0;
		}

		/// <summary>
		/// Items are compared only with items of the same type. A new item's count is raised before
		/// it is stored, so it starts at 1.
		/// </summary>
		short AddRef(BaseCaheItem item)
		{
			int iEmpty = -1;
			for (int i = 1; i < this.Count; i++)
			{
				BaseCaheItem tmp = this[i];
				if (tmp != null)
				{
					if (tmp.m_type == item.m_type && tmp.Equal(item))
					{
						tmp.m_refCount++;
						return (short)i;
					}
				}
				else if (iEmpty < 0)
					iEmpty = i;
			}

			item.m_refCount++;
			if (iEmpty >= 0)
			{
				this[iEmpty] = item;
				return (short)iEmpty;
			}
			else
			{
				this.Add(item);
				return (short)(this.Count - 1);
			}
		}

		public static bool IsValidRegion(short iIndex, int round)
		{
			bool bRegion = false;
			// A slot counts as valid only if it holds a region item with the same radius; index 0
			// never counts.
			if (iIndex > 0 && iIndex < RoundCornerCache.m_cache.Count) 
			{
				BaseCaheItem item = RoundCornerCache.m_cache[iIndex];
				if (item != null) 
				{
					if (item.m_type == CacheItemType.CornerRegion && ((RoundRegion)item).RoundRadius==round)
						bRegion = true;
				}
			}
			return bRegion;
		}

		public static bool IsValidBitmap(short iIndex, int round, int thickness, Color border, Color bkgColor)
		{
			bool bRegion = false;
			// Unlike IsValidRegion, this check and IsValidTriangle accept index 0.
			if (iIndex >= 0 && iIndex < RoundCornerCache.m_cache.Count) 
			{
				BaseCaheItem item = RoundCornerCache.m_cache[iIndex];
				if (item != null) 
				{
					if (item.m_type == CacheItemType.CornerBitmap && ((CornerBitmapItem)item).Equal(round, thickness, border, bkgColor))
						bRegion = true;
				}
			}
			return bRegion;
		}

		public static bool IsValidTriangle(short iIndex, int width, Color bkgColor, CacheItemType type)
		{
			bool bRegion = false;
			if (iIndex >= 0 && iIndex < RoundCornerCache.m_cache.Count) 
			{
				BaseCaheItem item = RoundCornerCache.m_cache[iIndex];
				if (item != null) 
				{
					if (item.m_type == type && ((BitmapItem)item).Equal(width, bkgColor))
						bRegion = true;
				}
			}
			return bRegion;
		}
    }
}
