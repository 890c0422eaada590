/*
 * Runs as a hidden WPF window that works out which update items apply to this machine and, if any
 * remain, shows them in a popup. The constructor reads SMBIOS data, the OS version and the install
 * root from HKLM, then downloads a .7z and then a .zip package named after the product; each
 * download's completion handler starts the next step, so DownloadIdxCompleted runs only after both
 * files arrive without error. It checks and decrypts the package into an XML index, parses the
 * items for the current OS tag into m_IdxFileItemArray, and then narrows that dictionary in a
 * fixed order: duplicates, the ignore list, drivers against present devices, BIOS against SMBIOS,
 * and utilities against the Uninstall registry. Whatever is left is listed; OK starts the manager
 * executable, Cancel just exits, and either button can first record the listed items in the ignore
 * list. Almost every failure path ends in AppShutdown, which deletes the temp folder and shuts the
 * application down.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using BIOSUpdate;

namespace RalriVo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// OS tags matched exactly against the comma-separated entries of each item's &lt;os&gt;
        /// element; the constructor picks one tag from the running Windows version and bitness.
        /// </summary>
        private const string Win_7_32 = "Win7";
        private const string Win_7_64 = "Win7(64)";
        private const string Win_8_32 = "Win8";
        private const string Win_8_64 = "Win8(64)";
        private const string Win_8_1_32 = "Win8_1";
        private const string Win_8_1_64 = "Win8_1(64)";
        private const string Win_10_32 = "Win10";
        private const string Win_10_64 = "Win10(64)";
        /// <summary>
        /// Tag used when the version is not 6.1, 6.2, 6.3 or 10.0, so that no item's OS list can
        /// match unless it contains this same text.
        /// </summary>
        private const string Not_Support = "NotSupport";

        /// <summary>
        /// Appended to the install root with its own leading backslash to form the folder that
        /// holds the downloads and the decrypted index.
        /// </summary>
        private const string szUpdateTempPath = "\\UpdateTemp";           //Temp folder
        private const string szForceUpdateTempFolder = "ForceUpdateTemp";

        /// <summary>
        /// Base addresses for the package downloads; the debug one is chosen only when the
        /// ForceDebug registry value exists.
        /// </summary>
        private const string URL_BRIVERIA_HTTP_DEBUG = "http://liveupdate01.vendor.example/pub/Vendor/LiveUpdate/Debug/";
        private const string URL_BRIVERIA_HTTP_RELEASE = "http://liveupdate01.vendor.example/pub/Vendor/LiveUpdate/Release/";

        /// <summary>
        /// Root of the device class keys; the driver key string read through SPDRP_DRIVER is
        /// appended to it to reach DriverDate and DriverVersion.
        /// </summary>
        private const string DriverRegistryKey = @"SYSTEM\CurrentControlSet\Control\Class";

        /// <summary>
        /// SetupAPI property codes and the Win32 error code that signals a buffer too small for the
        /// requested property.
        /// </summary>
        private const uint SPDRP_HARDWAREID = 0x00000001;
        private const uint SPDRP_DRIVER = 0x00000009;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// Used in the constructor to exit at once when a window with a particular title already
        /// exists.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Set by the ForceDebug registry value; it makes the debug marker visible and switches
        /// downloads to the debug base address.
        /// </summary>
        private bool bIsDebugMode = false;

        /// <summary>
        /// Full paths inside the temp folder, each named after the SMBIOS product name; the .7z and
        /// .zip hold the downloads and the .idx holds the decrypted XML index.
        /// </summary>
        private string m_DownloadedIdx;
        private string m_DownloadedIde;

        private string m_DownloadedIde7Z;
        private string m_DownloadedIdeZIP;

        /// <summary>
        /// INI file whose section names are item titles, each with a Version key; read by
        /// CompareIgonreLog and written by WriteToIgnoreList.
        /// </summary>
        private string m_IgnoreIni;
        /// <summary>
        /// One of the OS tag constants, chosen once in the constructor and used to filter every
        /// item.
        /// </summary>
        private string m_OSVersion;
        /// <summary>
        /// Install root read from the RootPath registry value; other paths are built by plain
        /// concatenation onto it.
        /// </summary>
        private string m_szCurrentPath;

        private string m_szUpdateTempPath;

        /// <summary>
        /// Download addresses for the .7z and .zip packages, built in the constructor from the base
        /// address, the family subfolder and the product name.
        /// </summary>
        private string szDownloadURL = ("");
        private string szDownloadURLZIP = ("");

        private DispatcherTimer m_ProcessTimer;

        /// <summary>
        /// Update items keyed by their &lt;index&gt; text; the compare steps remove entries from
        /// it, and whatever remains is shown and acted on.
        /// </summary>
        private Dictionary<string, InstallItem> m_IdxFileItemArray;
        /// <summary>
        /// Hardware IDs and driver data of present devices, filled by CompareDriverItem and read
        /// again by CompareWithHWID, so the driver check must run before the utility check.
        /// </summary>
        private List<InstalledDriver> m_InstalledDriverArray = new List<InstalledDriver>();

        /// <summary>
        /// Set by CompareIgonreLog from the items left after the ignore list; they decide whether
        /// the BIOS and utility checks run.
        /// </summary>
        private bool bHasBiosItem, bHasDriverItem, bHasUtilityItem;
        private bool bPanelIsShowing;
        private bool bReturnFromSuspend;
        private IntPtr INVALID_HANDLE_VALUE;

        /// <summary>
        /// Result of RecordInit; RecordNotice is called only when it is true.
        /// </summary>
        private bool bNeedRecord = false;

        /// <summary>
        /// SetupAPI calls used by CompareDriverItem to enumerate every present device and read its
        /// properties.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, uint Enumerator, IntPtr HwndParent, DIGCF Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out UInt32 propertyRegDataType, StringBuilder propertyBuffer, int propertyBufferSize, ref Int32 requiredSize);

        /// <summary>
        /// Device record filled by SetupDiEnumDeviceInfo; cbSize must be set to Marshal.SizeOf of
        /// the struct before each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        };

        /// <summary>
        /// Flags for SetupDiGetClassDevs; CompareDriverItem combines PRESENT and ALLCLASSES, so the
        /// empty class GUID it passes does not restrict the device list.
        /// </summary>
        [Flags]
        public enum DIGCF : int
        {
            DIGCF_DEFAULT = 0x00000001,
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }

        /// <summary>
        /// Usage recording entry points; this window calls only RecordInit and, when updates are
        /// shown, RecordNotice.
        /// </summary>
        [DllImport("UIImprovmentHelper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool RecordInit(String strAPPID);

        [DllImport("UIImprovmentHelper.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RecordUseTime(Int32 iMinute);

        [DllImport("UIImprovmentHelper.dll")]
        public static extern void RecordUseCount();

        [DllImport("UIImprovmentHelper.dll")]
        public static extern void RecordNotice();

        [DllImport("FbkGo.dll", CharSet = CharSet.Unicode)]
        private static extern bool FeedbackFileDecrypt(string szFbkString,string szModuleName);

		/// <summary>
		/// Native routines that take the two downloaded packages: the check receives both the .7z
		/// and the .zip paths, and the decrypt writes the .7z into the .idx path that
		/// ParsingUpdateItem loads.
		/// </summary>
		[DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool BRIVERIA_DecryptFile_NEW(string szSourceFile, string szDestinationFile);

		[DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern bool BRIVERIA_Check_Index_MD5(string szSourceFile, string szDestinationFile);

        public MainWindow()
        {            
            try
            {
                InitializeComponent();
                // The window stays hidden and out of the taskbar until ShowUpdateItem decides
                // there is something to show.
                this.Visibility = Visibility.Hidden;
                this.ShowInTaskbar = false;

                bNeedRecord = RecordInit("00000000-0000-0000-0000-000000000000");                

                // When a window with this title exists, the process exits before any setup;
                // m_szUpdateTempPath is still null here, and Directory.Exists(null) returns false,
                // so AppShutdown deletes nothing.
                IntPtr c = FindWindow(null, "BRIVERIAFourceUpdater");
                if (c != IntPtr.Zero)
                {
                    AppShutdown();
                    // Application.Current.Shutdown does not stop the current code, so the return
                    // is what prevents the rest of the constructor from running.
                    return;
                }

                // Loads the translation table before the popup texts are assigned below.
                Multi_Language multi_lang = new Multi_Language();
                multi_lang.IniInitial("");
                BtnPopOK.Content = Multi_Language.Translate("OK");
                BtnPopCancel.Content = Multi_Language.Translate("Cancel");
                TBRemind.Text = Multi_Language.Translate("Do not show the reminder again");
                ItemName.Text = Multi_Language.Translate("Item");
                ItemVersion.Text = Multi_Language.Translate("Version");
                TxtDescription.Text = Multi_Language.Translate("New updates are available");

                // Fills SMBiosReader.Type0 and Type1, which supply the product name, the family
                // and the BIOS version used throughout.
                SMBiosReader.SMBiosRead();

                OperatingSystem osInfo = System.Environment.OSVersion;
                Version verInfo = osInfo.Version;
                // Maps Windows 6.1, 6.2, 6.3 and 10.0 to the Win7, Win8, Win8.1 and Win10 tags,
                // adding the 64-bit suffix on a 64-bit OS; for example, 10.0 on 64-bit gives
                // "Win10(64)".
                if (verInfo.Major == 6 && verInfo.Minor == 1)
                {
                    if (System.Environment.Is64BitOperatingSystem)
                        m_OSVersion = Win_7_64;
                    else
                        m_OSVersion = Win_7_32;
                }
                else if (verInfo.Major == 6 && verInfo.Minor == 2)
                {
                    if (System.Environment.Is64BitOperatingSystem)
                        m_OSVersion = Win_8_64;
                    else
                        m_OSVersion = Win_8_32;
                }
                else if (verInfo.Major == 6 && verInfo.Minor == 3)
                {
                    if (System.Environment.Is64BitOperatingSystem)
                        m_OSVersion = Win_8_1_64;
                    else
                        m_OSVersion = Win_8_1_32;
                }
                else if (verInfo.Major == 10 && verInfo.Minor == 0)
                {
                    if (System.Environment.Is64BitOperatingSystem)
                        m_OSVersion = Win_10_64;
                    else
                        m_OSVersion = Win_10_32;
                }
                else
                    m_OSVersion = Not_Support;

                string regKeyName = @"SOFTWARE\BRIVERIA\BRIVERIA Manager";
                // Without this key there is no install root to build paths from, so the
                // application exits.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKeyName))
                {
                    if (key != null)
                        m_szCurrentPath = (string)key.GetValue("RootPath");
                    else
                    {
                        AppShutdown();
                        return;
                    }
                }

                string regBriveriaUpdateKeyName = @"SOFTWARE\BRIVERIA\BRIVERIA Manager\Application Update";
                RegistryKey keyBriveriaUpdate = Registry.LocalMachine.OpenSubKey(regBriveriaUpdateKeyName, true);
                if (keyBriveriaUpdate != null)
                {
                    //to check force dubug
                    string[] sa = keyBriveriaUpdate.GetValueNames();
                    // Only the presence of a value named ForceDebug matters; its data is never
                    // read.
                    foreach (string s in sa)
                    {
                        if (s.Equals("ForceDebug"))
                        {
                            Debug.WriteLine("[BRIVERIA Force Update] Force Debug");
                            DebugModeFlag.Visibility = Visibility.Visible;
                            bIsDebugMode = true;
                        }
                    }
                }

                // No separator is added, so the result depends on RootPath ending in a backslash.
                m_IgnoreIni = m_szCurrentPath + ("Application Update\\ignore.ini");

                m_szUpdateTempPath = m_szCurrentPath + szUpdateTempPath;
                // The download target folder must exist before DownloadFileAsync writes into it.
                if (!Directory.Exists(m_szUpdateTempPath))
                    Directory.CreateDirectory(m_szUpdateTempPath);

                m_DownloadedIdx = m_szCurrentPath + "\\UpdateTemp\\" + SMBiosReader.Type1.ProductName + ".idx";
                m_DownloadedIde = m_szCurrentPath + "\\UpdateTemp\\" + SMBiosReader.Type1.ProductName + ".ide";
                m_DownloadedIde7Z = m_szCurrentPath + "\\UpdateTemp\\" + SMBiosReader.Type1.ProductName + ".7z";
                m_DownloadedIdeZIP = m_szCurrentPath + "\\UpdateTemp\\" + SMBiosReader.Type1.ProductName + ".zip";
                m_IdxFileItemArray = new Dictionary<string, InstallItem>();

                string subFolder;
                // Chooses the server subfolder from the SMBIOS family; for example, family "Eee
                // Family" with a product name containing "ET" maps to "All-in-one PCs", and any
                // unlisted family maps to "Digital Home".
                if (SMBiosReader.Type1.Family.Equals("Desktop"))
                    subFolder = "Desktop PC";
                else if (SMBiosReader.Type1.Family.Equals("All-In-One"))
                    subFolder = "All-in-one PCs";
                else if (SMBiosReader.Type1.Family.Equals("Eee Family"))
                {
                    if (SMBiosReader.Type1.ProductName.Contains("ET"))
                        subFolder = "All-in-one PCs";           // For compatiable reason
                    else if (SMBiosReader.Type1.ProductName.Contains("EB"))
                        subFolder = "Eee Box";
                    else
                        subFolder = "Eee Family";
                }
                else if (SMBiosReader.Type1.Family.Equals("Vivo PC"))
                    subFolder = "Vivo PC";
                else if (SMBiosReader.Type1.Family.Equals("Nano PC"))
                    subFolder = "Nano PC";
                else
                    subFolder = "Digital Home";

                if (bIsDebugMode)
                {
                    // Address is base + subfolder + "/" + product + extension, e.g. base + "Vivo
                    // PC/" + product + ".7z".
                    szDownloadURL = URL_BRIVERIA_HTTP_DEBUG + subFolder + "/" + SMBiosReader.Type1.ProductName + ".7z";
                    szDownloadURLZIP = URL_BRIVERIA_HTTP_DEBUG + subFolder + "/" + SMBiosReader.Type1.ProductName + ".zip";
                }
                else
                {
                    szDownloadURL = URL_BRIVERIA_HTTP_RELEASE + subFolder + "/" + SMBiosReader.Type1.ProductName + ".7z";
                    szDownloadURLZIP = URL_BRIVERIA_HTTP_RELEASE + subFolder + "/" + SMBiosReader.Type1.ProductName + ".zip";
                }

                // Starts the download chain; the constructor returns at once and
                // Download7zCompleted continues on completion.
                WebClient wClient = new WebClient();
                wClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Download7zCompleted);
                wClient.DownloadFileAsync(new Uri(szDownloadURL), m_DownloadedIde7Z);
            }
            catch (Exception ex)
            {
                // Any exception during setup ends the application instead of leaving a hidden
                // window running.
                AppShutdown();
            }
        }

        /// <summary>
        /// Common exit path: removes the temp folder with everything downloaded or decrypted in it,
        /// then shuts the application down.
        /// </summary>
        private void AppShutdown()
        {
            if (Directory.Exists(m_szUpdateTempPath))
                Directory.Delete(m_szUpdateTempPath, true);
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Second link of the chain: after the .7z succeeds, starts the .zip download, whose
        /// completion runs DownloadIdxCompleted.
        /// </summary>
        protected void Download7zCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // A failed or cancelled download reports through e.Error, and the chain stops
                // there.
                if (e.Error != null)
                {
                    AppShutdown();
                    return;
                }
                WebClient wClient = new WebClient();
                wClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadIdxCompleted);
                wClient.DownloadFileAsync(new Uri(szDownloadURLZIP), m_DownloadedIdeZIP);
            }
            catch (Exception ex)
            {
                AppShutdown();
            }
        }

        /// <summary>
        /// Final link of the chain: validates and decrypts the package, builds and narrows the item
        /// list, then shows it or exits.
        /// </summary>
        private void DownloadIdxCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    AppShutdown();
                    return;
                }

                bool bRet = true;

                // Both downloads are handed to the native check; only when it returns true is the
                // .7z decrypted into the XML index file.
                if (BRIVERIA_Check_Index_MD5(m_DownloadedIde7Z, m_DownloadedIdeZIP))
                {
                    if (BRIVERIA_DecryptFile_NEW(m_DownloadedIde7Z, m_DownloadedIdx))
                    {
                        // The ignore list is applied only after parsing succeeds; the BIOS and
                        // utility flags it sets therefore stay false if parsing failed.
                        if (bRet)
                            bRet = ParsingUpdateItem(m_DownloadedIdx);
                        if (bRet)
                            bRet = CompareIgonreLog();
                        if (m_IdxFileItemArray.Count > 0)
                        {
                            // The driver check runs whenever items remain, while the BIOS and
                            // utility checks depend on the flags; it has to come before
                            // CompareUtilityItem because it fills m_InstalledDriverArray.
                            CompareDriverItem();
                            if (bHasBiosItem)
                                CompareBiosItem();
                            if (bHasUtilityItem)
                                CompareUtilityItem();
                        }

                        // Checked again because the compare steps may have removed every item, in
                        // which case nothing is shown and the application exits.
                        if (m_IdxFileItemArray.Count > 0)
                        {
                            ShowUpdateItem();
                            if (bNeedRecord)
                                RecordNotice();
                        }
                        else
                        {
                            AppShutdown();
                            return;
                        }
                    }
                    else
                    {
                        AppShutdown();
                        return;
                    }
                }
                else
                {
                    AppShutdown();
                    return;
                }
            }
            catch (Exception ex)
            {
                AppShutdown();
            }
        }

        /// <summary>
        /// Rebuilds the list panel from the remaining items and then makes the window visible.
        /// </summary>
        private void ShowUpdateItem()
        {
            if (m_IdxFileItemArray.Count > 0)
            {
                UpdateItemsPanel.Children.Clear();
                string[] k = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in k)
                {
                    InstallItem agent = m_IdxFileItemArray[key];
					ItemControl itemCtrl;
					// Items of type "BIOS" pass 1, "driver" passes 2, and any other type passes 3
					// to ItemControl.
					if (agent.szType.Equals("BIOS"))
					{
						itemCtrl = new ItemControl(1);
					}
					else if (agent.szType.Equals("driver"))
					{
						itemCtrl = new ItemControl(2);
					}
					else
					{
						itemCtrl = new ItemControl(3);
					}
                    itemCtrl.ItemName.Text = agent.szTitle;
                    itemCtrl.ItemName.ToolTip = agent.szTitle;
                    itemCtrl.ItemVersion.Text = agent.szVersion;
                    UpdateItemsPanel.Children.Add(itemCtrl);
                }
                // With more than five rows the extended grid is shown.
                if (m_IdxFileItemArray.Count > 5)
                {
                    ExtendGrid.Visibility = Visibility.Visible;
                }
            }
            this.Visibility = Visibility.Visible;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Loads the decrypted index as XML and adds each &lt;item&gt; whose &lt;os&gt; list
        /// contains the current tag, keyed by its &lt;index&gt;; returns false on any exception.
        /// </summary>
        private bool ParsingUpdateItem(string szIdxFilePath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources referenced by the document are not fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(szIdxFilePath);
                XmlNodeList nodes = doc.SelectNodes("//item");

                foreach (XmlNode node in nodes)  // for each <item> node
                {
                    InstallItem instItem = new InstallItem();

                    // An item without a name attribute throws here, and the catch makes the whole
                    // parse return false.
                    instItem.szTitle = node.Attributes["name"].Value.ToString();

                    foreach (XmlElement info in node) // for each child node
                    {
                        string[] tmpArray;

                        switch (info.Name.ToString())
                        {
                            case "description":
                                instItem.szDescription = info.InnerText.ToString().Trim();
                                break;
                            case "type":
                                instItem.szType = info.InnerText.ToString().Trim();
                                break;
                            // An item may list several <hwid> elements, all kept; each date or
                            // version attribute overwrites the previous one, so the last one given
                            // wins.
                            case "hwid":
                                instItem.szHWID.Add(info.InnerText.ToString().Trim());
                                if (info.Attributes["date"] != null)
                                    instItem.szDriverDate = info.Attributes["date"].Value.ToString().Trim();
                                if (info.Attributes["version"] != null)
                                    instItem.szDriverVersion = info.Attributes["version"].Value.ToString().Trim();
                                break;
                            case "os":
                                instItem.szOS = info.InnerText.ToString().Trim();
                                break;
                            case "version":
                                instItem.szVersion = info.InnerText.ToString().Trim();
                                break;
                            case "index":
                                instItem.szIndex = info.InnerText.ToString().Trim();
                                break;
                            case "assistant":
                                string str = info.InnerText.ToString().Trim();
                                // Only the text before the first "%%" is tested; for example
                                // "U%%x" marks the item as update-only, meaning CompareUtilityItem
                                // drops it unless it is already installed.
                                tmpArray = str.Split(new string[] { "%%" }, StringSplitOptions.None);
                                if (tmpArray[0].Contains("U") || tmpArray[0].Contains("u"))
                                {
                                    instItem.bUpdtaeOnly = true;
                                }
                                break;
                            default:
                                break;
                        }
                    }

                    // Split on commas without trimming, so an entry such as " Win10(64)" with a
                    // leading space does not equal "Win10(64)".
                    string[] OSTagArray = instItem.szOS.Split(',');
                    if (OSTagArray.Contains(m_OSVersion))
                    {
                        // Dictionary.Add throws on a repeated <index>; the exception ends the
                        // parse with false and skips RemoveDuplicateItem, though earlier items
                        // stay in the dictionary.
                        m_IdxFileItemArray.Add(instItem.szIndex, instItem);
                    }
                }
                RemoveDuplicateItem(m_IdxFileItemArray);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps only the newest version of each item: BIOS items are compared with every other
        /// BIOS item, and "AP" and "driver" items only with items of the same type and title.
        /// </summary>
        private void RemoveDuplicateItem(Dictionary<string, InstallItem> Array)
        {
            List<string> RemoveItems = new List<string>();

            string[] k = Array.Keys.ToArray();
            // Iterates over key snapshots and collects removals in a list applied at the end, so
            // removals never change a collection that is being enumerated.
            foreach (string key in k)
            {
                InstallItem instItem_A = (InstallItem)Array[key];

                string[] OSTagArray = instItem_A.szOS.Split(',');

                if (OSTagArray.Contains(m_OSVersion))
                {
                    string[] l = Array.Keys.ToArray();
                    foreach (string key2 in l)
                    {
                        InstallItem instItem_B = (InstallItem)Array[key2];
                        string[] OSTagArray2 = instItem_B.szOS.Split(',');
                        if (OSTagArray2.Contains(m_OSVersion))
                        {
                            if (instItem_A.szType.Equals(instItem_B.szType))
                            {
                                if (instItem_A.szType.Equals("AP") || (instItem_A.szType.Equals("driver")))
                                {
                                    if (instItem_A.szTitle.Equals(instItem_B.szTitle))
                                    {
                                        // Item A is dropped when some item B is at least as new
                                        // and the version strings differ; for example, driver "X"
                                        // at 1.0 beside "X" at 1.1 loses 1.0, while two entries
                                        // with identical version text both stay, as does A
                                        // compared with itself.
                                        if (VersionCompare(instItem_A.szVersion, instItem_B.szVersion) == false)
                                        {
                                            if (instItem_A.szVersion.Equals(instItem_B.szVersion) == false)
                                            {
                                                RemoveItems.Add(key);
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (instItem_A.szType.Equals("BIOS"))
                                {
                                    if (VersionCompare(instItem_A.szVersion, instItem_B.szVersion) == false)
                                    {
                                        if (instItem_A.szVersion.Equals(instItem_B.szVersion) == false)
                                        {
                                            RemoveItems.Add(key);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Items whose OS list does not contain the current tag are dropped as well.
                    RemoveItems.Add(key);
                }
            }

            foreach (string key in RemoveItems)
            {
                Array.Remove(key);
            }
        }

        /// <summary>
        /// Drops items the user chose to ignore unless the index now offers a strictly newer
        /// version, then sets the type flags from what is left; returns false on any exception.
        /// </summary>
        private bool CompareIgonreLog()
        {
            bHasBiosItem = false;
            bHasDriverItem = false;
            bHasUtilityItem = false;

            List<IgonreItem> IgoreLogs = new List<IgonreItem>();
            try
            {
                IniTool.IniFile ignoreIni = new IniTool.IniFile(m_IgnoreIni);
                // Each section name is an item title, and its Version key is the version that was
                // shown when it was ignored.
                string[] sections = ignoreIni.GetSectionNames();
                foreach (string section in sections)
                {
                    IgonreItem item = new IgonreItem();
                    item.szItemName = section;
                    item.szItemVersion = ignoreIni.GetString(section, "Version", "");
                    IgoreLogs.Add(item);
                }

                string[] k = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in k)
                {
                    InstallItem instItem = (InstallItem)m_IdxFileItemArray[key];
                    foreach (IgonreItem ignoreItem in IgoreLogs)
                    {
                        if (instItem.szTitle.Equals(ignoreItem.szItemName))
                        {
                            // For example, an item at 2.0 ignored at 2.0 is removed, while 2.1 is
                            // kept because it is strictly newer.
                            if (VersionCompare(instItem.szVersion, ignoreItem.szItemVersion) == false)
                                m_IdxFileItemArray.Remove(key);
                        }
                    }
                }

                // The flags reflect the list before the driver, BIOS and utility checks run.
                string[] l = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in l)
                {
                    InstallItem instItem = (InstallItem)m_IdxFileItemArray[key];
                    if (instItem.szType.Equals("BIOS"))
                        bHasBiosItem = true;
                    if (instItem.szType.Equals("driver"))
                        bHasDriverItem = true;
                    if (instItem.szType.Equals("AP"))
                        bHasUtilityItem = true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when A is strictly newer than B: a leading V or v is stripped, both
        /// strings are split on '.' and ',', and parts are compared numerically left to right.
        /// </summary>
        private bool VersionCompare(string szVersionA, string szVersionB)
        {
            try
            {
                if ((szVersionA[0] == 'V') || (szVersionA[0] == 'v'))
                    szVersionA = szVersionA.Substring(1, szVersionA.Length - 1);
                if ((szVersionB[0] == 'V') || (szVersionB[0] == 'v'))
                    szVersionB = szVersionB.Substring(1, szVersionB.Length - 1);
                string[] szVersionArrayA = szVersionA.Split(new Char[] { ',', '.' });
                string[] szVersionArrayB = szVersionB.Split(new Char[] { ',', '.' });
                // Only A's parts are walked and missing parts of B count as 0; for example
                // "V1.2.10" against "1.2.9" gives true at the third part, while "1.2" against
                // "1.2.1" ends equal and gives false.
                for (int i = 0; i < szVersionArrayA.Count(); i++)
                {
                    double A = System.Convert.ToDouble(szVersionArrayA[i]);
                    double B = i < szVersionArrayB.Count() ? System.Convert.ToDouble(szVersionArrayB[i]) : 0;
                    if (A > B)
                        return true;
                    else if (A < B)
                        return false;
                    else if (A == B)
                        continue;
                }
            }
            catch (Exception ex)
            {
                // A null or empty string, or a part that is not a number, ends the comparison as
                // "not newer".
                return false;
            }
            return false;
        }

        /// <summary>
        /// True only when both strings parse as dates and A is later than B; a parse failure or
        /// null gives false.
        /// </summary>
        private bool DateCompare(string szDateA, string szDateB)
        {
            bool bRet = false;
            try
            {
                DateTime A = DateTime.Parse(szDateA);
                DateTime B = DateTime.Parse(szDateB);
                if (DateTime.Compare(A, B) > 0)
                    bRet = true;
            }
            catch (Exception ex)
            {
                return false;
            }

            return bRet;
        }

        /// <summary>
        /// Keeps a BIOS item only when its version is strictly newer than the BIOS version read
        /// from SMBIOS, e.g. "0805" against "0704" compares 805 with 704 and is kept.
        /// </summary>
        private void CompareBiosItem()
        {
            try
            {
                string[] k = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in k)
                {
                    InstallItem instItem = (InstallItem)m_IdxFileItemArray[key];
                    if (instItem.szType.Equals("BIOS"))
                    {
                        if (VersionCompare(instItem.szVersion, SMBiosReader.Type0.BIOSVersion) == false)
                            m_IdxFileItemArray.Remove(key);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Records the hardware ID, driver date and driver version of every present device, then
        /// keeps a driver item only if one of its hwid strings matches a device whose installed
        /// driver is older.
        /// </summary>
        private void CompareDriverItem()
        {
            try
            {
                bool b = true;
                int iLastError;

                Guid ClassGuid = Guid.Empty;
                UInt32 RegDataType;
                StringBuilder hwBuffer = new StringBuilder();
                StringBuilder hwBuffer2 = new StringBuilder(512);
                // Holds the driver-key buffer size, passed as both the size argument and the
                // required-size output of the SPDRP_DRIVER query.
                int MemberIndex = hwBuffer2.Capacity;
                int RequiredSize = 0;

                IntPtr DeviceInfoSet = SetupDiGetClassDevs(ref ClassGuid, 0, System.IntPtr.Zero, DIGCF.DIGCF_PRESENT | DIGCF.DIGCF_ALLCLASSES);
                if (DeviceInfoSet != INVALID_HANDLE_VALUE)
                {
                    uint MemberCount = 0;
                    // Enumeration ends when SetupDiEnumDeviceInfo returns false for the next
                    // index.
                    while (b)
                    {
                        SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
                        DeviceInfoData.cbSize = (uint)Marshal.SizeOf(DeviceInfoData);

                        b = SetupDiEnumDeviceInfo(DeviceInfoSet, MemberCount, ref DeviceInfoData);
                        if (b)
                        {
                            hwBuffer.Clear();
                            hwBuffer2.Clear();
                            RequiredSize = 0;
                            MemberIndex = hwBuffer2.Capacity;
                            // The first call passes size 0, fails with ERROR_INSUFFICIENT_BUFFER
                            // and reports the needed size; the buffer is reallocated to that size
                            // and the loop retries; any other error leaves the loop with whatever
                            // the buffer holds.
                            while ((SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DeviceInfoData, SPDRP_HARDWAREID, out RegDataType, hwBuffer, RequiredSize, ref RequiredSize)) == false)
                            {
                                iLastError = Marshal.GetLastWin32Error();
                                // Is the error that the data area passed to a system call is too small?
                                if (iLastError == ERROR_INSUFFICIENT_BUFFER)
                                {
                                    hwBuffer = new StringBuilder(RequiredSize);
                                }
                                else
                                    break;
                            }

                            if (hwBuffer != null)
                            {
                                InstalledDriver driverItem = new InstalledDriver();
                                driverItem.szHWID = hwBuffer.ToString();

                                if (SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DeviceInfoData, SPDRP_DRIVER, out RegDataType, hwBuffer2, MemberIndex, ref MemberIndex))
                                    driverItem.szDriverID = hwBuffer2.ToString();

                                // When the driver key cannot be opened, key is null and the ?.
                                // calls leave the date and version null, which later makes
                                // VersionCompare and DateCompare return false for that device.
                                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DriverRegistryKey + @"\" + driverItem.szDriverID))
                                {
                                    driverItem.szReleaseDate = (string)key?.GetValue("DriverDate");
                                    driverItem.szVersion = (string)key?.GetValue("DriverVersion");
                                }

                                // Devices reporting an empty hardware ID are not recorded.
                                if (driverItem.szHWID.Equals("") == false)
                                {
                                    m_InstalledDriverArray.Add(driverItem);
                                }
                            }
                        }
                        MemberCount++;
                    }
                    // Releases the device list on this path only; an exception in the loop skips
                    // it.
                    SetupDiDestroyDeviceInfoList(DeviceInfoSet);
                }

                string[] k = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in k)
                {
                    InstallItem instItem = (InstallItem)m_IdxFileItemArray[key];
                    if (instItem.szType.Equals("driver"))
                    {
                        string[] OSTagArray = instItem.szOS.Split(',');
                        if (OSTagArray.Contains(m_OSVersion))
                        {
                            bool bRet = false;
                            foreach (string hwid in instItem.szHWID)
                            {
                                foreach (InstalledDriver driverItem in m_InstalledDriverArray)
                                {
                                    // Matching is a substring test on the device's hardware ID
                                    // text, so a short hwid can match several devices; only the
                                    // first match per hwid is examined before the inner break.
                                    if (driverItem.szHWID.IndexOf(hwid) != -1)
                                    {
                                        // The item is kept if its driver version is strictly
                                        // newer, otherwise if its driver date is strictly later;
                                        // once any hwid sets bRet, it stays true.
                                        if (VersionCompare(instItem.szDriverVersion, driverItem.szVersion))
                                            bRet = true;
                                        else if (DateCompare(instItem.szDriverDate, driverItem.szReleaseDate))
                                            bRet = true;
                                        break;
                                    }
                                }
                            }

                            if (bRet == false)
                            {
                                m_IdxFileItemArray.Remove(key);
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
        /// Checks "AP" items against the Uninstall entries in HKLM and, where hwids are given,
        /// against present devices; exceptions are swallowed, leaving the list as it stands.
        /// </summary>
        private void CompareUtilityItem()
        {
            try
            {
                List<InstalledAP> APArray = new List<InstalledAP>();

                string regUninstallAddOns = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regUninstallAddOns))
                {
                    foreach (string subkeyName in key.GetSubKeyNames())
                    {
                        using (RegistryKey subkey = key.OpenSubKey(subkeyName))
                        {
                            InstalledAP ap = new InstalledAP();

                            ap.szDisplayName = (string)subkey.GetValue("DisplayName");
                            ap.szDisplayVersion = (string)subkey.GetValue("DisplayVersion");

                            // Entries without a DisplayName are skipped.
                            if (ap.szDisplayName != null)
                                APArray.Add(ap);
                        }
                    }
                }

                string[] k = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in k)
                {
                    InstallItem instItem = (InstallItem)m_IdxFileItemArray[key];
                    if (instItem.szType.Equals("AP"))
                    {
                        // An item listing hwids is dropped unless at least one matches a present
                        // device; the || stops calling CompareWithHWID after the first match.
                        if (instItem.szHWID.Count > 0)
                        {
                            bool bRet = false;
                            foreach (string hwid in instItem.szHWID)
                                bRet = bRet || CompareWithHWID(hwid);

                            if (bRet == false)
                            {
                                m_IdxFileItemArray.Remove(key);
                                continue;
                            }
                        }

                        bool bInstalled = false;
                        foreach (InstalledAP ap in APArray)
                        {
                            // Matched by exact title against DisplayName; an installed copy that
                            // is the same or newer removes the item, and an older one marks it as
                            // installed.
                            if (instItem.szTitle.Equals(ap.szDisplayName))
                            {
                                if (VersionCompare(instItem.szVersion, ap.szDisplayVersion) == false)
                                    m_IdxFileItemArray.Remove(key);
                                else
                                    bInstalled = true;
                                break;
                            }
                        }

                        // Update-only items that are not installed are dropped; the Contains check
                        // covers items that the version test already removed.
                        if ((!bInstalled) && instItem.bUpdtaeOnly)
                        {
                            if (m_IdxFileItemArray.Keys.Contains(key))
                                m_IdxFileItemArray.Remove(key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// True when any recorded device's hardware ID contains the given text; relies on
        /// CompareDriverItem having filled m_InstalledDriverArray.
        /// </summary>
        bool CompareWithHWID(string szHWID)
        {
            bool bRet = false;
            foreach (InstalledDriver driverItem in m_InstalledDriverArray)
            {
                if (driverItem.szHWID.IndexOf(szHWID) != -1)
                {
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Starts the manager executable from the install root with an "-open" argument chosen from
        /// the remaining item types, then always exits.
        /// </summary>
        private void BtnPopOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string regKeyName = @"SOFTWARE\BRIVERIA\BRIVERIA Manager";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKeyName))
                {
                    string s = (string)key.GetValue("RootPath");

                    //to check install path of BRIVERIA Manager
                    s = s + "BRIVERIA Manager.exe";
                    Debug.WriteLine(s);

                    Process process = new Process();
                    process.StartInfo.FileName = s;

                    // These locals shadow the fields and are recomputed from the final list; BIOS
                    // takes precedence over driver, and the remaining case is used for anything
                    // else.
                    bool bHasBiosItem = false;
                    bool bHasDriverItem = false;
                    string[] k = m_IdxFileItemArray.Keys.ToArray();

                    foreach (string key2 in k)
                    {
                        InstallItem instItem = (InstallItem)m_IdxFileItemArray[key2];
                        if (instItem.szType.Equals("BIOS"))
                            bHasBiosItem = true;

                        if (instItem.szType.Equals("driver"))
                            bHasDriverItem = true;
                    }

                    if (bHasBiosItem)
                        process.StartInfo.Arguments = "-open 528";
                    else if (bHasDriverItem)
                        process.StartInfo.Arguments = "-open 514";
                    else
                        process.StartInfo.Arguments = "-open 515";

                    process.Start();
                }
            }
            catch (Exception ex)
            {
                // On failure the temp folder is removed here, since this handler shuts down
                // directly instead of going through AppShutdown.
                if (Directory.Exists(m_szUpdateTempPath))
                    Directory.Delete(m_szUpdateTempPath, true);
            }
            finally
            {
                // Runs in finally so the ignore choice is saved and the application exits whether
                // or not the launch worked.
                if (CBIgnore.IsChecked == true)
                    WriteToIgnoreList();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Saves the ignore choice if requested, then exits through AppShutdown, which also removes
        /// the temp folder.
        /// </summary>
        private void BtnPopCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CBIgnore.IsChecked == true)
                WriteToIgnoreList();
            AppShutdown();
        }

        /// <summary>
        /// Writes one section per listed item with its version, so CompareIgonreLog hides that item
        /// until a strictly newer version appears; write errors are swallowed.
        /// </summary>
        private void WriteToIgnoreList()
        {
            try
            {
                IniTool.IniFile ignoreIni = new IniTool.IniFile(m_IgnoreIni);
                string[] k = m_IdxFileItemArray.Keys.ToArray();
                foreach (string key in k)
                {
                    InstallItem instItem = (InstallItem)m_IdxFileItemArray[key];
                    ignoreIni.WriteValue(instItem.szTitle, "Version", instItem.szVersion);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // The window is dragged by pressing the left mouse button on it.
            DragMove();
        }
    }
}
