namespace Tablet.SoftKeyboard.SystemInteraction {
    using System;
    using System.Text;
    using System.Resources;
    using System.Threading;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using Tablet.SoftKeyboard.BusinessLogic;
    using Tablet.SoftKeyboard.Tip;
    using Tablet.SoftKeyboard.Kbc;
    using Win32Api;
    using Microsoft.Win32;
	
    /// <summary>
    /// Summary description for KeyboardSystemInteraction.
    /// </summary>
    public class KeyboardSystemInteraction{
        public KeyboardSystemInteraction(IntPtr windowHandle, bool fOnlyKeyboard) {
            if (windowHandle == IntPtr.Zero)
                return;
            AdviseHook(windowHandle, fOnlyKeyboard);
        }

        public static void AdviseHook(IntPtr windowHandle, bool fOnlyKeyboard) {
            if (windowHandle == IntPtr.Zero)
                return;
            if (!KbcHook.AdviseHook(windowHandle, fOnlyKeyboard))
                throw new HookException(HookException.HookError.UnableToHook);
        }

        public static string GetGeographicString(uint geographicalCode, uint languageID) {
            StringBuilder   tempString = null;
            int             tempStringLen;            
            
            uint primaryLangID = languageID & 0xFFFF;
            
            tempStringLen = Locale.GetLocaleInfo(primaryLangID,geographicalCode,tempString,0);
            tempString = new StringBuilder(tempStringLen+1);
            
            if (Locale.GetLocaleInfo(primaryLangID,geographicalCode,tempString,tempString.Capacity)!=0){
                return tempString.ToString().ToLower();
            }
            return null;
        }

        public static void SendKey(long scanCode, bool canSendDown, bool canSendUp) {
            Key     key = new Key(scanCode);
            SendKey(key,canSendDown,canSendUp);
        }

        public static void SendKey(Key key, bool canSendDown, bool canSendUp) {
            bool    extended = false;
            bool    usescancodes = true;

            long    useScanCode = key.ScanCode;
            
            ushort  resultCode = 0;

            if (key.PrePend != "")
                SendInput(key.PrePend);

            if (useScanCode <= 0xFFFF && useScanCode > 0){
                extended = useScanCode > 128;
                resultCode = (ushort)(useScanCode & ~128);
            }
            else if (key.VirtualKeyCode != 0) {
                usescancodes = false;
                resultCode = (ushort)key.VirtualKeyCode;
            }
            else if (key.OutputString != ""){
                SendInput(key.OutputString);
                return;
            } else if (key.OutputNumLock != 0) {
                usescancodes = false;
                resultCode = (ushort) key.OutputNumLock;
            }

            if (canSendDown) {
                SendInput(KeyToInput(resultCode, usescancodes, false, extended));
            }
            if (canSendUp) {
                SendInput(KeyToInput(resultCode, usescancodes, true, extended));
            }
        }		

        public static void UnadviseHook() {
            KbcHook.UnadviseHook();
        }

        public static int KeyEventMessageID() {
            return KbcHook.KeyEventMessageID();
        }

        public static int LanguageChangeMessageID() {
            return KbcHook.LanguageChangeMessageID();
        }

        public static int ScanMessageID() {
            return KbcHook.ScanMessageID();
        }

        public static int AltGrMessageID(){
            return KbcHook.AltGrMessageID();
        }

        public static bool GetHighContrastInfo(StringBuilder schemeName, int iBufferLen) {
            return KbcHook.KbcGetHighContrastInfo(schemeName, iBufferLen);
        }

        public static KeyboardType GetKeyboardType(uint languageID) {
            KeyboardType    keyboardType = KeyboardType.Default;
            RegistryKey     key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\i8042prt\\Parameters");					        
            
                                    
            if ((languageID & 0xFFFF) == 0x0411 && key != null && key.GetValue("LayerDriver JPN") != null) {
                // See if it is 101 or 106 key
                String strKb = key.GetValue("LayerDriver JPN").ToString().ToLower();

                if (strKb != "kbd106.dll" && strKb != "kbd106n.dll") {
                    keyboardType = KeyboardType.USInternational;
                }                        
            }
            if (key != null) {
                key.Close();
            }
            return keyboardType;
        }

