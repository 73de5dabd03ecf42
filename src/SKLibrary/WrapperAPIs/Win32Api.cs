/*
 * Gathers Win32 constants and platform-invoke signatures so managed code can call kernel32,
 * user32, winmm and wtsapi32 and decode the numbers that window procedures receive. Most structs
 * here only group constants or static extern methods, while PaintStruct, Point and Rect mirror
 * native memory layouts that native calls read or fill. The pieces meet in the window procedure:
 * WTSRegisterSessionNotification makes a window receive WM.WTSSESSION_CHANGE, MA holds return
 * values for WM.MOUSEACTIVATE, and MK and VK decode message parameters. All values are C# const,
 * so they are copied into calling assemblies at build time and a change needs those callers
 * rebuilt.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Win32Api {
	public struct Clock {
		/// <summary>
		/// Returns milliseconds since the system started as a uint that wraps after about 49.7
		/// days; subtracting two readings in unchecked arithmetic still gives the right elapsed
		/// time across one wrap, e.g. start 4294967000 and now 200 give 200 - 4294967000 = 496.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern uint GetTickCount();
	}
//----------------------------------------------------------
	public struct LOCALE {
		/// <summary>
		/// Default locale identifiers are int while GetLocaleInfo takes uint, so callers cast, e.g.
		/// (uint)LOCALE.USER_DEFAULT.
		/// </summary>
		public const int SYSTEM_DEFAULT = (0x0800);
		public const int USER_DEFAULT = (0x0400);
//:constants
		public const uint NOUSEROVERRIDE = (0x80000000);
		/// <summary>
		/// Flags OR-ed into the information type argument, e.g. IDEFAULTANSICODEPAGE |
		/// RETURN_NUMBER = 0x20001004; RETURN_NUMBER makes an I-prefixed type come back as a binary
		/// number instead of digit text.
		/// </summary>
		public const uint USE_CP_ACP = (0x40000000);
		public const uint RETURN_NUMBER = (0x20000000);
// locale information types
		public const uint ILANGUAGE = (0x00000001);
		public const uint SLANGUAGE = (0x00000002);
		public const uint SENGLANGUAGE = (0x00001001);
		public const uint SABBREVLANGNAME = (0x00000003);
		public const uint SNATIVELANGNAME = (0x00000004);
		public const uint ICOUNTRY = (0x00000005);
		public const uint SCOUNTRY = (0x00000006);
		public const uint SENGCOUNTRY = (0x00001002);
		public const uint SABBREVCTRYNAME = (0x00000007);
		public const uint SNATIVECTRYNAME = (0x00000008);
		public const uint IDEFAULTLANGUAGE = (0x00000009);
		public const uint IDEFAULTCOUNTRY = (0x0000000A);
		public const uint IDEFAULTCODEPAGE = (0x0000000B);
		public const uint IDEFAULTANSICODEPAGE = (0x00001004);
		public const uint IDEFAULTMACCODEPAGE = (0x00001011);
		public const uint SLIST = (0x0000000C);
		public const uint IMEASURE = (0x0000000D);
		public const uint SDECIMAL = (0x0000000E);
		public const uint STHOUSAND = (0x0000000F);
		public const uint SGROUPING = (0x00000010);
		public const uint IDIGITS = (0x00000011);
		public const uint ILZERO = (0x00000012);
		public const uint INEGNUMBER = (0x00001010);
		public const uint SNATIVEDIGITS = (0x00000013);
		public const uint SCURRENCY = (0x00000014);
		public const uint SINTLSYMBOL = (0x00000015);
		public const uint SMONDECIMALSEP = (0x00000016);
		public const uint SMONTHOUSANDSEP = (0x00000017);
		public const uint SMONGROUPING = (0x00000018);
		public const uint ICURRDIGITS = (0x00000019);
		public const uint IINTLCURRDIGITS = (0x0000001A);
		public const uint ICURRENCY = (0x0000001B);
		public const uint INEGCURR = (0x0000001C);
		public const uint SDATE = (0x0000001D);
		public const uint STIME = (0x0000001E);
		public const uint SSHORTDATE = (0x0000001F);
		public const uint SLONGDATE = (0x00000020);
		public const uint STIMEFORMAT = (0x00001003);
		public const uint IDATE = (0x00000021);
		public const uint ILDATE = (0x00000022);
		public const uint ITIME = (0x00000023);
		public const uint ITIMEMARKPOSN = (0x00001005);
		public const uint ICENTURY = (0x00000024);
		public const uint ITLZERO = (0x00000025);
		public const uint IDAYLZERO = (0x00000026);
		public const uint IMONLZERO = (0x00000027);
		public const uint S1159 = (0x00000028);
		public const uint S2359 = (0x00000029);
		public const uint ICALENDARTYPE = (0x00001009);
		public const uint IOPTIONALCALENDAR = (0x0000100B);
		public const uint IFIRSTDAYOFWEEK = (0x0000100C);
		public const uint IFIRSTWEEKOFYEAR = (0x0000100D);
		/// <summary>
		/// SDAYNAME1 through SDAYNAME7 are consecutive (0x2A to 0x30), so SDAYNAME1 + i for i from
		/// 0 to 6 selects a day; in Win32, SDAYNAME1 is Monday, not Sunday as in DayOfWeek.
		/// </summary>
		public const uint SDAYNAME1 = (0x0000002A);
		public const uint SDAYNAME2 = (0x0000002B);
		public const uint SDAYNAME3 = (0x0000002C);
		public const uint SDAYNAME4 = (0x0000002D);
		public const uint SDAYNAME5 = (0x0000002E);
		public const uint SDAYNAME6 = (0x0000002F);
		public const uint SDAYNAME7 = (0x00000030);
		public const uint SABBREVDAYNAME1 = (0x00000031);
		public const uint SABBREVDAYNAME2 = (0x00000032);
		public const uint SABBREVDAYNAME3 = (0x00000033);
		public const uint SABBREVDAYNAME4 = (0x00000034);
		public const uint SABBREVDAYNAME5 = (0x00000035);
		public const uint SABBREVDAYNAME6 = (0x00000036);
		public const uint SABBREVDAYNAME7 = (0x00000037);
		/// <summary>
		/// Months 1 to 12 are consecutive, but SMONTHNAME1 + 12 gives 0x44, which is
		/// SABBREVMONTHNAME1; the thirteenth month sits apart at 0x100E, so index arithmetic holds
		/// only for months 1 to 12.
		/// </summary>
		public const uint SMONTHNAME1 = (0x00000038);
		public const uint SMONTHNAME2 = (0x00000039);
		public const uint SMONTHNAME3 = (0x0000003A);
		public const uint SMONTHNAME4 = (0x0000003B);
		public const uint SMONTHNAME5 = (0x0000003C);
		public const uint SMONTHNAME6 = (0x0000003D);
		public const uint SMONTHNAME7 = (0x0000003E);
		public const uint SMONTHNAME8 = (0x0000003F);
		public const uint SMONTHNAME9 = (0x00000040);
		public const uint SMONTHNAME10 = (0x00000041);
		public const uint SMONTHNAME11 = (0x00000042);
		public const uint SMONTHNAME12 = (0x00000043);
		public const uint SMONTHNAME13 = (0x0000100E);
		/// <summary>
		/// Same layout as the full names: SABBREVMONTHNAME1 + 12 lands on 0x50, which is
		/// SPOSITIVESIGN, not SABBREVMONTHNAME13.
		/// </summary>
		public const uint SABBREVMONTHNAME1 = (0x00000044);
		public const uint SABBREVMONTHNAME2 = (0x00000045);
		public const uint SABBREVMONTHNAME3 = (0x00000046);
		public const uint SABBREVMONTHNAME4 = (0x00000047);
		public const uint SABBREVMONTHNAME5 = (0x00000048);
		public const uint SABBREVMONTHNAME6 = (0x00000049);
		public const uint SABBREVMONTHNAME7 = (0x0000004A);
		public const uint SABBREVMONTHNAME8 = (0x0000004B);
		public const uint SABBREVMONTHNAME9 = (0x0000004C);
		public const uint SABBREVMONTHNAME10 = (0x0000004D);
		public const uint SABBREVMONTHNAME11 = (0x0000004E);
		public const uint SABBREVMONTHNAME12 = (0x0000004F);
		public const uint SABBREVMONTHNAME13 = (0x0000100F);
		public const uint SPOSITIVESIGN = (0x00000050);
		public const uint SNEGATIVESIGN = (0x00000051);
		public const uint IPOSSIGNPOSN = (0x00000052);
		public const uint INEGSIGNPOSN = (0x00000053);
		public const uint IPOSSYMPRECEDES = (0x00000054);
		public const uint IPOSSEPBYSPACE = (0x00000055);
		public const uint INEGSYMPRECEDES = (0x00000056);
		public const uint INEGSEPBYSPACE = (0x00000057);
		public const uint FONTSIGNATURE = (0x00000058);
		public const uint SISO639LANGNAME = (0x00000059);
		public const uint SISO3166CTRYNAME = (0x0000005A);
		public const uint IDEFAULTEBCDICCODEPAGE = (0x00001012);
		public const uint IPAPERSIZE = (0x0000100A);
		public const uint SENGCURRNAME = (0x00001007);
		public const uint SNATIVECURRNAME = (0x00001008);
		public const uint SYEARMONTH = (0x00001006);
		public const uint SSORTNAME = (0x00001013);
		public const uint IDIGITSUBSTITUTION = (0x00001014);
//locale
	}//struct
//----------------------------------------------------------
	public struct Locale
	{
		/// <summary>
		/// CharSet.Unicode binds to the wide-character export; cchdata is the StringBuilder
		/// capacity in chars, the result counts chars written including the terminating null, 0
		/// means failure, and passing 0 for cchdata returns the size needed.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetLocaleInfo(uint localeId, uint localeInfoType,
												[Out] StringBuilder buffer, int cchdata);
	}
//----------------------------------------------------------
	public struct MA
	{
		/// <summary>
		/// Values a handler of WM.MOUSEACTIVATE returns; the EAT variants also discard the mouse
		/// message that caused the activation.
		/// </summary>
		public const int ACTIVATE          = 1;
		public const int ACTIVATEANDEAT    = 2;
		public const int NOACTIVATE        = 3;
		public const int NOACTIVATEANDEAT  = 4;
	}
	public struct MK
	{
		/// <summary>
		/// Bit flags carried in wParam of mouse messages such as WM.MOUSEMOVE; test them with
		/// &amp;, e.g. wParam 0x0009 means LBUTTON and CONTROL are both down.
		/// </summary>
		public const int LBUTTON	= 0x0001;
		public const int RBUTTON	= 0x0002;
		public const int SHIFT		= 0x0004;
		public const int CONTROL	= 0x0008;
		public const int MBUTTON	= 0x0010;
		public const int XBUTTON1	= 0x0020;
		public const int XBUTTON2	= 0x0040;
	}//struct
//----------------------------------------------------------
	[StructLayout(LayoutKind.Sequential)]
	public struct PaintStruct
	{
		/// <summary>
		/// Sequential layout must match the native paint structure field for field; each bool
		/// marshals as a 4-byte BOOL, and rgbReserved must hold exactly 32 bytes.
		/// </summary>
		public IntPtr hdc;
		public bool fErase;
		public Rect rcPaint;
		public bool fRestore;
		public bool fIncUpdate;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] rgbReserved;
	}
//----------------------------------------------------------
	public struct PM {
		/// <summary>
		/// PeekMessage flags: NOREMOVE leaves the message queued, REMOVE takes it out, and NOYIELD
		/// may be OR-ed with either.
		/// </summary>
		public const int NOREMOVE	= (0x0000);
		public const int REMOVE	    = (0x0001);
		public const int NOYIELD	= (0x0002);
	}
//----------------------------------------------------------
	public struct Point
	{
		/// <summary>
		/// Two 32-bit ints in x, y order, the layout native point arguments expect.
		/// </summary>
		public int x;
		public int y;
	}
//----------------------------------------------------------
	public struct Process {
		/// <summary>
		/// Returns the id of the thread that created the window and writes its process id to
		/// pProcessId; a return of 0 means the handle was not a valid window.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint pProcessId);
	}//struct
//----------------------------------------------------------
	public struct Rect
	{
		/// <summary>
		/// Field order Left, Top, Right, Bottom matches the native rectangle; Right and Bottom are
		/// exclusive, so width is Right - Left, e.g. 110 - 10 = 100.
		/// </summary>
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}
//----------------------------------------------------------
     public struct SEM { // SetErrorMode
          /// <summary>
          /// Flags combined with | for SetErrorMode, e.g. FAILCRITICALERRORS | NOOPENFILEERRORBOX =
          /// 0x8001.
          /// </summary>
          public const int FAILCRITICALERRORS     = 0x0001;
          public const int NOGPFAULTERRORBOX      = 0x0002;
          public const int NOALIGNMENTFAULTEXCEPT = 0x0004;
          public const int NOOPENFILEERRORBOX     = 0x8000;
     }//struct
//----------------------------------------------------------
	public struct SND {
		// general
		public const int SYNC		= 0x0000;
		/// <summary>
		/// ASYNC makes PlaySound return at once while the sound plays; SYNC (0) waits until it
		/// ends.
		/// </summary>
		public const int ASYNC		= 0x0001;
		public const int NODEFAULT	= 0x0002;
		public const int MEMORY		= 0x0004;

		public const int LOOP		= 0x0008;
		public const int NOSTOP		= 0x0010;
		public const int NOWAIT		= 0x00002000;
		public const int ALIAS		= 0x00010000;
		/// <summary>
		/// ALIAS_ID contains the ALIAS bit and RESOURCE contains the MEMORY bit (0x0004), so a test
		/// such as (flags &amp; MEMORY) != 0 also matches RESOURCE.
		/// </summary>
		public const int ALIAS_ID	= 0x00110000;
		public const int FILENAME	= 0x00020000;
		public const int RESOURCE	= 0x00040004;
		public const int PURGE		= 0x0040;
		public const int APPLICATION= 0x0080;
	}
//----------------------------------------------------------
	public struct SPI {
		/// <summary>
		/// Action codes for SystemParametersInfo; GETWORKAREA fills a rectangle with the Rect
		/// layout.
		/// </summary>
		public const int SETHIGHCONTRAST			=  0x0043;
		public const int GETHIGHCONTRAST			=  0x0042;
		public const int SETWORKAREA				=  0x002F;
		public const int GETWORKAREA				=  0x0030;
	}
//----------------------------------------------------------
	public struct Sounds {
		/// <summary>
		/// The flags decide what soundName means: a file path with SND.FILENAME, an alias with
		/// SND.ALIAS; moduleID is only read with SND.RESOURCE and is otherwise IntPtr.Zero, and a
		/// null soundName stops the sound that is playing.
		/// </summary>
		[DllImport("winmm.dll")]
		public static extern bool PlaySound (string soundName, IntPtr moduleID, int flags);
	}
//----------------------------------------------------------
	public struct TerminalServices {
		/// <summary>
		/// dwFlags values: THIS_SESSION (0) reports changes to the caller's session only,
		/// ALL_SESSIONS reports every session.
		/// </summary>
		public const int NOTIFY_FOR_ALL_SESSIONS = 1;
		public const int NOTIFY_FOR_THIS_SESSION = 0;

		/// <summary>
		/// After success the window receives WM.WTSSESSION_CHANGE; each registration is paired with
		/// WTSUnRegisterSessionNotification before the window is destroyed.
		/// </summary>
		[DllImport("wtsapi32.dll")]
		public static extern bool WTSRegisterSessionNotification (IntPtr hwnd, uint dwFlags);

		[DllImport("wtsapi32.dll")]
		public static extern bool WTSUnRegisterSessionNotification (IntPtr hwnd);
	}
//----------------------------------------------------------
	public struct VK
	{ // virtual-key codes
		/// <summary>
		/// Virtual-key codes as byte, as they appear in wParam of WM.KEYDOWN and WM.KEYUP.
		/// </summary>
		public const byte BACK	        = 0x08;
		public const byte TAB	        = 0x09;
		public const byte CLEAR	        = 0x0C;
		public const byte RETURN	    = 0x0D;
		public const byte SHIFT	        = 0x10;
		public const byte CONTROL	    = 0x11;
		public const byte MENU	        = 0x12;
		public const byte PAUSE	        = 0x13;
		public const byte CAPITAL	    = 0x14;
		public const byte ESCAPE	    = 0x1B;
		public const byte SPACE	        = 0x20;
		public const byte PRIOR	        = 0x21;
		public const byte NEXT	        = 0x22;
		public const byte END	        = 0x23;
		public const byte HOME	        = 0x24;
		public const byte LEFT	        = 0x25;
		public const byte UP	        = 0x26;
		public const byte RIGHT	        = 0x27;
		public const byte DOWN	        = 0x28;
		/// <summary>
		/// Only F1 is named; F2 to F24 follow it consecutively, so F1 + n gives function key n + 1.
		/// </summary>
		public const byte F1		    = 0x70;
		public const byte NUMLOCK	    = 0x90;
		public const byte SCROLL	    = 0x91;

		/// <summary>
		/// Side-specific codes; key messages usually report the generic SHIFT, CONTROL or MENU
		/// instead.
		/// </summary>
		public const byte LSHIFT        = 0xA0;
		public const byte RSHIFT        = 0xA1;
		public const byte LCONTROL      = 0xA2;
		public const byte RCONTROL      = 0xA3;
        public const byte LMENU	        = 0xA4;
		public const byte RMENU	        = 0xA5;
        public const byte LWIN          = (0x5B);
        public const byte RWIN          = (0x5C);

		public const byte DBE_ALPHANUMERIC	= 0xf0;
		public const byte DBE_KATAKANA		= 0xf1;
		public const byte DBE_HIRAGANA		= 0xf2;

		public const byte CONVERT           = (0x1C);
		public const byte NONCONVERT        = (0x1D);
		public const byte KANA              = (0x15);
		/// <summary>
		/// HANGUL has the same value as KANA, so both cannot be case labels in one switch without a
		/// duplicate-label compile error.
		/// </summary>
		public const byte HANGUL            = (0x15);
		public const byte PROCESSKEY        = (0xE5);
	}//struct
//----------------------------------------------------------
	public struct WM {
		/// <summary>
		/// Message identifiers mix hex and decimal; SETTINGCHANGE is written as 26, which is
		/// 0x001A.
		/// </summary>
		public const int CREATE			                = 0x0001;
		public const int ACTIVATE                       = 0x0006;
        public const int ERASEBKGND		                = 0x0014;
		public const int SYSCOLORCHANGE	                = 0x0015;
		public const int WINDOWPOSCHANGED	            = (0x0047);
		public const int NCHITTEST                      = (0x0084);
		public const int SIZE                           = 0x0005;
		public const int SIZING	                        = 0x0214;
        public const int PAINT			                = 0x000F;
		public const int MOUSEACTIVATE	                = 0x0021;
		public const int WINDOWPOSCHANGING	            = 0x0046;
        public const int KEYDOWN		                = 0x0100;
		public const int KEYUP			                = 0x0101;
		public const int SYSKEYDOWN		                = 0x0104;
		public const int SYSKEYUP		                = 0x0105;
		public const int MOUSEMOVE		                = 0x0200;
		public const int LBUTTONDOWN	                = 0x0201;
		public const int LBUTTONUP		                = 0x0202;
		public const int LBUTTONDBLCLK	                = 0x0203;
		public const int MOVING			                = 0x0216;
		public const int MOUSEHOVER			            = (0x02A1);
		public const int MOUSELEAVE			            = (0x02A3);
		public const int INPUTLANGCHANGEREQUEST         = 0x0050;
		public const int INPUTLANGCHANGE                = 0x0051;
		public const int PARENTNOTIFY                   = (0x0210);
		public const int SETTINGCHANGE	                = 26;
		public const int ENTERIDLE		                = 0x0121;
		public const int THEMECHANGED	                = 0x031A;
		/// <summary>
		/// Arrives only at windows registered through
		/// TerminalServices.WTSRegisterSessionNotification.
		/// </summary>
		public const int WTSSESSION_CHANGE              = 0x2B1;
		public const int CLOSE                          = 0x0010;
		public const int SETCURSOR                      = 0x0020;
	}// struct WM
//----------------------------------------------------------
	public struct WS {
		public const int CHILD = (0x40000000);
		public struct EX {
            /// <summary>
            /// Extended style under which clicking the window does not activate it.
            /// </summary>
            public const int NOACTIVATE = (0x08000000);
		}
	}// struct WS
}// namespace
