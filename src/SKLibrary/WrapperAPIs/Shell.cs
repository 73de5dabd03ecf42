namespace Win32Api {
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Description of Shell
    /// Wrapper for some of the unmanaged Windows shell API functions
    /// </summary>
    public class ShellApi {
        
        /// <summary>
        /// Wrapper for SHAppBarMessage
        /// </summary>
        /// <param name="dwMessage"></param>
        /// <param name="pData"></param>
        /// <returns></returns>
        [DllImport("shell32.dll")]
        public static extern uint SHAppBarMessage(uint dwMessage, ref APPBARDATA pData);        
    }
}
