/*
 * Drives one downloadable BIOS package through download, optional MD5 check, extraction and a
 * chain of PEUpdater.exe runs, and shows progress and results in a WPF row. A click or
 * ProcessedUpdate starts an async download; its completion handler either fetches the MD5 file
 * first or goes straight to the check-and-extract step. Every later stage runs the same Process
 * object with new arguments, and its Exited handler uses m_FlashBIOSStatus to pick the next
 * command, in the order GetROMInfo, GetFileInfo, GetBlocks, FlashBIOS. Results from those runs are
 * read back from BIOSInfo.ini. All UI outcomes go through DispatchFunction, which also raises the
 * finish or retry events for the host.
 */
using System;
using System.Text;
using System.Net;
using System.IO;            
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Xml.Serialization;

namespace BIOSUpdate.Controls
{
    /// <summary>
    /// UpdateItem.xaml 的互動邏輯
    /// </summary>
    public partial class UpdateItem : UserControl
    {
        /// <summary>
        /// The host subscribes to these four events to follow the update: start when the download
        /// begins, install once the package passes its check, set-retry when the user declines a
        /// power retry, and finish on success or on any failure.
        /// </summary>
        public event EventHandler UpdateStartEvnet;
        public event EventHandler UpdateInstallEvnet;
        public event EventHandler UpdateSetRetryEvnet;
        public event EventHandler UpdateFinishEvent;
        /// <summary>
        /// Set to true only when the updater reports 80000022 and the run is switched to the PE202
        /// copy of PEUpdater.exe.
        /// </summary>
        public bool bIsSecureUpdate = false;
        /* 3 Stage : update Start -> Install ->finish*/
        protected virtual void OnUpdateStart()
        {
            // Each raiser checks for null first so that raising an event with no subscribers does
            // nothing instead of throwing.
            if (UpdateStartEvnet != null) UpdateStartEvnet(this, EventArgs.Empty);
        }
        protected virtual void OnUpdateInstall()
        {
            if (UpdateInstallEvnet != null) UpdateInstallEvnet(this, EventArgs.Empty);
        }
        protected virtual void OnUpdateSetRetry()
        {
            if (UpdateSetRetryEvnet != null) UpdateSetRetryEvnet(this, EventArgs.Empty);
        }
        protected virtual void OnUpdateFinish()
        {
            if (UpdateFinishEvent != null) UpdateFinishEvent(this, EventArgs.Empty);
        }
        /// <summary>
        /// These values name the PEUpdater command that is running (1 to 4) and the matching
        /// failures (16 to 19). No two values are equal, so the running state, a failure and the
        /// UI-only codes 20, 32 and 33 can all go through the single switch in DispatchFunction.
        /// </summary>
        private const uint PE_FUNC_NONE = 0;
        private const uint PE_FUNC_TYPE_GETROMINFO = PE_FUNC_NONE + 1;
        private const uint PE_FUNC_TYPE_GETFILEINFO = PE_FUNC_TYPE_GETROMINFO + 1;
        private const uint PE_FUNC_TYPE_GETBLOCKS = PE_FUNC_TYPE_GETFILEINFO + 1;
        private const uint PE_FUNC_TYPE_FLASHBIOS = PE_FUNC_TYPE_GETBLOCKS + 1;
        private const uint PE_FUNC_TYPE_GETROMINFO_FAIL = 16;
        private const uint PE_FUNC_TYPE_GETFILEINFO_FAIL = PE_FUNC_TYPE_GETROMINFO_FAIL + 1;
        private const uint PE_FUNC_TYPE_GETBLOCKS_FAIL = PE_FUNC_TYPE_GETFILEINFO_FAIL + 1;
        private const uint PE_FUNC_TYPE_FLASHBIOS_FAIL = PE_FUNC_TYPE_GETBLOCKS_FAIL + 1;
        private const uint PE_FUNC_TYPE_RETRY_CANCEL = 20;
        private const uint SETUP_UPDATE_BIOS_FILE = 32;
        private const uint FLASH_BIOS_FINISH = 33;

