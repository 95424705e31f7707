/*
 * Declares the Win32 flags, structures and P/Invoke imports that the pop-up code needs. Most
 * native functions are imported twice under the same entry point: once from coredll.dll for
 * Windows CE, and once from user32, gdi32 or msimg32 for the desktop. A public wrapper for each
 * function picks the import on every call from UnderCE. GetAsyncKeyState and PeekMessage also
 * return zero under Unix without calling native code, so the key helpers built on them see no key
 * and no message there. The helpers at the end combine the wrappers to peek at or drain queued
 * messages, poll keys and show a pop-up window.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using Renvaren.InteropServices;

namespace Renvaren.UIElements.Internals
{
	#region NativeMethods
	internal static class NativeMethods
	{
        #region Flags

        /// <summary>
        /// Window style bits for CreateWindowEx. PopupWindow combines WS_CLIPSIBLINGS and
        /// WS_CLIPCHILDREN with WS_CHILD when it has an owner and with WS_POPUP when it has none.
        /// </summary>
        [Flags]
        public enum WndStyle : uint
        {
            WS_CHILD	= 0x40000000,
            WS_VISIBLE	= 0x10000000,
            WS_CLIPSIBLINGS = 0x04000000,
            WS_CLIPCHILDREN	= 0x02000000,
            WS_BORDER	= 0x00800000,
            WS_POPUP	= 0x80000000,
        }

        [Flags]
        public enum ExtWndStyle : uint
        {
            /// <summary>
            /// PopupWindow creates its window with WS_EX_TOPMOST and WS_EX_TOOLWINDOW, which keeps
            /// it above windows that are not topmost and out of the taskbar.
            /// </summary>
            WS_EX_TOPMOST	= 0x00000008,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_ABOVESTARTUP = 0x20000000,
        }

        /// <summary>
        /// None (0) lets SetWindowPos both move and resize a window. PopupWindow.Bounds falls back
        /// to it when both position and size change.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            None = 0,
            SWP_NOSIZE	= 0x0001,
            SWP_NOMOVE	= 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOACTIVATE = 0x0010,
            SWP_FRAMECHANGED = 0x0020,
            SWP_SHOWWINDOW = 0x0040,
            SWP_HIDEWINDOW = 0x0080,
            SWP_NOOWNERZORDER = 0x0200,
            SWP_NOSTARTUP = 0x4000000,
            SWP_STARTUP = 0x8000000,
        }

        /// <summary>
        /// Message numbers used by NativeWndProc, PeekKeyMsg and the Unix message filter.
        /// WM_KEYDOWN and WM_KEYUP are adjacent (0x100, 0x101), so a PeekMessage range between them
        /// takes only those two and not WM_CHAR at 0x102.
        /// </summary>
        public enum WM : int
        {
            WM_ACTIVATE			= 0x0006,
            WM_NCACTIVATE		= 0x0086,
            WM_SETFOCUS			= 0x0007,
            WM_KILLFOCUS		= 0x0008,
            WM_PAINT			= 0x000F,
            WM_CANCELMODE		= 0x001F,
            WM_WINDOWPOSCHANGED	= 0x0047,
            WM_CAPTURECHANGED	= 0x0215,
            WM_MOUSEFIRSTMSG	= 0x0201,
            WM_MOUSELASTMSG		= 0x0209,
            WM_KEYDOWN			= 0x100,
            WM_KEYUP			= 0x101,
            WM_CHAR				= 0x102,
        }

        /// <summary>
        /// Last argument of PeekMessage: PM_NOREMOVE leaves the found message in the queue, and
        /// PM_REMOVE takes it out.
        /// </summary>
        public enum PM : int
        {
            PM_NOREMOVE = 0,
            PM_REMOVE = 0x1,
        }

        /// <summary>
        /// SW_HIDE is what PopupWindow.Hide uses, and SW_SHOW is what ShowPopup uses after the
        /// first showing.
        /// </summary>
        public enum ShowWindowFlags : int {
            SW_HIDE				= 0,
            SW_SHOWNORMAL		= 1,
            SW_SHOW				= 5,
            SW_SHOWNA			= 8,
        }
        
        public enum SHFullScreenFlags : int
        {
            HIDETASKBAR = 0x0002,
        }

        /// <summary>
        /// Window procedure signature with the message typed as WM. A C# enum holds any int, so
        /// message numbers not listed still arrive intact.
        /// </summary>
        public delegate IntPtr WndProcDelegate(IntPtr hWnd, WM msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Four-byte palette entry stored in blue, green, red, reserved order. Write, ToArray and
        /// WriteToPtr all emit that same order, and Read consumes it.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        public struct RGBQUAD {
            public byte rgbBlue;
            public byte rgbGreen;
            public byte rgbRed;
            public byte rgbReserved;

            /// <summary>
            /// Both constructors set rgbReserved to 255 rather than leaving it zero.
            /// </summary>
            public RGBQUAD( byte b, byte g, byte r ) {
                this.rgbBlue = b;
                this.rgbGreen = g;
                this.rgbRed = r;
                this.rgbReserved = 255;
            }

            public RGBQUAD( Color color ) {
                this.rgbBlue = color.B;
                this.rgbGreen = color.G;
                this.rgbRed = color.R;
                this.rgbReserved = 255;
            }

            public void Write( BinaryWriter stream ) {
                stream.Write( this.rgbBlue );
                stream.Write( this.rgbGreen );
                stream.Write( this.rgbRed );
                stream.Write( this.rgbReserved );
            }

            /// <summary>
            /// Fills the entry from four bytes and returns 4, the count consumed, so a caller can
            /// add it to a running offset. BinaryReader.ReadByte throws at end of stream; any
            /// fields already read into this copy stay overwritten.
            /// </summary>
            public int Read( BinaryReader stream ) {
                this.rgbBlue = (byte)stream.ReadByte();
                this.rgbGreen = (byte)stream.ReadByte();
                this.rgbRed = (byte)stream.ReadByte();
                this.rgbReserved = (byte)stream.ReadByte();
                return 4;
            }

            public byte[] ToArray() {
                return new byte[4] { rgbBlue, rgbGreen, rgbRed, rgbReserved };
            }

            /// <summary>
            /// Packs reserved into the top byte, then blue and green, with red in the low byte. For
            /// example, B=0x10, G=0x20, R=0x30 and reserved 255 give 0xFF102030.
            /// </summary>
            public uint ToUInt32() {
                return ((uint)this.rgbReserved << 24) |
                       ((uint)this.rgbBlue << 16) |
                       ((uint)this.rgbGreen << 8) |
                       (uint)this.rgbRed;
            }

            /// <summary>
            /// Drops rgbReserved; the three-argument Color.FromArgb always gives full alpha.
            /// </summary>
            public Color ToColor() {
                return Color.FromArgb(this.rgbRed, this.rgbGreen, this.rgbBlue);
            }

            /// <summary>
            /// Writes four bytes from ptr+ofs through ptr+ofs+3. The caller must make sure that
            /// unmanaged range is allocated and writable.
            /// </summary>
            public void WriteToPtr( IntPtr ptr, int ofs ) {
                Marshal.WriteByte( ptr, ofs + 0, rgbBlue );
                Marshal.WriteByte( ptr, ofs + 1, rgbGreen );
                Marshal.WriteByte( ptr, ofs + 2, rgbRed );
                Marshal.WriteByte( ptr, ofs + 3, rgbReserved );
            }
	    }

        #endregion

        #region Structures

        /// <summary>
        /// Fields follow the native WINDOWPOS order, and C# structs default to sequential layout,
        /// so the managed layout lines up with the native one.
        /// </summary>
        public struct WINDOWPOS
        {
	        public IntPtr	hwnd;
	        public IntPtr	hwndInsertAfter;
	        public int		x;
	        public int		y;
	        public int		cx;
	        public int		cy;
	        public SetWindowPosFlags flags;
        }

        /// <summary>
        /// Fields follow the native MSG layout, with its POINT member flattened into ptX and ptY.
        /// PeekMessage fills it through a ref argument.
        /// </summary>
        public struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        } ;

        #endregion

        #region Constants

        /// <summary>
        /// The CE imports take user and GDI functions alike from coredll.dll. The desktop imports
        /// are split across user32, gdi32 and msimg32.
        /// </summary>
        private const string DllNameCE = "coredll.dll";
		private const string DllNameW32 = "user32.dll";
        private const string DllNameGdiW32 = "gdi32.dll";

		/// <summary>
		/// HWND_DESKTOP and HWND_TOP are both zero. Passed as SetWindowPos's insert-after handle,
		/// HWND_TOP places the window at the top of its z-order group.
		/// </summary>
		public static readonly IntPtr HWND_DESKTOP = IntPtr.Zero;
        public static readonly IntPtr HWND_TOP = IntPtr.Zero;
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        public static readonly IntPtr HWND_BOTTOM = new IntPtr(1);

        #endregion

        #region P/Invoke wrappers

        /// <summary>
        /// Each function is imported once per library under the same EntryPoint and differs only in
        /// the managed name. The wrappers below choose between the two.
        /// </summary>
        [DllImport(DllNameCE, EntryPoint = "GetAsyncKeyState")]
        public static extern ushort GetAsyncKeyStateWCE(int vKey);

        [DllImport(DllNameW32, EntryPoint = "GetAsyncKeyState")]
        public static extern ushort GetAsyncKeyStateW32(int vKey);

        [DllImport( DllNameCE, EntryPoint = "ShowWindow" )]
        public static extern int ShowWindowCE( IntPtr hWnd, ShowWindowFlags flags );

        [DllImport( DllNameW32, EntryPoint = "ShowWindow" )]
        public static extern int ShowWindowW32( IntPtr hWnd, ShowWindowFlags flags );

        /// <summary>
        /// GetFocus returns the window that has keyboard focus in the calling thread's queue, or
        /// zero.
        /// </summary>
        [DllImport( DllNameCE, EntryPoint = "GetFocus" )]
		public static extern IntPtr GetFocusCE();

        [DllImport( DllNameW32, EntryPoint = "GetFocus" )]
        public static extern IntPtr GetFocusW32();

        [DllImport( DllNameCE, EntryPoint = "SetFocus" )]
        public static extern IntPtr SetFocusCE( IntPtr hWnd );

        [DllImport( DllNameW32, EntryPoint = "SetFocus" )]
        public static extern IntPtr SetFocusW32( IntPtr hWnd );

        /// <summary>
        /// CharSet.Unicode marshals the class and window names as UTF-16. With a plain EntryPoint,
        /// it also makes the runtime look for the W-suffixed export.
        /// </summary>
        [DllImport(DllNameCE, EntryPoint = "CreateWindowEx", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateWindowExCE(ExtWndStyle dwExStyle, string lpClassName, string lpWindowName,
            WndStyle dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport(DllNameW32, EntryPoint = "CreateWindowEx", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateWindowExW32(ExtWndStyle dwExStyle, string lpClassName, string lpWindowName,
			WndStyle dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport(DllNameCE, EntryPoint="DestroyWindow")]
        public static extern int DestroyWindowCE(IntPtr hWnd);

        [DllImport(DllNameW32, EntryPoint="DestroyWindow")]
		public static extern int DestroyWindowW32(IntPtr hWnd);

        /// <summary>
        /// SetParent returns the previous parent handle, or zero on failure.
        /// </summary>
        [DllImport( DllNameCE, EntryPoint = "SetParent" )]
        public static extern IntPtr SetParentCE( IntPtr hwnd, IntPtr hwndParent );

        [DllImport( DllNameW32, EntryPoint = "SetParent" )]
        public static extern IntPtr SetParentW32( IntPtr hwnd, IntPtr hwndParent );

        [DllImport( DllNameCE, EntryPoint = "GetParent" )]
        public static extern IntPtr GetParentCE( IntPtr hwnd );

        [DllImport( DllNameW32, EntryPoint = "GetParent" )]
        public static extern IntPtr GetParentW32( IntPtr hwnd );

        [DllImport( DllNameCE, EntryPoint = "SetWindowPos" )]
		public static extern int SetWindowPosCE( IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int dx, int dy, SetWindowPosFlags fuFlags );

		[DllImport( DllNameW32, EntryPoint = "SetWindowPos" )]
		public static extern int SetWindowPosW32( IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int dx, int dy, SetWindowPosFlags fuFlags );

        /// <summary>
        /// Passes a message on to a window procedure saved from subclassing. PopupWindow sends
        /// every message through this after its own handling.
        /// </summary>
        [DllImport( DllNameCE, EntryPoint = "CallWindowProc" )]
        public static extern IntPtr CallWindowProcCE( IntPtr prevWndFunc, IntPtr hWnd, WM msg, IntPtr wParam, IntPtr lParam );

        [DllImport( DllNameW32, EntryPoint = "CallWindowProc" )]
        public static extern IntPtr CallWindowProcW32( IntPtr prevWndFunc, IntPtr hWnd, WM msg, IntPtr wParam, IntPtr lParam );

        [DllImport( DllNameCE, EntryPoint = "PeekMessage" )]
        public static extern int PeekMessageWCE( ref MSG msg, IntPtr hWnd, uint msgMin, uint msgMax, uint removeMsg );

        [DllImport( DllNameW32, EntryPoint = "PeekMessage" )]
        public static extern int PeekMessageW32( ref MSG msg, IntPtr hWnd, uint msgMin, uint msgMax, uint removeMsg );

        [DllImport(DllNameCE, EntryPoint = "GetDC")]
        private static extern IntPtr GetDCCE(IntPtr hWnd);

        [DllImport(DllNameW32, EntryPoint = "GetDC")]
        private static extern IntPtr GetDCW32(IntPtr hWnd);

        /// <summary>
        /// A DC obtained from GetDC goes back through ReleaseDC with the same window handle.
        /// </summary>
        [DllImport(DllNameCE, EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDCCE(IntPtr hWnd, IntPtr hDC);

        [DllImport(DllNameW32, EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDCW32(IntPtr hWnd, IntPtr hDC);
        
        [DllImport(DllNameGdiW32, EntryPoint="CreateCompatibleDC", CharSet=CharSet.Unicode)]
        private static extern IntPtr CreateCompatibleDCW32(IntPtr hdc);

        [DllImport(DllNameCE, EntryPoint="CreateCompatibleDC", CharSet=CharSet.Unicode)]
        private static extern IntPtr CreateCompatibleDCWCE(IntPtr hdc);

        [DllImport(DllNameGdiW32, EntryPoint="DeleteDC", CharSet=CharSet.Unicode)]
        private static extern bool DeleteDCW32(IntPtr hDC);

        [DllImport(DllNameCE, EntryPoint="DeleteDC", CharSet=CharSet.Unicode)]
        private static extern bool DeleteDCWCE(IntPtr hDC);

        /// <summary>
        /// hdr points to an unmanaged BITMAPINFO. On success, pBits receives the address of the
        /// pixel memory owned by the returned bitmap.
        /// </summary>
        [DllImport(DllNameGdiW32, EntryPoint="CreateDIBSection", CharSet=CharSet.Unicode)]
        private static extern IntPtr CreateDIBSectionW32(IntPtr hdc, IntPtr hdr, uint colors, ref IntPtr pBits, IntPtr hFile, uint offset);

        [DllImport(DllNameCE, EntryPoint="CreateDIBSection", CharSet=CharSet.Unicode)]
        private static extern IntPtr CreateDIBSectionWCE(IntPtr hdc, IntPtr hdr, uint colors, ref IntPtr pBits, IntPtr hFile, uint offset);

        /// <summary>
        /// Returns the object that was previously selected into the DC.
        /// </summary>
        [DllImport(DllNameGdiW32, EntryPoint="SelectObject", CharSet=CharSet.Unicode)]
        private static extern IntPtr SelectObjectW32(IntPtr hdc, IntPtr hObj);

        [DllImport(DllNameCE, EntryPoint="SelectObject", CharSet=CharSet.Unicode)]
        private static extern IntPtr SelectObjectWCE(IntPtr hdc, IntPtr hObj);

        [DllImport(DllNameGdiW32, EntryPoint="DeleteObject", CharSet=CharSet.Unicode)]
        private static extern bool DeleteObjectW32(IntPtr hObj);

        [DllImport(DllNameCE, EntryPoint="DeleteObject", CharSet=CharSet.Unicode)]
        private static extern bool DeleteObjectWCE(IntPtr hObj);

        /// <summary>
        /// Copies cEntries palette entries, starting at uStartIndex, into the colour table of the
        /// DIB selected into hdc. RGBQUAD's field order matches the native entry.
        /// </summary>
        [DllImport(DllNameGdiW32, EntryPoint="SetDIBColorTable", CharSet=CharSet.Unicode)]
        private static extern int SetDIBColorTableW32(IntPtr hdc, uint uStartIndex, uint cEntries, RGBQUAD[] pColor);

        [DllImport(DllNameCE, EntryPoint="SetDIBColorTable", CharSet=CharSet.Unicode)]
        private static extern int SetDIBColorTableWCE(IntPtr hdc, uint uStartIndex, uint cEntries, RGBQUAD[] pColor);

        /// <summary>
        /// The desktop counterpart of CE's TransparentImage comes from msimg32.dll. Both take the
        /// same arguments, with crTransparent as the colour left out of the copy.
        /// </summary>
        [DllImport("msimg32.dll", EntryPoint="TransparentBlt", CharSet=CharSet.Unicode)]
        private static extern int TransparentBltW32(IntPtr hdcDest,
            int nXOriginDest, int nYOriginDest, int nWidthDest, int hHeightDest, IntPtr hdcSrc,
            int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint crTransparent);

        [DllImport(DllNameCE, EntryPoint="TransparentImage", CharSet=CharSet.Unicode)]
        private static extern int TransparentImageWCE(IntPtr hdcDest,
            int nXOriginDest, int nYOriginDest, int nWidthDest, int hHeightDest, IntPtr hdcSrc,
            int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint crTransparent);

        [DllImport(DllNameCE, EntryPoint="SetViewportOrgEx")]
        private static extern int SetViewportOrgExCE(IntPtr hdc, int X, int Y, IntPtr lpPoint);

        [DllImport(DllNameGdiW32, EntryPoint="SetViewportOrgEx")]
        private static extern int SetViewportOrgExW32(IntPtr hdc, int X, int Y, IntPtr lpPoint);

        #endregion

        #region Wrappers

        /// <summary>
        /// Read on every wrapper call rather than cached.
        /// </summary>
        public static bool UnderCE { get { return Environment.OSVersion.Platform == PlatformID.WinCE; } }

        /// <summary>
        /// Under Mono on Unix neither user32.dll nor coredll.dll exists: the key state and message
        /// queue wrappers then see no key down and no queued message.
        /// </summary>
        public static bool UnderUnix { get { return Environment.OSVersion.Platform == PlatformID.Unix; } }

        /// <summary>
        /// The high bit (0x8000) of GetAsyncKeyState is set while the key is physically down at
        /// the moment of the call, regardless of the message queue.
        /// </summary>
        public static bool ShiftState { get { return (GetAsyncKeyState((int)Keys.ShiftKey) & 0x8000) != 0; } }

        #region Native Wrappers

        /// <summary>
        /// Unix is tested first, so no native library is loaded there. Otherwise the desktop import
        /// is used unless the platform is CE.
        /// </summary>
        public static ushort GetAsyncKeyState(int vKey)
        {
            if (UnderUnix)
                return 0;
            if (!UnderCE)
                return GetAsyncKeyStateW32(vKey);

            return GetAsyncKeyStateWCE(vKey);
        }

        /// <summary>
        /// The platform is checked on every call, as in each wrapper below. Only GetAsyncKeyState
        /// and PeekMessage also check for Unix; the rest call the desktop imports there.
        /// </summary>
        public static int ShowWindow( IntPtr hWnd, ShowWindowFlags flags ) {
            if (!UnderCE)
                return ShowWindowW32( hWnd, flags );

            return ShowWindowCE( hWnd, flags );
        }
        
        public static IntPtr GetFocus()
        {
            if (!UnderCE)
                return GetFocusW32();

            return GetFocusCE();
        }

        public static IntPtr SetFocus( IntPtr hWnd ) {
            if (!UnderCE)
                return SetFocusW32( hWnd );

            return SetFocusCE( hWnd );
        }

        public static IntPtr CreateWindowEx(ExtWndStyle dwExStyle, string lpClassName, string lpWindowName,
            WndStyle dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam )
		{
			if (!UnderCE)
                return CreateWindowExW32(dwExStyle, lpClassName, lpWindowName, dwStyle, X, Y, nWidth, nHeight, 
                            hWndParent, hMenu, hInstance, lpParam);

            return CreateWindowExCE(dwExStyle, lpClassName, lpWindowName, dwStyle, X, Y, nWidth, nHeight, 
                        hWndParent, hMenu, hInstance, lpParam);
        }

		public static int DestroyWindow(IntPtr hWnd)
		{
			if (!UnderCE)
				return DestroyWindowW32(hWnd);

			return DestroyWindowCE(hWnd);
		}

        public static IntPtr SetParent( IntPtr hwnd, IntPtr hwndParent ) {
            if (!UnderCE)
                return SetParentW32( hwnd, hwndParent );

            return SetParentCE( hwnd, hwndParent );
        }

        public static IntPtr GetParent( IntPtr hwnd ) {
            if (!UnderCE)
                return GetParentW32( hwnd );

            return GetParentCE( hwnd );
        }

		public static int SetWindowPos( IntPtr hwnd, IntPtr hwndInsertAfter, 
            int x, int y, int dx, int dy, SetWindowPosFlags fuFlags )
        {
			if (!UnderCE)
                return SetWindowPosW32( hwnd, hwndInsertAfter, x, y, dx, dy, fuFlags );

			return SetWindowPosCE( hwnd, hwndInsertAfter, x, y, dx, dy, fuFlags );
		}

        public static IntPtr CallWindowProc( IntPtr prevWndFunc, IntPtr hWnd, WM msg, IntPtr wParam, IntPtr lParam )
        {
            if (!UnderCE)
                return CallWindowProcW32( prevWndFunc, hWnd, msg, wParam, lParam );

            return CallWindowProcCE( prevWndFunc, hWnd, msg, wParam, lParam );
        }

        /// <summary>
        /// Returns nonzero when a message for hWnd in the range msgMin to msgMax was copied into
        /// msg. removeMsg decides whether that message also leaves the queue.
        /// </summary>
        public static int PeekMessage( ref MSG msg, IntPtr hWnd, uint msgMin, uint msgMax, uint removeMsg )
        {
            if (UnderUnix)
                return 0;
            if (!UnderCE)
                return PeekMessageW32( ref msg, hWnd, msgMin, msgMax, removeMsg );

            return PeekMessageWCE( ref msg, hWnd, msgMin, msgMax, removeMsg );
        }

        public static IntPtr GetDC( IntPtr hWnd )
        {
			if (!UnderCE)
                return GetDCW32(hWnd);

			return GetDCCE(hWnd);
        }

        public static int ReleaseDC( IntPtr hWnd, IntPtr hDC )
        {
			if (!UnderCE)
                return ReleaseDCW32(hWnd, hDC);

			return ReleaseDCCE(hWnd, hDC);
        }

        public static IntPtr CreateCompatibleDC(IntPtr hdc)
        {
	        if (!UnderCE)
				return CreateCompatibleDCW32(hdc);

			return CreateCompatibleDCWCE(hdc);
        }

        public static bool DeleteDC(IntPtr hdc)
        {
	        if (!UnderCE)
		        return DeleteDCW32(hdc);

	        return DeleteDCWCE(hdc);
        }

        public static IntPtr CreateDIBSection(IntPtr hdc, IntPtr hdr, uint colors, ref IntPtr pBits, IntPtr hFile, uint offset)
        {
	        if (!UnderCE)
                return CreateDIBSectionW32(hdc, hdr, colors, ref pBits, hFile, offset);

	        return CreateDIBSectionWCE(hdc, hdr, colors, ref pBits, hFile, offset);
        }

        public static IntPtr SelectObject(IntPtr hdc, IntPtr hObj)
        {
	        if (!UnderCE)
                return SelectObjectW32(hdc, hObj);

	        return SelectObjectWCE(hdc, hObj);
        }

        public static bool DeleteObject(IntPtr hObj)
        {
	        if (!UnderCE)
                return DeleteObjectW32(hObj);

	        return DeleteObjectWCE(hObj);
        }

        public static int SetDIBColorTable(IntPtr hdc, uint uStartIndex, uint cEntries, RGBQUAD[] pColor)
        {
	        if (!UnderCE)
                return SetDIBColorTableW32(hdc, uStartIndex, cEntries, pColor);

	        return SetDIBColorTableWCE(hdc, uStartIndex, cEntries, pColor);
        }

        /// <summary>
        /// Exposes the CE name on both platforms; on the desktop it forwards the same arguments to
        /// TransparentBlt.
        /// </summary>
        public static int TransparentImage( IntPtr hdcDest,
                                            int nXOriginDest, int nYOriginDest, int nWidthDest, int hHeightDest, IntPtr hdcSrc,
                                            int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint crTransparent )
        {
	        if (!UnderCE)
                return TransparentBltW32(hdcDest,
                    nXOriginDest, nYOriginDest, nWidthDest, hHeightDest, hdcSrc,
                    nXOriginSrc, nYOriginSrc, nWidthSrc, nHeightSrc, crTransparent);

	        return TransparentImageWCE(hdcDest,
                nXOriginDest, nYOriginDest, nWidthDest, hHeightDest, hdcSrc,
                nXOriginSrc, nYOriginSrc, nWidthSrc, nHeightSrc, crTransparent);
        }

        public static int SetViewportOrgEx( IntPtr hdc, int X, int Y, IntPtr lpPoint )
        {
			if (!UnderCE)
                return SetViewportOrgExW32(hdc, X, Y, lpPoint);

			return SetViewportOrgExCE(hdc, X, Y, lpPoint);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Looks at the first pending WM_KEYDOWN or WM_KEYUP for hWnd without removing it and
        /// returns its wParam, the virtual-key code, as Keys. A key-up is reported the same way as
        /// a key-down. It returns Keys.None when no such message is queued, and always under Unix.
        /// </summary>
        public static Keys PeekKeyMsg(IntPtr hWnd)
        {
            MSG msg = new MSG();
            if (PeekMessage(ref msg, hWnd, (uint)WM.WM_KEYDOWN, (uint)WM.WM_KEYUP, (uint)PM.PM_NOREMOVE) != 0)
            {
                return (Keys)(int)msg.wParam;
            }
            return Keys.None;
        }

        /// <summary>
        /// Polls the physical state of each key in array order and returns the first one held down,
        /// so earlier entries win when several keys are pressed. An empty array, or any call under
        /// Unix, gives Keys.None.
        /// </summary>
        public static Keys CheckKeyState(Keys[] keySet)
        {
            foreach (Keys key in keySet)
            {
                if ((NativeMethods.GetAsyncKeyState((int)key) & 0x8000) != 0)
                    return key;                
            }

            return Keys.None;
        }

        /// <summary>
        /// Removes every message for hWnd from msgFrom to msgTo by calling PeekMessage with
        /// PM_REMOVE until it returns 0. Messages posted while the loop runs are removed too, and
        /// under Unix the loop ends at once.
        /// </summary>
        public static void RemoveMsgQueue(IntPtr hWnd, WM msgFrom, WM msgTo)
        {
            MSG msg = new MSG();
            while (NativeMethods.PeekMessage(ref msg, hWnd, (uint)msgFrom, (uint)msgTo, (uint)PM.PM_REMOVE) != 0);
        }

        /// <summary>
        /// On creation it uses SetWindowPos with HWND_TOP and SWP_SHOWWINDOW, so the window is
        /// raised as it is shown; SWP_NOSIZE and SWP_NOMOVE make the zero position and size
        /// arguments ignored. Otherwise it just calls ShowWindow with SW_SHOW.
        /// </summary>
        public static void ShowPopup( IntPtr hWnd, bool onCreate )
        {
            if (onCreate)
            {
                IntPtr hWndInsertAfter = NativeMethods.HWND_TOP;

                // show window
                NativeMethods.SetWindowPos( hWnd, hWndInsertAfter, 0, 0, 0, 0, NativeMethods.SetWindowPosFlags.SWP_NOSIZE | NativeMethods.SetWindowPosFlags.SWP_NOMOVE | NativeMethods.SetWindowPosFlags.SWP_SHOWWINDOW );
            }
            else
                NativeMethods.ShowWindow(hWnd, NativeMethods.ShowWindowFlags.SW_SHOW);
        }
        #endregion

        #endregion
	}
    #endregion

}
