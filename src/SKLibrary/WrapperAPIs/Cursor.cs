namespace Win32Api {
	using System;
	using System.Runtime.InteropServices;

    /// <summary>
    /// Wrapper class for cursors
    /// </summary>
    public class CursorSupport {
        /// <summary>
        /// Wraper for LoadCursor
        /// </summary>
        /// <param name="hInstance"></param>
        /// <param name="cursorName"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet=CharSet.Unicode)]
        public static extern IntPtr LoadCursor(IntPtr hInstance, string cursorName);

        /// <summary>
        /// Wrapper for SetCursor
        /// </summary>
        /// <param name="hCursor"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet=CharSet.Unicode)]
        public static extern IntPtr SetCursor(IntPtr hCursor);

        /// <summary>
        /// ShowCursor adjusts a display counter and returns its new value. Calls nest, so each hide
        /// needs a matching show before the cursor reappears.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Unicode)]
        public static extern int ShowCursor(bool bShow);
    }

}
