// Stand-in for the outside library Renvaren.InteropServices (class WindowsApi), written from its
// caller src/Internals/PopupWindow.cs; managed, through NativeWindow instead of user32.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Renvaren.InteropServices
{
	/// <summary>
	/// Window API in managed form.
	/// </summary>
	public static class WindowsApi
	{
		/// <summary>
		/// Indices of SetWindowLong.
		/// </summary>
		public enum GWL
		{
			WNDPROC = -4,
		}

		private delegate IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Routes the messages of one window to the procedure set last; the procedure that was
		/// there before is handed out as a pointer that reaches the window's own handling.
		/// </summary>
		private class Subclass : NativeWindow
		{
			private readonly WndProc m_original;
			internal readonly IntPtr OriginalPointer;
			internal IntPtr Current;
			private WndProc m_current;

			internal Subclass(IntPtr hWnd)
			{
				m_original = new WndProc(CallOriginal);
				OriginalPointer = Marshal.GetFunctionPointerForDelegate(m_original);
				Current = OriginalPointer;
				AssignHandle(hWnd);
			}

			internal void SetProc(IntPtr proc)
			{
				Current = proc;
				m_current = proc == OriginalPointer ? null : ToWndProc(proc);
			}

			/// <summary>
			/// The procedure behind a function pointer. Mono hands back the delegate the pointer
			/// was made from, whatever its type; that one is called with its own argument types.
			/// </summary>
			private static WndProc ToWndProc(IntPtr proc)
			{
				Delegate d = Marshal.GetDelegateForFunctionPointer(proc, typeof(WndProc));
				WndProc p = d as WndProc;
				if (p != null)
					return p;
				Type msgType = d.Method.GetParameters()[1].ParameterType;
				return delegate(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
				{
					object m = msgType.IsEnum ? Enum.ToObject(msgType, msg) : (object)msg;
					return (IntPtr)d.DynamicInvoke(hWnd, m, wParam, lParam);
				};
			}

			private IntPtr CallOriginal(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
			{
				Message m = Message.Create(hWnd, msg, wParam, lParam);
				DefWndProc(ref m);
				return m.Result;
			}

			protected override void WndProc(ref Message m)
			{
				if (m_current == null)
					base.WndProc(ref m);
				else
					m.Result = m_current(m.HWnd, m.Msg, m.WParam, m.LParam);
			}

			protected override void OnHandleChange()
			{
				base.OnHandleChange();
				if (Handle == IntPtr.Zero)
				{
					lock (s_subclasses)
					{
						List<IntPtr> gone = new List<IntPtr>();
						foreach (KeyValuePair<IntPtr, Subclass> kv in s_subclasses)
							if (kv.Value == this)
								gone.Add(kv.Key);
						foreach (IntPtr h in gone)
							s_subclasses.Remove(h);
					}
				}
			}
		}

		private static readonly Dictionary<IntPtr, Subclass> s_subclasses = new Dictionary<IntPtr, Subclass>();

		/// <summary>
		/// Sets the window procedure of hWnd (index WNDPROC) to the function pointer value and
		/// returns the previous one, to which the new procedure forwards what it doesn't handle.
		/// </summary>
		public static IntPtr SetWindowLong(IntPtr hWnd, GWL index, IntPtr value)
		{
			if (index != GWL.WNDPROC)
				throw new ArgumentOutOfRangeException("index");
			lock (s_subclasses)
			{
				Subclass s;
				if (!s_subclasses.TryGetValue(hWnd, out s))
				{
					s = new Subclass(hWnd);
					s_subclasses[hWnd] = s;
				}
				IntPtr old = s.Current;
				s.SetProc(value);
				return old;
			}
		}
	}
}
