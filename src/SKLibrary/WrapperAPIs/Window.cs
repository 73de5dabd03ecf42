namespace Win32Api {
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
   
    /// <summary>
    /// Description of Window
    /// Wrapper for some of the unmanaged Windows API functions used for creating the transparent window
    /// </summary>
    public struct Window {
        /// <summary>
        /// Wrapper for BeginPaint
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="lpPaint"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr BeginPaint(IntPtr hwnd, ref PaintStruct lpPaint);

        /// <summary>
        /// Wrapper for BitBlt        
        /// </summary>
        /// <param name="hdcDest"></param>
        /// <param name="nXDest"></param>
        /// <param name="nYDest"></param>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <param name="hdcSrc"></param>
        /// <param name="nXSrc"></param>
        /// <param name="nYSrc"></param>
        /// <param name="dwRop"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdcDest,int nXDest,int nYDest,int nWidth,
            int nHeight, IntPtr hdcSrc,int nXSrc,int nYSrc,uint dwRop);
        
        /// <summary>
        /// Wrapper for CreateCompatibleBitmap
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="nWidth"></param>
        /// <param name="nHeight"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        /// <summary>
        /// Wrapper for CreateCompatibleDC       
        /// </summary>
        /// <param name="hdc"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        /// <summary>
        /// Delete the device contexts
        /// </summary>
        /// <param name="hdc"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);
        

        /// <summary>
        /// Method to delete a GDI object
        /// </summary>
        /// <param name="hobject"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hobject);

        /// <summary>
        /// Wrapper for EndPaint
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="lpPaint"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool EndPaint(IntPtr hwnd, ref PaintStruct lpPaint);

        /// <summary>
        /// Wrapper for GetCursorPos
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out Point point);
        
        /// <summary>
        /// Wrapper for GetDeviceCaps
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc,int nIndex);

        /// <summary>
        /// Method to get the foreground process windows handle.
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();  
        
        /// <summary>
        /// Getting what is to be updated in the rectangle
        /// </summary>
        /// <param name="windowHandle"></param>
        /// <param name="updateRectangle"></param>
        /// <param name="canErase"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool GetUpdateRect(IntPtr windowHandle, ref Rect updateRectangle, bool canErase);

        /// <summary>
        /// Method to get the parent window
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hwnd);
        
        /// <summary>
        /// Wrapper for GetSysColor
        /// </summary>
        /// <param name="colorIndex"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern uint GetSysColor(int colorIndex);

        /// <summary>
        /// Wrapper for GetWindow
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="uCmd"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hwnd, uint uCmd);

        /// <summary>
        /// Wrapper for GetWindowLong
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern long GetWindowLong(IntPtr hwnd, int nIndex);

        /// <summary>
        /// Wrapper for SetWindowPos
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="hWndInsertAfter"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        /// <param name="uFlags"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        /// <summary>
        /// Wrapper for InvalidateRect
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="paintRectangle"></param>
        /// <param name="erase"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hwnd, ref Rect paintRectangle, bool erase);

        /// <summary>
        /// Wrapper for SendMessage
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wparam"></param>
        /// <param name="lparam"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Wrapper for PostMessage
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wparam"></param>
        /// <param name="lparam"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Wrapper for SelectObject
        /// </summary>
        /// <param name="hdc"></param>
        /// <param name="hgdiobj"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
                                
        /// <summary>
        /// Wrapper for SetFocus
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hwnd);

        /// <summary>
        /// Wrapper for SetForegroundWindow
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hwnd);
        
        /// <summary>
        /// Wrapper for UpdateWindow
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool UpdateWindow(IntPtr hwnd);

        /// <summary>
        /// Wrapper for IsThemeActive
        /// </summary>
        /// <returns></returns>
        [DllImport("uxtheme.dll")]
        public static extern bool IsThemeActive();

        /// <summary>
        /// Wrapper for RegisterWindowMessage
        /// </summary>
        /// <param name="lpString"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Wrapper for Window point to screen functions as UI needs to map with it.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hWnd, ref Point point);

        /// <summary>
        /// Converts the point in place. ToClient ignores the return value.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ScreenToClient(IntPtr hWnd, ref Point point);

        /// <summary>
        /// Method to get the top level window
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        public static IntPtr GetTopLevelWindow(IntPtr hwnd) {
            // Walks upward until a step yields no window. Child windows go to their parent and
            // other windows go to their owner, so the result is the outermost window in either
            // chain.
            IntPtr hwndTemp = hwnd;
            IntPtr hwndLast;

            do {
                // Remember the last non-zero handle, because the loop exits only after the next
                // step returns zero.
                hwndLast = hwndTemp;
                // GWL_STYLE, GW_OWNER
                hwndTemp = (WS.CHILD & GetWindowLong(hwndLast, -16)) != 0 ?
                    GetParent(hwndLast) : GetWindow(hwndLast, 4);
            } while (hwndTemp != IntPtr.Zero);

            // A window with neither parent nor owner is returned as given. A zero input returns
            // zero.
            return hwndLast;
        }

        /// <summary>
        /// Method to map the client rectangle to screen rectangle
        /// </summary>
        /// <param name="client"></param>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        public static Rectangle ToScreen(Rectangle client, IntPtr hwnd) {
            // A zero handle means the rectangle is treated as already in screen coordinates and
            // returned unchanged.
            if (hwnd == IntPtr.Zero)
                return client;
            
            Rectangle screen = new Rectangle();
            // This is the Point with lowercase x and y fields used by the wrappers here, not
            // System.Drawing.Point.
            Point  point = new Point();

            point.x = client.X;
            point.y = client.Y;

            if (!Window.ClientToScreen(hwnd,ref point)) {
                // On failure the result is an empty rectangle at the origin, not the input
                // rectangle.
                return screen;
            }
            
            screen.X = point.x;
            screen.Y = point.y;
            // Only the origin is translated and the size is copied. A client rectangle (10, 20,
            // 100, 50) in a window whose client area starts at screen (300, 400) becomes (310,
            // 420, 100, 50).
            screen.Width = client.Width;
            screen.Height = client.Height;

            return screen;
        }

        /// <summary>
        /// Method to map the screen point to client point
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        public static Point ToClient(int x, int y, IntPtr hwnd) {
            Point clientPoint = new Point();
            
            clientPoint.x = x;
            clientPoint.y = y;

            // As in ToScreen, a zero handle returns the coordinates unchanged.
            if (hwnd == IntPtr.Zero)
                return clientPoint;

            // The success result is not checked, so callers get whatever the point holds after the
            // call.
            Window.ScreenToClient(hwnd, ref clientPoint);

            return clientPoint;
        }        
    }
}
