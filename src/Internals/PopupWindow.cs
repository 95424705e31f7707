/*
 * Hosts a Windows Forms control in a separate topmost window that hides itself and raises
 * Deactivated when activation, mouse capture or a click moves elsewhere. On Windows and CE, the
 * first Show creates a native "static" window, reparents the child into it and subclasses its
 * procedure. After that, NativeWndProc sees activation, focus, capture and cancel-mode messages
 * before chaining to the old procedure. Under Unix a borderless topmost Form and an application
 * message filter take the native window's place. Bounds, Location and Size are cached in _Bounds
 * and pushed to whichever window exists, so they can be set before Show.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Renvaren.InteropServices;

namespace Renvaren.UIElements.Internals
{
    internal class PopupWindow : IDisposable, IMessageFilter
    {
        #region Private fields

        /// <summary>
        /// Native pop-up window handle. It is zero until the first successful Show on Windows or
        /// CE, and again after Dispose. Most members test it to choose between the native window
        /// and _Form.
        /// </summary>
        private IntPtr _hWnd = IntPtr.Zero;
        /// <summary>
        /// Handle of the owner's top-level control, or zero. It decides WS_CHILD versus WS_POPUP at
        /// creation and is the one activation target that NativeWndProc ignores.
        /// </summary>
        private IntPtr _hOwnerWnd;
        private bool _Visible;
        private Rectangle _Bounds;
        private Control _ChildCtrl;

        /// <summary>
        /// Keeps the subclassing delegate reachable while native code holds its function pointer,
        /// which Marshal.GetFunctionPointerForDelegate alone does not do.
        /// </summary>
        private GCHandle _WndProcHandle;
        /// <summary>
        /// Window procedure replaced by the subclass; every message is passed on to it.
        /// </summary>
        private IntPtr _OldWndProc;    
        // Under Unix the pop-up is this Windows Forms window instead of a native one.
        private Form _Form;

        private delegate IntPtr WndProcDelegate(IntPtr hWnd, NativeMethods.WM msg, IntPtr wParam, IntPtr lParam);

        #endregion
        
        #region Ctors and disposal

		public PopupWindow(Control ctrl, Control ownerCtrl)
		{
			this.SetChildCtrl(ctrl, ownerCtrl);
		}
		
		~PopupWindow()
        {
			Dispose(false);
        }

		public void Dispose( )
		{
			Dispose(true);
		}

		/// <summary>
		/// Managed resources are released only when disposing, but the fields are cleared on both
		/// paths, so Handle is zero afterwards.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (_ChildCtrl != null)
                    _ChildCtrl.Dispose();

                if (_hWnd != IntPtr.Zero)
                    NativeMethods.DestroyWindow(_hWnd);
                if (_Form != null)
                {
                    Application.RemoveMessageFilter(this);
                    _Form.Dispose();
                }

                if (_WndProcHandle.IsAllocated)
                    _WndProcHandle.Free();
			}
			_ChildCtrl = null;
			_hWnd = IntPtr.Zero;
			_Form = null;
		}

        #endregion

        #region Properties
        public IntPtr Handle { get { return _hWnd; } }

		public Control ChildCtrl { get { return _ChildCtrl; } }

		/// <summary>
		/// Passing the current child again does nothing. A different control disposes the previous
		/// child first. Reading topCtrl.Handle creates the owner's handle if it does not exist yet.
		/// </summary>
		public void SetChildCtrl(Control ctrl, Control ownerCtrl)
		{
			if (ctrl == _ChildCtrl)
				return;

			if (_ChildCtrl != null)
				_ChildCtrl.Dispose();

			_ChildCtrl = ctrl;
            // A control without its own BindingContext uses its parent's; the child is given a
            // fresh one.
            _ChildCtrl.BindingContext = new BindingContext();

            Control topCtrl = ownerCtrl != null ? ownerCtrl.TopLevelControl : null;
			_hOwnerWnd = (topCtrl != null) ? topCtrl.Handle : IntPtr.Zero;

			// If the pop-up already exists the new child is moved into it; otherwise Show does
			// that when it creates the window.
			if (_hWnd != IntPtr.Zero)
                NativeMethods.SetParent(_ChildCtrl.Handle, _hWnd);
			else if (_Form != null)
				_Form.Controls.Add(_ChildCtrl);
		}

        public Rectangle Bounds
        {
            get { return _Bounds; }
            set
            {
                if (value != _Bounds)
                {
                    Rectangle newBound = value;
                    if (_hWnd != IntPtr.Zero)
                    {
                        // Chooses what SetWindowPos may skip. From (0,0,100,50), moving to
                        // (10,10,100,50) keeps the size, so SWP_NOSIZE; changing to (0,0,120,60)
                        // keeps the location, so SWP_NOMOVE; changing both gives None.
                        // SWP_NOZORDER is absent, so the window is also raised to HWND_TOP.
                        NativeMethods.SetWindowPosFlags moveFlags = (_Bounds.Size == newBound.Size) ? NativeMethods.SetWindowPosFlags.SWP_NOSIZE : (_Bounds.Location == newBound.Location) ? NativeMethods.SetWindowPosFlags.SWP_NOMOVE : NativeMethods.SetWindowPosFlags.None;
                        NativeMethods.SetWindowPos(_hWnd, NativeMethods.HWND_TOP, newBound.X, newBound.Y, newBound.Width, newBound.Height, moveFlags);
                    }
                    else if (_Form != null)
                        _Form.Bounds = newBound;
                    // Stored whether or not a window exists yet, so a later Show creates the
                    // window at these bounds.
                    _Bounds = newBound;
                }
            }
        }

        public Point Location
        {
            get { return _Bounds.Location; }
            set
            {
                if (value != Location)
                {
                    // SWP_NOSIZE with SWP_NOZORDER moves the window without resizing or reordering
                    // it, unlike the Bounds setter.
                    if (_hWnd != IntPtr.Zero)
                        NativeMethods.SetWindowPos(_hWnd, NativeMethods.HWND_TOP, value.X, value.Y, 0, 0, NativeMethods.SetWindowPosFlags.SWP_NOSIZE | NativeMethods.SetWindowPosFlags.SWP_NOZORDER );
                    else if (_Form != null)
                        _Form.Location = value;

                    _Bounds.X = value.X;
                    _Bounds.Y = value.Y;
                }
            }
        }
        
        public Size Size
        {
            get { return _Bounds.Size; }
            set
            {
                if (value != Size)
                {
                    if (_hWnd != IntPtr.Zero)
                        NativeMethods.SetWindowPos(_hWnd, NativeMethods.HWND_TOP, 0, 0, value.Width, value.Height, NativeMethods.SetWindowPosFlags.SWP_NOMOVE | NativeMethods.SetWindowPosFlags.SWP_NOZORDER );
                    else if (_Form != null)
                        _Form.Size = value;

                    _Bounds.Width = value.Width;
                    _Bounds.Height = value.Height;
                }
            }
        }

		public bool Visible
		{
			get { return _Visible; }
			set
			{
				if (value != _Visible)
				{
					if (value)
						Show();
					else
						Hide();
				}
			}
		}
		#endregion

        #region Methods

		public void Show()
		{
            if (NativeMethods.UnderUnix)
            {
                // A borderless, top-most form without a taskbar entry at Bounds holds the child.
                if (_Form == null)
                {
                    _Form = new Form { FormBorderStyle = FormBorderStyle.None, TopMost = true, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Bounds = _Bounds };
                    _Form.Controls.Add(_ChildCtrl);
                    // Hide clears _Visible before hiding the form, so this check stops the
                    // deactivation caused by that hide from running Deactivate a second time.
                    _Form.Deactivate += delegate { if (Visible) Deactivate(); };
                }
                // The filter is added only on a change from hidden, which pairs it with the single
                // RemoveMessageFilter in Hide.
                if (!_Visible)
                    Application.AddMessageFilter(this);
                _Visible = true;
                _ChildCtrl.Show();
                _Form.Show();
            }
            else if (_hWnd == IntPtr.Zero)
            {
                NativeMethods.WndStyle wndStyle = NativeMethods.WndStyle.WS_CLIPSIBLINGS | NativeMethods.WndStyle.WS_CLIPCHILDREN;
                wndStyle |= (_hOwnerWnd != IntPtr.Zero) ? NativeMethods.WndStyle.WS_CHILD : NativeMethods.WndStyle.WS_POPUP;

				NativeMethods.ExtWndStyle extWndStyle =  NativeMethods.ExtWndStyle.WS_EX_TOPMOST | NativeMethods.ExtWndStyle.WS_EX_TOOLWINDOW;

                IntPtr hwndParent = _hOwnerWnd;
				_hWnd = NativeMethods.CreateWindowEx(extWndStyle, "static", String.Empty, wndStyle,
					_Bounds.X, _Bounds.Y, _Bounds.Width, _Bounds.Height, hwndParent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero );

                // On failure _hWnd stays zero and _Visible false, so the next Show tries the
                // creation again.
                if (_hWnd != IntPtr.Zero)
				{
                    NativeMethods.SetParent(_ChildCtrl.Handle, _hWnd);
                    // A zero parent moves the window to the desktop, so it is no longer confined
                    // to the owner it was created under.
                    NativeMethods.SetParent(_hWnd, IntPtr.Zero);

					_ChildCtrl.Show();
					_Visible = true;

                    //subclass win proc
                    WndProcDelegate dlgt = new WndProcDelegate(this.NativeWndProc);
                    IntPtr newWndProc = Marshal.GetFunctionPointerForDelegate(dlgt);
                    // The handle is pinned under CE and normal elsewhere; Dispose frees it.
                    _WndProcHandle = GCHandle.Alloc(dlgt, NativeMethods.UnderCE ? GCHandleType.Pinned : GCHandleType.Normal);
                    // SetWindowLong with WNDPROC installs NativeWndProc and returns the previous
                    // procedure, which NativeWndProc chains to.
                    _OldWndProc = WindowsApi.SetWindowLong( _hWnd, WindowsApi.GWL.WNDPROC, newWndProc );

                    NativeMethods.ShowPopup(_hWnd, true);
				} else
					_Visible = false;
			}
			else if (!Visible)
			{
                _Visible = true;
                if (_ChildCtrl != null)
                    _ChildCtrl.Show();

                if (_hWnd != IntPtr.Zero)
                    NativeMethods.ShowPopup(_hWnd, false);
			}
		}

		public void Hide()
		{
			if (_Visible)
			{
                // _Visible is cleared before any window call, so handlers reached while hiding see
                // the pop-up as already hidden.
                _Visible = false;
                if (_hWnd != IntPtr.Zero)
                    NativeMethods.ShowWindow( _hWnd, NativeMethods.ShowWindowFlags.SW_HIDE );
                else if (_Form != null)
                {
                    _Form.Hide();
                    Application.RemoveMessageFilter(this);
                    // As hiding the native window does, the activation and the focus go back to
                    // the owner window.
                    Form owner = Control.FromHandle(_hOwnerWnd) as Form;
                    if (owner != null)
                    {
                        owner.Activate();
                        if (owner.ActiveControl != null)
                            owner.ActiveControl.Focus();
                    }
                }

				if (_ChildCtrl != null)
					_ChildCtrl.Hide();
			}
		}
        #endregion

        #region Focus
        /// <summary>
        /// Under Unix the managed Focus is used; elsewhere focus is set directly on the child's
        /// native handle.
        /// </summary>
        public void Focus()
		{
			if (_ChildCtrl != null && NativeMethods.UnderUnix)
				_ChildCtrl.Focus();
			else if (_ChildCtrl != null)
                NativeMethods.SetFocus(_ChildCtrl.Handle);
		}


		public bool Focused
		{
			get
			{
                if (NativeMethods.UnderUnix)
                    return _Form != null && _Form.ContainsFocus;
                IntPtr hFocus = NativeMethods.GetFocus();
				// && binds tighter than ||, so this is true when the focus is on the pop-up window
				// itself or, if a child exists, on the child's own handle. A focused window nested
				// inside the child does not count.
				return (hFocus == _hWnd) || (_ChildCtrl != null) && (hFocus == _ChildCtrl.Handle);
			}
		}
		#endregion
		#region events
		
		public event EventHandler Deactivated;
		
		protected virtual void OnDeactivated(EventArgs args)
		{
			if (Deactivated != null)
				Deactivated(this, args);
		}

        /// <summary>
        /// Raises Deactivated before hiding, so handlers still see Visible as true.
        /// </summary>
        private void Deactivate()
        {
            OnDeactivated(EventArgs.Empty);
            Hide();
        }

        /// <summary>
        /// Under Unix, where no window manager may move the activation, a left press on any other
        /// window deactivates the pop-up; the press is used up.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            // Control.FromHandle gives null for a window not created by Windows Forms, so a left
            // press on such a window also deactivates the pop-up.
            Control ctrl = Control.FromHandle(m.HWnd);
            if (!Visible || (NativeMethods.WM)m.Msg != NativeMethods.WM.WM_MOUSEFIRSTMSG || (ctrl != null && ctrl.TopLevelControl == _Form))
                return false;
            Deactivate();
            return true;
        }

		private IntPtr NativeWndProc( IntPtr hWnd, NativeMethods.WM msg, IntPtr wParam, IntPtr lParam )
		{
			switch (msg)
			{
				case NativeMethods.WM.WM_ACTIVATE:
                    bool deactivating = (((long)wParam & 0xFFFF) == 0); //WA_INACTIVE
                    if (Visible && deactivating)                        
                    {
                        // In WM_ACTIVATE, lParam is the other window in the change. Activation
                        // moving to the owner is ignored; moving to any other window, or to none,
                        // deactivates the pop-up.
                        if ((lParam == IntPtr.Zero) || (lParam != _hOwnerWnd))
                        {
                            Deactivate();
                        }
                    }
					break;
				case NativeMethods.WM.WM_SETFOCUS:
					// Focus that lands on the pop-up window itself is handed on to the child.
					if (_ChildCtrl != null && _ChildCtrl.Handle != IntPtr.Zero)
                        NativeMethods.SetFocus(_ChildCtrl.Handle);
					break;
				case NativeMethods.WM.WM_CAPTURECHANGED:
					// lParam is the window gaining mouse capture; capture taken by anything but
					// the child deactivates the pop-up.
					if (Visible && (lParam != _ChildCtrl.Handle))
                        Deactivate();
					break;
				case NativeMethods.WM.WM_CANCELMODE:
					if (Visible)
                        Deactivate();
					break;
			}
			// Every message, handled or not, still reaches the original procedure.
			return NativeMethods.CallWindowProc( _OldWndProc, hWnd, msg, wParam, lParam );
		}
        #endregion
    }
}
