/*
 * Holds one lazily created image manager, built from this type, and hands out bitmaps by name.
 * Unload collects and disposes the manager and clears the field, so the next access creates a new
 * one.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;


namespace Renvaren.UIElements.Resources 
{
	[DebuggerNonUserCodeAttribute()]
	internal class ElementImageManager
	{
		internal ElementImageManager()
		{	
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static Renvaren.ImageManager.ImageManager ImageManager
		{
			
			get
			{
				if (_imageManager == null)
				{
                    _imageManager = new Renvaren.ImageManager.ImageManager(typeof(ElementImageManager));
				}
				return _imageManager;
			}
		}

		private static Renvaren.ImageManager.ImageManager _imageManager;

		internal static Bitmap GetImage(string name)
		{
            return ImageManager.GetImage(name);
        }
	

		internal static void Unload()
		{
			if (_imageManager != null)
			{
				_imageManager.Collect(false);
				_imageManager.Dispose();
			}
			_imageManager = null;
			// Forces a garbage collection once the manager has been released.
			GC.Collect();
		}
	}
}
