// Stand-in for the outside library Renvaren.ImageManager (class ImageManager), written from its
// caller src/Resources/ElementImageManager.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Renvaren.ImageManager
{
	/// <summary>
	/// Loads images embedded as manifest resources in the assembly of a given type, by name, and
	/// keeps each loaded image until Collect.
	/// </summary>
	public class ImageManager : IDisposable
	{
		private static readonly string[] s_extensions = new string[] { "", ".png", ".bmp", ".gif", ".jpg", ".jpeg", ".ico" };

		private Assembly m_assembly;
		private Dictionary<string, Bitmap> m_images = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Images are looked up in the assembly that declares type.
		/// </summary>
		public ImageManager(Type type)
		{
			m_assembly = type.Assembly;
		}

		/// <summary>
		/// The embedded image named name (the resource name, or its end after a dot, with or
		/// without the file extension), or null when there is none.
		/// </summary>
		public Bitmap GetImage(string name)
		{
			if (m_assembly == null)
				throw new ObjectDisposedException(GetType().Name);
			Bitmap bmp;
			if (m_images.TryGetValue(name, out bmp))
				return bmp;
			string resource = FindResource(name);
			if (resource == null)
				return null;
			using (Stream stream = m_assembly.GetManifestResourceStream(resource))
			using (Image img = Image.FromStream(stream))
			{
				// A copy, so the stream can be closed.
				bmp = new Bitmap(img);
			}
			m_images[name] = bmp;
			return bmp;
		}

		/// <summary>
		/// Forgets the loaded images, so the next GetImage loads them again; disposeImages also
		/// disposes them (only when no one still uses them).
		/// </summary>
		public void Collect(bool disposeImages)
		{
			if (disposeImages)
			{
				foreach (Bitmap bmp in m_images.Values)
					bmp.Dispose();
			}
			m_images.Clear();
		}

		public void Dispose()
		{
			if (m_images != null)
				Collect(true);
			m_images = null;
			m_assembly = null;
		}

		private string FindResource(string name)
		{
			string[] names = m_assembly.GetManifestResourceNames();
			foreach (string ext in s_extensions)
			{
				string full = name + ext;
				foreach (string res in names)
				{
					if (string.Equals(res, full, StringComparison.OrdinalIgnoreCase) ||
						res.EndsWith("." + full, StringComparison.OrdinalIgnoreCase))
						return res;
				}
			}
			return null;
		}
	}
}
