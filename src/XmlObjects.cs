/*
 * Maps string keys to objects; ClearAndDispose disposes each value that implements IDisposable.
 */
using System;
using System.Collections.Generic;
using Renvaren.Controls;
using Renvaren.Drawing;

using Renvaren.UIElements;

namespace Renvaren.UIElements
{
	internal class XmlObjects : Dictionary<string, object>
	{
		public XmlObjects()
		{
		}
		public void ClearAndDispose()
		{
			foreach (object o in Values)
			{
				if (o is IDisposable)
					((IDisposable) o).Dispose();
			}
		}
	}
}