        /// <summary>
        /// The commands that take a file path end in a space because the package executable path is
        /// appended directly. GetROMInfo takes no argument.
        /// </summary>
        private const string PE_COMMAND_GETROMINFO = "-GetROMInfo";
        private const string PE_COMMAND_GETFILEINFO = "-GetFileInfo ";
        private const string PE_COMMAND_GETBLOCKS = "-GetBlocks ";
        private const string PE_COMMAND_FLASHBIOS = "-FlashBIOS ";
        private const string m_GadgetName = "BIOS Update" ;
        /// <summary>
        /// Reads BIOSInfo.ini, which PEUpdater fills with CheckStatus and Blocks under the "File
        /// Information" section.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, uint nSize, string lpFileName);
        /// <summary>
        /// Called only after a successful flash when the item is in debug mode.
        /// </summary>
        [DllImport("FbkGo.dll", CharSet = CharSet.Unicode)]
        static extern bool WriteFeedbackFile(string szFbkString, string szModuleName, string szOutputPath);
        [DllImport("user32.dll")]
        static extern int GetWindowRect(IntPtr hwnd, out Constants.RECT lpRect);

        /// <summary>
        /// Used to record the item and its dependences in Process.ini when the user accepts the
        /// dependence prompt.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Compares the downloaded package with its downloaded MD5 file and returns false on a
        /// mismatch.
        /// </summary>
        [DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BRIVERIA_Check_Package_MD5(string szSourceFile, string szDestinationFile);  // 0 Fail
        
        public InstallItem m_InstallItem;
        public string szStatus;
        /// <summary>
        /// The paths below all derive from the folder passed to the constructor. Each item extracts
        /// into its own UpdateTemp subfolder named by its index, so several items do not overwrite
        /// each other.
        /// </summary>
        string m_szPEUpdatePath;
        string m_szBIOSInfoIni;
        string m_szUpdateTempPath; // Temp folder for extracting app & BIOS 
        string m_szUpdateTempIndexPath;
        string m_szUpdateFileZipPath; //Temp BIOS zip file
        string m_szUpdateFileZipMD5Path; //Temp BIOS zip md5 file
        string m_szCurrentPath;
        /// <summary>
        /// Holds the block count read after GetBlocks. It becomes the progress bar maximum for the
        /// flash stage.
        /// </summary>
        double m_dProgressMaxiumValue;
        // Create a new process info structure.
        Process m_Process;
        /// <summary>
        /// The command the shared process is currently running. It is zero before any command and
        /// is read by the Exited handler to decide what comes next.
        /// </summary>
        uint m_FlashBIOSStatus;
        /// <summary>
        /// Sets up labels from the install item and prepares the single Process instance that every
        /// PEUpdater stage reuses.
        /// </summary>
        public UpdateItem(InstallItem Item, string szCurrentPath)
        {
            InitializeComponent();
            m_InstallItem = Item;
            m_szCurrentPath = szCurrentPath;
            m_szBIOSInfoIni = szCurrentPath + @"\BIOSInfo.ini";
            m_szPEUpdatePath = szCurrentPath + @"\BIOS Update";
            m_szUpdateTempPath = szCurrentPath + @"\UpdateTemp";
            // For example, a folder of C:\App and an index of 3 give C:\App\UpdateTemp\3, where
            // the zip is saved and extracted.
            m_szUpdateTempIndexPath = m_szUpdateTempPath + @"\" + m_InstallItem.szIndex;
            Style style = (Style)this.FindResource("UpdateBtnStyle");
            UpdateButton.Style = style;
            UpdateButton.Content = Multi_Language.Translate("Update");
            UpdateButton.Visibility = Visibility.Visible;
            UpdateVersion.Text = m_InstallItem.szVersion;
            UpdateSize.Text = m_InstallItem.szSize;
            if (m_InstallItem.bPromotion)
                GoodIcon.Visibility = Visibility.Visible;

            // A non-null promote URL shows the title in the clickable link, and otherwise the
            // title goes to the plain name text. A description that is exactly empty falls back to
            // the title as the tooltip.
            if (m_InstallItem.szPromoteURL != null)
                UrlLink.Text = m_InstallItem.szTitle;
            else
                UpdateName.Text = m_InstallItem.szTitle;
            UpdateName.ToolTip = (m_InstallItem.szDescription == "") ? m_InstallItem.szTitle : m_InstallItem.szDescription;

            #region BIOS PE Updater process infomation Setting
            // The process starts with no arguments. Each stage sets Arguments just before calling
            // Start, and the executable path changes only in the 80000022 case.
            m_Process = new Process();
            m_Process.StartInfo.FileName = m_szPEUpdatePath + @"\PEUpdater.exe";
            m_Process.StartInfo.ErrorDialog = true;
            m_Process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            m_Process.StartInfo.Verb = "open";
            // Exited is raised only when EnableRaisingEvents is true. The handler is attached once
            // here and runs after each stage ends.
            m_Process.EnableRaisingEvents = true;
            m_Process.Exited += new EventHandler(FlashBiosSetupFinish);
            #endregion
        }

        /// <summary>
        /// The user-initiated entry point. It may first ask about dependences, then starts the zip
        /// download and swaps the button for the progress bar.
        /// </summary>
        public void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (Constants.bNeedRecord) Constants.RecordUseCount(); // Record Use Count
            // With dependences, the update continues only if the user accepts the prompt.
            // Declining returns before any event is raised or any file is touched.
            if (m_InstallItem.bHasDependence)
            {                
                ErrorMessageBox errorMessageBox;
                Constants.RECT ElementPositionInfo = new Constants.RECT();
                IntPtr ElementHandle = Constants.GetMatrixHandle();
                GetWindowRect(ElementHandle, out ElementPositionInfo);
                string szDescription;
                string szDependenceProcessIni;

                szDescription = Multi_Language.Translate("New critical updates are available for your computer");
                errorMessageBox = new ErrorMessageBox(0, szDescription);
                // The prompt is placed at a fixed offset from the rectangle of the window returned
                // by Constants.GetMatrixHandle.
                errorMessageBox.Top = ElementPositionInfo.Top + 300;
                errorMessageBox.Left = ElementPositionInfo.Left + 565;
                if (errorMessageBox.ShowWPFMessageBox(m_InstallItem.DependenceItem))
                {
                    szDependenceProcessIni = m_szCurrentPath + @"\Process.ini";
                    // Each accepted item gets a Process.ini section named by its index, with a
                    // Type key.
                    WritePrivateProfileString(m_InstallItem.szIndex, "Type", m_InstallItem.szType, szDependenceProcessIni);
                    foreach(InstallItem item in m_InstallItem.DependenceItem)
                    {
                        WritePrivateProfileString(item.szIndex, "Type", item.szType, szDependenceProcessIni);
                    }
                }
                else
                    return;
            }


            /* Install stage 1: Install & ROM Information */
            OnUpdateStart();
            #region Download ZIP files
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
            // The last '/' segment of the zip address becomes the local file name, for example an
            // address ending in /bios.zip saves as bios.zip.
            string[] szTempArray = m_InstallItem.szZipPath.Split('/');

            // Any old extraction folder is removed so that ExtractToDirectory does not meet
            // existing files, which makes it throw.
            if (System.IO.Directory.Exists(m_szUpdateTempIndexPath)) System.IO.Directory.Delete(m_szUpdateTempIndexPath, true);

            // Secure-MD5 items download the MD5 file next. Other items go straight to check and
            // extract, where the MD5 check is skipped.
            if(m_InstallItem.bSecurityMD5Update)
                wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadZipCompleted);
            else
                wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadIdxCompleted);
            System.IO.Directory.CreateDirectory(m_szUpdateTempIndexPath);
            m_szUpdateFileZipPath = m_szUpdateTempIndexPath + @"\" + szTempArray[szTempArray.Length - 1].ToString();
            wc.DownloadFileAsync(new Uri(m_InstallItem.szZipPath), m_szUpdateFileZipPath);

