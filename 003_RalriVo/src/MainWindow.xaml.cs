/*
 * Runs a hidden window that downloads a per-model update index, keeps only forced items that are
 * newer than what the machine already has, lists them, and installs them one after another once
 * the user confirms. The constructor reads the machine identity, OS tag and registry settings,
 * then starts a chain of two downloads. DownloadIdxCompleted checks and decrypts the index;
 * ParsingUpdateItem, the Compare filters and ReSortUpdateItem then shape m_IdxFileItemArray before
 * ShowUpdateItem reveals the window. After Confirm, ScheduleUpdateItem takes the item at
 * iUpdateInedx and UpdateItem downloads and extracts it; UpdateDriverAndAp then runs its
 * installer, or UpdateBIOS walks PEUpdater.exe through its steps via BIOSStepInstallFinish. Each
 * finishing path adds one to iUpdateInedx and returns to ScheduleUpdateItem on the UI thread,
 * which finally turns the button into Finish or Reboot.
 */
namespace RalriVo
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Win32;
    using System.Collections.Generic;
    using System.Xml;
    using System.Windows.Interop;
    using BIOSUpdate;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stages of the single OK button, read by BtnPopOK_Click: Confirm starts the install run,
        /// Finish exits, and Reboot restarts or powers off the machine. ScheduleUpdateItem moves
        /// the button to Finish or Reboot once the last item is done.
        /// </summary>
        private enum ButtonStatus
        {
            Confirm = 0,
            Finish = 1,
            Reboot = 2
        }

        /// <summary>
        /// OS tags are compared as whole comma-separated tokens against each item's os element. The
        /// constructor puts exactly one of them into m_OSVersion, and Not_Support matches only an
        /// index that lists that literal token.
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

        /// <summary>
        /// Folder name appended directly to the RootPath registry value. Each item gets its own
        /// subfolder inside it, and the whole folder is deleted on exit and before a reboot.
        /// </summary>
        private const string szForceUpdateTempFolder = "ForceUpdateTemp";

        /// <summary>
        /// Machine line taken from the "PC Type" registry value: 1 gives BUSINESS, 2 gives GAMMING,
        /// and any other or missing value leaves DEFAULT. In this window only GAMMING changes
        /// anything, namely the progress bar colour.
        /// </summary>
        public enum ModuleType
        {
            DEFAULT = 0,
            BUSINESS,
            GAMMING
        };

        public ModuleType gModuleType = ModuleType.DEFAULT;
        /// <summary>
        /// Local index paths named after the SMBIOS product name; m_DownloadedIdx receives the
        /// decrypted XML that ParsingUpdateItem loads.
        /// </summary>
        private string m_DownloadedIdx;
        private string m_DownloadedIde;

        /// <summary>
        /// Targets of the two constructor downloads. DownloadIdxCompleted passes both to the native
        /// index check and then decrypts the .7z into m_DownloadedIdx.
        /// </summary>
        private string m_DownloadedIde7Z;
        private string m_DownloadedIdeZIP;

        /// <summary>
        /// Item currently being installed. UpdateItem sets it, and every download, extraction, BIOS
        /// step and installer callback reads it, so only one item may be in flight at a time.
        /// </summary>
        private InstallItem mUpdatingItem;

        /// <summary>
        /// Sticky flag. It becomes true once any started item asks for a reboot or a BIOS flash
        /// succeeds, and it decides whether the final button reads Finish or Reboot.
        /// </summary>
        bool bNeedReboot = false;

        private string m_OSVersion;
        private string m_szCurrentPath;
        string m_szForceUpdateTemp;
        /// <summary>
        /// Candidate items keyed by their index value. ParsingUpdateItem fills it, the Compare
        /// methods and RemoveDuplicateItem remove from it, and ScheduleUpdateItem reads its keys by
        /// position.
        /// </summary>
        private Dictionary<string, InstallItem> m_IdxFileItemArray;
        /// <summary>
        /// Scratch copy used only by ReSortUpdateItem to rebuild the main dictionary in type order.
        /// </summary>
        private Dictionary<string, InstallItem> TempItemArray;
        /// <summary>
        /// Each flag is set during parsing when at least one added item has that type. The BIOS and
        /// utility flags gate their Compare calls; CompareDriverItem runs regardless.
        /// </summary>
        private bool bHasBiosItem;
        private bool bHasDriverItem;
        private bool bHasUtilityItem;

        /// <summary>
        /// Present devices with their hardware ID, driver date and version. CompareDriverItem fills
        /// this list and CompareWithHWID searches it, so the driver filter must run before the
        /// utility filter.
        /// </summary>
        private List<InstalledDriver> m_InstalledDriverArray = new List<InstalledDriver>();

        /// <summary>
        /// Current PEUpdater.exe step, one of the PE_FUNC_TYPE values. It has to be set before each
        /// Start so that BIOSStepInstallFinish knows which step just exited.
        /// </summary>
        private uint m_FlashBIOSStatus;
        /// <summary>
        /// INI file beside the executable. Whether it exists decides if a BIOS run starts with
        /// -GetROMInfo or -GetFileInfo, and later steps read its File Information section.
        /// </summary>
        private string m_szBIOSInfoIni;
        /// <summary>
        /// One Process object reused for every PEUpdater.exe step. Only Arguments, and once
        /// FileName, change between runs, and each exit goes to BIOSStepInstallFinish.
        /// </summary>
        Process m_BIOSProcess;

        /// <summary>
        /// Window message ID registered from MSTR_FLASH_BIOS; each arrival advances the BIOS
        /// progress bar by one block in WndProc.
        /// </summary>
        public uint m_Message_FlashBIOS;
        /// <summary>
        /// Set when the alternate PE202 updater was switched in. The Reboot button then powers off
        /// with "-s" instead of restarting with "-r".
        /// </summary>
        private bool bIsSecureBIOSUpdate = false;

        private ButtonStatus mButtonStatus;
        /// <summary>
        /// Position of the current item within the key order of m_IdxFileItemArray. Each finishing
        /// path adds one before calling ScheduleUpdateItem, so a path that added twice or never
        /// would skip an item or stall the run.
        /// </summary>
        private int iUpdateInedx;
        private string szCurrentPath;
        /// <summary>
        /// Per-model package URLs built in the constructor from the debug or release base, the
        /// family folder and the product name.
        /// </summary>
        private string szDownloadURL = "";
        private string szDownloadURLZIP = "";

        /// <summary>
        /// Prefix joined to each item's zip-path text to form its download URL.
        /// </summary>
        private const string URL_BRIVERIA = "http://liveupdate.example/";
        private const string URL_BRIVERIA_HTTP_DEBUG = "http://liveupdate.example/pub/BRIVERIA/LiveUpdate/Debug/";
        private const string URL_BRIVERIA_HTTP_RELEASE = "http://liveupdate.example/pub/BRIVERIA/LiveUpdate/Release/";
        /// <summary>
        /// True when a value named exactly ForceDebug exists under the application update key. It
        /// shows DebugModeFlag, selects the debug download base and is copied into every parsed
        /// item.
        /// </summary>
        private bool bIsDebugMode = false;

        private const string BASE_SUB_KEY = @"SOFTWARE\BRIVERIA\BRIVERIA Manager\Application Update";
        private const string BASE_SUB_KEY_MANAGER = @"SOFTWARE\BRIVERIA\BRIVERIA Manager";
        private const string PC_TYPE_KEY_NAME = "PC Type";

        /// <summary>
        /// Command-line switches for PEUpdater.exe. The ones that take a file keep a trailing space
        /// so the item's executable path can be appended directly.
        /// </summary>
        private const string PE_COMMAND_GETROMINFO = "-GetROMInfo";
        private const string PE_COMMAND_GETFILEINFO = "-GetFileInfo ";
        private const string PE_COMMAND_GETBLOCKS = "-GetBlocks ";
        private const string PE_COMMAND_FLASHBIOS = "-FlashBIOS ";

        /// <summary>
        /// Step codes stored in m_FlashBIOSStatus; PE_FUNC_NONE falls into the exit handler's
        /// default case and is ignored.
        /// </summary>
        private const uint PE_FUNC_NONE = 0;
        private const uint PE_FUNC_TYPE_GETROMINFO = 1;
        private const uint PE_FUNC_TYPE_GETFILEINFO = 2;
        private const uint PE_FUNC_TYPE_GETBLOCKS = 3;
        private const uint PE_FUNC_TYPE_FLASHBIOS = 4;

        private const uint PE_FUNC_TYPE_GETROMINFO_FAIL = 16;
        private const uint PE_FUNC_TYPE_GETFILEINFO_FAIL = 17;
        private const uint PE_FUNC_TYPE_GETBLOCKS_FAIL = 18;
        private const uint PE_FUNC_TYPE_FLASHBIOS_FAIL = 19;

        private const uint SETUP_UPDATE_BIOS_FILE = 32;
        private const uint FLASH_BIOS_FINISH = 33;

        /// <summary>
        /// String registered as a window message, so any process that registers the same string
        /// gets the same ID that WndProc counts.
        /// </summary>
        public const string MSTR_FLASH_BIOS = @"BRIVERIA Manager Msg - Forceupdate flash BIOS";

        /// <summary>
        /// Reads one value from an INI file into the buffer and returns the default when the
        /// section or key is absent; used for BIOSInfo.ini and for the item's setup INI.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);

        [DllImport("FbkGo.dll", EntryPoint = "FeedbackFileDecrypt", CharSet = CharSet.Unicode)]
        private static extern bool FeedbackFileDecrypt(string szFbkString, string szModuleName);

        /// <summary>
        /// Returns a message ID that is shared by every caller registering the same string.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Native checks and decryption. DownloadIdxCompleted decrypts only after a true result
        /// from the index check, and ItemDownloadIdxCompleted treats the package check result as
        /// pass or fail for the item.
        /// </summary>
        [DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BRIVERIA_DecryptFile_NEW(string szSourceFile, string szDestinationFile);

        [DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BRIVERIA_Check_Index_MD5(string szSourceFile, string szDestinationFile);

        [DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BRIVERIA_Check_Package_MD5(string szSourceFile, string szDestinationFile);

        /// <summary>
        /// Managed layout of the SetupAPI device record. cbSize must hold the marshalled size of
        /// this struct before SetupDiEnumDeviceInfo is called; CompareDriverItem sets it for each
        /// index.
        /// </summary>
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;

            public uint DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Flags for SetupDiGetClassDevs. CompareDriverItem combines ALLCLASSES and PRESENT with an
        /// empty class GUID to list every present device.
        /// </summary>
        public enum DIGCF : int
        {
            DIGCF_DEFAULT = 0x00000001,
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, UInt32 Enumerator, IntPtr HwndParent, DIGCF Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        /// <summary>
        /// Registry root under which each device's driver ID names a subkey holding DriverDate and
        /// DriverVersion.
        /// </summary>
        const string DriverRegistryKey = @"SYSTEM\CurrentControlSet\Control\Class";
        private const uint SPDRP_HARDWAREID = 0x00000001;
        private const uint SPDRP_DRIVER = 0x00000009;

        /// <summary>
        /// Fills the buffer with one device property. When the buffer is too small the call fails
        /// with ERROR_INSUFFICIENT_BUFFER and reports the needed size through requiredSize, which
        /// CompareDriverItem uses to grow the buffer.
        /// </summary>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetupDiGetDeviceRegistryProperty(
           IntPtr deviceInfoSet,
           ref SP_DEVINFO_DATA deviceInfoData,
           uint property,
           out uint propertyRegDataType,
           StringBuilder propertyBuffer,
           int propertyBufferSize,
           ref int requiredSize);

        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// Set to -1 in the constructor and compared with the handle from SetupDiGetClassDevs to
        /// detect failure.
        /// </summary>
        private IntPtr INVALID_HANDLE_VALUE;

        /// <summary>
        /// Native usage-recording entry points. RecordInit's result is kept in bNeedRecord, which
        /// gates RecordNotice when items are shown and RecordUseCount when Confirm is pressed.
        /// </summary>
        [DllImport("UIImprovmentHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool RecordInit(string strAPPID);

        [DllImport("UIImprovmentHelper.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern void RecordUseTime(int iMinute);

        [DllImport("UIImprovmentHelper.dll")]
        public static extern void RecordUseCount();

        [DllImport("UIImprovmentHelper.dll")]
        public static extern void RecordNotice();

        /// <summary>
        /// Lets the window be dragged with the left mouse button.
        /// </summary>
        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private bool bNeedRecord;

        /// <summary>
        /// Sets up the texts, reads machine identity and registry settings, prepares the
        /// PEUpdater.exe process and starts the first download. Any exception here deletes the temp
        /// folder and shuts down.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            mButtonStatus = ButtonStatus.Confirm;
            try
            {
                // Later recording calls are made only when the helper reports that it initialised.
                bNeedRecord = RecordInit("00000000-0000-0000-0000-000000000000");

                bHasBiosItem = false;
                bHasDriverItem = false;
                bHasUtilityItem = false;

                Debug.WriteLine("[BRIVERIA Force Update] Start");

                iUpdateInedx = 0;
                Multi_Language MLClass = new Multi_Language();
                MLClass.IniInitial("");
                TxtGadgetName.Text = Multi_Language.Translate("BRIVERIA Critical Update Notification");
                TxtDescription.Text = Multi_Language.Translate("New critical updates are available for your computer. BRIVERIA strongly recommends that you install these updates now");
                BtnPopOK.Content = Multi_Language.Translate("Confirm");

                ItemName.Text = Multi_Language.Translate("Item");
                ItemVersion.Text = Multi_Language.Translate("Version");

                INVALID_HANDLE_VALUE = new IntPtr(-1);

                // Fills SMBiosReader.Type0 and Type1, which supply the product name, family and
                // BIOS version used for file names, URLs and the BIOS comparison, so this must run
                // before any of them.
                SMBiosReader.SMBiosRead();

                m_IdxFileItemArray = new Dictionary<string, InstallItem>();
                TempItemArray = new Dictionary<string, InstallItem>();

                string szSubKey = BASE_SUB_KEY_MANAGER;
                // RootPath is joined to the temp folder name with no separator, so it has to end
                // with a backslash for the temp folder to sit inside it.
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(szSubKey))
                {
                    if (null != subKey)
                    {
                        m_szCurrentPath = (string)subKey.GetValue("RootPath");
                    }
                    else
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                }

                m_szForceUpdateTemp = m_szCurrentPath + szForceUpdateTempFolder;
                if (!Directory.Exists(m_szForceUpdateTemp))
                    Directory.CreateDirectory(m_szForceUpdateTemp);

                m_DownloadedIdx = m_szForceUpdateTemp + "\\" + SMBiosReader.Type1.ProductName + ".idx";
                m_DownloadedIde = m_szForceUpdateTemp + "\\" + SMBiosReader.Type1.ProductName + ".ide";

                m_DownloadedIde7Z = szCurrentPath + m_szForceUpdateTemp + "\\" + SMBiosReader.Type1.ProductName + ".7z";
                m_DownloadedIdeZIP = szCurrentPath + m_szForceUpdateTemp + "\\" + SMBiosReader.Type1.ProductName + ".zip";

                // Folder of the running executable; PEUpdater.exe, its PE202 alternate and
                // BIOSInfo.ini are all looked up here.
                szCurrentPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                m_szBIOSInfoIni = szCurrentPath + "\\BIOSInfo.ini";

                // The process is configured once, with a hidden window, a working directory and
                // Exited events raised; BIOSStepInstallFinish chooses each next step from the exit
                // code.
                m_BIOSProcess = new Process();
                m_BIOSProcess.StartInfo.FileName = szCurrentPath + "\\PEUpdater.exe";
                m_BIOSProcess.StartInfo.WorkingDirectory = szCurrentPath;
                m_BIOSProcess.StartInfo.ErrorDialog = true;
                m_BIOSProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                m_BIOSProcess.StartInfo.Verb = "open";
                m_BIOSProcess.EnableRaisingEvents = true;
                m_BIOSProcess.Exited += BIOSStepInstallFinish;

                // Maps major.minor plus bitness to a tag. For example, 10.0 on a 64-bit OS gives
                // "Win10(64)" and 6.3 on a 32-bit OS gives "Win8_1"; any other version gives
                // Not_Support.
                OperatingSystem osVer = Environment.OSVersion;
                Version ver = osVer.Version;
                if (ver.Major == 6 && ver.Minor == 1)
                {
                    if (Environment.Is64BitOperatingSystem)
                        m_OSVersion = Win_7_64;
                    else
                        m_OSVersion = Win_7_32;
                }
                else if (ver.Major == 6 && ver.Minor == 2)
                {
                    if (Environment.Is64BitOperatingSystem)
                        m_OSVersion = Win_8_64;
                    else
                        m_OSVersion = Win_8_32;
                }
                else if (ver.Major == 6 && ver.Minor == 3)
                {
                    if (Environment.Is64BitOperatingSystem)
                        m_OSVersion = Win_8_1_64;
                    else
                        m_OSVersion = Win_8_1_32;
                }
                else if (ver.Major == 10 && ver.Minor == 0)
                {
                    if (Environment.Is64BitOperatingSystem)
                        m_OSVersion = Win_10_64;
                    else
                        m_OSVersion = Win_10_32;
                }
                else
                    m_OSVersion = Not_Support;
                Debug.WriteLine("ver.Major" + ver.Major.ToString() + "  Win10(64)Win10");
                Debug.WriteLine("ver.Minor" + ver.Minor.ToString());

                // Only the presence of a value named ForceDebug matters; its data is never read.
                using (RegistryKey rrKey = Registry.LocalMachine.OpenSubKey(BASE_SUB_KEY, true))
                if (rrKey != null)
                {
                    string[] names = rrKey.GetValueNames();
                    foreach (string s in names)
                    {
                        if (s.Equals("ForceDebug"))
                        {
                            Debug.WriteLine("[BRIVERIA Force Update] Force Debug");
                            DebugModeFlag.Visibility = Visibility.Visible;
                            bIsDebugMode = true;
                        }
                    }
                }
                // The value goes through Convert.ToUInt32, so a missing value (null) becomes 0 and
                // leaves DEFAULT.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(MainWindow.BASE_SUB_KEY_MANAGER);
                try
                {
                    if (null != regKey)
                    {
                        uint iMachineType = Convert.ToUInt32(regKey.GetValue(MainWindow.PC_TYPE_KEY_NAME));
                        if (iMachineType == 1)
                        {
                            gModuleType = ModuleType.BUSINESS;

                        }
                        else if (iMachineType == 2)
                        {
                            gModuleType = ModuleType.GAMMING;
                        }
                    }
                }
                finally
                {
                    if (regKey != null) regKey.Dispose();
                }
                // Gaming machines get a dark red progress bar.
                if (gModuleType == ModuleType.GAMMING)
                {
                    System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
                    System.Windows.Media.SolidColorBrush brush = bc.ConvertFromString("#8B1818") as System.Windows.Media.SolidColorBrush;
                    UpdateProgress.Foreground = brush;
                }

                // Maps the SMBIOS family to the folder name used in the URL. One family is split
                // further by whether the product name contains "ET" or "EB", and an unrecognised
                // family falls into the last folder.
                string family;
                if (SMBiosReader.Type1.Family.Equals("Desktop"))
                    family = "Desktop PC";
                else if (SMBiosReader.Type1.Family.Equals("All-In-One"))
                    family = "All-in-one PCs";
                else if (SMBiosReader.Type1.Family.Equals("Eee Family"))
                {
                    if (SMBiosReader.Type1.ProductName.Contains("ET"))
                        family = "All-in-one PCs";
                    else if (SMBiosReader.Type1.ProductName.Contains("EB"))
                        family = "Eee Box";
                    else
                        family = "Eee Family";
                }
                else if (SMBiosReader.Type1.Family.Equals("Vivo PC"))
                    family = "Vivo PC";
                else if (SMBiosReader.Type1.Family.Equals("Nano PC"))
                    family = "Nano PC";
                else
                    family = "Digital Home";

                // Each URL is the base, the family folder, the product name and the extension; the
                // debug base is chosen when ForceDebug was found.
                if (bIsDebugMode)
                {
                    szDownloadURL = URL_BRIVERIA_HTTP_DEBUG + family + "/" + SMBiosReader.Type1.ProductName + ".7z";
                    szDownloadURLZIP = URL_BRIVERIA_HTTP_DEBUG + family + "/" + SMBiosReader.Type1.ProductName + ".zip";
                }
                else
                {
                    szDownloadURL = URL_BRIVERIA_HTTP_RELEASE + family + "/" + SMBiosReader.Type1.ProductName + ".7z";
                    szDownloadURLZIP = URL_BRIVERIA_HTTP_RELEASE + family + "/" + SMBiosReader.Type1.ProductName + ".zip";
                }

                Debug.WriteLine("[BRIVERIA Force Update] szDownloadURL : " + szDownloadURL.ToString());    
                // First link of the download chain: the .7z finishes into Download7zCompleted,
                // which starts the .zip download, which in turn finishes into
                // DownloadIdxCompleted.
                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Download7zCompleted);
                webClient.DownloadFileAsync(new Uri(szDownloadURL), m_DownloadedIde7Z);

                // The hook for the BIOS progress message is installed once the window handle
                // exists.
                SourceInitialized += SourceInitialize;
            }
            catch (Exception)
            {
                ApplicationShutdown();
            }
        }

        

        /// <summary>
        /// On a failed .7z download it shuts down. Otherwise it fetches the model's .zip to
        /// m_DownloadedIdeZIP and hands completion to DownloadIdxCompleted.
        /// </summary>
        protected void Download7zCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    Debug.WriteLine("[BRIVERIA Force Update] DownloadIdxCompleted : Exception shutdown");
                    ApplicationShutdown();
                    return;
                }
                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadIdxCompleted);
                webClient.DownloadFileAsync(new Uri(szDownloadURLZIP), m_DownloadedIdeZIP);
            }
            catch (Exception)
            {
                Debug.WriteLine("[BRIVERIA Force Update] DownloadIdxCompleted : Exception shutdown");
                ApplicationShutdown();
            }
        }
        /// <summary>
        /// Keeps the window hidden and out of the taskbar until ShowUpdateItem reveals it. It also
        /// registers the BIOS progress message and hooks WndProc into the window's message loop.
        /// </summary>
        private void SourceInitialize(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            ShowInTaskbar = false;

            m_Message_FlashBIOS = RegisterWindowMessage(MSTR_FLASH_BIOS);

            IntPtr handle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Each BIOS progress message adds 1 to the bar, whose maximum is the block count from
        /// -GetBlocks, and shows the percentage with one decimal. For example, a maximum of 40
        /// after 10 messages shows "25.0". Other messages pass through unhandled.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (m_Message_FlashBIOS == msg)
                {
                    Debug.WriteLine("[BRIVERIA Force BIOS Update] m_Message_FlashBIOS");
                    UpdateProgress.Value += 1;
                    double doubleValue = UpdateProgress.Value / UpdateProgress.Maximum * 100.0;
                    PercentNumber.Text = doubleValue.ToString("0.0");
                }
                

            }
            catch (Exception)
            {

            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Runs when the .zip arrives. Both downloads go to the native check, the .7z is decrypted
        /// into the .idx XML, and the items are parsed, filtered against the machine, ordered and
        /// shown. Any failure or empty result deletes the temp folder and exits.
        /// </summary>
        private void DownloadIdxCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Debug.WriteLine("[BRIVERIA Force Update] DownloadIdxCompleted");
            try
            {
                if (e.Error != null)
                {
                    ApplicationShutdown();
                    return;
                }
                if (BRIVERIA_Check_Index_MD5(m_DownloadedIde7Z, m_DownloadedIdeZIP))
                {
                    if (BRIVERIA_DecryptFile_NEW(m_DownloadedIde7Z, m_DownloadedIdx))
                    {
                        ParsingUpdateItem(m_DownloadedIdx);
                        // Filters run only when parsing added something. The driver filter runs
                        // even without driver items because it also fills m_InstalledDriverArray
                        // for the utility filter.
                        if (m_IdxFileItemArray.Count() > 0)
                        {
                            Debug.WriteLine("[BRIVERIA Force Update] Has Item : " + m_IdxFileItemArray.Count().ToString());
                            if (bHasBiosItem)
                                CompareBiosItem();
                            CompareDriverItem();
                            if (bHasUtilityItem)
                                CompareUtilityItem();
                        }
                        // Counted again because the filters may have removed every item, in which
                        // case nothing is shown and the app exits.
                        if (m_IdxFileItemArray.Count() > 0)
                        {
                            ReSortUpdateItem();
                            ShowUpdateItem();
                            if (bNeedRecord)
                                RecordNotice();
                        }
                        else
                        {
                            Debug.WriteLine("[BRIVERIA Force Update] Count < 0 then shutdown");
                            ApplicationShutdown();
                        }
                    }
                    else
                        ApplicationShutdown();
                }
                else
                    ApplicationShutdown();

            }
            catch (Exception)
            {
                Debug.WriteLine("[BRIVERIA Force Update] DownloadIdxCompleted : Exception shutdown");
                ApplicationShutdown();
            }
        }

        /// <summary>
        /// Adds each item whose assistant field marks it as forced and whose os list contains
        /// m_OSVersion, then prunes superseded items. Any exception returns false, keeping the
        /// items added so far and skipping the prune.
        /// </summary>
        private bool ParsingUpdateItem(string szIdxFilePath)
        {
            try
            {
                XmlDocument oXmlDocument = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the downloaded XML
                // are not fetched.
                oXmlDocument.XmlResolver = null;
                oXmlDocument.Load(szIdxFilePath);

                // Gets all notes
                XmlNodeList oXmlNodeList = oXmlDocument.SelectNodes("//item");

                String[] stringSeparatorscommand = new String[] { "%%" };
                String[] stringSeparatorscommandrun = new String[] { "%%" };
                String[] stringSeparatorsZip = new String[] { "," };

                foreach (XmlNode node in oXmlNodeList)
                {
                    InstallItem Item = new InstallItem();
                    Item.bIsDebugMode = bIsDebugMode;
                    // The name attribute is the fallback title; a description in the current
                    // language replaces it.
                    Item.szTitle = node.Attributes["name"].Value.ToString();

                    foreach (XmlElement element in node)
                    {
                        string chkl_id;
                        switch (element.Name.ToString())
                        {
                            // Every description sets the description text. One whose l_id equals
                            // the current LCID also sets the title from its title attribute, and
                            // if that attribute is missing the lookup throws and ends the parse.
                            // Each title seen is collected as well.
                            case "description":
                                Item.szDescription = element.InnerText.ToString().Trim();
                                chkl_id = "";
                                if (element.Attributes["l_id"] != null)
                                    chkl_id = element.Attributes["l_id"].Value.ToString().Trim();
                                if (chkl_id.Equals(Multi_Language.g_iLCID.ToString()))
                                {
                                    Item.szTitle = element.Attributes["title"].Value.ToString().Trim();
                                    Item.szDescription = element.InnerText.ToString().Trim();
                                }

                                if (element.Attributes["title"] != null)
                                    Item.szMultiLanguageTitle.Add(element.Attributes["title"].Value.ToString().Trim());
                                break;
                            case "type":
                                Item.szType = element.InnerText.ToString().Trim();
                                break;
                            // An item may list several hardware IDs, but date and version are
                            // single values, so the last hwid element that carries them wins.
                            case "hwid":
                                Item.szHWID.Add(element.InnerText.ToString().Trim());
                                if (element.Attributes["date"] != null)
                                    Item.szDriverDate = element.Attributes["date"].Value.ToString().Trim();
                                if (element.Attributes["version"] != null)
                                    Item.szDriverVersion = element.Attributes["version"].Value.ToString().Trim();
                                break;
                            case "os":
                                Item.szOS = element.InnerText.ToString().Trim();
                                break;
                            case "version":
                                Item.szVersion = element.InnerText.ToString().Trim();
                                break;
                            // The release date must parse as an integer, or the parse ends. Values
                            // at or above the fixed threshold mark the item for the companion-file
                            // check.
                            case "release-date":
                                Item.szReleaseData = element.InnerText.ToString().Trim();
                                int iRelease = Convert.ToInt32(Item.szReleaseData);
                                if (iRelease >= 1467331200)
                                    Item.bSecurityMD5Update = true;
                                break;
                            // The local file name is the last '/' segment of the URL. The
                            // companion URL inserts the fixed suffix before the last four
                            // characters, e.g. ".../pkg.zip" becomes ".../pkg-1467331200.zip",
                            // which assumes a four-character extension.
                            case "zip-path":
                                Item.szZipPath = URL_BRIVERIA + element.InnerText.ToString().Trim();
                                string[] arr = Item.szZipPath.Split('/');
                                Item.szLoaclZipFileName = arr[arr.Length - 1].ToString();
                                int nameLength = Item.szZipPath.Length;
                                Item.szZipMD5Path = Item.szZipPath.Insert(nameLength - 4, "-1467331200");
                                break;
                            // Text before the first "%%" is the executable and text after it is
                            // the command line. For example, "setup.exe%%-s" gives "setup.exe" and
                            // "-s"; further parts are ignored.
                            case "execute":
                                string[] arrExec = element.InnerText.ToString().Trim().Split(stringSeparatorscommand, StringSplitOptions.None);
                                Item.szExe = arrExec[0];
                                if (arrExec.Length > 1)
                                    Item.szCommandLine = arrExec[1];
                                break;
                            // The index value is both the dictionary key and the name of the
                            // item's subfolder under the temp folder.
                            case "index":
                                Item.szIndex = element.InnerText.ToString().Trim();
                                Item.szFileIndexPath = m_szForceUpdateTemp + "\\" + Item.szIndex;
                                break;
                            case "reboot":
                                Item.bNeedReboot = element.InnerText.ToString().Trim().Equals("1") ? true : false;
                                break;
                            // Only the first "%%" part is checked: an F in either case anywhere in
                            // it marks the item as forced, and only forced items are ever added.
                            case "assistant":
                                bool bForceEC = false;
                                string[] arrForce = element.InnerText.ToString().Trim().Split(stringSeparatorscommandrun, StringSplitOptions.None);
                                if (arrForce.Length > 0)
                                {
                                    if (arrForce[0].Contains("F") || arrForce[0].Contains("f"))
                                        bForceEC = true;
                                }
                                if (bForceEC)
                                {
                                    Debug.WriteLine("[BRIVERIA Force Update] force Item : " + Item.szTitle);
                                    Item.bIsFourceItem = true;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // Tokens match whole and untrimmed. On 64-bit Windows 10,
                    // "Win8_1(64),Win10(64)" matches, but "Win10" alone does not, and neither does
                    // a token with a leading space.
                    string[] arrOSVersion = Item.szOS.Split(stringSeparatorsZip, StringSplitOptions.None);
                    if (arrOSVersion.Contains(m_OSVersion))
                    {
                        if (Item.bIsFourceItem == true)
                        {
                            Debug.WriteLine("[BRIVERIA Force Update] Add Item Name : " + Item.szTitle + " , Version : " + Item.szVersion.ToString());
                            // Keys are index values, so a second item with the same index throws
                            // here and ends the parse.
                            m_IdxFileItemArray.Add(Item.szIndex, Item);
                            if (Item.szType.Equals("BIOS"))
                                bHasBiosItem = true;
                            if (Item.szType.Equals("driver"))
                                bHasDriverItem = true;
                            if (Item.szType.Equals("AP"))
                                bHasUtilityItem = true;
                        }

                    }

                }
                // Pruning happens only after every item is read, so each one is compared against
                // the full set.
                RemoveDuplicateItem(m_IdxFileItemArray);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rebuilds m_IdxFileItemArray by inserting BIOS items first, then driver items, then AP
        /// items, in the order their keys are read. ScheduleUpdateItem therefore installs firmware
        /// before drivers and drivers before utilities. Items of any other type are dropped.
        /// TempItemArray is never cleared, so the method relies on being called once.
        /// </summary>
        private void ReSortUpdateItem()
        {
            string[] Keys = m_IdxFileItemArray.Keys.ToArray();
            foreach (string key in Keys)
            {
                InstallItem TempItem = m_IdxFileItemArray[key];
                TempItemArray.Add(TempItem.szIndex, TempItem);
            }
            string[] TempKeys = TempItemArray.Keys.ToArray();
            m_IdxFileItemArray.Clear();
            foreach (string key in TempKeys)
            {
                InstallItem TempItem = TempItemArray[key];
                if (TempItem.szType.Equals("BIOS"))
                {
                    m_IdxFileItemArray.Add(TempItem.szIndex, TempItem);
                }
            }
            foreach (string key in TempKeys)
            {
                InstallItem TempItem = TempItemArray[key];
                if (TempItem.szType.Equals("driver"))
                {
                    m_IdxFileItemArray.Add(TempItem.szIndex, TempItem);
                }
            }
            foreach (string key in TempKeys)
            {
                InstallItem TempItem = TempItemArray[key];
                if (TempItem.szType.Equals("AP"))
                {
                    m_IdxFileItemArray.Add(TempItem.szIndex, TempItem);
                }
            }
        }

        /// <summary>
        /// Removes items that another candidate of the same type supersedes. For AP and driver
        /// items the other item must also have the same title; BIOS items compete regardless of
        /// title. An item goes when its version is not greater than the other's and the two strings
        /// differ. Items outside the current OS are removed too.
        /// </summary>
        private void RemoveDuplicateItem(Dictionary<string, InstallItem> Array)
        {
            string[] Keys;
            String[] stringSeparatorsZip = new String[] { "," };
            List<string> RemoveList = new List<string>();
            Keys = Array.Keys.ToArray();
            foreach (string key in Keys)
            {
                InstallItem TempItem = Array[key];
                string[] arrTempItemOSVersion = TempItem.szOS.Split(stringSeparatorsZip, StringSplitOptions.None);
                if (arrTempItemOSVersion.Contains(m_OSVersion))
                {
                    string[] Item_Keys;
                    Item_Keys = Array.Keys.ToArray();
                    foreach (string Item_key in Item_Keys)
                    {
                        InstallItem Item = Array[Item_key];
                        string[] arrItemOSVersion = Item.szOS.Split(stringSeparatorsZip, StringSplitOptions.None);
                        if (arrItemOSVersion.Contains(m_OSVersion))
                        {
                            if (TempItem.szType.Equals(Item.szType))
                            {
                                if (TempItem.szType.Equals("AP") || TempItem.szType.Equals("driver"))
                                {
                                    if (TempItem.szTitle.Equals(Item.szTitle))
                                    {
                                        // Example with equal titles and versions "1.2" and "1.10":
                                        // VersionCompare("1.2","1.10") is false and the strings
                                        // differ, so "1.2" is removed, while the reverse
                                        // comparison keeps "1.10". An item compared with itself
                                        // stays because the strings are equal.
                                        if (!VersionCompare(TempItem.szVersion, Item.szVersion) && !TempItem.szVersion.Equals(Item.szVersion))
                                        {
                                            RemoveList.Add(key);
                                            break;
                                        }
                                    }
                                }
                                else if (TempItem.szType.Equals("BIOS"))
                                {
                                    // With BIOS versions "301" and "305", only "305" survives; two
                                    // BIOS items with identical version strings are both kept.
                                    if (!VersionCompare(TempItem.szVersion, Item.szVersion) && !TempItem.szVersion.Equals(Item.szVersion))
                                    {
                                        RemoveList.Add(key);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    RemoveList.Add(key);
                }
            }
            // Removal waits until after the scan, so later comparisons still see items already
            // marked.
            foreach (string key in RemoveList)
            {
                Array.Remove(key);
            }
        }
        /// <summary>
        /// Builds one ItemControl per remaining item, in dictionary order, passing 1 for BIOS, 2
        /// for driver and 3 for anything else. The control is stored on the item so install steps
        /// can change its state. The window is then shown.
        /// </summary>
        private void ShowUpdateItem()
        {
            if (m_IdxFileItemArray.Count() > 0)
            {
                UpdateItemsPanel.Children.Clear();

                string[] keys = m_IdxFileItemArray.Keys.ToArray();

                foreach (string key in keys)
                {
                    InstallItem TempItem = m_IdxFileItemArray[key];
                    ItemControl TempItemControl;

                    if (TempItem.szType.Equals("BIOS"))
                    {
                        TempItemControl = new ItemControl(1);
                    }
                    else if (TempItem.szType.Equals("driver"))
                    {
                        TempItemControl = new ItemControl(2);
                    }
                    else
                    {
                        TempItemControl = new ItemControl(3);
                    }
                    TempItemControl.ItemName.Text = TempItem.szTitle;
                    TempItemControl.ItemName.ToolTip = TempItem.szTitle;
                    TempItemControl.ItemVersion.Text = TempItem.szVersion;
                    TempItemControl.ItemVersion.ToolTip = TempItem.szVersion;
                    UpdateItemsPanel.Children.Add(TempItemControl);
                    TempItem.UIObject = TempItemControl;
                }
            }
            this.Visibility = Visibility.Visible;
            ShowInTaskbar = true;
        }

        /// <summary>
        /// Confirm disables the button and starts the run at iUpdateInedx. Finish deletes the temp
        /// folder and exits. Reboot deletes the temp folder and calls shutdown.exe to restart, or
        /// to power off when the PE202 updater was used.
        /// </summary>
        private void BtnPopOK_Click(object sender, RoutedEventArgs e)
        {
            switch (mButtonStatus)
            {
                case ButtonStatus.Confirm:
                    {
                        BtnPopOK.IsEnabled = false;
                        // The status argument is ignored at index 0. After the low-battery
                        // message, the button is enabled again while still in Confirm, so pressing
                        // it retries the same item at the same index.
                        ScheduleUpdateItem(iUpdateInedx, 2);
                        if (bNeedRecord)
                            RecordUseCount();
                        break;
                    }
                case ButtonStatus.Finish:
                    {
                        ApplicationShutdown();
                        break;
                    }
                case ButtonStatus.Reboot:
                    {
                        if (Directory.Exists(m_szForceUpdateTemp))
                            Directory.Delete(m_szForceUpdateTemp, true);
                        if (!bIsSecureBIOSUpdate)
                            System.Diagnostics.Process.Start("shutdown.exe", "-r -t 0");
                        else
                            System.Diagnostics.Process.Start("shutdown.exe", "-s -t 0");
                        break;
                    }
            }
        }

        /// <summary>
        /// Deletes the temp folder, ignoring any error so that a locked file cannot block exit,
        /// then ends the application.
        /// </summary>
        private void ApplicationShutdown()
        {
            try
            {
                if (Directory.Exists(m_szForceUpdateTemp))
                    Directory.Delete(m_szForceUpdateTemp, true);
            }
            catch(Exception)
            {
            }
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs on the UI thread and advances the install run. It marks the previous item with
        /// iStatus (2 on success paths, 0 on failure paths), then starts the item at iInedx. Past
        /// the end, it re-enables the button as Finish or Reboot. Index 0 has no previous item, and
        /// any exception ends the application.
        /// </summary>
        private void ScheduleUpdateItem(int iInedx, int iStatus)
        {
            try
            {
                InstallDescription.Text = "";
                PercentNumber.Text = "";
                UpdateProgress.Value = 0;

                if (iInedx != 0)
                {
                    mUpdatingItem.UIObject.ItemStateChange(iStatus);
                }

                // The key array is taken fresh on each call, so the run depends on
                // m_IdxFileItemArray staying unchanged after ReSortUpdateItem.
                string[] keys = m_IdxFileItemArray.Keys.ToArray();

                if (iInedx < keys.Count())
                {                    
                    InstallItem TempItem = m_IdxFileItemArray[keys[iInedx]];                    
                    UpdateItem(TempItem);
                }
                else
                {
                    BtnPopOK.IsEnabled = true;
                    Percent.Visibility = Visibility.Hidden;
                    PercentNumber.Visibility = Visibility.Hidden;
                    if (bNeedReboot == false)
                    {
                        mButtonStatus = ButtonStatus.Finish;
                        BtnPopOK.Content = Multi_Language.Translate("Finish");
                    }
                    else
                    {
                        mButtonStatus = ButtonStatus.Reboot;
                        BtnPopOK.Content = Multi_Language.Translate("Reboot");
                    }
                }
            }
            catch (Exception)
            {
                ApplicationShutdown();
            }
        }

        /// <summary>
        /// Makes TempItem current, adds its reboot request, marks its control as in progress (state
        /// 1), and downloads its zip on a worker task into a freshly recreated subfolder.
        /// Completion goes to DownloadZipCompleted for companion-file items, otherwise straight to
        /// ItemDownloadIdxCompleted. Always returns true.
        /// </summary>
        private bool UpdateItem(InstallItem TempItem)
        {
            mUpdatingItem = null;
            mUpdatingItem = TempItem;
            bNeedReboot = bNeedReboot || mUpdatingItem.bNeedReboot;
            ProgressPercentageValue(0);
            TextDescription.Text = mUpdatingItem.szDescription;
            InstallDescription.Text = Multi_Language.Translate("Install") + " :" + mUpdatingItem.szTitle + " ...";
            mUpdatingItem.UIObject.ItemStateChange(1);
            Task downloadTask = Task.Factory.StartNew(() =>
            {
                WebClient webClient = new WebClient();
                webClient.Proxy = null;
                if (mUpdatingItem.bSecurityMD5Update)
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadZipCompleted);
                else
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(ItemDownloadIdxCompleted);
                // BIOS items get no download progress because their bar later counts flash blocks
                // instead.
                if (!mUpdatingItem.szType.Equals("BIOS"))
                    webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                // The item folder is emptied first so that extraction does not meet files from an
                // earlier attempt.
                if (Directory.Exists(mUpdatingItem.szFileIndexPath))
                    Directory.Delete(mUpdatingItem.szFileIndexPath, true);
                Directory.CreateDirectory(mUpdatingItem.szFileIndexPath);
                mUpdatingItem.szIndexZipFileName = mUpdatingItem.szFileIndexPath + "\\" + mUpdatingItem.szLoaclZipFileName;
                webClient.DownloadFileAsync(new Uri(mUpdatingItem.szZipPath), mUpdatingItem.szIndexZipFileName);
            });
            return true;
        }

        /// <summary>
        /// Maps download percent onto the first 70 of the bar and ignores updates up to 15%; for
        /// example, 50% shows 35 and 100% shows 70. The driver path later sets 80 and then 100. The
        /// dispatcher is needed because the download was started from a worker task.
        /// </summary>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage > 15)
            {
                this.Dispatcher.Invoke(new Action<double>(ProgressPercentageValue), e.ProgressPercentage * 0.7);
            }
        }

        /// <summary>
        /// If the zip download failed, the item is skipped with status 0. Otherwise the companion
        /// is saved beside the zip under the zip's name with the suffix inserted before its last
        /// four characters, and its completion goes to ItemDownloadIdxCompleted.
        /// </summary>
        protected void DownloadZipCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    iUpdateInedx = iUpdateInedx + 1;
                    this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
                    return;
                }
                else
                {
                    WebClient webClient = new WebClient();
                    webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(ItemDownloadIdxCompleted);

                    string[] arr = mUpdatingItem.szZipPath.Split('/');
                    int nameLength = arr[arr.Length - 1].ToString().Length;
                    string szZipMD5Path = arr[arr.Length - 1].ToString().Insert(nameLength - 4, "-1467331200");
                    mUpdatingItem.szLoaclZipMD5FileName = mUpdatingItem.szFileIndexPath + "\\" + szZipMD5Path;
                    webClient.DownloadFileAsync(new Uri(mUpdatingItem.szZipMD5Path), mUpdatingItem.szLoaclZipMD5FileName);
                }

            }
            catch (Exception)
            {
                iUpdateInedx = iUpdateInedx + 1;
                this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
            }
        }

        /// <summary>
        /// Called through the dispatcher with the block count, so that WndProc's per-message
        /// increments end at the full bar.
        /// </summary>
        private void progressMaxValue(double iValue)
        {
            UpdateProgress.Maximum = (double)iValue;
        }

        /// <summary>
        /// Shows the raw value unformatted (e.g. 35 or 80) and moves the bar to it.
        /// </summary>
        private void ProgressPercentageValue(double iValue)
        {
            PercentNumber.Text = iValue.ToString();
            UpdateProgress.Value = iValue;
        }
        /// <summary>
        /// Checks the download result and, for companion items, the native package check on the zip
        /// and its companion. On success it extracts into the item folder and dispatches by type;
        /// otherwise it skips the item with status 0. For companion items, e.Error belongs to the
        /// companion download.
        /// </summary>
        private void ItemDownloadIdxCompleted(object sender, AsyncCompletedEventArgs e)
        {
            bool bSecurityMD5Result = e.Error == null;
            try
            {

                if (bSecurityMD5Result && mUpdatingItem.bSecurityMD5Update)
                    bSecurityMD5Result = BRIVERIA_Check_Package_MD5(mUpdatingItem.szIndexZipFileName, mUpdatingItem.szLoaclZipMD5FileName);

                if (bSecurityMD5Result)
                {
                    // Three chained tasks: extract, run the installer for the item's type, then
                    // skip the item if either step threw. t.Wait() rethrows an extraction failure,
                    // so the middle task faults and the last task sees it.
                    Task unZipTask = Task.Factory.StartNew(() =>
                    {
                        System.IO.Compression.ZipFile.ExtractToDirectory(mUpdatingItem.szIndexZipFileName, mUpdatingItem.szFileIndexPath);
                    }).ContinueWith(t =>
                    {
                        t.Wait();
                        if (mUpdatingItem.szType.Equals("BIOS"))
                        {
                            m_FlashBIOSStatus = PE_FUNC_NONE;
                            UpdateBIOS(mUpdatingItem);
                        }
                        else if (mUpdatingItem.szType.Equals("driver"))
                        {
                            UpdateDriverAndAp(mUpdatingItem);
                        }
                        else if (mUpdatingItem.szType.Equals("AP"))
                        {
                            UpdateDriverAndAp(mUpdatingItem);
                        }
                    }).ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            iUpdateInedx = iUpdateInedx + 1;
                            this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
                        }
                    });
                }
                else
                {
                    Debug.WriteLine("[BRIVERIA Force BIOS Update] UpdateBIOS : MD5 Error   " + mUpdatingItem.szMultiLanguageTitle);
                    iUpdateInedx = iUpdateInedx + 1;
                    this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
                }


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the PEUpdater.exe sequence. Without BIOSInfo.ini it first runs -GetROMInfo;
        /// otherwise it goes straight to -GetFileInfo on the item's executable. The step code is
        /// set before Start so the exit handler reads the right step.
        /// </summary>
        private void UpdateBIOS(InstallItem TempItem)
        {
            if (!File.Exists(m_szBIOSInfoIni))
            {
                m_BIOSProcess.StartInfo.Arguments = PE_COMMAND_GETROMINFO;
                m_FlashBIOSStatus = PE_FUNC_TYPE_GETROMINFO;
                m_BIOSProcess.Start();
                Debug.WriteLine("[BRIVERIA Force BIOS Update] UpdateBIOS : PE_FUNC_TYPE_GETROMINFO");
            }
            else
            {
                m_BIOSProcess.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + mUpdatingItem.szFileIndexPath + "\\" + mUpdatingItem.szExe;
                m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                m_BIOSProcess.Start();
                Debug.WriteLine("[BRIVERIA Force BIOS Update] UpdateBIOS : PE_FUNC_TYPE_GETFILEINFO");
            }

        }
        /// <summary>
        /// Exit handler for each PEUpdater.exe run. It runs off the UI thread, so UI work goes
        /// through the dispatcher. The steps run GetROMInfo, GetFileInfo, GetBlocks, then
        /// FlashBIOS. A non-zero exit code before flashing skips the item with status 0 after a
        /// one-second pause.
        /// </summary>
        protected void BIOSStepInstallFinish(object sender, EventArgs e)
        {
            switch (m_FlashBIOSStatus)
            {
                case PE_FUNC_TYPE_GETROMINFO:
                    {
                        Debug.WriteLine("[BRIVERIA Force BIOS Update] BIOSStepInstallFinish : return PE_FUNC_TYPE_GETROMINFO");
                        if (m_BIOSProcess.ExitCode == 0)
                        {
                            m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                            m_BIOSProcess.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + mUpdatingItem.szFileIndexPath + "\\" + mUpdatingItem.szExe;
                            m_BIOSProcess.Start();
                            Debug.WriteLine("[BRIVERIA Force BIOS Update] BIOSStepInstallFinish : start PE_FUNC_TYPE_GETFILEINFO");
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(1000);
                            iUpdateInedx = iUpdateInedx + 1;
                            this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
                        }
                    }
                    break;

                case PE_FUNC_TYPE_GETFILEINFO:
                    {
                        Debug.WriteLine("[BRIVERIA Force BIOS Update] BIOSStepInstallFinish : return PE_FUNC_TYPE_GETFILEINFO");
                        Debug.WriteLine("[BRIVERIA Force BIOS Update] m_BIOSProcess.ExitCode : " + m_BIOSProcess.ExitCode.ToString());
                        // After GetFileInfo, CheckStatus in the INI decides what happens: "0" goes
                        // on to GetBlocks, "80002000" shows the battery message and waits for the
                        // user, "80000022" retries GetFileInfo once with the PE202 updater, and
                        // any other value skips the item.
                        if (m_BIOSProcess.ExitCode == 0)
                        {
                            m_FlashBIOSStatus = PE_FUNC_TYPE_GETBLOCKS;
                            if (File.Exists(m_szBIOSInfoIni))
                            {
                                StringBuilder sbCheckStatus = new StringBuilder(255);
                                GetPrivateProfileString("File Information", "CheckStatus", "", sbCheckStatus, 255, m_szBIOSInfoIni);
                                if (!sbCheckStatus.ToString().Equals("0"))
                                {
                                    Debug.WriteLine("[BRIVERIA Force BIOS Update] CheckStatus :" + sbCheckStatus.ToString());
                                    if (sbCheckStatus.ToString().Equals("80002000"))
                                    {

                                        // The item is neither advanced nor skipped here. Its
                                        // control goes back to state 0 and the button is enabled
                                        // again in Confirm state, so the user can retry.
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            string szDescription = Multi_Language.Translate("BIOS cannot be updated if AC is not plugged and the battery capacity is under 20%");
                                            MessageBoxShow(szDescription, 0);
                                            mUpdatingItem.UIObject.ItemStateChange(0);
                                            InstallDescription.Text = "";
                                            PercentNumber.Text = "";
                                            BtnPopOK.IsEnabled = true;
                                        });

                                        break;
                                    }
                                    else if (sbCheckStatus.ToString().Equals("80000022"))   // Secure BIOS
                                    {
                                        // The switch happens once. If the PE202 updater reports
                                        // the same status, the code falls through to GetBlocks
                                        // with it, and the new FileName stays for any later BIOS
                                        // item.
                                        if (!m_BIOSProcess.StartInfo.FileName.Equals(szCurrentPath + "\\PE202\\PEUpdater.exe"))
                                        {
                                            m_BIOSProcess.StartInfo.FileName = szCurrentPath + "\\PE202\\PEUpdater.exe";
                                            m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                                            m_BIOSProcess.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + mUpdatingItem.szFileIndexPath + "\\" + mUpdatingItem.szExe;
                                            m_BIOSProcess.Start();
                                            bIsSecureBIOSUpdate = true;
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                        iUpdateInedx = iUpdateInedx + 1;
                                        this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
                                        break;
                                    }
                                }
                                Debug.WriteLine("[BRIVERIA Force BIOS Update] BIOSStepInstallFinish : PE_COMMAND_GETBLOCKS [ " + mUpdatingItem.szFileIndexPath + "\\" + mUpdatingItem.szExe + " ]");
                                // Uses the same executable argument as GetFileInfo; the step code
                                // was already set to GETBLOCKS above.
                                m_BIOSProcess.StartInfo.Arguments = PE_COMMAND_GETBLOCKS + mUpdatingItem.szFileIndexPath + "\\" + mUpdatingItem.szExe;
                                m_BIOSProcess.Start();
                            }

                        }
                        else
                        {
                            System.Threading.Thread.Sleep(1000);
                            iUpdateInedx = iUpdateInedx + 1;
                            this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
                        }
                    }
                    break;
                case PE_FUNC_TYPE_GETBLOCKS:
                    {
                        if (m_BIOSProcess.ExitCode == 0)
                        {
                            // Blocks defaults to "0" when absent, and a zero count skips the item.
                            // For example, with 40 blocks each progress message adds 2.5%.
                            m_FlashBIOSStatus = PE_FUNC_TYPE_FLASHBIOS;
                            StringBuilder sbBlocks = new StringBuilder(255);
                            GetPrivateProfileString("File Information", "Blocks", "0", sbBlocks, 255, m_szBIOSInfoIni);
                            double dBlocks = Convert.ToDouble(sbBlocks.ToString());
                            if (dBlocks != 0)
                            {
                                Debug.WriteLine("[BRIVERIA Force BIOS Update] BIOSStepInstallFinish : PE_FUNC_TYPE_GETBLOCKS progressMaxValue " + dBlocks.ToString());
                                this.Dispatcher.Invoke(new Action<double>(progressMaxValue), dBlocks);
                                Debug.WriteLine("[BRIVERIA Force BIOS Update] BIOSStepInstallFinish : PE_COMMAND_FLASHBIOS [ " + mUpdatingItem.szFileIndexPath + "\\" + mUpdatingItem.szExe + " ]");
                                m_BIOSProcess.StartInfo.Arguments = PE_COMMAND_FLASHBIOS + mUpdatingItem.szFileIndexPath + "\\" + mUpdatingItem.szExe;
                                m_BIOSProcess.Start();
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(1000);
                                iUpdateInedx = iUpdateInedx + 1;
                                this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
                            }
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(1000);
                            iUpdateInedx = iUpdateInedx + 1;
                            this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 0);
                        }
                    }
                    break;
                case PE_FUNC_TYPE_FLASHBIOS:
                    {
                        // A zero exit code counts as flashed: it forces a reboot at the end and
                        // marks the item with status 2. Any other code gives status 0.
                        bool bFlashed = m_BIOSProcess.ExitCode == 0;
                        bNeedReboot = bNeedReboot || bFlashed;
                        System.Threading.Thread.Sleep(1000);
                        iUpdateInedx = iUpdateInedx + 1;
                        this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, bFlashed ? 2 : 0);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the item's executable and command line from the item folder, hidden, after setting
        /// the bar to 80; InstallFinish handles its exit. If Start throws, the calling continuation
        /// faults and the item is skipped.
        /// </summary>
        private void UpdateDriverAndAp(InstallItem TempItem)
        {
            bool bSelfUpdate = false;
            string szSetupPath = mUpdatingItem.szFileIndexPath + "\\BriveriaSetup.ini";
            if (File.Exists(szSetupPath))
            {
                StringBuilder szText = new StringBuilder(255);
                GetPrivateProfileString("Software", "name", "", szText, 255, szSetupPath);
                bSelfUpdate = szText.ToString().Equals("BRIVERIA Manager") ? true : false;
                Debug.WriteLine("[BRIVERIA Force Update] Self");
            }

            this.Dispatcher.Invoke(new Action<double>(ProgressPercentageValue), 80);

            Process dProcess = new Process();

            dProcess.StartInfo.FileName = mUpdatingItem.szExe;
            dProcess.StartInfo.Arguments = mUpdatingItem.szCommandLine;
            dProcess.StartInfo.WorkingDirectory = mUpdatingItem.szFileIndexPath;
            dProcess.StartInfo.ErrorDialog = true;
            dProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            dProcess.EnableRaisingEvents = true;
            dProcess.Exited += InstallFinish;
            dProcess.Start();
        }
        /// <summary>
        /// The installer's exit code is not read. Any exit sets the bar to 100, waits a second and
        /// marks the item with status 2 before the next item starts.
        /// </summary>
        protected void InstallFinish(object sender, EventArgs e)
        {
            Debug.WriteLine("[BRIVERIA Force Update] InstallFinish");
            this.Dispatcher.Invoke(new Action<double>(ProgressPercentageValue), 100);

            System.Threading.Thread.Sleep(1000);
            iUpdateInedx = iUpdateInedx + 1;
            this.Dispatcher.Invoke(new Action<int, int>(ScheduleUpdateItem), iUpdateInedx, 2);
        }
        private void BtnSmall_Click_1(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Returns true only when A is strictly greater than B. A leading V or v is dropped, and
        /// the parts, split on '.' or ',', are compared as numbers in turn, with missing parts of B
        /// counted as 0. For example, "V1.10" vs "1.9" is true, while "2.0" vs "2.0.1" is false
        /// because B's extra parts are never read. Empty, null or non-numeric input returns false.
        /// </summary>
        private bool VersionCompare(string szVersionA, string szVersionB)
        {
            try
            {
                if (szVersionA[0] == 'V' || szVersionA[0] == 'v')
                    szVersionA = szVersionA.Substring(1, szVersionA.Length - 1);

                if (szVersionB[0] == 'V' || szVersionB[0] == 'v')
                    szVersionB = szVersionB.Substring(1, szVersionB.Length - 1);

                String[] szVersionAArray = szVersionA.Split(',', '.');
                String[] szVersionBArray = szVersionB.Split(',', '.');


                for (int i = 0; i < szVersionAArray.Count(); i++)
                {
                    double itemA = Convert.ToDouble(szVersionAArray[i]);
                    double itemB = i < szVersionBArray.Count() ? Convert.ToDouble(szVersionBArray[i]) : 0;

                    if (itemA > itemB)
                        return true;
                    else if (itemA < itemB)
                        return false;
                    else if (itemA == itemB)
                        continue;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// True only when A parses to a later date than B, using the current culture. Equal dates,
        /// null or unparsable text give false.
        /// </summary>
        private bool DateCompare(string szDateA, string szDateB)
        {
            bool bBigger = false;
            try
            {
                DateTime oDateTimeA = DateTime.Parse(szDateA);
                DateTime oDateTimeB = DateTime.Parse(szDateB);

                int result = DateTime.Compare(oDateTimeA, oDateTimeB);
                if (result > 0)
                    bBigger = true;
                else
                    bBigger = false;

            }
            catch (Exception)
            {
                return false;
            }
            return bBigger;
        }
        /// <summary>
        /// Drops BIOS items whose version is not greater than the firmware's own SMBIOS type 0
        /// version; e.g. item "305" stays against installed "303" but goes against "305". An
        /// exception stops filtering and keeps the rest.
        /// </summary>
        private void CompareBiosItem()
        {
            try
            {
                string[] Keys = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in Keys)
                {
                    InstallItem Item = m_IdxFileItemArray[key];
                    if (Item.szType.Equals("BIOS"))
                    {
                        Debug.WriteLine("[BRIVERIA Force Update] Compare BIOS : " + Item.szVersion.ToString() + " : " + SMBiosReader.Type0.BIOSVersion.ToString());
                        if (!VersionCompare(Item.szVersion, SMBiosReader.Type0.BIOSVersion))
                            m_IdxFileItemArray.Remove(key);
                    }
                }
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Lists every present device through SetupAPI, recording its hardware ID string plus the
        /// driver date and version from its class key. A driver item is kept only when one of its
        /// hardware IDs occurs in some device's ID and its driver version or date is newer. An
        /// exception leaves the remaining items unfiltered.
        /// </summary>
        private void CompareDriverItem()
        {
            try
            {
                bool result = true;
                Guid guid = Guid.Empty;
                uint iValue;
                int iBufferSize = 0;
                int lastError;
                StringBuilder sbHWID = new StringBuilder();
                StringBuilder sbDriverID = new StringBuilder(512);
                int Capacity = sbDriverID.Capacity;

                IntPtr devInfo = SetupDiGetClassDevs(ref guid, 0, IntPtr.Zero, DIGCF.DIGCF_ALLCLASSES | DIGCF.DIGCF_PRESENT);
                if (devInfo != INVALID_HANDLE_VALUE)
                {
                    // get all of the devices
                    uint i = 0;
                    while (result)
                    {
                        SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                        // The size is set on each fresh struct before the enumeration call, as the
                        // API requires.
                        deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);

                        // Get the device info element for current index
                        result = SetupDiEnumDeviceInfo(devInfo, i, ref deviceInfoData);
                        if (result)
                        {
                            // Clear box
                            sbHWID.Clear();
                            sbDriverID.Clear();
                            iBufferSize = 0;
                            Capacity = sbDriverID.Capacity;

                            // Iterate to get the required buffer size for HWID
                            while (!SetupDiGetDeviceRegistryProperty(devInfo, ref deviceInfoData, SPDRP_HARDWAREID, out iValue, sbHWID, iBufferSize, ref iBufferSize))
                            {
                                lastError = Marshal.GetLastWin32Error();

                                // Buffer is not sufficient, create a larger one
                                if (lastError == ERROR_INSUFFICIENT_BUFFER)
                                {
                                    sbHWID = new StringBuilder(iBufferSize);
                                }
                                else
                                    break;
                            }

                            if (sbHWID != null)
                            {
                                InstalledDriver item = new InstalledDriver();
                                item.szHWID = sbHWID.ToString();

                                // Get the driver ID
                                if (SetupDiGetDeviceRegistryProperty(devInfo, ref deviceInfoData, SPDRP_DRIVER, out iValue, sbDriverID, Capacity, ref Capacity))
                                    item.szDriverID = sbDriverID.ToString();

                                // If the key is missing, date and version stay null, which makes
                                // VersionCompare and DateCompare return false for that device.
                                using (RegistryKey dRegKey = Registry.LocalMachine.OpenSubKey(DriverRegistryKey + "\\" + item.szDriverID))
                                {
                                    item.szReleaseDate = (string)dRegKey?.GetValue(@"DriverDate");
                                    item.szVersion = (string)dRegKey?.GetValue(@"DriverVersion");
                                }

                                // Devices whose hardware ID could not be read end with an empty
                                // string and are skipped.
                                if (!item.szHWID.Equals(""))
                                {
                                    m_InstalledDriverArray.Add(item);
                                }
                            }
                        }
                        i++;
                    }
                    // Enumeration stops at the first index where SetupDiEnumDeviceInfo fails,
                    // after which the list is released.
                    SetupDiDestroyDeviceInfoList(devInfo);
                }

                {
                    string[] Keys = m_IdxFileItemArray.Keys.ToArray();
                    foreach (string key in Keys)
                    {
                        InstallItem Item = m_IdxFileItemArray[key];
                        if (Item.szType.Equals("driver"))
                        {
                            string[] arrItemOSVersion = Item.szOS.Split(',');
                            if (arrItemOSVersion.Contains(m_OSVersion))
                            {
                                bool bCompare = false;
                                foreach (string szHWID in Item.szHWID)
                                {
                                    foreach (InstalledDriver InstalledItem in m_InstalledDriverArray)
                                    {
                                        // Matching is by substring, and only the first matching
                                        // device is checked for each hardware ID. Any hardware ID
                                        // with a newer match keeps the item; no match at all
                                        // removes it.
                                        bool iMatch = InstalledItem.szHWID.IndexOf(szHWID) == -1 ? false : true;
                                        if (iMatch)
                                        {
                                            if (VersionCompare(Item.szDriverVersion, InstalledItem.szVersion))
                                                bCompare = true;
                                            else if (DateCompare(Item.szDriverDate, InstalledItem.szReleaseDate))
                                                bCompare = true;
                                            break;
                                        }

                                    }

                                }
                                if (!bCompare)
                                {
                                    m_IdxFileItemArray.Remove(key);
                                }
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
        /// Reads installed programs that have a DisplayName from the Uninstall key, then filters AP
        /// items. An item that lists hardware IDs needs one of them in m_InstalledDriverArray. An
        /// item whose title equals an installed display name stays only if its version is greater.
        /// An item that is not installed is kept. If the key cannot be read, nothing is removed.
        /// </summary>
        private void CompareUtilityItem()
        {
            try
            {
                List<InstalledAP> m_InstalledAPArray = new List<InstalledAP>();
                string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    foreach (string skName in rk.GetSubKeyNames())
                    {
                        using (RegistryKey sk = rk.OpenSubKey(skName))
                        {
                            InstalledAP item = new InstalledAP();
                            item.szDisplayName = (string)sk.GetValue("DisplayName");
                            item.szDisplayVersion = (string)sk.GetValue("DisplayVersion");
                            if (item.szDisplayName != null)
                                m_InstalledAPArray.Add(item);
                        }
                    }
                }
                string[] Keys = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in Keys)
                {

                    InstallItem Item = m_IdxFileItemArray[key];
                    if (Item.szType.Equals("AP"))
                    {
                        if (Item.szHWID.Count > 0)
                        {
                            bool bCompare = false;
                            foreach (string szHWID in Item.szHWID)
                            {
                                bCompare = bCompare || CompareWithHWID(szHWID);
                            }
                            if (!bCompare)
                            {
                                m_IdxFileItemArray.Remove(key);
                                continue;
                            }
                        }
                        foreach (InstalledAP APItem in m_InstalledAPArray)
                        {
                            if (Item.szTitle.Equals(APItem.szDisplayName))
                            {
                                if(!VersionCompare(Item.szVersion, APItem.szDisplayVersion))
                                    m_IdxFileItemArray.Remove(key);
                                break;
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
        /// True when any recorded device hardware ID string contains szHWID. The list comes from
        /// CompareDriverItem; while it is empty the result is false.
        /// </summary>
        private bool CompareWithHWID(string szHWID)
        {
            bool bCompare = false;
            foreach (InstalledDriver InstalledItem in m_InstalledDriverArray)
            {
                bCompare = InstalledItem.szHWID.IndexOf(szHWID) == -1 ? false : true;
                if (bCompare)
                {
                    break;
                }
            }
            return bCompare;
        }
        /// <summary>
        /// Shows the module's message box and returns its result.
        /// </summary>
        private bool MessageBoxShow(string szDescription, int iMessageType)
        {
            WPF_MessageBox oMessageBox = new WPF_MessageBox(iMessageType, szDescription);
            return oMessageBox.ShowWPFMessageBox();
        }
    }
}
