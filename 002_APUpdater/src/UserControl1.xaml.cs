/*
 * Finds application updates for this machine as a WPF user control. At construction it reads the
 * SMBIOS product, the OS version and registry settings. A button click downloads a packed index
 * for the product from the update server, checks it, decrypts it into an XML .idx file and parses
 * it into InstallItem entries. Parsing filters items by OS, keeps the newest of same-titled
 * entries, and counts BIOS and driver updates from SMBIOS and SetupAPI device data. It keeps only
 * application items that are newer than, or absent from, the programs listed under the Uninstall
 * registry key. Each kept item becomes an UpdateItem row whose start, install and finish events
 * drive the busy state, while a host window drives the control through Command with init, display,
 * hide, exit and tell codes. Process.ini carries unfinished work across runs: its sections are
 * rescanned so an application row resumes, BIOS or driver work is passed to the host, or a reboot
 * is offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Xml.Linq;
using System.Net;
using System.Windows;  
using System.Windows.Interop;  
using System.Windows.Media; 
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Shapes;
using System.Windows.Controls;

using Microsoft.Win32;

using DriverUpdater.Controls;
using BIOSUpdate;
using BIOSUpdate.Controls;

namespace APUpdater
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class GadgetUserControl : UserControl
    {
        #region --- UI 相關變數 ---

        // Storyboard
        private DoubleAnimation RollDoubleAnimation;
        /// <summary>
        /// Found as a resource in the constructor; it starts when a download begins and is stopped
        /// in each of the three branches of DispatchUIFunction.
        /// </summary>
        private Storyboard ConnectAnimation;

        #endregion

        #region --- 系統版本 ---

        /// <summary>
        /// Set in the constructor to one of the Win_* tokens or Not_Support; each item's os field
        /// is split on commas and must contain this exact token for the item to survive filtering.
        /// </summary>
        private string m_OSVersion;

        #endregion

        #region --- 變數宣告(Registry相關) ---

        /// <summary>
        /// HKLM key shared by the debug-mode flag (its Debug subkey) and the PC Type value read at
        /// the end of the constructor.
        /// </summary>
        private const string BASE_SUB_KEY = @"SOFTWARE\BRIVERIA\BRIVERIA Manager";
        private const string PC_TYPE_KEY_NAME = "PC Type";

        #endregion

        #region --- 變數宣告 (作業系統版本) ---

        /// <summary>
        /// Tokens matched against the comma-separated os field of every idx item, so they must
        /// equal the server's spelling exactly, including the (64) suffix for 64-bit systems.
        /// </summary>
        private const string Win_7_32 = "Win7";
        private const string Win_7_64 = "Win7(64)";
        private const string Win_8_32 = "Win8";
        private const string Win_8_64 = "Win8(64)";
        private const string Win_8_1_32 = "Win8_1";
        private const string Win_8_1_64 = "Win8_1(64)";
        private const string Win_10_32 = "Win10";
        private const string Win_10_64 = "Win10(64)";
        private const string Not_Support = "NotSupport";
        #endregion

        #region --- 變數宣告 (命令與訊息) ---

        /// <summary>
        /// Codes the host passes to Command; any other code makes Command return false.
        /// </summary>
        private const uint CMD_INIT_GADGET = 0x10001;
        private const uint CMD_DISPLAY_GADGET = 0x10002;
        private const uint CMD_HIDE_GADGET = 0x10003;
        private const uint CMD_EXIT_GADGET = 0x10004;
        private const uint CMD_TELL_GADGET = 0x10005;

        /// <summary>
        /// Values carried in initData with CMD_TELL_GADGET: 3 turns debug mode on, 9 asks the next
        /// display to resume unfinished Process.ini work.
        /// </summary>
        private const int MESSAGE_UPDATE_GADGET_DEBUG_MODE_KEY = 3;
        private const int MESSAGE_UPDATE_GADGET_AP_DETECT_KEY = 9;

        /// <summary>
        /// Decimal strings converted before sending: the first becomes lParam, and the BIOS or
        /// driver key becomes wParam of the messages posted to the host window.
        /// </summary>
        private const string OPEN_GADGET_BY_UPDATE_UI = "9";
        private const string MESSAGE_UPDATE_GADGET_BIOS_DETECT_KEY = "528";
        private const string MESSAGE_UPDATE_GADGET_DRIVER_DETECT_KEY = "514";

        /// <summary>
        /// Button layouts passed to WPF_MessageBox; MessageBoxShow returns its result, and callers
        /// treat true as the user's confirmation.
        /// </summary>
        private const int MESSAGE_TYPE_OK = 0;
        private const int MESSAGE_TYPE_OKCANCEL = 1;

        /// <summary>
        /// Row height used to size UpdateItemsPanel once it holds more than five rows.
        /// </summary>
        private const int UpdateItemHeight = 44;

        #endregion

        #region --- 變數宣告 (路徑) ---

        private const string URL_BRIVERIA = "https://liveupdate.example/";
        private const string URL_BRIVERIA_HTTP_DEBUG = "https://liveupdate.example/pub/BRIVERIA/LiveUpdate/Debug/";
        private const string URL_BRIVERIA_HTTP_RELEASE = "https://liveupdate.example/pub/BRIVERIA/LiveUpdate/Release/";
        /// <summary>
        /// Folder names appended to the executable's directory; UpdateTemp holds downloads and is
        /// removed on exit or before a reboot, and SelfUpdate is removed at each start.
        /// </summary>
        private const string szUpdateTempPath = @"\UpdateTemp";
        private const string szSelfUpdatePath = @"\SelfUpdate";
        /// <summary>
        /// Local paths of the decrypted index and the downloaded archives, all named after the
        /// SMBIOS product name and filled in by the constructor.
        /// </summary>
        private string m_DownloadedIdx;
        private string m_DownloadedIde;
        private string m_DownloadedIde7Z;
        private string m_DownloadedIdeZIP;
        /// <summary>
        /// Directory of the entry assembly; every local path in this control is built from it.
        /// </summary>
        private string szCurrentPath;
        /// <summary>
        /// Process.ini records pending update steps as sections named by item index, each with a
        /// Type key of AP, BIOS or driver.
        /// </summary>
        private string m_szProcessIniPath;

        #endregion

        #region --- Access unmanaged code (產生WinAPI的Method)---

        /// <summary>
        /// Device class key; a device's SPDRP_DRIVER value is a subkey path below it that holds
        /// DriverDate and DriverVersion.
        /// </summary>
        private const string DriverRegistryKey = @"SYSTEM\CurrentControlSet\Control\Class";

        /// <summary>
        /// SetupAPI property codes for a device's hardware ID list and for its driver key name.
        /// </summary>
        private const uint SPDRP_HARDWAREID = 0x00000001;
        private const uint SPDRP_DRIVER = 0x00000009;

        /// <summary>
        /// GetLastError code meaning the property buffer was too small and the required size has
        /// been written back.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 0x7A;  // 122

        /// <summary>
        /// Set to -1 in the constructor, the value SetupDiGetClassDevs returns on failure.
        /// </summary>
        private IntPtr INVALID_HANDLE_VALUE;

        /// <summary>
        /// Flags for SetupDiGetClassDevs; CompareDriverItem combines PRESENT and ALLCLASSES, so the
        /// class GUID argument is ignored and only devices present now are listed.
        /// </summary>
        public enum DIGCF : int
        {
            DIGCF_DEFAULT = 0x00000001,  // only valid with DIGCF_DEVICEINTERFACE
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010
        }

        /// <summary>
        /// Managed layout of the SetupAPI device record; cbSize must be set to the marshalled size
        /// before each SetupDiEnumDeviceInfo call.
        /// </summary>
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// SetupAPI imports used only by CompareDriverItem; SetLastError lets
        /// Marshal.GetLastWin32Error read the failure code after a failed property read.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, uint Enumerator, IntPtr HwndParent, DIGCF Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out UInt32 propertyRegDataType, StringBuilder propertyBuffer, int propertyBufferSize, ref int requiredSize);

        /// <summary>
        /// Reads the host window's rectangle so dialogs can be placed at a fixed offset inside it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int GetWindowRect(IntPtr hwnd, out Constants.RECT lpRect);

        /// <summary>
        /// Sends the pending-work markers and open requests to the host window when BIOS or driver
        /// work remains in Process.ini.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg,  UIntPtr wParam, IntPtr lParam);
        #endregion 

        #region --- Access .ini ---

        /// <summary>
        /// Profile API used for Process.ini and AppSetup.ini; writing a null key deletes the whole
        /// section, which is how finished or orphaned sections are removed here.
        /// </summary>
        [DllImport("kernel32")]   //加载kernel32.dll
        private static extern long WritePrivateProfileString(String section, String key, String val, String filePath);

        /// <summary>
        /// Callers ignore the returned length and read the StringBuilder; a missing key yields the
        /// empty default.
        /// </summary>
        [DllImport("kernel32")]   //加载kernel32.dll
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #endregion

        #region --- Access ACPIWMI.dll ---

        [DllImport("ACPIWMI.dll")]
        internal static extern bool AsWMI_Open();

        [DllImport("ACPIWMI.dll")]
        internal static extern bool AsWMI_Close();

        [DllImport("ACPIWMI.dll")]
        internal static extern bool AsWMI_GetDeviceStatus(UInt32 dwID, ref uint dwResult);

        #endregion

        #region --- Access BRIVERIA_FBKEncDec.dll ---

        /// <summary>
        /// Native routines applied in DispatchUIFunction: the MD5 check on the two downloaded files
        /// gates decryption, and decryption writes the readable .idx file.
        /// </summary>
        [DllImport("BRIVERIA_FBKEncDec.dll", EntryPoint = "BRIVERIA_DecryptFile_NEW", CallingConvention = CallingConvention.Cdecl)]  
        public static extern bool BRIVERIA_DecryptFile_NEW(string szSourceFile, string szDestinationFile);

        [DllImport("BRIVERIA_FBKEncDec.dll", EntryPoint = "BRIVERIA_Check_Index_MD5", CallingConvention = CallingConvention.Cdecl)] 
        public static extern bool BRIVERIA_Check_Index_MD5(string szSourceFile, string szDestinationFile);

        #endregion

        #region --- Access wininet.dll ---

        /// <summary>
        /// Flag bits filled by InternetGetConnectedState; only the call's boolean result is used.
        /// </summary>
        [Flags]
        private enum InternetConnectionState_e
        {
            INTERNET_CONNECTION_MODEM           = 0x1,
            INTERNET_CONNECTION_LAN             = 0x2,
            INTERNET_CONNECTION_PROXY           = 0x4,
            INTERNET_RAS_INSTALLED              = 0x10,
            INTERNET_CONNECTION_OFFLINE         = 0x20,
            INTERNET_CONNECTION_CONFIGURED      = 0x40
        }

        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, int dwReserved);

        #endregion

        #region --- 變數宣告(機型類型) ---

        /// <summary>
        /// Machine type from the PC Type registry value: 1 is business, 2 is gaming, and anything
        /// else or a missing value stays DEFAULT.
        /// </summary>
        public enum ModuleType : int
        {
            DEFAULT = 0,
            BUSINESS = 1,
            GAMMING = 2
        }

        public ModuleType gModuleType = ModuleType.DEFAULT;

        #endregion

        #region --- 變數宣告(判斷Initial狀態) ---

        /// <summary>
        /// Set by CMD_INIT_GADGET; CMD_TELL_GADGET messages are dropped until it is true, and
        /// CMD_DISPLAY_GADGET sets it on demand.
        /// </summary>
        private bool initIF = false;

        #endregion

        #region --- 變數宣告(BIOS更新) ---

        private bool SMBiosHasData = false;

        #endregion

        #region --- 變數宣告(IDX檔) ---

        /// <summary>
        /// bDataHasParsed lets a display reuse an .idx left from an earlier connect without
        /// reparsing; bIsProcessUpdate is a one-shot request from CMD_TELL_GADGET cleared on the
        /// next display; bIsUpdating is true between a row's start and finish events and blocks
        /// hide and exit.
        /// </summary>
        private bool bDataHasParsed = false;
        private bool bIsDebugMode = false;
        private bool bIsProcessUpdate = false;
        private bool bIsUpdating = false;
        /// <summary>
        /// Localized reboot prompt shared by every path that offers a restart.
        /// </summary>
        private string m_szRebootConfirm;

        /// <summary>
        /// Server URLs for the .7z and .zip downloads, rebuilt on each click from the debug or
        /// release base, the family folder and the product name.
        /// </summary>
        private string szDownloadURL = "";
        private string szDownloadURLZIP = "";

        /// <summary>
        /// Every parsed idx item keyed by its index element; a second item with the same index
        /// makes Dictionary.Add throw, and the whole parse fails.
        /// </summary>
        public Dictionary<string, InstallItem> m_IdxFileItemArray = new Dictionary<string, InstallItem>();
        /// <summary>
        /// Application items that become rows; RemoveRedundantAP replaces the list with its
        /// filtered copy.
        /// </summary>
        private List<InstallItem> m_UpdateItemArray = new List<InstallItem>();
        /// <summary>
        /// Snapshots of installed programs and present devices used for comparison; the program
        /// list is cleared at the end of each RemoveRedundantAP.
        /// </summary>
        private List<InstalledAP> m_InstalledAPArray = new List<InstalledAP>();
        private List<InstalledDriver> m_InstalledDriverArray = new List<InstalledDriver>();

        /// <summary>
        /// Indices of BIOS and driver items newer than what this machine has; their counts appear
        /// on the summary, and only these items are accepted as dependencies of application items.
        /// </summary>
        public List<string> BiosCompareIndexList = new List<string>();
        public List<string> DriverCompareIndexList = new List<string>();

        // 下載狀態
        private const uint DOWNLOAD_IDX_CATCH_EXCEPTION = 1;
        /// <summary>
        /// Outcomes handed to DispatchUIFunction by the download callbacks and by parse failures.
        /// </summary>
        private const uint DOWNLOAD_IDX_ERROR = 2;
        private const uint DOWNLOAD_IDX_SUCCESS = 3;

        #endregion

        #region --- 建構子 ---

        /// <summary>
        /// Does all the setup that needs no network: language, SMBIOS data, localized texts,
        /// folders, file paths, OS token, debug mode, animation and machine type.
        /// </summary>
        public GadgetUserControl()
        {
            // Initial按鈕元件
            this.InitializeComponent();


            // Record
            Constants.bNeedRecord = Constants.RecordInit("<RECORD-APP-ID>");

            // 語系 
            Multi_Language l_Multi_Language = new Multi_Language();

            // Loads the language tables for this section; the country name returned next picks the
            // control's XAML language.
            l_Multi_Language.IniInitial("Application Update");

            string strSystemLCID = l_Multi_Language.GetCountryName();

            // Both Chinese variants map to zh-Hant for the control's Language; other locales keep
            // the default.
            if ("TChinese" == strSystemLCID || "SChinese" == strSystemLCID)
            {
                this.Language = System.Windows.Markup.XmlLanguage.GetLanguage("zh-Hant");
            }

            // Read Registry Message 
            Constants.RegistryMessage();

            // Read SMBios and check error
            SMBiosHasData = SMBiosReader.SMBiosRead();
            // ProductName also feeds the downloaded file names, the server URL and the module
            // caption set below.
            Debug.WriteLine("[BRIVERIA Update] BiosProductName : " + SMBiosReader.Type1.ProductName.ToString());

            // 同步
            INVALID_HANDLE_VALUE = (IntPtr)(-1);

            // UI Initial
            TxtGadgetName.Text = Multi_Language.Translate("Application");
            TxtConnectDescription.Text = Multi_Language.Translate("Please connect to BRIVERIA Server");
            BtnConnectServer.Content = Multi_Language.Translate("Connect to Server");
            TxtModuleName.Text = SMBiosReader.Type1.ProductName;
            TxtItem.Text = Multi_Language.Translate("Item");
            TxtVersion.Text = Multi_Language.Translate("Version");
            TxtSize.Text = Multi_Language.Translate("File Size (KB)");
            TxtStatus.Text = Multi_Language.Translate("Status");
            m_szRebootConfirm = Multi_Language.Translate("System needs to reboot for changes to take effect. Do you want to reboot?");

            // 取出路徑
            szCurrentPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // 程序暫存夾
            if (!Directory.Exists(szCurrentPath + szUpdateTempPath))
                Directory.CreateDirectory(szCurrentPath + szUpdateTempPath);

            // 取出AppSetup.ini，顯示版本
            String l_AppSetupIniPath = szCurrentPath + @"\Application Update\AppSetup.ini";

            // Reads the version into a 255-character buffer; a missing file or key leaves the
            // version caption empty.
            StringBuilder l_SfBuilder = new StringBuilder(255);
            GetPrivateProfileString("Setup", "Version", "", l_SfBuilder, 255, l_AppSetupIniPath);
            TxtGadgetVersion.Text = l_SfBuilder.ToString();

            // 刪除檔案
            if (Directory.Exists(szCurrentPath + szSelfUpdatePath))
                Directory.Delete(szCurrentPath + szSelfUpdatePath, true);


            // 已下載檔案路徑
            m_DownloadedIdx = szCurrentPath + @"\UpdateTemp\" + SMBiosReader.Type1.ProductName + ".idx";
            m_DownloadedIde = szCurrentPath + @"\UpdateTemp\" + SMBiosReader.Type1.ProductName + ".ide";
            m_DownloadedIde7Z = szCurrentPath + @"\UpdateTemp\" + SMBiosReader.Type1.ProductName + ".7z";
            m_DownloadedIdeZIP = szCurrentPath + @"\UpdateTemp\" + SMBiosReader.Type1.ProductName + ".zip";

            // Process路徑
            m_szProcessIniPath = szCurrentPath + @"\Process.ini";

            // 判斷是什麼OS
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;


            // Maps Major.Minor to a token, taking the (64) form on 64-bit systems: 6.1 gives Win7,
            // 6.2 gives Win8, 6.3 gives Win8_1 and 10.0 gives Win10. For example, 10.0 on a 64-bit
            // system yields Win10(64), and any other pair yields Not_Support.
            if (vs.Major == 6 && vs.Minor == 1)
            {
                if (Environment.Is64BitOperatingSystem)
                    m_OSVersion = Win_7_64;
                else
                    m_OSVersion = Win_7_32;
            }
            else if (vs.Major == 6 && vs.Minor == 2)
            {
                if (Environment.Is64BitOperatingSystem)
                    m_OSVersion = Win_8_64;
                else
                    m_OSVersion = Win_8_32;
            }
            else if (vs.Major == 6 && vs.Minor == 3)
            {
                if (Environment.Is64BitOperatingSystem)
                    m_OSVersion = Win_8_1_64;
                else
                    m_OSVersion = Win_8_1_32;
            }
            else if (vs.Major == 10 && vs.Minor == 0)
            {
                if (Environment.Is64BitOperatingSystem)
                    m_OSVersion = Win_10_64;
                else
                    m_OSVersion = Win_10_32;
            }
            else
                m_OSVersion = Not_Support;

            Debug.WriteLine("[BRIVERIA Update] OS Version : " + vs.Major.ToString() + " : " + vs.Minor.ToString());

            // 檢查是否需要強制Debug Mode
            RegistryKey l_ForceDebugKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BRIVERIA\BRIVERIA Manager\Application Update", true);

            // A ForceDebug value under the Application Update subkey turns debug mode on; unlike
            // the Debug subkey, nothing in this control removes it.
            string[] names;
            if (l_ForceDebugKey != null)
            {
                names = l_ForceDebugKey.GetValueNames();

                foreach (string name in names)
                {
                    if (name.Equals("ForceDebug"))
                    {
                        Debug.WriteLine("[BRIVERIA Force Update] Force Debug");
                        DebugModeFlag.Visibility = Visibility.Visible;
                        bIsDebugMode = true;
                    }
                }
            }

            Debug.WriteLine("[BRIVERIA Update] OSVersion : " + m_OSVersion.ToString());
            // A Debug subkey under the base key, created by the debug tell message, also turns
            // debug mode on; CMD_EXIT_GADGET deletes that subkey, so this form lasts only until an
            // exit.
            RegistryKey DebugModeKey = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY, true);
            if (DebugModeKey != null)
            {
                RegistryKey l_DebugMode = DebugModeKey.OpenSubKey("Debug");
                if (l_DebugMode != null)
                {
                    DebugModeFlag.Visibility = Visibility.Visible;
                    bIsDebugMode = true;
                }

            }

            // Storyboard
            ConnectAnimation = (Storyboard)this.FindResource("ConnectAnimatioin");
            // One full turn per second, repeated forever; attached to RollAnimation when a row
            // starts and detached when it finishes.
            RollDoubleAnimation = new DoubleAnimation(0.0, 360, TimeSpan.FromSeconds(1));
            RollDoubleAnimation.RepeatBehavior = RepeatBehavior.Forever;


            // 進入項目的時候，再去讀取PC Type。
            // PC Type
            using (RegistryKey l_ProductKey = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY))
            {
                if (null != l_ProductKey)
                {
                    // GetValue returns null for a missing value and Convert.ToUInt32(null) gives
                    // 0, so a missing PC Type keeps DEFAULT.
                    UInt32 u32PcType = Convert.ToUInt32(l_ProductKey.GetValue(PC_TYPE_KEY_NAME));

                    if (u32PcType == 1)
                        gModuleType = ModuleType.BUSINESS;
                    else if (u32PcType == 2)
                        gModuleType = ModuleType.GAMMING;
                }
            }

            // Gaming models tint the application summary text dark red.
            if (gModuleType == ModuleType.GAMMING)
            {
                BrushConverter brushConverter = new BrushConverter();
                SolidColorBrush color = brushConverter.ConvertFromString("#8B1818") as SolidColorBrush;
                TxtApItem.Foreground = color;
            }
        }

        #endregion

        #region --- 主要Method ---

        /// <summary>
        /// Host entry point; returns true when the command was handled, and for hide and exit the
        /// result also tells the host whether it may go ahead.
        /// </summary>
        public bool Command(uint commandid, object initData = null)
        {
            switch (commandid)
            {
                // Only records the flag; the heavy setup already ran in the constructor.
                case CMD_INIT_GADGET:
                    initIF = true;
                    return true;

                // Display initializes on demand, so a host may skip CMD_INIT_GADGET.
                case CMD_DISPLAY_GADGET:
                    if (!initIF)
                        Command(CMD_INIT_GADGET, initData);

                    this.Visibility = Visibility.Visible;

                    // An .idx left in UpdateTemp by an earlier connect lets the list appear
                    // without a new download; without that file the connect page stays as it is.
                    if (File.Exists(m_DownloadedIdx))
                    {
                        // 解析
                        if (!bDataHasParsed)
                        {
                            // bDataHasParsed is set only on success, so a failed parse is retried
                            // on the next display. Enumeration and filtering must follow the parse
                            // in this order, because RemoveRedundantAP reads the AP list and the
                            // device snapshot built during parsing.
                            if (!ParsingUpdateItem(m_DownloadedIdx, SMBiosReader.Type1.ProductName))
                            {
                                DispatchUIFunction(DOWNLOAD_IDX_CATCH_EXCEPTION);
                                return true;
                            }
                            EnumerateInstalledAP();
                            RemoveRedundantAP();
                            ShowUpdateItem(DriverCompareIndexList.Count(), BiosCompareIndexList.Count());
                        }

                        // 處理未完成的項目，並詢問是要繼續未完成的處理項目。
                        if (bIsProcessUpdate)
                        {
                            Debug.WriteLine("[BRIVERIA Update (AP)] : bIsProcessUpdate");

                            // 清除
                            bIsProcessUpdate = false;

                            // Pending work is taken in priority order: an AP section with a
                            // matching row first, then any BIOS section, then any driver section;
                            // when none remains, the file is removed and a reboot is offered.
                            bool bHasBIOSUpdateItem = false;
                            bool bHasDriverUpdateItem = false;

                            string l_ProcessIniPath = szCurrentPath + @"\Process.ini";

                            if (File.Exists(l_ProcessIniPath))
                            {
                                StringBuilder l_SfBuilder = new StringBuilder(255);

                                // 取得所有Section，接著判斷是否另外Section有BIOS存在
                                IniFileName l_ProcessIni = new IniFileName(l_ProcessIniPath);
                                string[] l_szSectionNames = l_ProcessIni.GetSectionNames();

                                // A list whose first name is empty counts as no sections, and then
                                // nothing more happens on this path.
                                if (l_szSectionNames.Count() > 0 && !l_szSectionNames[0].Equals(""))
                                {
                                    foreach (string l_Section in l_szSectionNames)
                                    {
                                        // 檢查是否為AP
                                        GetPrivateProfileString(l_Section, "Type", "", l_SfBuilder, 255, m_szProcessIniPath);

                                        // The same buffer is reused for each section; a missing
                                        // Type key reads as empty and matches none of the
                                        // branches.
                                        if (l_SfBuilder.ToString().Equals("AP"))
                                        {
                                            // 處理 AP 更新
                                            foreach (UpdateItem l_UpdateItem in UpdateItemsPanel.Children)
                                            {
                                                // Only the first AP section with a visible row is
                                                // handed to ProcessedUpdate, and the method returns;
                                                // the remaining sections are rescanned when that row
                                                // raises its finish event.
                                                if (l_UpdateItem.m_InstallItem.szIndex.Equals(l_Section))
                                                {
                                                    // 處理此項目
                                                    Debug.WriteLine("[BRIVERIA Update] Process Update Index : " + l_UpdateItem.m_InstallItem.szIndex);
                                                    l_UpdateItem.ProcessedUpdate();

                                                    return true;
                                                }
                                            }

                                            // 如果在UI沒有找到此項目是 AP ，則移除，避免影響接下來的分析。
                                            WritePrivateProfileString(l_Section, null, null, m_szProcessIniPath);
                                        }
                                        else if (l_SfBuilder.ToString().Equals("BIOS"))
                                        {
                                            // 處理 BIOS 更新
                                            bHasBIOSUpdateItem = true;
                                        }
                                        else if (l_SfBuilder.ToString().Equals("driver"))
                                        {
                                            // 處理 Driver 更新
                                            bHasDriverUpdateItem = true;
                                        }
                                    }

                                    // BIOS outranks driver: the host gets the BIOS key as wParam
                                    // with the update-UI marker as lParam, then an open request; a
                                    // zero host handle skips both messages.
                                    if (bHasBIOSUpdateItem)
                                    {
                                        // Send the Message to Notify that has BIOS Item and open BIOS Gadget.
                                        IntPtr t_LParam = (IntPtr)Convert.ToInt32(OPEN_GADGET_BY_UPDATE_UI);
                                        UIntPtr t_WParam = (UIntPtr)System.Convert.ToUInt32(MESSAGE_UPDATE_GADGET_BIOS_DETECT_KEY);
                                        IntPtr t_Handle = Constants.GetMatrixHandle();
                                        if (IntPtr.Zero != t_Handle)
                                        {
                                            // 開啟指定的Gadget
                                            SendMessage(t_Handle, Constants.m_Message_SendMsg, t_WParam, t_LParam);
                                            // Here the marker message goes before the open
                                            // request, the same order UpdateItemFinish uses.
                                            SendMessage(t_Handle, Constants.m_Message_OpenGadget, t_WParam, IntPtr.Zero);
                                        }
                                    }
                                    else if (bHasDriverUpdateItem)
                                    {
                                        // Send the Message to Notify that has Driver Item and open Driver Gadget.
                                        IntPtr t_LParam = (IntPtr)Convert.ToInt32(OPEN_GADGET_BY_UPDATE_UI);
                                        UIntPtr t_WParam = (UIntPtr)System.Convert.ToUInt32(MESSAGE_UPDATE_GADGET_DRIVER_DETECT_KEY);
                                        IntPtr t_Handle = Constants.GetMatrixHandle();
                                        if (IntPtr.Zero != t_Handle)
                                        {
                                            // 開啟指定的Gadget
                                            SendMessage(t_Handle, Constants.m_Message_SendMsg, t_WParam, t_LParam);
                                            SendMessage(t_Handle, Constants.m_Message_OpenGadget, t_WParam, IntPtr.Zero);
                                        }
                                    }
                                    else
                                    {
                                        // 刪除 ini
                                        File.Delete(m_szProcessIniPath);

                                        // 詢問
                                        if (MessageBoxShow(m_szRebootConfirm, MESSAGE_TYPE_OKCANCEL))
                                        {
                                            // UpdateTemp is removed first, then the machine
                                            // restarts with no delay.
                                            if (Directory.Exists(szCurrentPath + szUpdateTempPath))
                                                Directory.Delete(szCurrentPath + szUpdateTempPath, true);

                                            Process.Start("shutdown.exe", "-r -t 0");
                                        }
                                    }
                                }                                
                            }
                        }
                    }
                    return true;

                // Messages arriving before init are ignored; initData must be a boxed int, or the
                // unboxing cast throws.
                case CMD_TELL_GADGET:
                    // Message
                    if (initIF)
                    {
                        switch ((int)initData)
                        {
                            case MESSAGE_UPDATE_GADGET_DEBUG_MODE_KEY:
                                RegistryKey l_key = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY, true);
                                if (l_key != null)
                                {
                                    // Creates the Debug subkey so debug mode carries over to the
                                    // next start until exit removes it; nothing happens if the
                                    // base key is missing.
                                    RegistryKey l_DebugMode = l_key.CreateSubKey("Debug");
                                    DebugModeFlag.Visibility = Visibility.Visible;
                                    bIsDebugMode = true;
                                }
                                break;

                            case MESSAGE_UPDATE_GADGET_AP_DETECT_KEY:

                                Debug.WriteLine("[BRIVERIA Update (Driver)] : CMD_TELL_GADGET bIsProcessUpdate = true");

                                // Only a flag: the resume scan runs on the next
                                // CMD_DISPLAY_GADGET, and only if an .idx file is present.
                                bIsProcessUpdate = true;

                                break;
                        }
                    }
                    return true;

                case CMD_HIDE_GADGET:

                    // Hiding is refused while a row updates; the false result tells the host to
                    // keep the control shown.
                    if (bIsUpdating)
                    {
                        String szDescription = Multi_Language.Translate("Please wait for update to finish…");
                        MessageBoxShow(szDescription, MESSAGE_TYPE_OKCANCEL);
                        return false;
                    }

                    this.Visibility = Visibility.Collapsed;

                    return true;

                // Exit removes UpdateTemp and the Debug subkey; while updating, the user must
                // confirm first, and a cancel returns false so the host keeps running.
                case CMD_EXIT_GADGET:

                    bool bResult = true;

                    try
                    {
                        Debug.WriteLine("=============================================");
                        Debug.WriteLine("CMD_EXIT_GADGET");
                        Debug.WriteLine("=============================================");

                        if (bIsUpdating)
                        {
                            String szDescription = Multi_Language.Translate("The current operation will be terminated. Do you want to continue?");
                            if (MessageBoxShow(szDescription, MESSAGE_TYPE_OKCANCEL))
                            {
                                if (Directory.Exists(szCurrentPath + szUpdateTempPath))
                                    Directory.Delete(szCurrentPath + szUpdateTempPath, true);

                                RegistryKey l_key = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY, true);
                                if (l_key != null)
                                {
                                    RegistryKey l_DebugMode = l_key.OpenSubKey("Debug");
                                    if (l_DebugMode != null)
                                        l_key.DeleteSubKey("Debug");
                                }
                                bResult = true;
                            }
                            else
                                bResult = false;
                        }
                        else
                        {
                            if (Directory.Exists(szCurrentPath + szUpdateTempPath))
                                Directory.Delete(szCurrentPath + szUpdateTempPath, true);

                            RegistryKey l_key = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY, true);
                            if (l_key != null)
                            {
                                RegistryKey l_DebugMode = l_key.OpenSubKey("Debug");
                                if (l_DebugMode != null)
                                    l_key.DeleteSubKey("Debug");
                            }

                            bResult = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Cleanup errors still report true, so they never block the exit.
                        bResult = true;
                    }

                    return bResult;

                default:
                    return false;
            }
        }

        #endregion

        #region --- EventHandler ---

        /// <summary>
        /// Starts the two-step download chain on a worker task, or shows an offline notice when
        /// InternetGetConnectedState reports no connection.
        /// </summary>
        private void BtnConnectServer_Click(object sender, RoutedEventArgs e)
        {
            // 檢查網路連線
            InternetConnectionState_e l_InternetState = (InternetConnectionState_e)0;
            bool l_bConnectedState = InternetGetConnectedState(ref l_InternetState, 0);

            if (l_bConnectedState)
            {
                // 取得機型                
                BtnConnectServer.IsEnabled = false;
                TxtConnectDescription.Text = Multi_Language.Translate("Parsing update information...");

                string szFamily;
                // The SMBIOS Family string, and for one family a substring of the product name,
                // selects the server folder; families not listed fall back to the last folder
                // name.
                if (SMBiosReader.Type1.Family.Equals("Desktop"))
                    szFamily = "Desktop PC";
                else if (SMBiosReader.Type1.Family.Equals("All-In-One"))
                    szFamily = "All-in-one PCs";
                else if (SMBiosReader.Type1.Family.Equals("Eee Family") || SMBiosReader.Type1.Family.Equals("EEE Family"))
                {
                    if (SMBiosReader.Type1.ProductName.Contains("ET"))
                        szFamily = "All-in-one PCs";
                    else if (SMBiosReader.Type1.ProductName.Contains("EB"))
                        szFamily = "Eee Box";
                    else
                        szFamily = "Eee Family";
                }
                else if (SMBiosReader.Type1.Family.Equals("Vivo PC"))
                    szFamily = "Vivo PC";
                else if (SMBiosReader.Type1.Family.Equals("Nano PC"))
                        szFamily = "Nano PC";
                else
                    szFamily = "Digital Home";

                Debug.WriteLine("[BRIVERIA Update] szFamily : " + szFamily.ToString());

                // Debug mode switches to the debug tree on the server; both archive URLs share the
                // family folder and product name.
                if (bIsDebugMode)
                {
                    szDownloadURL = URL_BRIVERIA_HTTP_DEBUG + szFamily + @"/" + SMBiosReader.Type1.ProductName + ".7z";
                    szDownloadURLZIP = URL_BRIVERIA_HTTP_DEBUG + szFamily + @"/" + SMBiosReader.Type1.ProductName + ".zip";
                }
                else
                {
                    szDownloadURL = URL_BRIVERIA_HTTP_RELEASE + szFamily + @"/" + SMBiosReader.Type1.ProductName + ".7z";
                    szDownloadURLZIP = URL_BRIVERIA_HTTP_RELEASE + szFamily + @"/" + SMBiosReader.Type1.ProductName + ".zip";
                }

                Debug.WriteLine("[BRIVERIA Update] URL : " + szDownloadURL);

                // DispatchUIFunction stops this animation whichever way the chain ends.
                ConnectAnimation.Begin();
                // Runs off the UI thread, waits 1.5 seconds, then starts the .7z download; its
                // completion handler chains the .zip download.
                Task t1 = Task.Factory.StartNew(() =>
                    {
                        WebClient l_WebClient = new WebClient();

#region --- 忽略代理伺服器 ---
                        // A null Proxy makes WebClient connect directly instead of using the
                        // system proxy settings.
                        l_WebClient.Proxy = null;
#endregion
                        Thread.Sleep(1500);

                        l_WebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Download7zCompleted);

                        l_WebClient.DownloadFileAsync(new Uri(szDownloadURL), m_DownloadedIde7Z);
                    }
                );
            }
            else
            {
                String szDescription = Multi_Language.Translate("Please connect to the internet.");

                WPF_MessageBox l_Message = new WPF_MessageBox(MESSAGE_TYPE_OK, szDescription);

                Constants.RECT l_Rect = new Constants.RECT();
                IntPtr t_Handle = Constants.GetMatrixHandle();
                // Places the notice 300 units below and 565 to the right of the host window's
                // top-left corner, as MessageBoxShow does.
                GetWindowRect(t_Handle, out l_Rect);

                l_Message.Top = l_Rect.Top + 300;
                l_Message.Left = l_Rect.Left + 565;

                l_Message.ShowWPFMessageBox();
            }
        }

        /// <summary>
        /// Second link of the chain: on failure it reports DOWNLOAD_IDX_ERROR; otherwise it
        /// downloads the .zip the same way, and that download completes into DownloadIdxCompleted.
        /// </summary>
        protected void Download7zCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    // The download began on a pool thread, so this handler is not on the UI
                    // thread, and all UI work goes through Dispatcher.Invoke.
                    Dispatcher.Invoke(new Action<UInt32>(DispatchUIFunction), DOWNLOAD_IDX_ERROR);
                }
                else
                {
                    Task t1 = Task.Factory.StartNew(() =>
                        {
                            WebClient l_WebClient = new WebClient();

#region --- 忽略代理伺服器 ---
                            l_WebClient.Proxy = null;
#endregion
                            Thread.Sleep(1500);
                            l_WebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadIdxCompleted);

                            l_WebClient.DownloadFileAsync(new Uri(szDownloadURLZIP), m_DownloadedIdeZIP);
                        }
                    );
                }
            }
            catch (Exception)
            {
                Dispatcher.Invoke(new Action<UInt32>(DispatchUIFunction), DOWNLOAD_IDX_CATCH_EXCEPTION);
            }
        }

        /// <summary>
        /// Last link: it only reports the outcome; checking, decrypting and parsing happen on the
        /// UI thread inside DispatchUIFunction.
        /// </summary>
        protected void DownloadIdxCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Dispatcher.Invoke(new Action<UInt32>(DispatchUIFunction), DOWNLOAD_IDX_ERROR);
                }
                else
                {
                    Dispatcher.Invoke(new Action<UInt32>(DispatchUIFunction), DOWNLOAD_IDX_SUCCESS);
                }
            }
            catch (Exception)
            {
                Dispatcher.Invoke(new Action<UInt32>(DispatchUIFunction), DOWNLOAD_IDX_CATCH_EXCEPTION);
            }
        }

        /// <summary>
        /// 執行緒function錯誤顯示
        /// </summary>
        private void DispatchUIFunction(UInt32 UiStatus)
        {
            // Runs on the UI thread and turns a download or parse outcome into page changes.
            switch (UiStatus)
            {
                // Re-enables the connect button so the user can retry, and appends (0) to the
                // failure text.
                case DOWNLOAD_IDX_CATCH_EXCEPTION:
                    ConnectAnimation.Stop();
                    BtnConnectServer.IsEnabled = true;
                    TxtConnectDescription.Text = Multi_Language.Translate("Fail to connect to BRIVERIA web server!") + "(0)";
                    break;

                case DOWNLOAD_IDX_ERROR:
                    ConnectAnimation.Stop();
                    // Shows the summary with zero BIOS and driver counts; if nothing was parsed
                    // before, the application list is empty and this lands on the complete page.
                    ShowUpdateItem(0, 0);
                    break;

                case DOWNLOAD_IDX_SUCCESS:
                    ConnectAnimation.Stop();
                    // Decryption runs only after the MD5 check of the two downloaded files passes;
                    // a failure in either step ends as DOWNLOAD_IDX_CATCH_EXCEPTION.
                    if (BRIVERIA_Check_Index_MD5(m_DownloadedIde7Z, m_DownloadedIdeZIP))
                    {
                        if (BRIVERIA_DecryptFile_NEW(m_DownloadedIde7Z, m_DownloadedIdx))
                        {
                            // 解析
                            if (!ParsingUpdateItem(m_DownloadedIdx, SMBiosReader.Type1.ProductName))
                            {
                                DispatchUIFunction(DOWNLOAD_IDX_CATCH_EXCEPTION);
                                break;
                            }
                            // Same order as on the display path: parse, enumerate installed
                            // programs, filter, then build the rows.
                            EnumerateInstalledAP();
                            RemoveRedundantAP();
                            ShowUpdateItem(DriverCompareIndexList.Count(), BiosCompareIndexList.Count());

                            // 處理未完成的項目，並詢問是要繼續未完成的處理項目。
                            if (File.Exists(m_szProcessIniPath))
                            {
                                bool bHasBIOSUpdateItem = false;
                                bool bHasDriverUpdateItem = false;
                                // Unlike the display-triggered resume, each resume here asks the
                                // user first, and declining deletes Process.ini.
                                string szWithoutItem = Multi_Language.Translate("To continue the unfinished installation?");

                                StringBuilder l_SfBuilder = new StringBuilder(255);

                                // 取得所有Section，接著判斷是否另外Section有BIOS存在
                                IniFileName l_ProcessIni = new IniFileName(m_szProcessIniPath);
                                string[] l_szSectionNames = l_ProcessIni.GetSectionNames();

                                if (l_szSectionNames.Count() > 0 && !l_szSectionNames[0].Equals(""))
                                {
                                    foreach (string l_Section in l_szSectionNames)
                                    {
                                        // 檢查是否為AP
                                        GetPrivateProfileString(l_Section, "Type", "", l_SfBuilder, 255, m_szProcessIniPath);

                                        if (l_SfBuilder.ToString().Equals("AP"))
                                        {
                                            // 處理 AP 更新
                                            foreach (UpdateItem l_UpdateItem in UpdateItemsPanel.Children)
                                            {
                                                // A confirmed AP row is handed to ProcessedUpdate
                                                // and the handler returns; declining deletes the
                                                // file, but the loop goes on over the section names
                                                // read earlier.
                                                if (l_UpdateItem.m_InstallItem.szIndex.Equals(l_Section))
                                                {
                                                    // 詢問
                                                    if (MessageBoxShow(szWithoutItem, MESSAGE_TYPE_OKCANCEL))
                                                    {
                                                        // 處理此項目
                                                        l_UpdateItem.ProcessedUpdate();
                                                        return;
                                                    }
                                                    else // 刪除ini，表示不處理此項目
                                                        File.Delete(m_szProcessIniPath);
                                                }
                                            }

                                            // 如果在UI沒有找到此項目是 AP ，則移除，避免影響接下來的分析。
                                            WritePrivateProfileString(l_Section, null, null, m_szProcessIniPath);
                                        }
                                        else if (l_SfBuilder.ToString().Equals("BIOS"))
                                        {
                                            // 處理 BIOS 更新
                                            bHasBIOSUpdateItem = true;
                                        }
                                        else if (l_SfBuilder.ToString().Equals("driver"))
                                        {
                                            // 處理 Driver 更新
                                            bHasDriverUpdateItem = true;
                                        }
                                    }

                                    // BIOS outranks driver here too, but the host gets the open
                                    // request before the update-UI marker.
                                    if (bHasBIOSUpdateItem)
                                    {
                                        // 詢問
                                        if (MessageBoxShow(szWithoutItem, MESSAGE_TYPE_OKCANCEL))
                                        {
                                            // Send the Message to Notify that has BIOS Item and open BIOS Gadget.
                                            IntPtr t_LParam = (IntPtr)Convert.ToInt32(OPEN_GADGET_BY_UPDATE_UI);
                                            UIntPtr t_WParam = (UIntPtr)System.Convert.ToUInt32(MESSAGE_UPDATE_GADGET_BIOS_DETECT_KEY);
                                            IntPtr t_Handle = Constants.GetMatrixHandle();
                                            if (IntPtr.Zero != t_Handle)
                                            {
                                                // 開啟指定的Gadget
                                                SendMessage(t_Handle, Constants.m_Message_OpenGadget, t_WParam, IntPtr.Zero);
                                                SendMessage(t_Handle, Constants.m_Message_SendMsg, t_WParam, t_LParam);
                                            }
                                        }
                                        else
                                            File.Delete(m_szProcessIniPath);

                                    }
                                    else if (bHasDriverUpdateItem)
                                    {
                                        // 詢問
                                        if (MessageBoxShow(szWithoutItem, MESSAGE_TYPE_OKCANCEL))
                                        {
                                            // Send the Message to Notify that has Driver Item and open Driver Gadget.
                                            IntPtr t_LParam = (IntPtr)Convert.ToInt32(OPEN_GADGET_BY_UPDATE_UI);
                                            UIntPtr t_WParam = (UIntPtr)System.Convert.ToUInt32(MESSAGE_UPDATE_GADGET_DRIVER_DETECT_KEY);
                                            IntPtr t_Handle = Constants.GetMatrixHandle();
                                            if (IntPtr.Zero != t_Handle)
                                            {
                                                // 開啟指定的Gadget
                                                SendMessage(t_Handle, Constants.m_Message_OpenGadget, t_WParam, IntPtr.Zero);
                                                SendMessage(t_Handle, Constants.m_Message_SendMsg, t_WParam, t_LParam);
                                            }
                                        }
                                        else
                                            File.Delete(m_szProcessIniPath);
                                    }
                                    else
                                        File.Delete(m_szProcessIniPath);
                                }
                                else
                                    File.Delete(m_szProcessIniPath);
                            }
                        }
                        else
                            DispatchUIFunction(DOWNLOAD_IDX_CATCH_EXCEPTION);
                    }
                    else
                        DispatchUIFunction(DOWNLOAD_IDX_CATCH_EXCEPTION);
                    break;
            }
        }

        #endregion

        #region --- 解析IDX檔 ---

        /// <summary>
        /// Reads each item element of the .idx into an InstallItem and then narrows the set.
        /// RemoveDuplicateItem drops other-OS and older duplicates, CompareBiosItem and
        /// CompareDriverItem collect BIOS and driver indices newer than this machine, and AP items
        /// for this OS go to m_UpdateItemArray. Any exception returns false and leaves
        /// bDataHasParsed unchanged.
        /// </summary>
        private bool ParsingUpdateItem(string szIdxFilePath, string szModuleName)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver keeps XmlDocument from fetching external DTDs or entities named
                // in the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(szIdxFilePath);
                // The //item path matches item elements at any depth.
                XmlNodeList xNodeList = xmlDoc.SelectNodes("//item");

                foreach (XmlNode model_node in xNodeList)
                {
                    // Each item starts with the current debug flag, so debug-mode behavior reaches
                    // every row.
                    InstallItem l_UpdateItem = new InstallItem();
                    l_UpdateItem.bIsDebugMode = bIsDebugMode;
                    // The name attribute is required, since a missing one throws and fails the
                    // whole parse; it is the default title, which a localized description may
                    // replace.
                    l_UpdateItem.szTitle = model_node.Attributes["name"].Value.ToString();
                    foreach (XmlElement item in model_node)
                    {
                        switch (item.Name.ToString())
                        {
                            // An English description (LCID 1033) always sets the description. One
                            // matching the current LCID also replaces the title, so it must carry
                            // a title attribute. Each title is collected so an installed program
                            // listed under a localized name still matches.
                            case "description":
                                string l_Language = "";
                                if (item.Attributes["l_id"] != null)
                                    l_Language = item.Attributes["l_id"].Value.ToString().Trim();

                                // 為了讓美國區或其他地區，如果在判斷時，國家不同會造成沒有Description
                                // 因此，英文一律被儲存。
                                if (l_Language.Equals("1033"))
                                    l_UpdateItem.szDescription = item.InnerText.ToString().Trim();

                                if (l_Language.Equals(Multi_Language.g_iLCID.ToString()))
                                {
                                    l_UpdateItem.szTitle = item.Attributes["title"].Value.ToString().Trim();
                                    l_UpdateItem.szDescription = item.InnerText.ToString().Trim();
                                }

                                if (item.Attributes["title"] != null)
                                    l_UpdateItem.szMultiLanguageTitle.Add(item.Attributes["title"].Value.ToString().Trim());
                                break;
                            case "type":
                                l_UpdateItem.szType = item.InnerText.ToString().Trim();
                                break;
                            // Each hwid is added to the list, while the date and version
                            // attributes overwrite earlier ones, so the last hwid carrying them
                            // wins.
                            case "hwid":
                                l_UpdateItem.szHWID.Add(item.InnerText.ToString().Trim());
                                if (item.Attributes["date"] != null)
                                    l_UpdateItem.szDriverDate = item.Attributes["date"].Value.ToString().Trim();
                                if (item.Attributes["version"] != null)
                                    l_UpdateItem.szDriverVersion = item.Attributes["version"].Value.ToString().Trim();
                                break;
                            case "os":
                                l_UpdateItem.szOS = item.InnerText.ToString().Trim();
                                break;
                            case "version":
                                l_UpdateItem.szVersion = item.InnerText.ToString().Trim();
                                break;
                            case "size":
                                // Converts bytes to whole KB by integer division, so 2,500,000
                                // becomes 2441; a non-numeric value throws and fails the parse.
                                int l_Size = Convert.ToInt32(item.InnerText.ToString().Trim());
                                l_Size = l_Size / 1024;
                                l_UpdateItem.szSize = l_Size.ToString();
                                break;
                            case "release-date":
                                l_UpdateItem.szReleaseData = item.InnerText.ToString().Trim();
                                
                                // 為了安全性 Update 問題，日期目前會以從 1467331200 (2016/07/01) 這天往前為基準來判斷更新。
                                int iUnixTimeStamp = Convert.ToInt32(l_UpdateItem.szReleaseData);
                                // The release date is Unix seconds held in an int: 1500000000 is
                                // at or after the 1467331200 threshold and sets
                                // bSecurityMD5Update, while 1400000000 does not.
                                if (!(iUnixTimeStamp < 1467331200))
                                    l_UpdateItem.bSecurityMD5Update = true;
                                break;
                            // szFbkPath keeps the path as written, and szZipPath prefixes it with
                            // the server root.
                            case "zip-path":
                                l_UpdateItem.szFbkPath = item.InnerText.ToString().Trim();
                                l_UpdateItem.szZipPath = URL_BRIVERIA + item.InnerText.ToString().Trim();
                                
                                // 為了安全性 Update 問題，接下來的項目會產生為 -1467331200 表示從那天往前更新。
                                int iLength = l_UpdateItem.szZipPath.Length;
                                // Inserts -1467331200 before the last four characters, i.e. before
                                // a .zip extension, so a/b.zip becomes a/b-1467331200.zip; a path
                                // shorter than four characters throws.
                                l_UpdateItem.szZipMD5Path = l_UpdateItem.szZipPath.Insert(iLength - 4, "-1467331200");
                                break;
                            // Splits on %%: setup.exe%%/s gives executable setup.exe and command
                            // line /s, and any further parts are dropped.
                            case "execute":
                                string[] Execute = item.InnerText.ToString().Trim().Split(new string[] { "%%" }, StringSplitOptions.None);
                                l_UpdateItem.szExe = Execute[0];
                                if (Execute.Length > 1)
                                    l_UpdateItem.szCommandLine = Execute[1];
                                break;
                            case "index":
                                l_UpdateItem.szIndex = item.InnerText.ToString().Trim();
                                break;
                            case "reboot":
                                l_UpdateItem.bNeedReboot = item.InnerText.ToString().Trim().Equals("1") ? true : false;
                                break;
                            case "downgradable":
                                break;
                            case "swid":
                                l_UpdateItem.szSWID = item.InnerText.ToString().Trim();
                                break;
                            // Comma-separated indices of items this one needs; they are resolved
                            // after filtering.
                            case "dependence":
                                l_UpdateItem.bHasDependence = true;
                                string[] Dependence = item.InnerText.ToString().Trim().Split(',');

                                for (int i = 0; i < Dependence.Count(); ++i)
                                {
                                    l_UpdateItem.DependenceIndex.Add(Dependence[i]);
                                }

                                break;
                            // Only the text before the first %% picks the mode, and a P (either
                            // case) wins over a U. P means promotion, with an optional URL after
                            // %%. U means update-only, which RemoveRedundantAP never offers as a
                            // fresh install.
                            case "assistant":
                                string[] Assistant = item.InnerText.ToString().Trim().Split(new string[] { "%%" }, StringSplitOptions.None);

                                if (Assistant[0].Contains("P") || Assistant[0].Contains("p"))
                                {
                                    l_UpdateItem.bPromotion = true;
                                    if (Assistant.Length > 1)
                                        l_UpdateItem.szPromoteURL = Assistant[1];
                                }
                                else if (Assistant[0].Contains("U") || Assistant[0].Contains("u"))
                                {
                                    l_UpdateItem.bUpdtaeOnly = true;
                                }
                                break;

                        }
                    }
                    // Keyed by index; a repeated index throws and ends the parse.
                    m_IdxFileItemArray.Add(l_UpdateItem.szIndex, l_UpdateItem);
                }

                // 先把不同OS與重複的項目先移除
                RemoveDuplicateItem(m_IdxFileItemArray);

                // 解析出BIOS與Driver項目
                CompareBiosItem();
                // CompareDriverItem also fills m_InstalledDriverArray, which CompareWithHWID
                // reads, so it must run before RemoveRedundantAP.
                CompareDriverItem();

                // 整理
                string[] temp_key = m_IdxFileItemArray.Keys.ToArray();

                // Only AP items listed for this OS become rows; BIOS and driver items stay in the
                // dictionary, where they can serve as dependencies.
                foreach (string key in temp_key)
                {
                    InstallItem l_Item = m_IdxFileItemArray[key];

                    string[] szItemOS = l_Item.szOS.Split(',');

                    if (szItemOS.Contains(m_OSVersion))
                    {
                        // AP
                        if (l_Item.szType.Equals("AP"))
                            m_UpdateItemArray.Add(l_Item);
                    }
                }

                // 整理應用程式中的相依項目
                foreach (InstallItem item in m_UpdateItemArray)
                {
                    if (item.bHasDependence)
                    {
                        foreach (string index in item.DependenceIndex)
                        {
                            if (m_IdxFileItemArray.Keys.Contains(index))
                            {
                                // A dependency is attached only if it exists and is a BIOS or
                                // driver item needing an update; if none qualifies, the item is
                                // treated as having no dependencies.
                                if (BiosCompareIndexList.Contains(index) || DriverCompareIndexList.Contains(index))
                                {
                                    InstallItem depItem = m_IdxFileItemArray[index];
                                    item.DependenceItem.Add(depItem);
                                }
                            }
                        }

                        if (item.DependenceItem.Count() == 0)
                            item.bHasDependence = false;
                    }
                }

            }
            catch (Exception Err)
            {
                return false;
            }
            bDataHasParsed = true;
            return true;
        }

        /// <summary>
        /// Drops every item not listed for this OS. It also drops a listed item when another listed
        /// item of the same type (with the same title, for AP and driver) makes it compare not
        /// newer while the version strings differ. Keys are collected first and removed after the
        /// scan. Example: equal titles at 1.0 and 1.1 leave only 1.1, while equal versions keep
        /// both.
        /// </summary>
        private void RemoveDuplicateItem(Dictionary<string, InstallItem> Array)
        {
            string[] temp_key = Array.Keys.ToArray();
            List<string> item_remove = new List<string>();

            foreach (string key in temp_key)
            {
                InstallItem ItemA = Array[key];
                string[] szItemOS = ItemA.szOS.Split(',');
                if (szItemOS.Contains(m_OSVersion))
                {

                    string[] temp_key_A = Array.Keys.ToArray();
                    foreach (string key_A in temp_key_A)
                    {
                        InstallItem ItemB = Array[key_A];
                        string[] szItemOS_A = ItemB.szOS.Split(',');

                        if (szItemOS_A.Contains(m_OSVersion))
                        {
                            if (ItemA.szType.Equals(ItemB.szType))
                            {
                                if (ItemA.szType.Equals("AP") || ItemA.szType.Equals("driver"))
                                {
                                    if (ItemA.szTitle.Equals(ItemB.szTitle))
                                    {
                                        // Comparing an item with itself never removes it, because
                                        // the version strings are equal.
                                        if (!VersionCompare(ItemA.szVersion, ItemB.szVersion) && !ItemA.szVersion.Equals(ItemB.szVersion))
                                        {
                                            item_remove.Add(key);
                                            break;
                                        }
                                    }
                                }
                                else if (ItemA.szType.Equals("BIOS"))
                                {
                                    // For BIOS the title is not checked, so any other BIOS item
                                    // for this OS with a higher version removes this one.
                                    if (!VersionCompare(ItemA.szVersion, ItemB.szVersion) && !ItemA.szVersion.Equals(ItemB.szVersion))
                                    {
                                        item_remove.Add(key);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    item_remove.Add(key);
                }
            }

            foreach (string remove_key in item_remove)
            {
                Array.Remove(remove_key);
            }
        }

        /// <summary>
        /// Collects DisplayName and DisplayVersion from each subkey of the HKLM Uninstall key and
        /// skips entries without a DisplayName; any exception, including a missing key, returns
        /// false with the list partly filled.
        /// </summary>
        private bool EnumerateInstalledAP()
        {
            try
            {
                string uninstallReg = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

                using (RegistryKey uninstall_key = Registry.LocalMachine.OpenSubKey(uninstallReg))
                {
                    foreach (string subKeyName in uninstall_key.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = uninstall_key.OpenSubKey(subKeyName))
                        {
                            InstalledAP str_InstalledAP = new InstalledAP();

                            str_InstalledAP.szDisplayName = (string)subKey.GetValue("DisplayName");
                            str_InstalledAP.szDisplayVersion = (string)subKey.GetValue("DisplayVersion");

                            if (str_InstalledAP.szDisplayName != null)
                                m_InstalledAPArray.Add(str_InstalledAP);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds m_UpdateItemArray against the installed programs. An item with hardware IDs
        /// survives only if a present device matches one of them. An installed program with the
        /// item's title or a localized title and an older version keeps it as an upgrade; one that
        /// is not older drops it. Items matching no program are offered as new installs unless
        /// update-only.
        /// </summary>
        private bool RemoveRedundantAP()
        {
            List<InstallItem> l_UpdateItemArray = new List<InstallItem>();
            foreach (InstallItem item in m_UpdateItemArray)
            {
                if (item.szHWID.Count > 0)
                {
                    bool check = false;
                    foreach (string hwid in item.szHWID)
                    {
                        Debug.WriteLine("[BRIVERIA Update] CompareWithHWID : " + hwid);
                        // Any matching hwid is enough, since the OR keeps the flag once it is
                        // true.
                        check = check || CompareWithHWID(hwid);
                    }

                    if (!check)
                    {
                        continue;
                    }
                }
                foreach (InstalledAP installedItem in m_InstalledAPArray)
                {
                    if (item.szTitle.Equals(installedItem.szDisplayName))
                    {
                        // VersionCompare gives false when DisplayVersion is null, so an installed
                        // program without a version counts as current and the item is not offered.
                        if (VersionCompare(item.szVersion, installedItem.szDisplayVersion))
                        {

                            item.bIsUpgraded = true;
                            item.bIsInstall = false;
                            l_UpdateItemArray.Add(item);
                            Debug.WriteLine("[BRIVERIA Update] Add AP : " + item.szTitle.ToString());
                            break;
                        }
                        else
                        {
                            item.bIsInstall = false;
                        }
                    }
                    else
                    {
                        foreach (string szTitle in item.szMultiLanguageTitle)
                        {
                            if (szTitle.Equals(installedItem.szDisplayName))
                            {
                                if (VersionCompare(item.szVersion, installedItem.szDisplayVersion))
                                {
                                    item.bIsUpgraded = true;
                                    item.bIsInstall = false;
                                    // The row shows the localized title that matched the installed
                                    // program.
                                    item.szTitle = szTitle;
                                    l_UpdateItemArray.Add(item);
                                    Debug.WriteLine("[BRIVERIA Update] Multi Language Add AP : " + item.szTitle.ToString());
                                    break;
                                }
                                else
                                {
                                    item.bIsInstall = false;
                                }
                            }
                        }
                        // Stops scanning installed programs once a localized title has produced an
                        // upgrade.
                        if (item.bIsUpgraded)
                            break;
                    }
                }

                // An item that matched an installed program has bIsInstall cleared by then, so it
                // is never added a second time here.
                if (item.bIsInstall&&!item.bUpdtaeOnly)
                {
                    l_UpdateItemArray.Add(item);
                }
            }

            // The program snapshot is cleared so the next call of EnumerateInstalledAP starts
            // empty.
            m_InstalledAPArray.Clear();
            m_UpdateItemArray.Clear();
            m_UpdateItemArray = l_UpdateItemArray;

            if (m_UpdateItemArray.Count() > 0)
                return true;
            return false;
        }

        /// <summary>
        /// True when some present device's hardware ID string contains the given ID as a substring,
        /// so a shorter ID also matches longer, more specific ones; the device list must already be
        /// filled by CompareDriverItem.
        /// </summary>
        private bool CompareWithHWID(string szHWID)
        {
            bool bCompareCheck = false;
            foreach (InstalledDriver installedDriver in m_InstalledDriverArray)
            {
                bCompareCheck = (installedDriver.szHWID.IndexOf(szHWID) != -1) ? true : false;
                if (bCompareCheck)
                {
                    break;
                }
            }

            return bCompareCheck;
        }
        // a > b true a is lastest ; b > a false bios is lastest
        private bool VersionCompare(string szVersionA, string szVersionB)
        {
            // Strips a leading V or v, splits on commas and dots, and compares the parts as
            // numbers from left to right; missing parts of B count as 0. Example: 1.2.10 against
            // 1.2.9 gives true at the third part, and v2.0 against 2.0 gives false. Empty, null or
            // non-numeric input is caught and gives false.
            try
            {
                if (szVersionA[0] == 'V' || szVersionA[0] == 'v')
                    szVersionA = szVersionA.Substring(1, szVersionA.Length - 1);

                if (szVersionB[0] == 'V' || szVersionB[0] == 'v')
                    szVersionB = szVersionB.Substring(1, szVersionB.Length - 1);
                string[] Arr_A = szVersionA.Split(new char[] { ',', '.' });
                string[] Arr_B = szVersionB.Split(new char[] { ',', '.' });

                // The loop runs over A's parts only, so 1.2 against 1.2.1 stops after two equal
                // parts and returns false.
                for (int i = 0; i < Arr_A.Count(); ++i)
                {
                    double Arr_A_Value = Convert.ToDouble(Arr_A[i]);
                    double Arr_B_Value = i < Arr_B.Count() ? Convert.ToDouble(Arr_B[i]) : 0;

                    if (Arr_A_Value > Arr_B_Value)
                        return true;
                    else if (Arr_A_Value < Arr_B_Value)
                        return false;
                    else if (Arr_A_Value == Arr_B_Value) { continue; }
                    else { continue; }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            // Equal versions fall through to false, so false means "not newer" rather than
            // "older".
            return false;
        }

        /// <summary>
        /// True only when A parses to a strictly later moment than B; DateTime.Parse follows the
        /// current culture, and null or unparsable input gives false.
        /// </summary>
        private bool DateCompare(string szDateA, string szDateB)
        {
            bool bReturn = false;
            try
            {
                // IDX
                DateTime DateA = DateTime.Parse(szDateA);
                // 服務器
                DateTime DateB = DateTime.Parse(szDateB);

                if (DateTime.Compare(DateA, DateB) > 0)
                    bReturn = true;
            }
            catch (Exception Err)
            {
                return false;
            }
            return bReturn;
        }

        #endregion

        /// <summary>
        /// Builds the rows and picks the page. With application items, the update page lists them
        /// alongside the driver and BIOS counts; without, the complete page shows a no-updates line
        /// for applications plus the same counts. Any exception is swallowed and the pages keep
        /// their last state.
        /// </summary>
        private void ShowUpdateItem(int iDriverNumber, int iBiosNumber)
        {
            try
            {
                if (m_UpdateItemArray.Count() > 0)
                {
                    TxtUpdateDesrciption.Text = Multi_Language.Translate("Select the applications to be installed / upgraded");

                    foreach (InstallItem item in m_UpdateItemArray)
                    {
                        UpdateItem l_UpdateItem = new UpdateItem(item, szCurrentPath + szUpdateTempPath, szCurrentPath);
                        // The three events let each row report start, install and finish back to
                        // this control, which drives the busy state and Process.ini handling.
                        l_UpdateItem.UpdateStartEvnet += new EventHandler(UpdateItemStart);
                        l_UpdateItem.UpdateInstallEvnet += new EventHandler(UpdateItemInstall);
                        l_UpdateItem.UpdateFinishEvent += new EventHandler(UpdateItemFinish);
                        UpdateItemsPanel.Children.Add(l_UpdateItem);
                    }

                    // Beyond five rows the extended view is shown and the panel height becomes
                    // rows × UpdateItemHeight, so 7 rows give 308.
                    if (UpdateItemsPanel.Children.Count > 5)
                    {
                        ExtendGridView.Visibility = Visibility.Visible;
                        UpdateItemsPanel.Height = UpdateItemsPanel.Children.Count * UpdateItemHeight;
                    }

                    // The Driver1 and Bios1 icons mark pending critical updates; the counts come
                    // from the compare index lists.
                    if (iDriverNumber == 0)
                    {
                        DriverUpdateIcon.Background = (ImageBrush)this.FindResource("Driver0");
                        UpdatePageTxtDriverItem.Text = Multi_Language.Translate("Drivers") + " : " + Multi_Language.Translate("No critical updates available");
                    }
                    else
                    {
                        DriverUpdateIcon.Background = (ImageBrush)this.FindResource("Driver1");
                        UpdatePageTxtDriverItem.Text = Multi_Language.Translate("Drivers") + " : " + iDriverNumber.ToString() + " " + Multi_Language.Translate("critical update(s) are available");
                    }

                    if (iBiosNumber == 0)
                    {
                        BiosUpdateIcon.Background = (ImageBrush)this.FindResource("Bios0");
                        UpdatePageTxtBiosItem.Text = Multi_Language.Translate("BIOS") + " : " + Multi_Language.Translate("No critical updates available");
                    }
                    else
                    {
                        BiosUpdateIcon.Background = (ImageBrush)this.FindResource("Bios1");
                        UpdatePageTxtBiosItem.Text = Multi_Language.Translate("BIOS") + " : " + iBiosNumber.ToString() + " " + Multi_Language.Translate("critical update(s) are available");
                    }

                    ConnectPage.Visibility = Visibility.Hidden;
                    CompletePage.Visibility = Visibility.Hidden;
                    UpdatePage.Visibility = Visibility.Visible;
                }
                else
                {
                    TxtApItem.Text = Multi_Language.Translate("Applications") + " : " + Multi_Language.Translate("No critical updates available");
                    CApUpdateIcon.Background = (ImageBrush)this.FindResource("App0");

                    if (iDriverNumber == 0)
                    {
                        CDriverUpdateIcon.Background = (ImageBrush)this.FindResource("Driver0");
                        TxtDriverItem.Text = Multi_Language.Translate("Drivers") + " : " + Multi_Language.Translate("No critical updates available");
                    }
                    else
                    {
                        CDriverUpdateIcon.Background = (ImageBrush)this.FindResource("Driver1");
                        TxtDriverItem.Text = Multi_Language.Translate("Drivers") + " : " + iDriverNumber.ToString() + " " + Multi_Language.Translate("critical update(s) are available");
                    }

                    if (iBiosNumber == 0)
                    {
                        CBiosUpdateIcon.Background = (ImageBrush)this.FindResource("Bios0");
                        TxtBiosItem.Text = Multi_Language.Translate("BIOS") + " : " + Multi_Language.Translate("No critical updates available");
                    }
                    else
                    {
                        CBiosUpdateIcon.Background = (ImageBrush)this.FindResource("Bios1");
                        TxtBiosItem.Text = Multi_Language.Translate("BIOS") + " : " + iBiosNumber.ToString() + " " + Multi_Language.Translate("critical update(s) are available");
                    }

                    ConnectPage.Visibility = Visibility.Hidden;
                    CompletePage.Visibility = Visibility.Visible;
                    UpdatePage.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds the index of each BIOS item for this OS whose version compares newer than the
        /// SMBIOS BIOS version; for example, item 0405 against current 0403 is added, since the
        /// parts compare as 405 and 403. Any exception stops the scan silently.
        /// </summary>
        private void CompareBiosItem()
        {
            try
            {
                string[] temp_key = m_IdxFileItemArray.Keys.ToArray();

                foreach (string key in temp_key)
                {
                    InstallItem item = m_IdxFileItemArray[key];

                    if (item.szType.Equals("BIOS"))
                    {
                        string[] szItemOS = item.szOS.Split(',');
                        if (szItemOS.Contains(m_OSVersion))
                        {
                            if (VersionCompare(item.szVersion, SMBiosReader.Type0.BIOSVersion))
                                BiosCompareIndexList.Add(item.szIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// First snapshots every present device: hardware ID, driver key, and DriverDate and
        /// DriverVersion from the class registry. Then a driver item for this OS is marked for
        /// update when one of its hwids occurs inside a device's hardware ID and its version
        /// compares newer, or failing that, its date is later.
        /// </summary>
        private void CompareDriverItem()
        {
            try
            {
                bool Continue = true; int lastError;
                Guid guid = new Guid();

                uint propertyDataType;
                StringBuilder propertyBuffer = new StringBuilder();
                StringBuilder returnedDriverBin = new StringBuilder(512);
                int iTempSize = returnedDriverBin.Capacity;
                int size;

                // An empty GUID is acceptable because ALLCLASSES ignores it; the returned set is
                // freed once the loop ends.
                IntPtr _deviceInfoSet = SetupDiGetClassDevs(ref guid, 0, IntPtr.Zero, DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_ALLCLASSES);
                if (_deviceInfoSet != INVALID_HANDLE_VALUE)
                {
                    uint deviceMemberIndex = 0;

                    // Indices start at 0, and the loop ends when SetupDiEnumDeviceInfo returns
                    // false past the last device.
                    while (Continue)
                    {
                        SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                        // A fresh record per device, with cbSize set as SetupAPI requires.
                        deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);

                        Continue = SetupDiEnumDeviceInfo(_deviceInfoSet, deviceMemberIndex, ref deviceInfoData);
                        if (Continue)
                        {
                            propertyBuffer.Clear();
                            returnedDriverBin.Clear();
                            iTempSize = returnedDriverBin.Capacity;

                            size = 0;
                            // Two-call size negotiation: the zero-size first call fails with
                            // ERROR_INSUFFICIENT_BUFFER and writes the needed size, the buffer is
                            // reallocated and the call repeats. Any other error leaves the loop
                            // with an empty buffer, and the empty ID is skipped below.
                            while (!SetupDiGetDeviceRegistryProperty(_deviceInfoSet, ref deviceInfoData, SPDRP_HARDWAREID, out propertyDataType, propertyBuffer, size, ref size))
                            {
                                lastError = Marshal.GetLastWin32Error();
                                if (lastError == ERROR_INSUFFICIENT_BUFFER)
                                {
                                    // 需加大緩衝區
                                    propertyBuffer = new StringBuilder(size);
                                }
                                else
                                {
                                    break;// failed
                                }
                            }

                            if (propertyBuffer != null)
                            {
                                InstalledDriver l_InstalledDriver = new InstalledDriver();

                                l_InstalledDriver.szHWID = propertyBuffer.ToString();

                                // Reads the driver key into a fixed 512-character buffer; on
                                // failure szDriverID is not set.
                                if (SetupDiGetDeviceRegistryProperty(_deviceInfoSet, ref deviceInfoData, SPDRP_DRIVER, out propertyDataType, returnedDriverBin, iTempSize, ref iTempSize))
                                    l_InstalledDriver.szDriverID = returnedDriverBin.ToString();

                                using (RegistryKey l_DriverSubKey = Registry.LocalMachine.OpenSubKey(DriverRegistryKey + "\\" + l_InstalledDriver.szDriverID))
                                {
                                    // The null-conditional reads leave date and version null when
                                    // the driver subkey does not exist.
                                    l_InstalledDriver.szReleaseDate = (string)l_DriverSubKey?.GetValue("DriverDate");
                                    l_InstalledDriver.szVersion = (string)l_DriverSubKey?.GetValue("DriverVersion");
                                }

                                // Devices without a hardware ID are left out of the snapshot.
                                if (!l_InstalledDriver.szHWID.Equals(""))
                                {
                                    m_InstalledDriverArray.Add(l_InstalledDriver);
                                }
                            }
                        }
                        // The index advances on every pass, including the final failing one.
                        deviceMemberIndex++;
                    }
                    SetupDiDestroyDeviceInfoList(_deviceInfoSet);
                }

                string[] temp_key = m_IdxFileItemArray.Keys.ToArray();
                foreach (string szKey in temp_key)
                {
                    InstallItem item = m_IdxFileItemArray[szKey];
                    if (item.szType.Equals("driver"))
                    {
                        string[] szItemOS = item.szOS.Split(',');
                        if (szItemOS.Contains(m_OSVersion))
                        {
                            foreach (string szHWIDKey in item.szHWID)
                            {
                                // Each item index is added at most once; once the item is marked,
                                // its remaining hwids are skipped.
                                if (DriverCompareIndexList.Contains(item.szIndex))
                                    break;
                                foreach (InstalledDriver installedDriver in m_InstalledDriverArray)
                                {
                                    bool bCompareCheck = (installedDriver.szHWID.IndexOf(szHWIDKey) != -1) ? true : false;
                                    if (bCompareCheck)
                                    {
                                        // The version is checked first and the date only when the
                                        // version is not newer, so an equal version with a later
                                        // date still counts.
                                        if (VersionCompare(item.szDriverVersion, installedDriver.szVersion))
                                            DriverCompareIndexList.Add(item.szIndex);
                                        else if (DateCompare(item.szDriverDate, installedDriver.szReleaseDate))
                                            DriverCompareIndexList.Add(item.szIndex);

                                        // Only the first device containing this hwid is compared.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs when a row starts. It marks the control busy, which blocks hide and exit, starts
        /// the spinner, and disables every row's button except the sender's.
        /// </summary>
        protected void UpdateItemStart(Object sender, EventArgs e)
        {
            try
            {
                bIsUpdating = true;

                TxtUpdateDesrciption.Text = Multi_Language.Translate("Downloading...");
                RollAnimationGrid.Visibility = Visibility.Visible;
                RollAnimation.BeginAnimation(RotateTransform.AngleProperty, RollDoubleAnimation);

                // Button
                foreach (UpdateItem item in UpdateItemsPanel.Children)
                {
                    item.UpdateButton.IsEnabled = false;
                }

                (sender as UpdateItem).UpdateButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Switches the caption when a row moves from downloading to installing.
        /// </summary>
        protected void UpdateItemInstall(Object sender, EventArgs e)
        {
            try
            {
                TxtUpdateDesrciption.Text = Multi_Language.Translate("Updating...");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs when a row ends, clearing the busy state and the spinner. If Process.ini exists, it
        /// removes the finished row's section and rescans the rest with the same priority as
        /// display: next AP row, then BIOS, then driver, or else it deletes the file and offers a
        /// reboot. Without Process.ini, a reboot is offered only when the finished item needs one.
        /// </summary>
        protected void UpdateItemFinish(Object sender, EventArgs e)
        {
            try
            {
                bIsUpdating = false;
                
                bool bHasBIOSUpdateItem = false;
                bool bHasDriverUpdateItem = false;

                TxtUpdateDesrciption.Text = Multi_Language.Translate("Select the applications to be installed / upgraded");

                // Check update finish
                RollAnimationGrid.Visibility = Visibility.Hidden;
                // Passing null removes the animation from the angle property, which stops the
                // spin.
                RollAnimation.BeginAnimation(RotateTransform.AngleProperty, null);
                foreach (UpdateItem item in UpdateItemsPanel.Children)
                {
                    item.UpdateButton.IsEnabled = true;
                }

                // 如果完成則讀取Process.ini來顯示是否還有尚未更新的檔案正等待更新。
                if (File.Exists(m_szProcessIniPath))
                {
                    // 移除已經完成的Section
                    WritePrivateProfileString((sender as UpdateItem).m_InstallItem.szIndex, null, null, m_szProcessIniPath);

                    StringBuilder l_SfBuilder = new StringBuilder(255);

                    // 取得所有Section，接著判斷是否另外Section有BIOS存在
                    IniFileName l_ProcessIni = new IniFileName(m_szProcessIniPath);
                    string[] l_szSectionNames = l_ProcessIni.GetSectionNames();

                    if (l_szSectionNames.Count() > 0 && !l_szSectionNames[0].Equals(""))
                    {
                        foreach (string l_Section in l_szSectionNames)
                        {
                            // 檢查是否為AP
                            GetPrivateProfileString(l_Section, "Type", "", l_SfBuilder, 255, m_szProcessIniPath);

                            if (l_SfBuilder.ToString().Equals("AP"))
                            {
                                // 處理 AP 更新
                                foreach (UpdateItem l_UpdateItem in UpdateItemsPanel.Children)
                                {
                                    if (l_UpdateItem.m_InstallItem.szIndex.Equals(l_Section))
                                    {
                                        // 處理此項目
                                        l_UpdateItem.ProcessedUpdate();

                                        // Returning here leaves the remaining sections to that
                                        // row's own finish event.
                                        return;
                                    }
                                }
                                // 如果在UI沒有找到此項目是 AP ，則移除，避免影響接下來的分析。
                                WritePrivateProfileString(l_Section, null, null, m_szProcessIniPath);
                            }
                            else if (l_SfBuilder.ToString().Equals("BIOS"))
                            {
                                // 處理 BIOS 更新
                                bHasBIOSUpdateItem = true;
                            }
                            else if (l_SfBuilder.ToString().Equals("driver"))
                            {
                                // 處理 Driver 更新
                                bHasDriverUpdateItem = true;
                            }
                        }

                        // 如果不是 AP 則根據 BIOS 或 Driver 來處理 
                        if (bHasBIOSUpdateItem)
                        {
                            // Send the Message to Notify that has BIOS Item and open BIOS Gadget.
                            IntPtr t_LParam = (IntPtr)Convert.ToInt32(OPEN_GADGET_BY_UPDATE_UI);
                            // The BIOS key goes as wParam with the update-UI marker as lParam,
                            // followed by an open request to the host.
                            UIntPtr t_WParam = (UIntPtr)System.Convert.ToUInt32(MESSAGE_UPDATE_GADGET_BIOS_DETECT_KEY);
                            IntPtr t_Handle = Constants.GetMatrixHandle();
                            if (IntPtr.Zero != t_Handle)
                            {
                                Debug.WriteLine("[BRIVERIA Update (AP) ] UpdateItemFinish -> Process Update SendMessage to BIOS");

                                SendMessage(t_Handle, Constants.m_Message_SendMsg, t_WParam, t_LParam);
                                SendMessage(t_Handle, Constants.m_Message_OpenGadget, t_WParam, IntPtr.Zero);
                            }
                        }
                        else if (bHasDriverUpdateItem)
                        {
                            // Send the Message to Notify that has Driver Item and open Driver Gadget.
                            IntPtr t_LParam = (IntPtr)Convert.ToInt32(OPEN_GADGET_BY_UPDATE_UI);
                            UIntPtr t_WParam = (UIntPtr)System.Convert.ToUInt32(MESSAGE_UPDATE_GADGET_DRIVER_DETECT_KEY);
                            IntPtr t_Handle = Constants.GetMatrixHandle();
                            if (IntPtr.Zero != t_Handle)
                            {
                                Debug.WriteLine("[BRIVERIA Update (AP) ] UpdateItemFinish -> Process Update SendMessage to Driver");

                                SendMessage(t_Handle, Constants.m_Message_SendMsg, t_WParam, t_LParam);
                                SendMessage(t_Handle, Constants.m_Message_OpenGadget, t_WParam, IntPtr.Zero);
                            }
                        }
                        else
                        {   // 刪除檔案
                            // No AP, BIOS or driver section remains, so the file is removed before
                            // the reboot prompt.
                            File.Delete(m_szProcessIniPath);

                            // 提示使用者需要重新啟動
                            if (MessageBoxShow(m_szRebootConfirm, MESSAGE_TYPE_OKCANCEL))
                            {
                                if (Directory.Exists(szCurrentPath + szUpdateTempPath))
                                    Directory.Delete(szCurrentPath + szUpdateTempPath, true);

                                // 重新啟動
                                Process.Start("shutdown.exe", "-r -t 0");
                            }
                        }
                    }
                    else
                    {
                        // An empty section list is treated the same way: the file is removed and a
                        // reboot is offered.
                        File.Delete(m_szProcessIniPath);

                        // 提示使用者需要重新啟動
                        if (MessageBoxShow(m_szRebootConfirm, MESSAGE_TYPE_OKCANCEL))
                        {
                            if (Directory.Exists(szCurrentPath + szUpdateTempPath))
                                Directory.Delete(szCurrentPath + szUpdateTempPath, true);

                            // 重新啟動
                            Process.Start("shutdown.exe", "-r -t 0");
                        }
                    }
                }
                else if ((sender as UpdateItem).m_InstallItem.bNeedReboot)
                {
                    // Reached only when no Process.ini exists; the reboot flag comes from the idx
                    // reboot element.
                    if (MessageBoxShow(m_szRebootConfirm, MESSAGE_TYPE_OKCANCEL))
                    {
                        if (Directory.Exists(szCurrentPath + szUpdateTempPath))
                            Directory.Delete(szCurrentPath + szUpdateTempPath, true);

                        // 重新啟動
                        Process.Start("shutdown.exe", "-r -t 0");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shows a WPF_MessageBox at a fixed offset inside the host window and returns
        /// ShowWPFMessageBox's result, which callers read as the user's confirmation.
        /// </summary>
        private bool MessageBoxShow(string szDescription, int iMessageType)
        {
            WPF_MessageBox message = new WPF_MessageBox(iMessageType, szDescription);
            
            Constants.RECT l_Rect = new Constants.RECT();
            IntPtr t_Handle = Constants.GetMatrixHandle();
            // The host rectangle is read on each call, so the box follows the host window if it
            // has moved.
            GetWindowRect(t_Handle, out l_Rect);
            
            message.Top = l_Rect.Top + 300;
            message.Left = l_Rect.Left + 565;
            
            return message.ShowWPFMessageBox();
        }
    }
}
