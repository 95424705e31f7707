// Stand-in for the outside library Renvaren.Drawing (class VirtualBackBufferManager), written from its callers in src/.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Holds the named back buffers shared by the controls.
	/// </summary>
	public static class VirtualBackBufferManager
	{
		private static readonly Hashtable m_backBuffers = new Hashtable();

		/// <summary>
		/// The back buffers by name; a missing name gives null.
		/// </summary>
		public static Hashtable BackBuffers
		{
			get { return m_backBuffers; }
		}

		/// <summary>
		/// Returns the back buffer of the given name, creating it on first use.
		/// </summary>
		public static VirtualBackBuffer GetBackBuffer(string name)
		{
			lock (m_backBuffers)
			{
				VirtualBackBuffer b = m_backBuffers[name] as VirtualBackBuffer;
				if (b == null)
				{
					b = new VirtualBackBuffer();
					m_backBuffers[name] = b;
				}
				return b;
			}
		}

		/// <summary>
		/// The bitmap that graphics paints into when it belongs to one of the back buffers, else null.
		/// </summary>
		internal static Bitmap GetSurface(Graphics graphics)
		{
			lock (m_backBuffers)
			{
				foreach (object o in m_backBuffers.Values)
				{
					VirtualBackBuffer b = o as VirtualBackBuffer;
					Bitmap bmp = b != null ? b.GetSurface(graphics) : null;
					if (bmp != null)
						return bmp;
				}
			}
			return null;
		}

		/// <summary>
		/// Where the points, given in g's coordinates, lie on the surface g paints into (g's
		/// transform applied).
		/// </summary>
		internal static void ToSurface(Graphics g, Point[] points)
		{
			using (Matrix m = g.Transform)
			{
				m.TransformPoints(points);
			}
		}
	}
}