        public static Keyboard.INPUT[] ScanCodeToInputs(string source) {
            return ToInputs(source, Keyboard.KEYEVENTF_SCANCODE, (UIntPtr)0);
        }

		public static uint SendInput(string text) {
			return SendInput(StringToInputs(text));
		}
		
		public static uint SendInput(Keyboard.INPUT[] inputs) {
			uint retval = 0;
			if (inputs != null && inputs.Length > 0) {
				retval = Keyboard.SendInput(
																		(uint)inputs.Length, 
																		inputs, 
																		Marshal.SizeOf(inputs[0])		);
				#if DEBUG
				Debug.Assert(retval == (uint)inputs.Length);
				#endif
			}
			return retval;
		}
		public static Keyboard.INPUT[] StringToInputs(string source) {
			return ToInputs(source, Keyboard.KEYEVENTF_UNICODE, (UIntPtr)0);
		}

        /// <summary>
        /// Method to convert a scancode to a VirtualKey.
        /// </summary>
        /// <param name="scancode">ScanCode</param>
        /// <returns></returns>
        public static ushort ScancodeToVKCode(uint scancode) {
            uint vk = 0;

            // Get the current keyboard hkl
            IntPtr hkl = IntPtr.Zero;        
            IntPtr hwndForeground = Window.GetForegroundWindow();        

            uint foregroundThread = 0;
            uint procId = 0;

            // get target app thread
            foregroundThread = Win32Api.Process.GetWindowThreadProcessId(hwndForeground, out procId);        
        
            if (foregroundThread != 0) {            
                // get target app's keyboard layout
                hkl = Keyboard.GetKeyboardLayout(foregroundThread);
            }                
            
            if (!hkl.Equals(IntPtr.Zero)) {
                vk = Keyboard.MapVirtualKeyEx(scancode,
                    /* MAPVK_VSC_TO_VK_EX */ 3,
                    hkl);
            } else {
                vk = Keyboard.MapVirtualKey(scancode,
                    /* MAPVK_VSC_TO_VK_EX */ 3);
            }

            return (ushort)vk;
        }

        public static Keyboard.INPUT[] ToInputs(string source, uint flags, UIntPtr extrainfo) {
			Keyboard.INPUT[]	inputs = null;
			if (source != null) {
				char[] chars = source.ToCharArray();
				inputs = new Keyboard.INPUT[chars.Length * 2];
				uint time = Clock.GetTickCount();
				int index = 0;
				foreach(char ch in chars) {
					inputs[index].type = Keyboard.INPUT_KEYBOARD;
					inputs[index].data.ki.vKey = 0;
					inputs[index].data.ki.scanCode = ch;
					inputs[index].data.ki.extraInfo = extrainfo;
					inputs[index].data.ki.flags = flags;
					inputs[index].data.ki.time = time++;
					++index;
					inputs[index] = inputs[index - 1];
					inputs[index].data.ki.flags |= Keyboard.KEYEVENTF_KEYUP;

					++index;
				}
			}
			return inputs;
		}

        /// <summary>
        /// Method to convert a VirtualKey to a ScanCode.
        /// </summary>
        /// <param name="vkey"></param>
        /// <returns></returns>
        public static ushort VKCodeToScancode(uint vkey) {
            uint scancode = 0;

            // Get the current keyboard hkl
            IntPtr hkl = IntPtr.Zero;        
            IntPtr hwndForeground = Window.GetForegroundWindow();        

            uint foregroundThread = 0;
            uint procId = 0;

            // get target app thread
            foregroundThread = Win32Api.Process.GetWindowThreadProcessId(hwndForeground, out procId);        
                
            if (foregroundThread != 0) {          
                // get target app's keyboard layout
                hkl = Keyboard.GetKeyboardLayout(foregroundThread);
            }                
            
            if (!hkl.Equals(IntPtr.Zero)) {
                scancode = Keyboard.MapVirtualKeyEx(vkey,
                    /* MAPVK_VK_TO_VSC */ 0,
                    hkl);
            } else {
                scancode = Keyboard.MapVirtualKey(vkey,
                    /* MAPVK_VK_TO_VSC */ 0);
            }
            
            return (ushort)scancode;
        }

