/*
 * Holds the shared Win32 pieces used to talk to the manager window: registered message ids, the
 * broadcast handle and a lookup of that window's handle from the registry. RegistryMessage must
 * run once before any m_Message_* field or HWND_BROADCAST is used; until then those fields hold 0
 * and IntPtr.Zero. GetMatrixHandle reads the registry on every call, so a handle stored later is
 * picked up without restarting. WPF_MessageBox pairs that handle with m_Message_Mask to disable
 * and re-enable the manager window around its dialog.
 */
using System;
using Microsoft.Win32;

using System.Runtime.InteropServices;

namespace BIOSUpdate
{
    class Constants
    {

        #region Dll

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern uint RegisterWindowMessage(string lpString);

        // The native window rectangle that GetWindowRect fills.
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("UIImprovmentHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean RecordInit(string strAPPID);
        [DllImport("UIImprovmentHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RecordUseTime(int iMinute);
        [DllImport("UIImprovmentHelper.dll")]
        public static extern void RecordUseCount();
        [DllImport("UIImprovmentHelper.dll")]
        public static extern void RecordNotice();
        #endregion

        #region gadgetMsg
        public const uint CMD_START_GADGET = 0x00010001;

        public const uint CMD_SHOW_GADGET = 0x00010002;

        public const uint CMD_HIDE_GADGET = 0x00010003;

        public const uint CMD_EXIT_GADGET = 0x00010004;

        public const uint CMD_TELL_GADGET = 0x00010005; 
        #endregion

        #region asusmanagerMsg
        private const string BASE_SUB_KEY = "SOFTWARE\\BRIVERIA\\BRIVERIA Manager";

        private const string MATRIX_HANDLE_KEY_NAME = "Common - Matrix Handle";

        //Close BRIVERIA Manager Applications
        public static IntPtr HWND_BROADCAST;

        public const string MSTR_CLOSE_APPS = "BRIVERIA Manager Msg - Close Apps";

        //Send Message
        public const string MSTR_SEND_MSG = "BRIVERIA Manager Msg - Send Msg";
        //Open other gadget window.
        public const string MSTR_OPEN_GADGET = "BRIVERIA Manager Msg - Open Gadget";

        public const string MSTR_MASK = "BRIVERIA Manager Msg - Mask";

        public static Boolean bNeedRecord;

        public const string MSTR_LOADING = "BRIVERIA Manager Msg - Loading";

        public static uint m_Message_Close_AP;

        public static uint m_Message_SendMsg;

        public static uint m_Message_OpenGadget;

        public static uint m_Message_Mask;

        public static uint m_Message_Loading;

        /// <summary>
        /// Returns the window handle stored as a number under HKLM. A missing key gives
        /// IntPtr.Zero, and an absent value converts to 0. Any exception is swallowed and also
        /// gives IntPtr.Zero, such as a negative or non-numeric value that fails to convert to
        /// uint. Callers read IntPtr.Zero as no window to message.
        /// </summary>
        public static IntPtr GetMatrixHandle()
        {
            RegistryKey regkey = null;
            IntPtr result = IntPtr.Zero;
            try
            {
                regkey = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY);
                if (null != regkey)
                {
                    result = (IntPtr)Convert.ToUInt32(regkey.GetValue(MATRIX_HANDLE_KEY_NAME));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (regkey != null) regkey.Close();
            }
            return result;
        }
        /// <summary>
        /// Registers each message string with the system. RegisterWindowMessage returns the same id
        /// for the same string in every process, which is how the manager and this program agree on
        /// the numbers.
        /// </summary>
        public static void RegistryMessage()
        {
            // 0xffff is the Win32 HWND_BROADCAST value, which sends a message to all top-level
            // windows.
            HWND_BROADCAST = new IntPtr(0xffff);

            m_Message_Close_AP = RegisterWindowMessage(MSTR_CLOSE_APPS);
            m_Message_SendMsg = RegisterWindowMessage(MSTR_SEND_MSG);

            m_Message_OpenGadget = RegisterWindowMessage(MSTR_OPEN_GADGET);

            m_Message_Mask = RegisterWindowMessage(MSTR_MASK);
            m_Message_Loading = RegisterWindowMessage(MSTR_LOADING);
        }
        #endregion
    }
}