            UpdateButton.Visibility = Visibility.Hidden;
            UpdateProgress.Visibility = Visibility.Visible;
            // Resets the stage so that the Exited handler does not act on a stale state from an
            // earlier run.
            m_FlashBIOSStatus = PE_FUNC_NONE;
            // The progress bar starts at 10. ProgressChanged raises it only past 15 percent, and
            // the flash stage later replaces the scale with the block count.
            UpdateProgress.Value = 10.0;
            #endregion
        }

        //Deal with updating items which is recommanded by installer
        public void ProcessedUpdate()
        {
            // The path used for items the installer recommends. It runs the same download steps as
            // the click handler but without the use-count record or the dependence prompt.
            OnUpdateStart();

            #region Download ZIP files
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
            string[] szTempArray = m_InstallItem.szZipPath.Split('/');

            if (System.IO.Directory.Exists(m_szUpdateTempIndexPath)) System.IO.Directory.Delete(m_szUpdateTempIndexPath, true);
            System.IO.Directory.CreateDirectory(m_szUpdateTempIndexPath);

            if (m_InstallItem.bSecurityMD5Update)
                wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadZipCompleted);
            else
                wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadIdxCompleted);

            m_szUpdateFileZipPath = m_szUpdateTempIndexPath + @"\" + szTempArray[szTempArray.Length - 1].ToString();
            wc.DownloadFileAsync(new Uri(m_InstallItem.szZipPath), m_szUpdateFileZipPath);

            UpdateButton.Visibility = Visibility.Hidden;
            UpdateProgress.Visibility = Visibility.Visible;
            UpdateProgress.Value = 10.0;
            #endregion
        }

        /// <summary>
        /// Maps download percent onto the first part of the bar. For example, 50 percent gives 35
        /// and 100 percent gives 70, and at 15 percent or below the bar stays at its starting 10.
        /// </summary>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage > 15)
                UpdateProgress.Value = e.ProgressPercentage * 0.7;
        }
        /* Install stage 1.1: Check md5 if its security md5 update*/
        protected void DownloadZipCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Any download error or exception here ends the item with "Fail ( 0 )" and the finish
            // event.
            try
            {                
                if (e.Error != null)
                {
                    UpdateProgress.Visibility = Visibility.Hidden;
                    UpdateStatus.Visibility = Visibility.Visible;
                    UpdateStatus.Text = Multi_Language.Translate("Fail ( 0 )");
                    OnUpdateFinish();
                }
                else
                {
                    // A second WebClient fetches the MD5 file. Its completion goes to
                    // DownloadIdxCompleted, which then holds both files.
                    WebClient wc = new WebClient();
                    wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadIdxCompleted);
                    string[] szTempArray = m_InstallItem.szZipPath.Split('/');
                    int iMD5Position;
                    string szMD5FileName;
                    // The MD5 file name is the zip name with a fixed string inserted before its
                    // last four characters. For example, bios.zip (length 8) is split at index 4
                    // into bios and .zip.
                    iMD5Position = szTempArray[szTempArray.Length - 1].ToString().Length;
                    szMD5FileName = szTempArray[szTempArray.Length - 1].ToString().Insert(iMD5Position - 4, "-1467331200");
                    m_szUpdateFileZipMD5Path = m_szUpdateTempIndexPath + @"\" + szMD5FileName;
                    wc.DownloadFileAsync(new Uri(m_InstallItem.szZipMD5Path), m_szUpdateFileZipMD5Path);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("UpdateItem Update Exception !!! ");
                UpdateProgress.Visibility = Visibility.Hidden;
                UpdateStatus.Visibility = Visibility.Visible;
                UpdateStatus.Text = Multi_Language.Translate("Fail ( 0 )");
                OnUpdateFinish();
            }
        }
        /* Install stage 1.2: Check MD5 success -> decapress -> getromInfo*/
        private void DownloadIdxCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // DebugStep shows in the failure text. Fail (0) means the MD5 check or the extraction
            // threw, and Fail (1) means starting PEUpdater threw after extraction.
            uint DebugStep = 0;
            bool bCheckMD5Correct = true;
            try
            {
                // For items that are not secure-MD5, bCheckMD5Correct stays true, so they always
                // go on to extraction.
                if(m_InstallItem.bSecurityMD5Update)
                    bCheckMD5Correct = BRIVERIA_Check_Package_MD5(m_szUpdateFileZipPath, m_szUpdateFileZipMD5Path);
                if(bCheckMD5Correct)
                {
                    OnUpdateInstall();
                    /* Decorpress File to UpdateTemp foldr*/
                    ZipFile.ExtractToDirectory(m_szUpdateFileZipPath, m_szUpdateTempIndexPath);
                    DebugStep = 1;
                    // When BIOSInfo.ini is absent, GetROMInfo runs first, and its Exited branch
                    // then runs GetFileInfo. When the ini is present, that step is skipped.
                    if (!File.Exists(m_szBIOSInfoIni))
                    {
                        m_Process.StartInfo.Arguments = PE_COMMAND_GETROMINFO;
                        m_FlashBIOSStatus = PE_FUNC_TYPE_GETROMINFO;
                        m_Process.Start();
                    }
                    else
                    {
                        // The argument is the unquoted full path of the package's executable
                        // inside the extraction folder.
                        m_Process.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + m_szUpdateTempIndexPath + @"\" + m_InstallItem.szExe;
                        m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                        m_Process.Start();
                    }
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("MD5 Error");
                    UpdateProgress.Visibility = Visibility.Hidden;
                    UpdateStatus.Visibility = Visibility.Visible;
                    UpdateStatus.Text = Multi_Language.Translate("Fail ( MD5 Error )");
                    OnUpdateFinish();
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from the check, the extraction or Process.Start all end here with a
                // Fail (DebugStep) label.
                UpdateProgress.Visibility = Visibility.Hidden;
                UpdateStatus.Visibility = Visibility.Visible;
                UpdateStatus.Text = Multi_Language.Translate("Fail (" + DebugStep.ToString() + ")");
                OnUpdateFinish();
            }
        }

        /* Deal with the update bios process */
        /* Install stage 2: get romInfo -> getFileInfo */
        /* Install stage 3: get Block -> Flash */
        protected void FlashBiosSetupFinish(object sender, EventArgs e)
        {
            // This runs in the Exited event, which can arrive off the UI thread, so every UI
            // change goes through Dispatcher.Invoke. If any step throws, the catch sends the
            // current stage value, which DispatchFunction labels the same as that stage's failure.
            try
            {
                // Each successful stage sets the next state before starting the process again, so
                // that the next Exited event reads the right branch.
                switch (m_FlashBIOSStatus)
                {
                    case PE_FUNC_TYPE_GETROMINFO:
                        // A nonzero exit code from GetROMInfo stops the chain with the (-1)
                        // failure.
                        if (m_Process.ExitCode == 0)
                        {
                            m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                            m_Process.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + m_szUpdateTempIndexPath + @"\" + m_InstallItem.szExe;
                            m_Process.Start();
                        }
                        else
                        {
                            this.Dispatcher.Invoke((Action<uint>)DispatchFunction, PE_FUNC_TYPE_GETROMINFO_FAIL);
                        }
                        break;
                    case PE_FUNC_TYPE_GETFILEINFO:
                        if (m_Process.ExitCode == 0)
                        {
                            StringBuilder szItem = new StringBuilder(255);
                            StringBuilder szKey = new StringBuilder(255);

                            // After GetFileInfo the ini decides the path. A CheckStatus of "0"
                            // goes on to GetBlocks, and any other value, including the empty
                            // default when the key is missing, is handled as an error below.
                            if(File.Exists(m_szBIOSInfoIni))
                            {
                                StringBuilder szResult = new StringBuilder(255);
                                GetPrivateProfileString("File Information", "CheckStatus", "", szResult, 255, m_szBIOSInfoIni);
                                if (!szResult.ToString().Equals("0"))
                                {
                                    System.Diagnostics.Debug.WriteLine("[BRIVERIA BIOS Update] CheckStatus :" + szResult.ToString());
                                    // For 80002000 the user sees the AC and battery message in a
                                    // dialog. True from the dialog reruns GetFileInfo, and false
                                    // shows the retry state through DispatchFunction.
                                    if (szResult.ToString().Equals("80002000"))
                                    {
                                        bool bRetry = false;
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            string szTemp;
                                            szTemp = Multi_Language.Translate("BIOS cannot be updated if AC is not plugged and the battery capacity is under 20%");
                                            bRetry = MessageBoxShow(szTemp, 2);
                                        });
                                        if (bRetry)
                                        {
                                            m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                                            m_Process.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + m_szUpdateTempIndexPath + @"\" + m_InstallItem.szExe;
                                            m_Process.Start();
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke((Action<uint>)DispatchFunction, PE_FUNC_TYPE_RETRY_CANCEL);
                                        }
                                    }
                                    else if(szResult.ToString().Equals("80000022"))
                                    {
                                        // For 80000022, GetFileInfo is rerun once with the PE202
                                        // copy of PEUpdater.exe. If that copy is already in use,
                                        // the (-2) failure is shown, so the switch cannot loop.
                                        if (!m_Process.StartInfo.FileName.Equals(m_szPEUpdatePath + @"\PE202\PEUpdater.exe"))
                                        {
                                            bIsSecureUpdate = true;
                                            m_Process.StartInfo.FileName = m_szPEUpdatePath + @"\PE202\PEUpdater.exe";
                                            m_FlashBIOSStatus = PE_FUNC_TYPE_GETFILEINFO;
                                            m_Process.StartInfo.Arguments = PE_COMMAND_GETFILEINFO + m_szUpdateTempIndexPath + @"\" + m_InstallItem.szExe;
                                            m_Process.Start();
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke((Action<uint>)DispatchFunction, PE_FUNC_TYPE_GETFILEINFO_FAIL);
                                        }

                                    }
                                    else
                                    {
                                        this.Dispatcher.Invoke((Action<uint>)DispatchFunction, PE_FUNC_TYPE_GETFILEINFO_FAIL);
                                    }
                                }
                                else
                                {
                                    // A passing file check moves to GetBlocks, which writes the
                                    // block count into the same ini.
                                    m_Process.StartInfo.Arguments = PE_COMMAND_GETBLOCKS + m_szUpdateTempIndexPath + @"\" + m_InstallItem.szExe;
                                    m_FlashBIOSStatus = PE_FUNC_TYPE_GETBLOCKS;
                                    m_Process.Start();
                                }

                            }
                        }
                        else
                        {
                            this.Dispatcher.Invoke((Action<uint>)DispatchFunction, PE_FUNC_TYPE_GETFILEINFO_FAIL);
                        }
                        break;
                    case PE_FUNC_TYPE_GETBLOCKS:
                        if (m_Process.ExitCode == 0)
                        {
                            StringBuilder szResult = new StringBuilder(255);
                            // Blocks defaults to "0", so a missing key fails with (-3). A value
                            // that cannot be converted throws and reaches the catch with the
                            // GetBlocks state, which gives the same (-3).
                            GetPrivateProfileString("File Information", "Blocks", "0", szResult, 255, m_szBIOSInfoIni);
                            m_dProgressMaxiumValue = Convert.ToDouble(szResult.ToString());
                            if (m_dProgressMaxiumValue != 0) 
                            {
                                // Before flashing, the bar is rescaled to the block count on the
                                // UI thread so that the flash stage can report progress against
                                // it.
                                this.Dispatcher.Invoke((Action<uint>)DispatchFunction, SETUP_UPDATE_BIOS_FILE);
                                m_Process.StartInfo.Arguments = PE_COMMAND_FLASHBIOS + m_szUpdateTempIndexPath + @"\" + m_InstallItem.szExe;
                                m_FlashBIOSStatus = PE_FUNC_TYPE_FLASHBIOS;
                                m_Process.Start();
                            }
                            else
                            {
                                this.Dispatcher.Invoke((Action<uint>)DispatchFunction, PE_FUNC_TYPE_GETBLOCKS_FAIL);
                            }
                        }
                        else
                        {
                            this.Dispatcher.Invoke((Action<uint>)DispatchFunction, PE_FUNC_TYPE_GETBLOCKS_FAIL);
                        }
                        break;
                    case PE_FUNC_TYPE_FLASHBIOS:
                        // FlashBIOS is the last stage, and its exit code alone decides between
                        // Finish and the (-4) failure.
                        this.Dispatcher.Invoke((Action<uint>)DispatchFunction, m_Process.ExitCode == 0 ? FLASH_BIOS_FINISH : PE_FUNC_TYPE_FLASHBIOS_FAIL);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                //Update UI
                this.Dispatcher.Invoke((Action<uint>)DispatchFunction, m_FlashBIOSStatus);
            }
        }


        /// <summary>
        /// Runs on the UI thread and turns a stage or result code into the row's final look. It
        /// first shows the status text in place of the bar, and only the pre-flash case reverses
        /// that.
        /// </summary>
        private void DispatchFunction(uint uiBiosStatus)
        {
            UpdateProgress.Visibility = Visibility.Hidden;
            UpdateStatus.Visibility = Visibility.Visible;
            switch (uiBiosStatus)
            {
                // Makes the block count the bar maximum and keeps the bar visible instead of the
                // status text.
                case SETUP_UPDATE_BIOS_FILE:
                    UpdateProgress.Maximum = m_dProgressMaxiumValue;
                    UpdateProgress.Visibility = Visibility.Visible;
                    UpdateStatus.Visibility = Visibility.Hidden;
                    break;
                case FLASH_BIOS_FINISH:
                    UpdateStatus.Text = Multi_Language.Translate("Finish");
                    OnUpdateFinish();
                    // After a finish, debug-mode items write a feedback file into the folder of
                    // the entry assembly, tagged with the SMBIOS type 1 product name.
                    string m_szFbkAppPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    if (m_InstallItem.bIsDebugMode) WriteFeedbackFile(m_InstallItem.szFbkPath, SMBiosReader.Type1.ProductName, m_szFbkAppPath);                   
                    break;
                // A running-stage code and its failure code share a label, because the exception
                // path in FlashBiosSetupFinish sends the running stage. For example, an exception
                // during GetBlocks shows Fail(-3).
                case PE_FUNC_TYPE_GETROMINFO:
                case PE_FUNC_TYPE_GETROMINFO_FAIL:
                    UpdateStatus.Text = Multi_Language.Translate("Fail") + "(-1)";
                    OnUpdateFinish();
                    break;
                case PE_FUNC_TYPE_GETFILEINFO:
                case PE_FUNC_TYPE_GETFILEINFO_FAIL:
                    UpdateStatus.Text = Multi_Language.Translate("Fail") + "(-2)";
                    OnUpdateFinish();
                    break;
                case PE_FUNC_TYPE_GETBLOCKS:
                case PE_FUNC_TYPE_GETBLOCKS_FAIL:
                    UpdateStatus.Text = Multi_Language.Translate("Fail") + "(-3)";
                    OnUpdateFinish();
                    break;
                case PE_FUNC_TYPE_FLASHBIOS:
                case PE_FUNC_TYPE_FLASHBIOS_FAIL:
                    UpdateStatus.Text = Multi_Language.Translate("Fail") + "(-4)";
                    OnUpdateFinish();
                    break;
                // The retry-cancel case hides the text as well and raises set-retry instead of
                // finish, which leaves the item open to a new attempt.
                case PE_FUNC_TYPE_RETRY_CANCEL:
                    UpdateStatus.Visibility = Visibility.Hidden;
                    OnUpdateSetRetry();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Shows a WPF message box at the same offset as the dependence prompt and returns the
        /// box's result. The power-retry caller treats true as retry.
        /// </summary>
        private bool MessageBoxShow(string szDescription, int iMessageType)
        {
            WPF_MessageBox messageBox;
            Constants.RECT ElementPositionInfo = new Constants.RECT();
            IntPtr ElementHandle = Constants.GetMatrixHandle();
            GetWindowRect(ElementHandle, out ElementPositionInfo);
            messageBox = new WPF_MessageBox(iMessageType, szDescription);
            messageBox.Top = ElementPositionInfo.Top + 300;
            messageBox.Left = ElementPositionInfo.Left + 565;
            return messageBox.ShowWPFMessageBox();
        }

        private void Url_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the promote URL with the shell, and any launch failure is ignored so that
                // the row stays as it was.
                System.Diagnostics.Process.Start(m_InstallItem.szPromoteURL);
            }
            catch (Exception ex)
            {

            }
        }
    }
}