        /// <summary>
        /// Method to convert virtual key codes to key down and key up inputs.
        /// </summary>
        /// <param name="vkCodes"></param>
        /// <param name="flags"></param>
        /// <param name="extrainfo"></param>
        /// <returns></returns>
        public static Keyboard.INPUT[] VkToInputs(byte[] vkCodes, uint flags, UIntPtr extrainfo) {
			Keyboard.INPUT[]	inputs = new Keyboard.INPUT[vkCodes.Length * 2];
            
			uint time = Clock.GetTickCount();
			int index = 0;
			foreach(byte vkCode in vkCodes) {
				inputs[index].type = Keyboard.INPUT_KEYBOARD;
				inputs[index].data.ki.vKey = vkCode;
				inputs[index].data.ki.scanCode = VKCodeToScancode(vkCode);
				inputs[index].data.ki.extraInfo = extrainfo;
				inputs[index].data.ki.flags = flags;
				inputs[index].data.ki.time = time++;
				++index;
				inputs[index] = inputs[index - 1];
				inputs[index].data.ki.flags |= Keyboard.KEYEVENTF_KEYUP;

				++index;
			}
			
			return inputs;
		}
        
        /// <summary>
        /// Method to create the input object for a key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="isScanCode"></param>
        /// <param name="keyUp"></param>
        /// <param name="extended"></param>
        /// <returns></returns>
        public static Keyboard.INPUT[] KeyToInput(ushort key, bool isScanCode, bool keyUp, bool extended) {
            UIntPtr userDefinedInfo = (UIntPtr)1234;
            Keyboard.INPUT[] inputs = new Keyboard.INPUT[1];

            inputs[0].type = Keyboard.INPUT_KEYBOARD;
            inputs[0].data.ki.flags = 0;                      
            inputs[0].data.ki.extraInfo = userDefinedInfo;

            inputs[0].data.ki.time = Clock.GetTickCount();
            
            Thread.Sleep(1);

            if (isScanCode){
                inputs[0].data.ki.vKey = ScancodeToVKCode(key);
                inputs[0].data.ki.scanCode = key;

                if (key != 0x36) {
                    inputs[0].data.ki.flags |= Keyboard.KEYEVENTF_SCANCODE;
                }
            } else {
                inputs[0].data.ki.vKey = key;
                inputs[0].data.ki.scanCode = VKCodeToScancode(key);
            }

            if (keyUp) {
                inputs[0].data.ki.flags |= Keyboard.KEYEVENTF_KEYUP;

            }
            
            if (extended) {
                inputs[0].data.ki.flags |= Keyboard.KEYEVENTF_EXTENDEDKEY;
            }
            
            return inputs;		
        }

        /// <summary>
        /// Method to create the mouse input object for the mouse
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static Keyboard.INPUT[] MouseToInput(int x, int y, bool isButtonDown) {
            UIntPtr userDefinedInfo = (UIntPtr)1234; //random number
            Thread.Sleep(1);

            Keyboard.INPUT[] inputs = new Keyboard.INPUT[1];
        
            inputs[0].type = Keyboard.INPUT_MOUSE;
            // absolute coordinates are normalized: 0 to 65536 spans the primary screen
            inputs[0].data.mi.dx = (int)Math.Ceiling(x * 65536.0 / Screen.PrimaryScreen.Bounds.Width);
            inputs[0].data.mi.dy = (int)Math.Ceiling(y * 65536.0 / Screen.PrimaryScreen.Bounds.Height);
        

            //left click: MOUSEEVENTF_ABSOLUTE | MOUSEEVENTF_MOVE | MOUSEEVENTF_LEFTDOWN or MOUSEEVENTF_LEFTUP
            inputs[0].data.mi.dwFlags = Keyboard.MOUSEEVENTF_ABSOLUTE | 0x0001 |
                (isButtonDown ? Keyboard.MOUSEEVENTF_LEFTDOWN : Keyboard.MOUSEEVENTF_LEFTUP);

            inputs[0].data.mi.dwExtraInfo = userDefinedInfo;
            inputs[0].data.mi.time = Clock.GetTickCount();
                        
            return inputs;
        }

        /// <summary>
        /// Method to send a mouse click        
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void SendMouseClick(int x, int y) {
            // send down
            SendInput(MouseToInput(x,y, true));
            // send up
            SendInput(MouseToInput(x,y, false));
        }
    }    
}
