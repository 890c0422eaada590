/*
 * Drives a WPF panel that finds and installs BIOS updates, either from a server index or from a
 * local image file. On the server path, a button click downloads a .7z and a .zip for this
 * machine's model. A native library checks and decrypts them into an XML index, and
 * ParsingUpdateItem filters that index against the OS, installed drivers, installed programs and
 * the current BIOS. ShowUpdateItem then builds one UpdateItem control per newer BIOS item, and
 * each control's events feed back into the UpdateItem handlers. On the file path, one reused
 * Process runs PEUpdater.exe step by step: m_FlashBIOSStatus tells FlashBiosSetupFinish which step
 * just ended, and results reach the UI through DispatchFunction. The host sends numeric commands
 * through Command, while Process.ini carries unfinished multi-part installs across restarts and
 * hands driver or application work to other panels by window messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using BIOSUpdate.Controls;
using System.Resources;
using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;
namespace BIOSUpdate
{
    public partial class GadgetUserControl
    {
        /// <summary>
        /// Used only to place message boxes relative to the host window returned by
        /// Constants.GetMatrixHandle.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int GetWindowRect(IntPtr hwnd, out Constants.RECT lpRect);
        /// <summary>
        /// Sends the host window the two messages that hand pending driver or application installs
        /// to another panel; SendMessage is synchronous, so each call returns after the host has
        /// handled it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Besides writing values, a null key removes the whole section, which is how finished or
        /// stale entries are dropped from Process.ini.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Copies the value into the StringBuilder, truncated to size characters, or copies the
        /// given default when the key or file is absent; every caller here passes 255.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        //////////////////////////////////////Internet state//////////////////////////////////////

        [Flags]
        private enum InternetConnectionState_e : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40,
        }
        /// <summary>
        /// Returns true when the system reports some internet connection; BtnConnectServer_Click
        /// starts from zero flags and relies only on this boolean.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, int dwReserved);
        //////////////////////////////////////Internet state//////////////////////////////////////
        //////////////////////////////////////Driver ////////////////////////////////////////////
        public enum DIGCF
        {
            DIGCF_DEFAULT = 1, // only valid with DIGCF_DEVICEINTERFACE
            DIGCF_PRESENT = 2,
            DIGCF_ALLCLASSES = 4,
            DIGCF_PROFILE = 8,
            DIGCF_DEVICEINTERFACE = 16,
        }
        /// <summary>
        /// Sequential layout mirrors the native structure; cbSize must hold Marshal.SizeOf of this
        /// struct before each enumeration call, which CompareDriverItem sets for every index.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst; // DEVINST handle
            public IntPtr Reserved;
        }

        const string DriverRegistryKey = @"SYSTEM\CurrentControlSet\Control\Class";
        /// <summary>
        /// Property codes for SetupDiGetDeviceRegistryProperty: 1 asks for the hardware ID string,
        /// and 9 asks for the driver key name that is appended to the Control\Class registry path.
        /// </summary>
        const uint SPDRP_HARDWAREID = 1;
        const uint SPDRP_DRIVER = 9;
        /// <summary>
        /// Win32 error from the sizing call when the buffer is too small; the hardware ID loop
        /// reallocates on it and gives up on any other error.
        /// </summary>
        const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(
           ref Guid ClassGuid,
           uint Enumerator,
           IntPtr HwndParent,
           DIGCF Flags);
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex,
   ref SP_DEVINFO_DATA DeviceInfoData);
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out UInt32 propertyRegDataType, StringBuilder propertyBuffer, Int32 propertyBufferSize, ref Int32 requiredSize);

        //////////////////////////////////////Driver ////////////////////////////////////////////

        // BIOS Update DLL
        [DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BRIVERIA_DecryptFile_NEW(string szSourceFile, string szDestinationFile);
        /// <summary>
        /// Called before decryption in DispatchUIFunction with the downloaded .7z and .zip paths;
        /// only a true result lets the .7z be decrypted into the .idx index.
        /// </summary>
        [DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BRIVERIA_Check_Index_MD5(string szSourceFile, string szDestinationFile);

        /// <summary>
        /// HKLM path that holds the PC Type value and the Debug subkey; the presence of that subkey
        /// switches downloads to the debug folder.
        /// </summary>
        private const string BASE_SUB_KEY   = @"SOFTWARE\BRIVERIA\BRIVERIA Manager";
        /// <summary>
        /// Read once in the constructor: 1 selects BUSINESS, 2 selects GAMMING, and anything else
        /// or an absent value leaves DEFAULT.
        /// </summary>
        private const string PC_TYPE_KEY_NAME = "PC Type";

        /// <summary>
        /// Tokens matched against the comma-separated os element of each index item. m_OSVersion
        /// holds exactly one of them, chosen from the kernel version and bitness, and items are
        /// kept only when their os list names that token.
        /// </summary>
        private const string Win_7_32       = "Win7";
        private const string Win_7_64       = "Win7(64)";
        private const string Win_8_32       = "Win8";
        private const string Win_8_64       = "Win8(64)";
        private const string Win_8_1_32     = "Win8_1";
        private const string Win_8_1_64     = "Win8_1(64)";
        private const string Win_10_32       = "Win10";
        private const string Win_10_64       = "Win10(64)";
        private const string Not_Support    = "NotSupport";

        /// <summary>
        /// The leading backslash lets it be appended directly to szCurrentPath; the whole folder is
        /// deleted before a reboot and on Windows shutdown.
        /// </summary>
        private const string szUpdateTempPath   = @"\UpdateTemp";

        /// <summary>
        /// Also prefixed to each item's zip-path, so paths inside the index are relative to this
        /// base.
        /// </summary>
        private const string URL_BRIVERIA = ("https://liveupdate.example/");
        /// <summary>
        /// The debug and release folders differ only in their last segment; bIsDebugMode picks one
        /// when the download URLs are built.
        /// </summary>
        private const string URL_BRIVERIA_HTTP_DEBUG  = (URL_BRIVERIA+"pub/BRIVERIA/LiveUpdate/Debug/");
        private const string URL_BRIVERIA_HTTP_RELEASE = (URL_BRIVERIA + "pub/BRIVERIA/LiveUpdate/Release/");

        /// <summary>
        /// Outcome codes given to DispatchUIFunction: 1 shows a connection failure and re-enables
        /// the button, 2 shows the result pages without new data, and 3 verifies, decrypts and
        /// parses the download.
        /// </summary>
        private const uint DOWNLOAD_IDX_CATCH_EXCEPTION = 1;
        private const uint DOWNLOAD_IDX_ERROR = 2;
        private const uint DOWNLOAD_IDX_SUCCESS = 3;

        /// <summary>
        /// The single OS token, set in the constructor and used by every OS filter during parsing
        /// and comparison.
        /// </summary>
        string m_OSVersion;
        /// <summary>
        /// Decrypted index named after the SMBIOS product name; if it exists when the panel opens,
        /// it is parsed without downloading again.
        /// </summary>
        string m_DownloadedIdx;
        string m_DownloadedIde;
        /// <summary>
        /// Targets of the two downloads; both are handed to the native MD5 check, and the .7z is
        /// the decryption source.
        /// </summary>
        string m_DownloadedIde7Z;
        string m_DownloadedIdeZIP;

        //// BIOS Update
        const uint PE_FUNC_NONE = 0;
        /// <summary>
        /// States stored in m_FlashBIOSStatus while PEUpdater runs; FlashBiosSetupFinish switches
        /// on them when the process exits.
        /// </summary>
        const uint PE_FUNC_TYPE_GETROMINFO = 1;
        const uint PE_FUNC_TYPE_GETFILEINFO = 2;
        const uint PE_FUNC_TYPE_GETBLOCKS = 3;
        const uint PE_FUNC_TYPE_FLASHBIOS = 4;
        /// <summary>
        /// Failure codes that are only passed to DispatchFunction and are not stored as a running
        /// state; 16 to 19 pair with the four steps above.
        /// </summary>
        const uint PE_FUNC_TYPE_GETROMINFO_FAIL = 16;
        const uint PE_FUNC_TYPE_GETFILEINFO_FAIL = 17;
        const uint PE_FUNC_TYPE_GETBLOCKS_FAIL = 18;
        const uint PE_FUNC_TYPE_FLASHBIOS_FAIL = 19;
        /// <summary>
        /// Dispatched when the user declines to retry after the power warning; it clears the
        /// selected path without showing an error.
        /// </summary>
        const uint PE_FUNC_TYPE_RETRY_CANCEL = 20;
        /// <summary>
        /// Result codes for DispatchFunction: 32 arrives when block reading starts and changes
        /// nothing, 33 shows the file's version and enables Update, and 34 ends a flash with a
        /// reboot prompt.
        /// </summary>
        const uint SETUP_READ_FIEL_INOF = 32;
        const uint SETUP_UPDATE_BIOS_FILE = 33;
        const uint FLASH_BIOS_FINISH = 34;

        /// <summary>
        /// PEUpdater arguments. The three that take a file end with a space so that QuoteArgument's
        /// output can be appended directly, giving -GetBlocks followed by the quoted path;
        /// GetROMInfo takes no argument.
        /// </summary>
        const string PE_COMMAND_GETROMINFO     = "-GetROMInfo";
        const string PE_COMMAND_GETFILEINFO    = "-GetFileInfo ";
        const string PE_COMMAND_GETBLOCKS      = "-GetBlocks ";
        const string PE_COMMAND_FLASHBIOS      = "-FlashBIOS ";

        /// <summary>
        /// Folder of the entry assembly; the temp folder, the ini files and the PEUpdater path are
        /// all built from it.
        /// </summary>
        string szCurrentPath;
        /// <summary>
        /// Process.ini lists pending install items as sections with a Type key of BIOS, driver or
        /// AP. It outlives restarts and drives the resume logic in Command, DispatchUIFunction and
        /// UpdateItemFinish.
        /// </summary>
        string m_szProcessIniPath;
        string m_szRebootConfirm;
        /// <summary>
        /// One Process object is reused for every PEUpdater step. Its arguments, and sometimes its
        /// FileName, are changed before each Start, and its Exited event is wired once to
        /// FlashBiosSetupFinish.
        /// </summary>
        Process m_Process;
        string m_szPEUpdatePath;
        /// <summary>
        /// Written by PEUpdater; its File Information section supplies CheckStatus, Blocks, Version
        /// and ReleaseDate. If the file is absent when an image is browsed, GetROMInfo runs first.
        /// </summary>
        string m_szBIOSInfoIni;
        /// <summary>
        /// Path chosen in Browse; it is empty until then and is reset when the panel closes.
        /// </summary>
        string m_szNowSelectBIOSFilePath;
        /// <summary>
        /// Block count from BIOSInfo.ini, used as the maximum of the file progress bar; each
        /// repaint command adds one step.
        /// </summary>
        double m_dProgressMaxiumValue;
        /// <summary>
        /// Which PEUpdater step is running. It must be set before m_Process.Start so that the
        /// Exited handler interprets the exit code for the right step.
        /// </summary>
        uint m_FlashBIOSStatus;
        /// <summary>
        /// Control whose server-side update is in progress. Repaint commands advance its progress
        /// bar, and UpdateItemFinish reads its secure flag before clearing it.
        /// </summary>
        UpdateItem m_NowUpdateItem;
        //// BIOS Update

        DoubleAnimation RollDoubleAnimation;
        /// <summary>
        /// Storyboard that runs while the index downloads; each of the three DispatchUIFunction
        /// outcomes stops it.
        /// </summary>
        Storyboard ConnectAnimation;

        // GD PC Type
        public ModuleType gModuleType = ModuleType.DEFAULT;
        
        /// <summary>
        /// Set only from the PC Type registry value; GAMMING recolours the file progress bar and
        /// the BIOS summary text.
        /// </summary>
        public enum ModuleType
        {
            DEFAULT,
            BUSINESS,
            GAMMING,
        };

        /// <summary>
        /// Set by the Init command. The Update message command ignores its payload until then, and
        /// Open runs Init itself when needed.
        /// </summary>
        bool initIF = false;
        bool SMBiosHasData = false;
        /// <summary>
        /// Chooses the debug download folder and is copied into each parsed InstallItem. It is set
        /// by the ForceDebug value, by the Debug subkey, or by command 65541 with payload 3.
        /// </summary>
        bool bIsDebugMode = false;
        /// <summary>
        /// Prevents a second parse of the cached index when the panel is reopened; only a fully
        /// successful ParsingUpdateItem sets it.
        /// </summary>
        bool bDataHasParsed = false;
        /// <summary>
        /// True while the From File tab is selected; it decides which progress bar a repaint
        /// command advances.
        /// </summary>
        bool bIsUpdateFromFile = false;
        /// <summary>
        /// Set by command 65541 with payload 9 and cleared by the next Open, which then resumes the
        /// work listed in Process.ini.
        /// </summary>
        bool bIsProcessUpdate = false;
        /// <summary>
        /// True from the start of an update until it finishes, fails or is retried. While it is
        /// set, Close is refused and Windows shutdown asks for confirmation.
        /// </summary>
        bool bIsUpdating = false;

        /// <summary>
        /// Parsed index items keyed by their index element, pruned in place by the later filters. A
        /// repeated key makes Dictionary.Add throw, and so does a null key from an item with no
        /// index element; ParsingUpdateItem turns either into a false result.
        /// </summary>
        public Dictionary<string, InstallItem> m_IdxFileItemArray = new Dictionary<string, InstallItem>();
        /// <summary>
        /// BIOS items for this OS that are newer than the running BIOS; each one gets its own
        /// UpdateItem control.
        /// </summary>
        List<InstallItem> m_UpdateBiosArray = new List<InstallItem>();
        /// <summary>
        /// Present devices with their hardware ID and their driver version and date.
        /// CompareDriverItem fills it and CompareWithHWID searches it, so it must be filled before
        /// CompareUtilityItem runs.
        /// </summary>
        List<InstalledDriver> m_InstalledDriverArray = new List<InstalledDriver>();
        /// <summary>
        /// Indexes of driver and application items that need installing. Their counts are shown on
        /// the pages, and they limit which dependencies a BIOS item keeps.
        /// </summary>
        public List<string> DriverCompareIndexList = new List<string>();
        public List<string> APCompareIndexList = new List<string>();

        /// <summary>
        /// Chooses power-off instead of restart after an update. It is set by the PE202 fallback or
        /// by a finished item whose bIsSecureUpdate is true.
        /// </summary>
        bool bIsSecureBIOSUpdate = false;

        /// <summary>
        /// Built by the connect button for the .7z and the .zip, and read by the background
        /// download tasks.
        /// </summary>
        string szDownloadURL = "";
        string szDownloadURLZIP = "";

        /// <summary>
        /// Holds -1, the value SetupDiGetClassDevs returns on failure; it is set in the constructor
        /// before any enumeration.
        /// </summary>
        IntPtr INVALID_HANDLE_VALUE;

        /// <summary>
        /// Sets up translated labels, paths, the OS token, the PEUpdater process, and the debug and
        /// PC type flags. Nothing here touches the network; the index is read later, by Open or by
        /// the connect button.
        /// </summary>
        public GadgetUserControl()
        {
            InitializeComponent();

            Constants.bNeedRecord = Constants.RecordInit("00000000-0000-0000-0000-000000000000");

            //////////////////////////////////////Multi Language////////////////////////////////////////////
            Multi_Language Lang = new Multi_Language();
            // IniInitial is called before the Translate calls that fill every label below.
            Lang.IniInitial("BIOS Update");
            string LangName = Lang.GetCountryName();
            // Both Chinese variants set the same zh-Hant XmlLanguage on the control; any other
            // name keeps the default.
            if (LangName == "TChinese" || LangName == "SChinese")
            {
                this.Language = System.Windows.Markup.XmlLanguage.GetLanguage("zh-Hant");
            }
            //////////////////////////////////////Multi Language////////////////////////////////////////////
            Constants.RegistryMessage();
            INVALID_HANDLE_VALUE = new IntPtr(-1);
            //////////////////////////////////////BiOS//////////////////////////////////////////////////////
            SMBiosHasData = SMBiosReader.SMBiosRead();
            TxtGadgetName.Text = Multi_Language.Translate("BIOS");
            TxtConnectDescription.Text = Multi_Language.Translate("Please connect to BRIVERIA Server");
            BtnConnectServer.Content = Multi_Language.Translate("Connect to Server");
            TxtUpdateBIOSFileWarrning.Text = Multi_Language.Translate("It may takes time for the BIOS file to load. Please wait until the BIOS load process is completed. DO NOT shut down or run pro-grams during this time");
            TxtModuleName.Text = SMBiosReader.Type1.ProductName;
            TxModuleName.Text = SMBiosReader.Type1.ProductName;
            TxModuleName.ToolTip = SMBiosReader.Type1.ProductName;
            TxtDesBIOS.Text = Multi_Language.Translate("Current BIOS");
            TxtCurBIOSVer.Text = Multi_Language.Translate("Version");
            TxtSysBIOSVer.Text = SMBiosReader.Type0.BIOSVersion;
            TxtCurBIOSData.Text = Multi_Language.Translate("Release Date");
            TxtSysBIOSDate.Text = SMBiosReader.Type0.BIOSReleaseDate;
            TxtSelectBIOS.Text = Multi_Language.Translate("Selected BIOS");
            TxtSelectBIOSVer.Text = Multi_Language.Translate("Version");
            TxtSelectBIOSData.Text = Multi_Language.Translate("Release Date");
            TxtItem.Text = Multi_Language.Translate("Item");
            TxtVersion.Text = Multi_Language.Translate("Version");
            TxtSize.Text = Multi_Language.Translate("File Size (KB)");
            TxtStatus.Text = Multi_Language.Translate("Status");
            TxtSelectFile.Text = Multi_Language.Translate("Selected BIOS File");
            m_szRebootConfirm = Multi_Language.Translate("System needs to reboot for changes to take effect. Do you want to reboot?");
            Tab1.Header = Multi_Language.Translate("From Server");
            Tab2.Header = Multi_Language.Translate("From File");
            BtnBrowse.Content = Multi_Language.Translate("Browse");
            BtnBiosFileUpdate.Content = Multi_Language.Translate("Update");
            // Update stays disabled until PEUpdater has read a block count for a chosen file.
            BtnBiosFileUpdate.IsEnabled = false;

            // Based on the entry assembly rather than the working directory, so the paths hold
            // however the host was started.
            szCurrentPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // UpdateTemp must exist before any download writes into it.
            if (!System.IO.Directory.Exists(szCurrentPath + szUpdateTempPath))
                System.IO.Directory.CreateDirectory(szCurrentPath + szUpdateTempPath);

            string szAppInfoIni = szCurrentPath + @"\BIOS Update\AppSetup.ini";
            StringBuilder szVerBuffer = new StringBuilder(255);
            // An absent file or key leaves the version label empty, because the default is the
            // empty string.
            GetPrivateProfileString("Setup", "Version", "", szVerBuffer, 255, szAppInfoIni);
            TxtGadgetVersion.Text = szVerBuffer.ToString();
            // BiOS Dll
            m_szProcessIniPath = szCurrentPath + @"\Process.ini";
            m_szPEUpdatePath = szCurrentPath + @"\BIOS Update";
            m_szBIOSInfoIni = szCurrentPath + @"\BIOSInfo.ini";
            // For a product named X1, these become UpdateTemp\X1.idx, .ide, .7z and .zip under the
            // application folder.
            m_DownloadedIdx = szCurrentPath + szUpdateTempPath + @"\" + SMBiosReader.Type1.ProductName + @".idx";
            m_DownloadedIde = szCurrentPath + szUpdateTempPath + @"\" + SMBiosReader.Type1.ProductName + @".ide";
            m_DownloadedIde7Z = szCurrentPath + szUpdateTempPath + @"\" + SMBiosReader.Type1.ProductName + @".7z";
            m_DownloadedIdeZIP = szCurrentPath + szUpdateTempPath + @"\" + SMBiosReader.Type1.ProductName + @".zip";
            m_szNowSelectBIOSFilePath = "";

            var osV = Environment.OSVersion;
            var version = osV.Version;
            // Maps the kernel version to a token: 6.1 to Win7, 6.2 to Win8, 6.3 to Win8_1 and 10.0
            // to Win10, each with a (64) suffix on 64-bit Windows. Any other version gets
            // NotSupport.
            if (version.Major == 6 && version.Minor == 1)
            {
                if (Environment.Is64BitOperatingSystem)
                    m_OSVersion = Win_7_64;
                else
                    m_OSVersion = Win_7_32;
            }
            else if (version.Major == 6 && version.Minor == 2)
            {
                if (Environment.Is64BitOperatingSystem)
                    m_OSVersion = Win_8_64;
                else
                    m_OSVersion = Win_8_32;
            }
            else if (version.Major == 6 && version.Minor == 3)
            {
                if (Environment.Is64BitOperatingSystem)
                    m_OSVersion = Win_8_1_64;
                else
                    m_OSVersion = Win_8_1_32;
            }
            else if (version.Major == 10 && version.Minor == 0)
            {
                if (Environment.Is64BitOperatingSystem)
                    m_OSVersion = Win_10_64;
                else
                    m_OSVersion = Win_10_32;
            }
            else
                m_OSVersion = Not_Support;

            // The window is hidden, and ErrorDialog lets the shell show its own message if the
            // executable cannot be started.
            m_Process = new Process();
            m_Process.StartInfo.FileName = m_szPEUpdatePath + @"\PEUpdater.exe";
            m_Process.StartInfo.ErrorDialog = true;
            m_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            m_Process.StartInfo.Verb = "open";
            // Exited fires only when EnableRaisingEvents is set, and it fires on a worker thread,
            // which is why FlashBiosSetupFinish reaches the UI through Dispatcher.Invoke.
            m_Process.EnableRaisingEvents = true;
            m_Process.Exited += new EventHandler(FlashBiosSetupFinish);
            m_FlashBIOSStatus = PE_FUNC_NONE;
            bIsUpdateFromFile = false;

            // Register Force Update GD To Debig Server
            const string INSTALLER_KEY = @"SOFTWARE\BRIVERIA\BRIVERIA Manager\Application Update";
            // The key is opened for writing; a ForceDebug value with any content turns debug mode
            // on.
            using (RegistryKey installer = Registry.LocalMachine.OpenSubKey(INSTALLER_KEY, true))
            if (installer != null)
            {
                string[] dirValueNames = installer.GetValueNames();
                foreach (string name in dirValueNames)
                {
                    if (name.Equals("ForceDebug"))
                    {
                        Debug.WriteLine("[BRIVERIA Force Update] Force Debug");
                        DebugModeFlag.Visibility = Visibility.Visible;
                        bIsDebugMode = true;
                    }
                }
            }

            const string DebiugRegisterKey = BASE_SUB_KEY;
            // The Debug subkey is the persisted form of debug mode; command 65541 with payload 3
            // creates it and Windows shutdown deletes it.
            using (RegistryKey Debug_AppPath = Registry.LocalMachine.OpenSubKey(DebiugRegisterKey, true))
            if (Debug_AppPath != null)
            {
                using (RegistryKey Debug_Key = Debug_AppPath.OpenSubKey("Debug"))
                if (Debug_Key != null)
                {
                    DebugModeFlag.Visibility = Visibility.Visible;
                    bIsDebugMode = true;
                }
            }
            //Register Force Update GD To Debig Server

            ConnectAnimation = (Storyboard)FindResource("ConnectAnimatioin");
            // One full turn per second, repeated forever; it is attached while an item updates and
            // detached by passing null.
            RollDoubleAnimation = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1));
            RollDoubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            RegistryKey BaseRegisterKey = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY);
            try
            {
                if (null != BaseRegisterKey)
                {
                    // Convert.ToUInt32 of a missing value (null) gives 0, so DEFAULT stays. A
                    // non-numeric string throws out of the constructor after the finally block has
                    // disposed the key.
                    uint nPCType = Convert.ToUInt32(BaseRegisterKey.GetValue(PC_TYPE_KEY_NAME));
                    if (nPCType == 1)
                        gModuleType = ModuleType.BUSINESS;
                    else if (nPCType == 2)
                        gModuleType = ModuleType.GAMMING;
                }
            }
            finally
            {
                if (BaseRegisterKey != null)
                    BaseRegisterKey.Dispose();
            }
            // Only the gaming type changes colours, on the file progress bar and on the BIOS
            // summary text.
            if (gModuleType == ModuleType.GAMMING)
            {
                BrushConverter bc = new BrushConverter();
                SolidColorBrush scb = bc.ConvertFromString("#8B1818") as SolidColorBrush;
                UpdateBIOSFileProgress.Foreground = scb;
                TxtBiosItem.Foreground = scb;
            }
        }

        /// <summary>
        /// Host entry point. The host passes a command number and optional data, and the return
        /// value reports whether the command was accepted; Close and shutdown return false to
        /// refuse.
        /// </summary>
        public bool Command(uint commandid, object initData = null)
        {
            switch (commandid)
            {
                case 65537: // Init
                    {
                        initIF = true;
                        return true;
                    }
                case 65538: // Open gadget
                    {
                        // Open implies Init, so a host that skips Init still gets a working Update
                        // message command.
                        if (initIF == false)
                            Command(65537, initData);
                        this.Visibility = Visibility.Visible;

                        //////////////////////////////////////

                        if (System.IO.File.Exists(m_DownloadedIdx))
                        {
                            if (!bDataHasParsed)
                            {
                                if (ParsingUpdateItem(m_DownloadedIdx, SMBiosReader.Type1.ProductName))
                                    ShowUpdateItem(APCompareIndexList.Count(), DriverCompareIndexList.Count());
                                else
                                    DispatchUIFunction(DOWNLOAD_IDX_CATCH_EXCEPTION);
                            }

                            // Resume path requested by command 65541 with payload 9. The flag is
                            // cleared first so that a later Open does not resume again.
                            if (bIsProcessUpdate)
                            {
                                Debug.WriteLine("[BRIVERIA Update (BIOS)] : bIsProcessUpdate");
                                BiosTab.SelectedIndex = 0;
                                bIsProcessUpdate = false;
                                bool bHasDriver = false;
                                bool bHasAP = false;
                                string szProcessIniPath = szCurrentPath + @"\Process.ini";
                                if (System.IO.File.Exists(szProcessIniPath))
                                {
                                    StringBuilder szBuffer = new StringBuilder(255);
                                    IniFileName iniProgram = new IniFileName(szProcessIniPath);
                                    // A single empty section name is treated as no pending work,
                                    // and nothing further happens.
                                    string[] szArrayFileName = iniProgram.GetSectionNames();
                                    if (szArrayFileName.Count() > 0
                                        && !szArrayFileName[0].Equals(""))
                                    {
                                        foreach (string ItemSection in szArrayFileName)
                                        {
                                            // szBuffer is reused for each section; a missing Type
                                            // key yields the empty default, which matches none of
                                            // the three types.
                                            GetPrivateProfileString(ItemSection, "Type", "", szBuffer, 255, m_szProcessIniPath);
                                            if (szBuffer.ToString().Equals("BIOS"))
                                            {
                                                // The first BIOS section that matches a listed
                                                // control resumes that control and ends the command;
                                                // the remaining sections wait for its finish
                                                // handler.
                                                foreach (UpdateItem ui in UpdateItemsPanel.Children)
                                                {
                                                    if (ui.m_InstallItem.szIndex.Equals(ItemSection))
                                                    {
                                                        ui.ProcessedUpdate();
                                                        return true;
                                                    }
                                                }
                                                // No control exists for this BIOS section, so the
                                                // section is removed and the scan continues.
                                                WritePrivateProfileString(ItemSection, null, null, m_szProcessIniPath);
                                            }
                                            else if (szBuffer.ToString().Equals("driver"))
                                            {
                                                bHasDriver = true;
                                            }
                                            else if (szBuffer.ToString().Equals("AP"))
                                            {
                                                bHasAP = true;
                                            }
                                        }

                                        // Drivers take priority over applications. When both are
                                        // pending, only the driver message is sent, and the
                                        // application entry stays in Process.ini for later.
                                        if (bHasDriver)
                                        {
                                            // The host window receives 514 in wParam with 9 in
                                            // lParam as a data message, then an open message with
                                            // the same wParam. Nothing is sent when the host
                                            // handle is zero.
                                            IntPtr myWinMessage = (IntPtr)Convert.ToInt32("9");
                                            uint msg = Convert.ToUInt32("514");//$PEUPDATE$
                                            UIntPtr WParam = (UIntPtr)msg;
                                            IntPtr WinGDHandle = Constants.GetMatrixHandle();
                                            if (IntPtr.Zero != WinGDHandle)
                                            {
                                                SendMessage(WinGDHandle, Constants.m_Message_SendMsg, WParam, myWinMessage);
                                                SendMessage(WinGDHandle, Constants.m_Message_OpenGadget, WParam, IntPtr.Zero);
                                            }
                                        }
                                        else if (bHasAP)
                                        {
                                            // The same pair of messages as above, but with 515 in
                                            // wParam, for pending application items.
                                            IntPtr myWinMessage = (IntPtr)Convert.ToInt32("9");
                                            uint msg = Convert.ToUInt32("515");//$BIOSPEUPDATE$
                                            UIntPtr WParam = (UIntPtr)msg;
                                            IntPtr WinGDHandle = Constants.GetMatrixHandle();
                                            if (IntPtr.Zero != WinGDHandle)
                                            {
                                                SendMessage(WinGDHandle, Constants.m_Message_SendMsg, WParam, myWinMessage);
                                                SendMessage(WinGDHandle, Constants.m_Message_OpenGadget, WParam, IntPtr.Zero);
                                            }
                                        }
                                        else
                                        {
                                            // Nothing else is pending, so Process.ini is removed
                                            // before the reboot question; a refusal therefore
                                            // leaves no resume state behind.
                                            System.IO.File.Delete(m_szProcessIniPath);
                                            if (MessageBoxShow(m_szRebootConfirm, 1))
                                            {
                                                // The temp folder is deleted before shutdown.exe
                                                // runs. -r -t 0 restarts at once, while -s -t 0
                                                // powers off after a secure update.
                                                if (System.IO.Directory.Exists(szCurrentPath + szUpdateTempPath))
                                                    System.IO.Directory.Delete(szCurrentPath + szUpdateTempPath, true);
                                                if (!bIsSecureBIOSUpdate)
                                                    Process.Start("shutdown.exe", "-r -t 0");
                                                else
                                                    Process.Start("shutdown.exe", "-s -t 0");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        return true;
                    }
                case 65539: // Close gadget
                    {
                        // While an update runs, the host is told to keep the panel open, and the
                        // user sees a notice placed relative to the host window.
                        if (bIsUpdating == true)
                        {
                            string szConfirm = Multi_Language.Translate("Please wait for update to finish…");
                            WPF_MessageBox MsgApply = new WPF_MessageBox(0, szConfirm);
                            Constants.RECT rect = new Constants.RECT();
                            IntPtr WinGDHandle = Constants.GetMatrixHandle();
                            GetWindowRect(WinGDHandle, out rect);
                            MsgApply.Top = rect.Top + 300;
                            MsgApply.Left = rect.Left + 565;
                            MsgApply.ShowWPFMessageBox();

                            return false;
                        }


                        // Closing resets only the From File selection: the path, version, date and
                        // progress. Server-side items and parsed data stay for the next Open.
                        this.Visibility = Visibility.Collapsed;
                        TxtSelectFilePath.Text = null;
                        TxtSelectFilePath.ToolTip = null;
                        BtnBiosFileUpdate.IsEnabled = false;
                        m_szNowSelectBIOSFilePath = "";
                        TxtFileBIOSVer.Text = "";
                        TxtFileBIOSDate.Text = "";
                        UpdateBIOSFileProgress.Value = 0;
                        return true;
                    }
                case 65540: // Windows shutdown
                    {
                        // Starts as true, and any exception during cleanup also allows shutdown,
                        // so a failure here does not block Windows.
                        bool bCanShutDown = true;
                        try
                        {
                            if (bIsUpdating == true)
                            {
                                string szConfirm = Multi_Language.Translate("The current operation will be terminated. Do you want to continue?");
                                // A refusal keeps the update running by returning false.
                                // Acceptance clears the temp folder and the persisted Debug
                                // subkey, as the idle branch does.
                                if (MessageBoxShow(szConfirm, 1))
                                {
                                    if (System.IO.Directory.Exists(szCurrentPath + szUpdateTempPath))
                                        System.IO.Directory.Delete(szCurrentPath + szUpdateTempPath, true);
                                    using (RegistryKey Debug_AppPath = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY, true))
                                    if (Debug_AppPath != null)
                                    {
                                        using (RegistryKey Debug_Key = Debug_AppPath.OpenSubKey("Debug"))
                                        if (Debug_Key != null)
                                            Debug_AppPath.DeleteSubKey("Debug");
                                    }
                                    bCanShutDown = true;
                                }
                                else
                                    bCanShutDown = false;
                            }
                            else
                            {
                                // When idle, shutdown cleans up unconditionally: the temp folder
                                // is deleted, and so is the Debug subkey, so debug mode set by
                                // command is not carried into the next start.
                                if (System.IO.Directory.Exists(szCurrentPath + szUpdateTempPath))
                                    System.IO.Directory.Delete(szCurrentPath + szUpdateTempPath, true);
                                using (RegistryKey Debug_AppPath = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY, true))
                                if (Debug_AppPath != null)
                                {
                                    using (RegistryKey Debug_Key = Debug_AppPath.OpenSubKey("Debug"))
                                    if (Debug_Key != null)
                                        Debug_AppPath.DeleteSubKey("Debug");
                                }
                                bCanShutDown = true;
                            }
                        }
                        catch (Exception)
                        {
                            bCanShutDown = true;
                        }
                        return bCanShutDown;
                    }

                case 65541: // Update message
                    {
                        // Payloads are ignored before Init. initData must be a boxed int; the cast
                        // throws for null or any other type, and nothing here catches it.
                        if (initIF == true)
                        {
                            switch ((int)initData)
                            {
                                case 1: // Repaint
                                    {
                                        // Each repaint adds one step: in file mode to the bar
                                        // whose Maximum is the block count, otherwise to the
                                        // active UpdateItem's bar. With Blocks=200, for example,
                                        // 200 repaints fill the file bar.
                                        if (bIsUpdateFromFile)
                                            UpdateBIOSFileProgress.Value += 1;
                                        else
                                        {
                                            if (m_NowUpdateItem != null)
                                            {
                                                m_NowUpdateItem.UpdateProgress.Value += 1;
                                            }
                                        }
                                    }
                                    break;
                                case 3: // Debug mode
                                    {
                                        // Writes the Debug subkey so the constructor sees debug
                                        // mode next time, and sets the flag now; if the base key
                                        // is absent, nothing changes.
                                        using (RegistryKey Debug_AppPath = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY, true))
                                        if (Debug_AppPath != null)
                                        {
                                            Debug_AppPath.CreateSubKey("Debug").Close();
                                            DebugModeFlag.Visibility = Visibility.Visible;
                                            bIsDebugMode = true;
                                        }
                                    }
                                    break;
                                case 9: // Process update
                                    {
                                        // Only sets the resume flag; the work itself happens on
                                        // the next Open command.
                                        bIsProcessUpdate = true;
                                    }
                                    break;
                            }
                        }
                        return true;
                    }
                    
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Builds model-specific download addresses and starts the chained downloads; with no
        /// connection it only shows a notice.
        /// </summary>
        private void BtnConnectServer_Click(object sender, RoutedEventArgs e)
        {
            InternetConnectionState_e connectionState = (InternetConnectionState_e)0;
            bool IsNetworkConnected = InternetGetConnectedState(ref connectionState, 0);
            if (IsNetworkConnected == true)
            {
                // Re-enabled only by the exception outcome of DispatchUIFunction, so repeated
                // clicks do not start parallel downloads.
                BtnConnectServer.IsEnabled = false;
                TxtConnectDescription.Text = Multi_Language.Translate("Parsing update information...");

                string ModuleFamily;
                // Maps the SMBIOS family to a server folder name. Eee family products containing
                // ET go to All-in-one PCs and those containing EB go to Eee Box; ET is tested
                // first. Unknown families fall back to Digital Home.
                if(SMBiosReader.Type1.Family.Equals("Desktop"))
                    ModuleFamily = "Desktop PC";
                else if (SMBiosReader.Type1.Family.Equals("All-In-One"))
                    ModuleFamily = "All-in-one PCs";
                else if (SMBiosReader.Type1.Family.Equals("Eee Family") || SMBiosReader.Type1.Family.Equals("EEE Family"))
                { 
                    if (SMBiosReader.Type1.ProductName.Contains("ET"))
                        ModuleFamily = "All-in-one PCs";
                    else if (SMBiosReader.Type1.ProductName.Contains("EB"))
                        ModuleFamily = "Eee Box";
                    else
                        ModuleFamily = "Eee Family";
                }
                else if (SMBiosReader.Type1.Family.Equals("Vivo PC"))
                    ModuleFamily = "Vivo PC";
                else if (SMBiosReader.Type1.Family.Equals("Nano PC"))
                    ModuleFamily = "Nano PC";
                else
                    ModuleFamily = "Digital Home";

                // For family Desktop and product X1 in release mode, the files are Desktop
                // PC/X1.7z and Desktop PC/X1.zip under the release folder.
                if (bIsDebugMode)
                {
                    szDownloadURL = URL_BRIVERIA_HTTP_DEBUG + ModuleFamily + @"/" + SMBiosReader.Type1.ProductName + ".7z";
                    szDownloadURLZIP = URL_BRIVERIA_HTTP_DEBUG + ModuleFamily + @"/" + SMBiosReader.Type1.ProductName + ".zip";
                }
                else
                {
                    szDownloadURL = URL_BRIVERIA_HTTP_RELEASE + ModuleFamily + @"/" + SMBiosReader.Type1.ProductName + ".7z";
                    szDownloadURLZIP = URL_BRIVERIA_HTTP_RELEASE + ModuleFamily + @"/" + SMBiosReader.Type1.ProductName + ".zip";
                }

                ConnectAnimation.Begin();
                // The download runs from a pool task after a 1.5 s pause. DownloadFileAsync
                // returns at once, and its completed event starts the next stage.
                Task DownloadTask = Task.Factory.StartNew(() =>
                                                    {

                                                        WebClient webCont = new WebClient();
                                                        // A null proxy sends the request directly, bypassing
                                                        // the system proxy settings.
                                                        webCont.Proxy = null;
                                                        System.Threading.Thread.Sleep(1500);
                                                        webCont.DownloadFileCompleted += new AsyncCompletedEventHandler(Download7zCompleted);
                                                        webCont.DownloadFileAsync(new Uri(szDownloadURL), m_DownloadedIde7Z);
                                                    });
            }
            else
            {
                // The notice is placed 300 down and 565 right of the host window's top-left
                // corner, the same offsets MessageBoxShow uses.
                string szConfirm = Multi_Language.Translate("Please connect to the internet.");
                WPF_MessageBox MsgApply = new WPF_MessageBox(0, szConfirm);
                Constants.RECT rect = new Constants.RECT();
                IntPtr WinGDHandle = Constants.GetMatrixHandle();
                GetWindowRect(WinGDHandle, out rect);
                MsgApply.Top = rect.Top + 300;
                MsgApply.Left = rect.Left + 565;
                MsgApply.ShowWPFMessageBox();
            }
        }

        /// <summary>
        /// Second stage: once the .7z has arrived, the .zip is downloaded the same way. A .7z error
        /// skips the .zip and reports DOWNLOAD_IDX_ERROR.
        /// </summary>
        protected void Download7zCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    // The controls belong to the UI thread, so results go through
                    // Dispatcher.Invoke, which waits until the UI thread has handled them.
                    this.Dispatcher.Invoke(new Action<uint>(DispatchUIFunction), DOWNLOAD_IDX_ERROR);
                }
                else
                {
                    Task DownloadTask = Task.Factory.StartNew(() =>
                                                        {
                                                            WebClient webCont = new WebClient();
                                                            webCont.Proxy = null;
                                                            System.Threading.Thread.Sleep(1500);
                                                            webCont.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadIdxCompleted);
                                                            webCont.DownloadFileAsync(new Uri(szDownloadURLZIP), m_DownloadedIdeZIP);
                                                        });
                }
            }
            catch (Exception)
            {
                this.Dispatcher.Invoke(new Action<uint>(DispatchUIFunction), DOWNLOAD_IDX_CATCH_EXCEPTION);
            }
        }

        /// <summary>
        /// Last stage: a .zip error reports DOWNLOAD_IDX_ERROR, otherwise DOWNLOAD_IDX_SUCCESS;
        /// neither file is checked here.
        /// </summary>
        private void DownloadIdxCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    this.Dispatcher.Invoke(new Action<uint>(DispatchUIFunction), DOWNLOAD_IDX_ERROR);
                }
                else
                {
                    this.Dispatcher.Invoke(new Action<uint>(DispatchUIFunction), DOWNLOAD_IDX_SUCCESS);
                }
            }
            catch(Exception)
            {
                this.Dispatcher.Invoke(new Action<uint>(DispatchUIFunction), DOWNLOAD_IDX_CATCH_EXCEPTION);
            }
        }

        /// <summary>
        /// Runs on the UI thread with a download outcome; each of the three outcomes stops the
        /// connect animation first.
        /// </summary>
        private void DispatchUIFunction(uint UiStatus)
        {
            switch (UiStatus)
            {
                case DOWNLOAD_IDX_CATCH_EXCEPTION:
                    {
                        ConnectAnimation.Stop();
                        BtnConnectServer.IsEnabled = true;
                        TxtConnectDescription.Text = Multi_Language.Translate("Fail to connect to BRIVERIA web server!") + "(0)";
                    }
                    break;
                case DOWNLOAD_IDX_ERROR:
                    {
                        ConnectAnimation.Stop();
                        // Server errors still show a result page; with no parsed BIOS items, this
                        // lands on the complete page reporting that nothing is available.
                        ShowUpdateItem(0, 0);
                    }
                    break;
                case DOWNLOAD_IDX_SUCCESS:
                    {
                        ConnectAnimation.Stop();
                        // A chain of gates: the native MD5 check on the .7z and .zip, decryption
                        // of the .7z into the .idx, then parsing. A failure at any gate falls back
                        // to the exception outcome, which re-enables the connect button.
                        if (BRIVERIA_Check_Index_MD5(m_DownloadedIde7Z, m_DownloadedIdeZIP))
                        {
                            if (BRIVERIA_DecryptFile_NEW(m_DownloadedIde7Z, m_DownloadedIdx))
                            {
                                if (!ParsingUpdateItem(m_DownloadedIdx, SMBiosReader.Type1.ProductName))
                                {
                                    DispatchUIFunction(DOWNLOAD_IDX_CATCH_EXCEPTION);
                                    return;
                                }
                                ShowUpdateItem(APCompareIndexList.Count(), DriverCompareIndexList.Count());

                                // Check Unfinished Update
                                if (System.IO.File.Exists(m_szProcessIniPath))
                                {
                                    bool bHasDriver = false;
                                    bool bHasAP = false;
                                    string szConfirmMsg = Multi_Language.Translate("To continue the unfinished installation?");
                                    StringBuilder szBuffer = new StringBuilder(255);
                                    IniFileName iniProgram = new IniFileName(m_szProcessIniPath);
                                    string[] szArrayFileName = iniProgram.GetSectionNames();
                                    if (szArrayFileName.Count() > 0
                                        && !szArrayFileName[0].Equals(""))
                                    {
                                        foreach (string ItemSection in szArrayFileName)
                                        {
                                            GetPrivateProfileString(ItemSection, "Type", "", szBuffer, 255, m_szProcessIniPath);
                                            if (szBuffer.ToString().Equals("BIOS"))
                                            {
                                                foreach (UpdateItem ui in UpdateItemsPanel.Children)
                                                {
                                                    if (ui.m_InstallItem.szIndex.Equals(ItemSection))
                                                    {
                                                        // Yes resumes that control and stops here. No
                                                        // deletes Process.ini, but the loop continues over
                                                        // the section names it has already read.
                                                        if (MessageBoxShow(szConfirmMsg, 1))
                                                        {
                                                            ui.ProcessedUpdate();
                                                            return;
                                                        }
                                                        else
                                                        {
                                                            System.IO.File.Delete(m_szProcessIniPath);
                                                        }
                                                    }
                                                }
                                                WritePrivateProfileString(ItemSection, null, null, m_szProcessIniPath);
                                            }
                                            else if (szBuffer.ToString().Equals("driver"))
                                            {
                                                bHasDriver = true;
                                            }
                                            else if (szBuffer.ToString().Equals("AP"))
                                            {
                                                bHasAP = true;
                                            }
                                        }

                                        if (bHasDriver)
                                        {
                                            if (MessageBoxShow(szConfirmMsg, 1))
                                            {
                                                IntPtr myWinMessage = (IntPtr)Convert.ToInt32("9");
                                                uint msg = Convert.ToUInt32("514");//$PEUPDATE$
                                                UIntPtr WParam = (UIntPtr)msg;
                                                IntPtr WinGDHandle = Constants.GetMatrixHandle();
                                                if (IntPtr.Zero != WinGDHandle)
                                                {
                                                    // Here the open message comes before the data
                                                    // message, the reverse of the order used in Command
                                                    // and UpdateItemFinish.
                                                    SendMessage(WinGDHandle, Constants.m_Message_OpenGadget, WParam, IntPtr.Zero);
                                                    SendMessage(WinGDHandle, Constants.m_Message_SendMsg, WParam, myWinMessage);

                                                }
                                            }
                                            else
                                            {
                                                System.IO.File.Delete(m_szProcessIniPath);
                                            }
                                        }
                                        else if (bHasAP)
                                        {
                                            if (MessageBoxShow(szConfirmMsg, 1))
                                            {
                                                IntPtr myWinMessage = (IntPtr)Convert.ToInt32("9");
                                                uint msg = Convert.ToUInt32("515");//$BIOSPEUPDATE$
                                                UIntPtr WParam = (UIntPtr)msg;
                                                IntPtr WinGDHandle = Constants.GetMatrixHandle();
                                                if (IntPtr.Zero != WinGDHandle)
                                                {
                                                    SendMessage(WinGDHandle, Constants.m_Message_OpenGadget, WParam, IntPtr.Zero);
                                                    SendMessage(WinGDHandle, Constants.m_Message_SendMsg, WParam, myWinMessage);
                                                }
                                            }
                                            else
                                            {
                                                System.IO.File.Delete(m_szProcessIniPath);
                                            }
                                        }
                                        else
                                        {
                                            // Only stale BIOS sections were present, so the file
                                            // is deleted without a reboot prompt.
                                            System.IO.File.Delete(m_szProcessIniPath);
                                        }

                                    }
                                    else
                                    {
                                        System.IO.File.Delete(m_szProcessIniPath);
                                    }

                                }
                                // Check Unfinished Update
                            }
                            else
                                DispatchUIFunction(DOWNLOAD_IDX_CATCH_EXCEPTION);
                        }
                        else
                            DispatchUIFunction(DOWNLOAD_IDX_CATCH_EXCEPTION);

                        
                    }
                    break;
                default:
                    {
                    }
                    break;
            }
        }

        // Parsing: Idx File
        private bool ParsingUpdateItem(string szIdxFilePath, string szModuleName)
        {
            // Reads every item element anywhere in the XML and builds InstallItems, then filters
            // them in a fixed order: RemoveDuplicateItem, CompareDriverItem, CompareUtilityItem,
            // BIOS selection and dependency linking. Any exception, such as a missing name
            // attribute or a non-numeric size, makes the whole parse return false and leaves
            // bDataHasParsed unset.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(szIdxFilePath);

                XmlNodeList root_nodes = xmlDoc.SelectNodes("//item");

                foreach (XmlNode node in root_nodes)
                {
                    InstallItem insItem = new InstallItem();
                    insItem.bIsDebugMode = bIsDebugMode;
                    // The name attribute is the fallback title; a description in the current
                    // language replaces it.
                    insItem.szTitle = node.Attributes["name"].Value.ToString();

                    foreach (XmlElement element in node)
                    {
                        switch (element.Name.ToString())
                        {
                            case "description":
                                {
                                    string l_id = "";
                                    // The description whose l_id equals the current LCID supplies
                                    // the title and the description text. The titles of all
                                    // descriptions are kept for matching installed programs in any
                                    // language.
                                    if (element.Attributes["l_id"] != null)
                                        l_id = element.Attributes["l_id"].Value.ToString().Trim();

                                    if (l_id.Equals(Multi_Language.g_iLCID.ToString()))
                                    {
                                        insItem.szTitle = element.Attributes["title"].Value.ToString().Trim();
                                        insItem.szDescription = element.InnerText.ToString().Trim();
                                    }
                                    if (element.Attributes["title"] != null)
                                        insItem.szMultiLanguageTitle.Add(element.Attributes["title"].Value.ToString().Trim());
                                }
                                break;

                            case "type":
                                insItem.szType = element.InnerText.ToString().Trim();
                                break;

                            case "hwid":
                                // An item may list several hwid elements, each adding an ID, while
                                // the date and version attributes overwrite one another, so the
                                // last ones present win.
                                insItem.szHWID.Add(element.InnerText.ToString().Trim());

                                if (element.Attributes["date"] != null)
                                    insItem.szDriverDate = element.Attributes["date"].Value.ToString().Trim();
                                if (element.Attributes["version"] != null)
                                    insItem.szDriverVersion = element.Attributes["version"].Value.ToString().Trim();
                                break;
                            case "os":
                                insItem.szOS = element.InnerText.ToString().Trim();
                                break;
                            case "version":
                                insItem.szVersion = element.InnerText.ToString().Trim();
                                break;
                            case "size":
                                int iSize;
                                // Converts bytes to whole kilobytes by integer division: 2,097,152
                                // gives 2048, and 1,500 gives 1.
                                iSize = Convert.ToInt32(element.InnerText.ToString().Trim());
                                iSize = iSize / 1024;
                                insItem.szSize = iSize.ToString();
                                break;
                            case "release-date":
                                {
                                    insItem.szReleaseData = element.InnerText.ToString().Trim();
                                    int iData;
                                    // The release date must parse as an integer; values at or
                                    // above 1467331200 mark the item for the MD5-checked download.
                                    iData = Convert.ToInt32(insItem.szReleaseData);
                                    if (!(iData < 1467331200))
                                        insItem.bSecurityMD5Update = true;
                                }
                                break;
                            case "zip-path":
                                insItem.szFbkPath = element.InnerText.ToString().Trim();
                                // The path is kept relative as szFbkPath and made absolute with
                                // the server base. The MD5 variant inserts -1467331200 before the
                                // last four characters, so pub/a/b.zip becomes
                                // pub/a/b-1467331200.zip.
                                insItem.szZipPath = URL_BRIVERIA + element.InnerText.ToString().Trim();

                                int iCurLen = insItem.szZipPath.Length;
                                insItem.szZipMD5Path = insItem.szZipPath.Insert(iCurLen - 4, "-1467331200");

                                break;

                            case "execute":
                                {
                                    // The executable and the command line are separated by %%:
                                    // setup.exe%%-s gives setup.exe and -s. Without %%, the
                                    // command line is left unset.
                                    string[] msg = element.InnerText.ToString().Trim().Split(new string[] { "%%" }, StringSplitOptions.None);
                                    insItem.szExe = msg[0];

                                    if (msg.Length > 1)
                                        insItem.szCommandLine = msg[1];
                                }
                                break;
                            case "index":
                                insItem.szIndex = element.InnerText.ToString().Trim();
                                break;
                            case "reboot":
                                // Only the exact text 1 requests a reboot; any other text, or
                                // none, gives false.
                                insItem.bNeedReboot = element.InnerText.ToString().Trim().Equals("1") ? true : false;
                                break;
                            case "downgradable":
                                break;
                            case "swid":
                                insItem.szSWID = element.InnerText.ToString().Trim();
                                break;
                            case "dependence":
                                insItem.bHasDependence = true;
                                // Comma-separated indexes are kept as written, with no trimming of
                                // each part, so a space after a comma stays part of the next
                                // index.
                                string[] szDependencteList = element.InnerText.ToString().Trim().Split(',');

                                for (int i = 0; i < szDependencteList.Count(); i++)
                                    insItem.DependenceIndex.Add(szDependencteList[i]);

                                break;
                            case "assistant":
                                {
                                    // The part before %% selects the mode. A P in either case
                                    // means promotion, with an optional URL after %%; otherwise a
                                    // U means update only. P is tested first, so PU counts as a
                                    // promotion.
                                    string[] szAssistantList = element.InnerText.ToString().Trim().Split(new string[] { "%%" }, StringSplitOptions.None);
                                    if (szAssistantList[0].Contains("P") || szAssistantList[0].Contains("p"))
                                    {
                                        insItem.bPromotion = true;
                                        if (szAssistantList.Length > 1)
                                            insItem.szPromoteURL = szAssistantList[1];
                                    }
                                    else if (szAssistantList[0].Contains("U") || szAssistantList[0].Contains("u"))
                                    {
                                        insItem.bUpdtaeOnly = true;
                                    }
                                }
                                break;
                        }
                    }

                    m_IdxFileItemArray.Add(insItem.szIndex, insItem);
                }

                // The order matters: duplicates and items for other OSes are dropped before
                // comparing, and CompareDriverItem fills the installed device list that
                // CompareUtilityItem's hardware ID test needs.
                RemoveDuplicateItem(m_IdxFileItemArray);
                CompareDriverItem();
                CompareUtilityItem();
                string[] Keys = m_IdxFileItemArray.Keys.ToArray<string>();
                foreach (string szKeys in Keys)
                {
                    InstallItem tempInsItem = m_IdxFileItemArray[szKeys];

                    // Keeps BIOS items for this OS whose version is newer than the running BIOS;
                    // an index version of 1.05 against a current 1.04 is added, while 1.04 against
                    // 1.04 is not.
                    string[] msg_Mismatched_os = tempInsItem.szOS.Split(',');
                    if (msg_Mismatched_os.Contains(m_OSVersion))
                    {
                        if (tempInsItem.szType.Equals("BIOS"))
                        {
                            if (BIOSVersionCompare(tempInsItem.szVersion, SMBiosReader.Type0.BIOSVersion))
                            {
                                m_UpdateBiosArray.Add(tempInsItem);
                            }
                        }
                    }
                }

                foreach (InstallItem msg in m_UpdateBiosArray)
                {
                    // Keeps only dependencies that exist in the index and still need installing
                    // according to the driver or application lists. If none remain, the item
                    // counts as having no dependencies.
                    if (msg.bHasDependence)
                    {
                        foreach (string szIndex in msg.DependenceIndex)
                        {
                            if (m_IdxFileItemArray.Keys.Contains(szIndex)
                                && (DriverCompareIndexList.Contains(szIndex) || APCompareIndexList.Contains(szIndex)))
                            {
                                InstallItem insItem = m_IdxFileItemArray[szIndex];
                                msg.DependenceItem.Add(insItem);
                            }
                        }
                        if (msg.DependenceItem.Count() == 0)
                            msg.bHasDependence = false;
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }
            // Set only after every step has succeeded, so a failed parse is retried on the next
            // Open.
            bDataHasParsed = true;
            return true;
        }

        /// <summary>
        /// Works in two passes, collecting keys first and removing them afterwards, because a
        /// dictionary cannot change while its keys are being enumerated. Items not for this OS are
        /// dropped. An item for this OS is dropped as soon as another item of the same type has a
        /// strictly newer version: AP and driver items are matched by title, BIOS items against all
        /// BIOS items.
        /// </summary>
        private void RemoveDuplicateItem(Dictionary<string, InstallItem> Array)
        {
            List<string> keyArrays = new List<string>();
            string[] KeyList = Array.Keys.ToArray<string>();
            foreach (string key in KeyList)
            {
                InstallItem falterInstallItem = Array[key];
                string[] FalterOs = falterInstallItem.szOS.Split(',');
                if (FalterOs.Contains(m_OSVersion))
                {
                    string[] compareArray = Array.Keys.ToArray<string>();
                    foreach (string ComKey in compareArray)
                    {
                        InstallItem comInsItem = Array[ComKey];
                        string[] CompareOs = comInsItem.szOS.Split(',');
                        if (CompareOs.Contains(m_OSVersion))
                        {
                            if (falterInstallItem.szType.Equals(comInsItem.szType))
                            {
                                if (falterInstallItem.szType.Equals("AP") || falterInstallItem.szType.Equals("driver"))
                                {
                                    if (falterInstallItem.szTitle.Equals(comInsItem.szTitle))
                                    {
                                        // VersionCompare false with unequal text means the other
                                        // version is newer, so 1.2 against 1.3 drops this item.
                                        // Equal versions, including an item compared with itself,
                                        // keep both. If parsing fails before a difference is
                                        // found, VersionCompare is false and the examined item is
                                        // dropped.
                                        if (!VersionCompare(falterInstallItem.szVersion, comInsItem.szVersion)
                                            && !falterInstallItem.szVersion.Equals(comInsItem.szVersion))
                                        {
                                            keyArrays.Add(key);
                                            break;
                                        }
                                    }
                                }
                                else if (falterInstallItem.szType.Equals("BIOS"))
                                {
                                    // BIOS items ignore titles, so only the newest BIOS versions
                                    // for this OS survive; 0201 and 0203 compare as 201 and 203,
                                    // and 0201 is dropped.
                                    if (!VersionCompare(falterInstallItem.szVersion, comInsItem.szVersion)
                                        && !falterInstallItem.szVersion.Equals(comInsItem.szVersion))
                                    {
                                        keyArrays.Add(key);
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    // Items whose os list lacks m_OSVersion are dropped without any comparison.
                    keyArrays.Add(key);
                }
            }
            foreach (string RemoveKey in keyArrays)
            {
                Array.Remove(RemoveKey);
            }
        }

        /// <summary>
        /// True when any installed device's hardware ID string contains szHWID as a case-sensitive
        /// substring; an empty installed list gives false. It reads m_InstalledDriverArray, so
        /// CompareDriverItem must run first.
        /// </summary>
        private bool CompareWithHWID(string szHWID)
        {
            bool bNeedUpdate = false;
            foreach (InstalledDriver Driver in m_InstalledDriverArray)
            {
                bNeedUpdate = (Driver.szHWID.IndexOf(szHWID) != -1);
                if (bNeedUpdate)
                {
                    break;
                }
            }

            return bNeedUpdate;
        }

        /// <summary>
        /// True only if A is numerically newer than B. One leading V or v is dropped, then the
        /// comma- or dot-separated parts are compared left to right. V1.05 against 1.04 splits into
        /// 1,05 and 1,04 and returns true; 1.5 and 1.05 are equal because each part is parsed as a
        /// number. Missing parts of B count as 0, so 1.0.1 beats 1.0, and extra parts of B are
        /// ignored.
        /// </summary>
        private bool BIOSVersionCompare(string szVersionA, string szVersionB)
        {
            // Indexing [0] throws on an empty version, and no catch surrounds it here, so the
            // exception reaches ParsingUpdateItem and fails the parse.
            if (szVersionA[0] == 'V' || szVersionA[0] == 'v')
                szVersionA = szVersionA.Substring(1, (szVersionA.Length - 1));
            if (szVersionB[0] == 'V' || szVersionB[0] == 'v')
                szVersionB = szVersionB.Substring(1, (szVersionB.Length - 1));

            bool bNeedUpdate = false;
            String[] szAarray = szVersionA.Split(',', '.');
            String[] szBarray = szVersionB.Split(',', '.');
            for (int i = 0; i < szAarray.Count(); i++)
            {
                try
                {
                    double cmpA = Convert.ToDouble(szAarray[i]);
                    double cmpB = i < szBarray.Count() ? Convert.ToDouble(szBarray[i]) : 0;

                    if (cmpA > cmpB)
                    {
                        bNeedUpdate = true;
                        break;
                    }
                    else if (cmpA < cmpB)
                        break;

                }
                catch (Exception)
                {
                    // A part that does not parse ends the comparison with false, since all earlier
                    // parts were equal.
                    break;
                }
            }
            return bNeedUpdate;
        }

        /// <summary>
        /// Same rule as BIOSVersionCompare, but every failure, including null or empty input,
        /// returns false from inside the try.
        /// </summary>
        private bool VersionCompare(string szVersionA, string szVersionB)
        {
            try
            {
                if (szVersionA[0] == 'V' || szVersionA[0] == 'v')
                    szVersionA = szVersionA.Substring(1, (szVersionA.Length - 1));
                if (szVersionB[0] == 'V' || szVersionB[0] == 'v')
                    szVersionB = szVersionB.Substring(1, (szVersionB.Length - 1));

                String[] szAarray = szVersionA.Split(',', '.');
                String[] szBarray = szVersionB.Split(',', '.');
                for (int i = 0; i < szAarray.Count(); i++)
                {
                    double cmpA = Convert.ToDouble(szAarray[i]);
                    double cmpB = i < szBarray.Count() ? Convert.ToDouble(szBarray[i]) : 0;

                    if (cmpA > cmpB)
                        return true;
                    else if (cmpA < cmpB)
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// True only when A parses to a later date than B; equal dates and null or unparsable text
        /// give false. DateTime.Parse follows the current culture.
        /// </summary>
        private bool DateCompare(string szDateA, string szDateB)
        {
            bool bNeedUpdate = false;
            try
            {
                DateTime dateA = DateTime.Parse(szDateA);
                DateTime dateB = DateTime.Parse(szDateB);
                if (DateTime.Compare(dateA, dateB) > 0)
                    bNeedUpdate = true;
            }
            catch (Exception)
            {
                return false;
            }
            return bNeedUpdate;
        }

        /// <summary>
        /// Picks the page. With any BIOS items, the update page lists them and summarises the
        /// application and driver counts; with none, the complete page shows the same summaries
        /// plus a BIOS line. Exceptions, such as a missing image resource, are swallowed and leave
        /// the later steps undone.
        /// </summary>
        private void ShowUpdateItem(int iAppNumber, int iDriverNumber)
        {
            try
            {
                if (m_UpdateBiosArray.Count() > 0)
                {
                    TxtUpdateDesrciption.Text = Multi_Language.Translate("Select a BIOS to be upgraded");
                    foreach (InstallItem insItm in m_UpdateBiosArray)
                    {
                        // Each control reports start, install, retry and finish through these
                        // events to the handlers below, which keep the panel's shared state.
                        UpdateItem NewItem = new UpdateItem(insItm, szCurrentPath);
                        NewItem.UpdateStartEvnet += new System.EventHandler(UpdateItemStart);
                        NewItem.UpdateInstallEvnet += new System.EventHandler(UpdateItemInstall);
                        NewItem.UpdateSetRetryEvnet += new System.EventHandler(UpdateItemRetry);
                        NewItem.UpdateFinishEvent += new System.EventHandler(UpdateItemFinish);
                        UpdateItemsPanel.Children.Add(NewItem);
                    }

                    // Above five rows, the extended view is shown and the panel is sized at 44 per
                    // row; seven rows, for example, give a height of 308.
                    if (UpdateItemsPanel.Children.Count > 5)
                    {
                        ExtendGridView.Visibility = Visibility.Visible;
                        UpdateItemsPanel.Height = UpdateItemsPanel.Children.Count * 44;
                    }

                    if (iAppNumber == 0)
                    {
                        ApUpdateIcon.Background = (ImageBrush)this.FindResource("App0");
                        UpdatePageTxtApItem.Text = Multi_Language.Translate("Applications") + " : " + Multi_Language.Translate("No critical updates available");
                    }
                    else
                    {
                        ApUpdateIcon.Background = (ImageBrush)this.FindResource("App1");
                        UpdatePageTxtApItem.Text = Multi_Language.Translate("Applications") + " : " + iAppNumber + " " + Multi_Language.Translate("critical update(s) are available");
                    }
                    if (iDriverNumber == 0)
                    {
                        DriverUpdateIcon.Background = (ImageBrush)this.FindResource("Driver0");
                        UpdatePageTxtDriverItem.Text = Multi_Language.Translate("Drivers") + " : " + Multi_Language.Translate("No critical updates available");
                    }
                    else
                    {
                        DriverUpdateIcon.Background = (ImageBrush)this.FindResource("Driver1");
                        UpdatePageTxtDriverItem.Text = Multi_Language.Translate("Drivers") + " : " + iDriverNumber + " " + Multi_Language.Translate("critical update(s) are available");
                    }

                    ConnectPage.Visibility = Visibility.Hidden;
                    CompletePage.Visibility = Visibility.Hidden;
                    UpdatePage.Visibility = Visibility.Visible;
                }
                else
                {
                    TxtBiosItem.Text = Multi_Language.Translate("BIOS") + " : " + Multi_Language.Translate("No critical updates available");
                    CBiosUpdateIcon.Background = (ImageBrush)this.FindResource("Bios0");
                    if (iAppNumber == 0)
                    {
                        CApUpdateIcon.Background = (ImageBrush)this.FindResource("App0");
                        TxtApItem.Text = Multi_Language.Translate("Applications") + " : " + Multi_Language.Translate("No critical updates available");
                    }
                    else
                    {
                        CApUpdateIcon.Background = (ImageBrush)this.FindResource("App1");
                        TxtApItem.Text = Multi_Language.Translate("Applications") + " : " + iAppNumber + " " + Multi_Language.Translate("critical update(s) are available");
                    }
                    if (iDriverNumber == 0)
                    {
                        CDriverUpdateIcon.Background = (ImageBrush)this.FindResource("Driver0");
                        TxtDriverItem.Text = Multi_Language.Translate("Drivers") + " : " + Multi_Language.Translate("No critical updates available");
                    }
                    else
                    {
                        CDriverUpdateIcon.Background = (ImageBrush)this.FindResource("Driver1");
                        TxtDriverItem.Text = Multi_Language.Translate("Drivers") + " : " + iDriverNumber + " " + Multi_Language.Translate("critical update(s) are available");
                    }

                    ConnectPage.Visibility = Visibility.Hidden;
                    CompletePage.Visibility = Visibility.Visible;
                    UpdatePage.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lists present devices of all classes with their hardware ID and the driver version and
        /// date from the registry. It then marks index driver items for this OS whose hardware ID
        /// appears in a device and whose version, or failing that date, is newer. Errors are
        /// swallowed, leaving the lists as far as they got.
        /// </summary>
        private void CompareDriverItem()
        {
            try
            {
                bool res = true;
                int err;
                Guid g = Guid.Empty;
                UInt32 reqType;
                StringBuilder szBduild = new StringBuilder();
                StringBuilder szDriverProperty = new StringBuilder(512);
                Int32 nSize = szDriverProperty.Capacity;
                Int32 nBufferSize = 0;

                // An empty GUID with ALLCLASSES and PRESENT (flags 6) asks for every attached
                // device regardless of class.
                IntPtr hdiSet = SetupDiGetClassDevs(ref g, 0, IntPtr.Zero, DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_ALLCLASSES);

                if (hdiSet != INVALID_HANDLE_VALUE)
                {
                    uint iteNum = 0;
                    // Enumeration ends when SetupDiEnumDeviceInfo returns false for the first
                    // index past the last device.
                    while (res)
                    {
                        SP_DEVINFO_DATA devInfo = new SP_DEVINFO_DATA();
                        devInfo.cbSize = (uint)Marshal.SizeOf(devInfo);
                        res = SetupDiEnumDeviceInfo(hdiSet, iteNum, ref devInfo);
                        if (res)
                        {
                            szBduild.Clear();
                            szDriverProperty.Clear();
                            nBufferSize = 0;
                            nSize = szDriverProperty.Capacity;
                            // Sizing pattern: the first call, with size 0, fails with
                            // ERROR_INSUFFICIENT_BUFFER and reports the needed size in
                            // nBufferSize; a buffer of that capacity is made and the call is
                            // retried. Any other error leaves the cleared buffer empty.
                            while (!SetupDiGetDeviceRegistryProperty(hdiSet, ref devInfo, SPDRP_HARDWAREID, out reqType, szBduild, nBufferSize, ref nBufferSize))
                            {
                                err = Marshal.GetLastWin32Error();
                                if (err == ERROR_INSUFFICIENT_BUFFER)
                                {
                                    szBduild = new StringBuilder(nBufferSize);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            if (szBduild != null)
                            {
                                InstalledDriver InstalledDeviceAttribute = new InstalledDriver();
                                InstalledDeviceAttribute.szHWID = szBduild.ToString();
                                // The driver property is a key name under the Class registry key;
                                // if it cannot be read, szDriverID stays null.
                                if (SetupDiGetDeviceRegistryProperty(hdiSet, ref devInfo, SPDRP_DRIVER, out reqType, szDriverProperty, nSize, ref nSize))
                                    InstalledDeviceAttribute.szDriverID = szDriverProperty.ToString();
                                using (RegistryKey driverVersionKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Class\\" + InstalledDeviceAttribute.szDriverID))
                                {
                                    // The null-conditional reads leave the version and date null
                                    // when the key does not open.
                                    InstalledDeviceAttribute.szReleaseDate = (string)driverVersionKey?.GetValue("DriverDate");
                                    InstalledDeviceAttribute.szVersion = (string)driverVersionKey?.GetValue("DriverVersion");
                                }
                                // Devices without a hardware ID are not recorded.
                                if (!InstalledDeviceAttribute.szHWID.Equals(""))
                                {
                                    m_InstalledDriverArray.Add(InstalledDeviceAttribute);
                                }
                            }
                        }
                        iteNum++;
                    }
                    SetupDiDestroyDeviceInfoList(hdiSet);
                }

                //Compare Driver Item
                string[] Keys = m_IdxFileItemArray.Keys.ToArray<string>();
                foreach (string szKeys in Keys)
                {
                    InstallItem tempInsItem = m_IdxFileItemArray[szKeys];

                    if (tempInsItem.szType.Equals("driver"))
                    {
                        string[] szOSList = tempInsItem.szOS.Split(',');
                        if (szOSList.Contains(m_OSVersion))
                        {
                            bool bNeedUpdate = false;
                            //hw id
                            foreach (string szHWID in tempInsItem.szHWID)
                            {
                                // Once an item is listed, its remaining hardware IDs are skipped,
                                // so it is added at most once.
                                if (DriverCompareIndexList.Contains(tempInsItem.szIndex))
                                    break;
                                //check if need update driver
                                foreach (InstalledDriver Driver in m_InstalledDriverArray)
                                {
                                    // Only the first installed device whose ID contains this
                                    // hardware ID is compared. A newer driver version adds the
                                    // item; otherwise a later date does. An index version of 10.1
                                    // against an installed 10.0 adds it whatever the dates.
                                    bNeedUpdate = (Driver.szHWID.IndexOf(szHWID) != -1);
                                    if (bNeedUpdate)
                                    {
                                        if (VersionCompare(tempInsItem.szDriverVersion, Driver.szVersion))
                                            DriverCompareIndexList.Add(tempInsItem.szIndex);
                                        else if (DateCompare(tempInsItem.szDriverDate, Driver.szReleaseDate))
                                            DriverCompareIndexList.Add(tempInsItem.szIndex);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                //Compare Driver Item
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the list of installed programs from the Uninstall registry key, then decides
        /// which application items for this OS go into APCompareIndexList. Each item is added first
        /// and removed when a rule rejects it, so an item that survives every rule counts as
        /// needed.
        /// </summary>
        private void CompareUtilityItem()
        {
            try
            {
                List<InstalledAP> InstalledApArray = new List<InstalledAP>();
                const string RegKeyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                using (RegistryKey root = Registry.LocalMachine.OpenSubKey(RegKeyName))
                {
                    // A missing Uninstall key makes root null; the resulting throw is swallowed by
                    // the outer catch, and no application item is added.
                    foreach (string subKeyName in root.GetSubKeyNames())
                    {
                        RegistryKey subKey = root.OpenSubKey(subKeyName);
                        try
                        {
                            InstalledAP InstalledApAttribute = new InstalledAP();
                            InstalledApAttribute.szDisplayName = (string)subKey.GetValue("DisplayName");
                            InstalledApAttribute.szDisplayVersion = (string)subKey.GetValue("DisplayVersion");
                            // Entries without a DisplayName are skipped; a missing DisplayVersion
                            // stays null and makes VersionCompare false.
                            if (InstalledApAttribute.szDisplayName != null)
                                InstalledApArray.Add(InstalledApAttribute);
                        }
                        finally
                        {
                            if (subKey != null)
                                subKey.Dispose();
                        }
                    }
                }

                string[] Keys = m_IdxFileItemArray.Keys.ToArray<string>();
                foreach (string szKeys in Keys)
                {
                    InstallItem tempInsItem = m_IdxFileItemArray[szKeys];

                    if (tempInsItem.szType.Equals("AP"))
                    {
                        string[] szOSList = tempInsItem.szOS.Split(',');
                        if (szOSList.Contains(m_OSVersion))
                        {
                            APCompareIndexList.Add(tempInsItem.szIndex);

                            // Items tied to hardware are kept only if some present device matches
                            // one of their hardware IDs.
                            if (tempInsItem.szHWID.Count > 0)
                            {
                                bool bNeedUpdate = false;

                                foreach (string szHWID in tempInsItem.szHWID)
                                {
                                    bNeedUpdate = bNeedUpdate || CompareWithHWID(szHWID);
                                }


                                if (!bNeedUpdate)
                                {
                                    APCompareIndexList.Remove(tempInsItem.szIndex);
                                    continue;
                                }
                            }

                            bool bComparedAP = false;
                            foreach (InstalledAP AP in InstalledApArray)
                            {
                                // A program matching the title, or any translated title, keeps the
                                // item only when the index version is newer: 2.1 against an
                                // installed 2.0 keeps it, 2.0 against 2.0 removes it. After a
                                // translated-title match only the inner loop ends, so later
                                // installed entries are still checked.
                                if (tempInsItem.szTitle.Equals(AP.szDisplayName))
                                {
                                    if (!VersionCompare(tempInsItem.szVersion, AP.szDisplayVersion))
                                        APCompareIndexList.Remove(tempInsItem.szIndex);
                                    else
                                        bComparedAP = true;
                                    break;
                                }
                                else
                                {
                                    foreach (string szMultiLangTitle in tempInsItem.szMultiLanguageTitle)
                                    {
                                        if (szMultiLangTitle.Equals(AP.szDisplayName))
                                        {
                                            if (!VersionCompare(tempInsItem.szVersion, AP.szDisplayVersion))
                                                APCompareIndexList.Remove(tempInsItem.szIndex);
                                            else
                                                bComparedAP = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // An update-only item is removed when no installed program with an
                            // older version was matched; other items without a match stay listed
                            // as new installs.
                            if (!bComparedAP && tempInsItem.bUpdtaeOnly)
                            {
                                if (APCompareIndexList.Contains(tempInsItem.szIndex))
                                    APCompareIndexList.Remove(tempInsItem.szIndex);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised by an UpdateItem when its download starts. It locks the panel, disables every
        /// item's button and records the sender as the target of repaint commands.
        /// </summary>
        protected void UpdateItemStart(object sender, EventArgs e)
        {
            bIsUpdating = true;
            UIIsEnable(false);
            TxtUpdateDesrciption.Text = Multi_Language.Translate("Downloading...");
            RollAnimationGrid.Visibility = Visibility.Visible;
            RollAnimation.BeginAnimation(RotateTransform.AngleProperty, RollDoubleAnimation);
            foreach (UpdateItem ui in UpdateItemsPanel.Children)
            {
                ui.UpdateButton.IsEnabled = false;
            }
            // Until this assignment, repaint commands in server mode find a null item and change
            // nothing.
            m_NowUpdateItem = (UpdateItem)sender;
        }

        /// <summary>
        /// Only changes the status text once the item moves from downloading to installing.
        /// </summary>
        protected void UpdateItemInstall(object sender, EventArgs e)
        {
            try
            {
                TxtUpdateDesrciption.Text = Multi_Language.Translate("Updating...");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns to the selection state after a failed item. It clears the busy flag, stops the
        /// spinner, re-enables only the sender's button, and deletes Process.ini so that no resume
        /// is offered for the failed attempt.
        /// </summary>
        protected void UpdateItemRetry(object sender, EventArgs e)
        {
            try
            {
                bIsUpdating = false;
                RollAnimationGrid.Visibility = Visibility.Hidden;
                RollAnimation.BeginAnimation(RotateTransform.AngleProperty, null);
                TxtUpdateDesrciption.Text = Multi_Language.Translate("Select a BIOS to be upgraded");
                ((UpdateItem)sender).UpdateButton.Visibility = Visibility.Visible;
                ((UpdateItem)sender).UpdateButton.IsEnabled = true;

                m_NowUpdateItem = null;
                UIIsEnable(true);

                if (File.Exists(m_szProcessIniPath))
                    File.Delete(m_szProcessIniPath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raised when an item completes. It reads the secure flag before clearing m_NowUpdateItem,
        /// removes the item's own section from Process.ini, then resumes the next pending BIOS
        /// item, hands drivers or applications to other panels, or offers the reboot. A null
        /// m_NowUpdateItem throws at the flag check, and the catch skips everything after it.
        /// </summary>
        protected void UpdateItemFinish(object sender, EventArgs e)
        {

            try
            {
                bIsUpdating = false;
                bool bHasDriver = false;
                bool bHasAP = false;
                TxtUpdateDesrciption.Text = Multi_Language.Translate("Select a BIOS to be upgraded");
                RollAnimationGrid.Visibility = Visibility.Hidden;
                RollAnimation.BeginAnimation(RotateTransform.AngleProperty, null);
                foreach (UpdateItem ui in UpdateItemsPanel.Children)
                {
                    ui.UpdateButton.IsEnabled = true;
                }

                if(m_NowUpdateItem.bIsSecureUpdate)
                    bIsSecureBIOSUpdate = true;

                m_NowUpdateItem = null;
                if (System.IO.File.Exists(m_szProcessIniPath))
                {
                    // The finished item's section is removed first, so the scan below sees only
                    // the remaining work.
                    WritePrivateProfileString(((UpdateItem)sender).m_InstallItem.szIndex, null, null, m_szProcessIniPath);
                    // Check Unfinished Process
                    StringBuilder szBuffer = new StringBuilder(255);
                    IniFileName iniProgram = new IniFileName(m_szProcessIniPath);
                    string[] szArrayFileName = iniProgram.GetSectionNames();
                    if (szArrayFileName.Count() > 0
                        && !szArrayFileName[0].Equals(""))
                    {
                        foreach (string ItemSection in szArrayFileName)
                        {
                            GetPrivateProfileString(ItemSection, "Type", "", szBuffer, 255, m_szProcessIniPath);
                            if (szBuffer.ToString().Equals("BIOS"))
                            {
                                foreach (UpdateItem ui in UpdateItemsPanel.Children)
                                {
                                    if (ui.m_InstallItem.szIndex.Equals(ItemSection))
                                    {
                                        ui.ProcessedUpdate();
                                        // Another BIOS item continues here, and its own finish
                                        // event will come back to this handler.
                                        return;
                                    }
                                }
                                WritePrivateProfileString(ItemSection, null, null, m_szProcessIniPath);
                            }
                            else if (szBuffer.ToString().Equals("driver"))
                            {
                                bHasDriver = true;
                            }
                            else if (szBuffer.ToString().Equals("AP"))
                            {
                                bHasAP = true;
                            }
                        }

                        if (bHasDriver)
                        {
                            IntPtr myWinMessage = (IntPtr)Convert.ToInt32("9");
                            uint msg = Convert.ToUInt32("514");//$PEUPDATE$
                            UIntPtr WParam = (UIntPtr)msg;
                            IntPtr WinGDHandle = Constants.GetMatrixHandle();
                            if (IntPtr.Zero != WinGDHandle)
                            {
                                Debug.WriteLine("[BRIVERIA Update (BIOS) ] UpdateItemFinish -> Process Update SendMessage to Driver");
                                SendMessage(WinGDHandle, Constants.m_Message_SendMsg, WParam, myWinMessage);
                                SendMessage(WinGDHandle, Constants.m_Message_OpenGadget, WParam, IntPtr.Zero);
                            }
                        }
                        else if (bHasAP)
                        {
                            IntPtr myWinMessage = (IntPtr)Convert.ToInt32("9");
                            uint msg = Convert.ToUInt32("515");//$BIOSPEUPDATE$
                            UIntPtr WParam = (UIntPtr)msg;
                            IntPtr WinGDHandle = Constants.GetMatrixHandle();
                            if (IntPtr.Zero != WinGDHandle)
                            {
                                Debug.WriteLine("[BRIVERIA Update (BIOS) ] UpdateItemFinish -> Process Update SendMessage to ap");
                                SendMessage(WinGDHandle, Constants.m_Message_SendMsg, WParam, myWinMessage);
                                SendMessage(WinGDHandle, Constants.m_Message_OpenGadget, WParam, IntPtr.Zero);
                            }
                        }
                        else
                        {
                            System.IO.File.Delete(m_szProcessIniPath);
                            if (MessageBoxShow(m_szRebootConfirm, 1))
                            {
                                if (System.IO.Directory.Exists(szCurrentPath + szUpdateTempPath))
                                    System.IO.Directory.Delete(szCurrentPath + szUpdateTempPath, true);
                                if (!bIsSecureBIOSUpdate)
                                    Process.Start("shutdown.exe", "-r -t 0");
                                else
                                    Process.Start("shutdown.exe", "-s -t 0");
                            }
                        }
                    }
                    else
                    {
                        // No sections are left, so the file is deleted and only the reboot
                        // question remains.
                        System.IO.File.Delete(m_szProcessIniPath);
                        if (MessageBoxShow(m_szRebootConfirm, 1))
                        {
                            if (System.IO.Directory.Exists(szCurrentPath + szUpdateTempPath))
                                System.IO.Directory.Delete(szCurrentPath + szUpdateTempPath, true);
                            if (!bIsSecureBIOSUpdate)
                                Process.Start("shutdown.exe", "-r -t 0");
                            else
                                Process.Start("shutdown.exe", "-s -t 0");
                        }
                    }
                }
                else
                {
                    string szRebootAfterSetting = Multi_Language.Translate("After the reboot, access BIOS Setup screen and load default BIOS settings!");
                    // Without Process.ini the single item needed nothing else, so the reboot is
                    // offered directly.
                    if (MessageBoxShow(m_szRebootConfirm, 1))
                    {
                        if (System.IO.Directory.Exists(szCurrentPath + szUpdateTempPath))
                            System.IO.Directory.Delete(szCurrentPath + szUpdateTempPath, true);
                        if (!bIsSecureBIOSUpdate)
                            Process.Start("shutdown.exe", "-r -t 0");
                        else
                            Process.Start("shutdown.exe", "-s -t 0");
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts file mode. The first PEUpdater step is GetROMInfo when BIOSInfo.ini is absent,
        /// otherwise GetFileInfo on the chosen file; the rest of the chain continues in
        /// FlashBiosSetupFinish.
        /// </summary>
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog Dlg = new Microsoft.Win32.OpenFileDialog();
            Dlg.DefaultExt = ".*";
            Dlg.Filter = "Bios File (*.cap)|*.cap|Bios File (*.*)|*.*";
            bool? result = Dlg.ShowDialog();
            if (result == true)
            {
                TxtSelectFilePath.Text = Dlg.FileName;
                TxtSelectFilePath.ToolTip = Dlg.FileName;
                m_szNowSelectBIOSFilePath = Dlg.FileName;
                if (!System.IO.File.Exists(m_szBIOSInfoIni))
                {
                    Debug.WriteLine("Start : -GetROMInfo");
                    m_Process.StartInfo.Arguments = PE_COMMAND_GETROMINFO;
                    m_FlashBIOSStatus = PE_FUNC_TYPE_GETROMINFO;
                    m_Process.Start();
                    // Browse, the tabs and the update page stay disabled until DispatchFunction
                    // reports a result.
                    UIIsEnable(false);
                }
                else
                {
                    m_Process.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + QuoteArgument(m_szNowSelectBIOSFilePath);
                    m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                    m_Process.Start();
                    UIIsEnable(false);
                }
            }
        }
        /// <summary>
        /// Enabled only after GetBlocks has reported a nonzero block count, so the file here has
        /// passed GetFileInfo. It sets bIsUpdating so that Close and shutdown are guarded while
        /// flashing.
        /// </summary>
        private void BtnBiosFileUpdate_Click(object sender, RoutedEventArgs e)
        {
            bIsUpdating = true;
            m_Process.StartInfo.Arguments = PE_COMMAND_FLASHBIOS + QuoteArgument(m_szNowSelectBIOSFilePath);
            m_FlashBIOSStatus = PE_FUNC_TYPE_FLASHBIOS;
            m_Process.Start();
            BtnBiosFileUpdate.IsEnabled = false;
            UIIsEnable(false);
        }

        /// <summary>
        /// Exited handler for every PEUpdater run, called on a worker thread. It reads the exit
        /// code for the step in m_FlashBIOSStatus, then either starts the next step on the same
        /// Process or dispatches a result code to DispatchFunction on the UI thread. The order is
        /// GetROMInfo, GetFileInfo, GetBlocks, then FlashBIOS from the Update button.
        /// </summary>
        protected void FlashBiosSetupFinish(object sender, EventArgs e)
        {
            try
            {
                switch (m_FlashBIOSStatus)
                {
                    case PE_FUNC_TYPE_GETROMINFO:
                        {
                            if (m_Process.ExitCode == 0)
                            {
                                // The ROM info read succeeded, so the chain continues with
                                // GetFileInfo on the same file.
                                m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                                m_Process.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + QuoteArgument(m_szNowSelectBIOSFilePath);
                                m_Process.Start();
                            }
                            else
                            {
                                Debug.WriteLine(@"PE_FUNC_TYPE_GETROMINFO ExitCode : " + m_Process.ExitCode.ToString());
                                this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), PE_FUNC_TYPE_GETROMINFO_FAIL);
                            }
                        }
                        break;
                    case PE_FUNC_TYPE_GETFILEINFO:
                        {
                            if (m_Process.ExitCode == 0)
                            {
                                // The status moves to GetBlocks before the check result is read;
                                // the branches that rerun GetFileInfo set it back.
                                m_FlashBIOSStatus = PE_FUNC_TYPE_GETBLOCKS;
                                StringBuilder szVerBuffer = new StringBuilder(255);
                                StringBuilder szReleaseDateBuffer = new StringBuilder(255);
                                // When BIOSInfo.ini is absent after a successful GetFileInfo,
                                // nothing further is started or dispatched.
                                if (File.Exists(m_szBIOSInfoIni))
                                {
                                    StringBuilder szCheckStatus = new StringBuilder(255);
                                    GetPrivateProfileString("File Information", "CheckStatus", "", szCheckStatus, 255, m_szBIOSInfoIni);
                                    Debug.WriteLine("[BRIVERIA BIOS Update] CheckStatus :" + szCheckStatus.ToString());
                                    // CheckStatus 0 means the file passed. 80002000 leads to the
                                    // AC and battery prompt with a retry, 80000022 switches once
                                    // to the PE202 PEUpdater, and anything else is reported as a
                                    // mismatch.
                                    if (!szCheckStatus.ToString().Equals("0"))
                                    {
                                        if (szCheckStatus.ToString().Equals("80002000"))
                                        {
                                            bool bRetry = false;
                                            Action jobAction = () =>
                                            {
                                                string msg = Multi_Language.Translate("BIOS cannot be updated if AC is not plugged and the battery capacity is under 20%");
                                                // The prompt must run on the UI thread;
                                                // Dispatcher.Invoke blocks this worker until the
                                                // user answers, so bRetry is set before it is read.
                                                bRetry = MessageBoxShow(msg, 2);
                                            };
                                            this.Dispatcher.Invoke(jobAction);

                                            if (bRetry)
                                            {
                                                m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                                                m_Process.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + QuoteArgument(m_szNowSelectBIOSFilePath);
                                                m_Process.Start();

                                            }
                                            else
                                            {
                                                this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), PE_FUNC_TYPE_RETRY_CANCEL);
                                            }

                                        }
                                        else if (szCheckStatus.ToString().Equals("80000022"))
                                        {
                                            // The FileName test allows the PE202 switch only once,
                                            // so a second 80000022 from PE202 is reported as a
                                            // failure. The switch also marks the update secure, so
                                            // the final prompt powers off instead of restarting.
                                            if (!m_Process.StartInfo.FileName.Equals(m_szPEUpdatePath + @"\PE202\PEUpdater.exe"))
                                            {
                                                bIsSecureBIOSUpdate = true;
                                                m_Process.StartInfo.FileName = m_szPEUpdatePath + @"\PE202\PEUpdater.exe";
                                                m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                                                m_Process.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + QuoteArgument(m_szNowSelectBIOSFilePath);
                                                m_Process.Start();
                                            }
                                            else
                                            {
                                                this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), PE_FUNC_TYPE_GETFILEINFO_FAIL);
                                            }
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), PE_FUNC_TYPE_GETFILEINFO_FAIL);
                                        }
                                    }
                                    else
                                    {
                                        // GetBlocks is started before code 32 is dispatched, and
                                        // DispatchFunction ignores 32.
                                        m_Process.StartInfo.Arguments = PE_COMMAND_GETBLOCKS + QuoteArgument(m_szNowSelectBIOSFilePath);
                                        m_Process.Start();
                                        this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), SETUP_READ_FIEL_INOF);
                                    }

                                }
                            }
                            else
                            {
                                this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), PE_FUNC_TYPE_GETFILEINFO_FAIL);
                            }
                        }
                        break;
                    case PE_FUNC_TYPE_GETBLOCKS:
                        {
                            if (m_Process.ExitCode == 0)
                            {
                                StringBuilder szBlocks = new StringBuilder(255);
                                GetPrivateProfileString("File Information", "Blocks", "0", szBlocks, 255, m_szBIOSInfoIni);
                                // A missing Blocks key reads as the default 0 and fails the step;
                                // a value of 350 sets the progress maximum to 350 and enables
                                // Update.
                                m_dProgressMaxiumValue = Convert.ToDouble(szBlocks.ToString());
                                if (m_dProgressMaxiumValue != 0)
                                    this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), SETUP_UPDATE_BIOS_FILE);
                                else
                                    this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), PE_FUNC_TYPE_GETBLOCKS_FAIL);
                            }
                            else
                            {
                                this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), PE_FUNC_TYPE_GETBLOCKS_FAIL);
                            }
                        }
                        break;
                    case PE_FUNC_TYPE_FLASHBIOS:
                        {
                            // Exit code 0 finishes the flash; any other code reports failure.
                            this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), m_Process.ExitCode == 0 ? FLASH_BIOS_FINISH : PE_FUNC_TYPE_FLASHBIOS_FAIL);
                        }
                        break;
                    default:
                        break;
                }

            }
            catch (System.Exception)
            {
                // Any exception, including a failed Start, dispatches the current state itself.
                // The GetFileInfo and GetBlocks states show the mismatch message, GetROMInfo shows
                // the read failure, and FlashBIOS shows the general failure.
                this.Dispatcher.Invoke(new Action<uint>(DispatchFunction), m_FlashBIOSStatus);
            }

        }

        /// <summary>
        /// False when BIOSInfo.ini reports CheckStatus 80002000 or when reading throws; true
        /// otherwise, including when the file or key is absent.
        /// </summary>
        private bool CheckBiosImage()
        {
            try
            {
                StringBuilder szCheckStatus = new StringBuilder(255);
                GetPrivateProfileString("File Information", "CheckStatus", "", szCheckStatus, 255, m_szBIOSInfoIni);
                if (szCheckStatus.ToString().Equals("80002000"))
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// UI-thread half of the file chain, mapping a state or result code to screen changes.
        /// Every branch except 32 ends with the controls unlocked, and every branch except 32 and
        /// 33 clears bIsUpdating.
        /// </summary>
        private void DispatchFunction(uint uiBiosStatus)
        {
            switch (uiBiosStatus)
            {
                case SETUP_READ_FIEL_INOF:
                    break;
                case SETUP_UPDATE_BIOS_FILE:
                    StringBuilder szVerBuffer = new StringBuilder(255);
                    // szVerBuffer is reused for the date, and GetPrivateProfileString overwrites
                    // it, so the version is copied to its label first.
                    GetPrivateProfileString("File Information", "Version", "", szVerBuffer, 255, m_szBIOSInfoIni);
                    TxtFileBIOSVer.Text = szVerBuffer.ToString();
                    GetPrivateProfileString("File Information", "ReleaseDate", "", szVerBuffer, 255, m_szBIOSInfoIni);
                    TxtFileBIOSDate.Text = szVerBuffer.ToString();
                    UpdateBIOSFileProgress.Maximum = m_dProgressMaxiumValue;
                    BtnBiosFileUpdate.IsEnabled = true;
                    UIIsEnable(true);
                    break;
                case FLASH_BIOS_FINISH:
                    // The update page is disabled before the reboot question; the UIIsEnable(true)
                    // after it re-enables the page if the user declines.
                    UpdatePage.IsEnabled = false;
                    BtnBiosFileUpdate.IsEnabled = false;
                    if (MessageBoxShow(m_szRebootConfirm, 1))
                    {
                        if (System.IO.Directory.Exists(szCurrentPath + szUpdateTempPath))
                            System.IO.Directory.Delete(szCurrentPath + szUpdateTempPath, true);
                        if (!bIsSecureBIOSUpdate)
                            Process.Start("shutdown.exe", "-r -t 0");
                        else
                            Process.Start("shutdown.exe", "-s -t 0");
                    }
                    UIIsEnable(true);
                    bIsUpdating = false;
                    break;
                // The raw GetFileInfo and GetBlocks states arrive only from the exception path,
                // and they share the mismatch message with their failure codes.
                case PE_FUNC_TYPE_GETFILEINFO:
                case PE_FUNC_TYPE_GETBLOCKS:
                case PE_FUNC_TYPE_GETFILEINFO_FAIL:
                case PE_FUNC_TYPE_GETBLOCKS_FAIL:
                    {
                        TxtSelectFilePath.Text = "";
                        TxtSelectFilePath.ToolTip = "";
                        string MsgBoxDescription = Multi_Language.Translate("The model of the BIOS image doesn't match the BIOS ROM currently present");
                        MessageBoxShow(MsgBoxDescription, 0);
                        UIIsEnable(true);
                        bIsUpdating = false;
                        break;
                    }
                case PE_FUNC_TYPE_GETROMINFO:
                case PE_FUNC_TYPE_GETROMINFO_FAIL:
                    {
                        string MsgBoxDescription = Multi_Language.Translate("Read BIOS Fail");
                        MessageBoxShow(MsgBoxDescription, 0);
                        UIIsEnable(true);
                        bIsUpdating = false;
                        break;
                    }
                case PE_FUNC_TYPE_RETRY_CANCEL:
                    {
                        TxtSelectFilePath.Text = "";
                        TxtSelectFilePath.ToolTip = "";
                        UIIsEnable(true);
                        bIsUpdating = false;
                        break;
                    }
                // Covers FLASHBIOS, its failure code and any other value.
                default:
                    {
                        string MsgBoxDescription = Multi_Language.Translate("Update BIOS Fail");
                        MessageBoxShow(MsgBoxDescription, 0);
                        UIIsEnable(true);
                        bIsUpdating = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes embedded quotes and then wraps the path, so C:\My BIOS\a.cap becomes one quoted
        /// argument, and a path containing a quote loses that quote instead of splitting the
        /// command line.
        /// </summary>
        private static string QuoteArgument(string szPath)
        {
            return "\"" + szPath.Replace("\"", "") + "\"";
        }

        /// <summary>
        /// Shows a WPF_MessageBox of the given type, 300 down and 565 right of the host window's
        /// top-left corner, and returns its result. Callers use type 0 for notices, type 1 for
        /// questions where true means yes, and type 2 for the battery retry prompt.
        /// </summary>
        private bool MessageBoxShow(string szDescription, int iMessageType)
        {
            WPF_MessageBox MsgApply = new WPF_MessageBox(iMessageType, szDescription);
            Constants.RECT rect = new Constants.RECT();
            IntPtr WinGDHandle = Constants.GetMatrixHandle();
            GetWindowRect(WinGDHandle, out rect);
            MsgApply.Top = rect.Top + 300;
            MsgApply.Left = rect.Left + 565;
            return MsgApply.ShowWPFMessageBox();
        }

        /// <summary>
        /// true enables Browse, the tabs and the update page; false disables all three.
        /// </summary>
        private void UIIsEnable(bool bLock)
        {
            BtnBrowse.IsEnabled = bLock;
            BiosTab.IsEnabled = bLock;
            UpdatePage.IsEnabled = bLock;
        }

        /// <summary>
        /// Tab 0 is the server list and tab 1 is the file page; any other index leaves the mode
        /// unchanged. Open's resume path selects tab 0, which switches to server mode through this
        /// handler.
        /// </summary>
        private void BiosTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (BiosTab.SelectedIndex)
            {
                case 0:
                    bIsUpdateFromFile = false;
                    break;
                case 1:
                    bIsUpdateFromFile = true;
                    break;
            }
        }

    }
}
