/*
 * One row of the update list that downloads an install package, optionally checks it against a
 * separately downloaded MD5 file, extracts it into a per-item temp folder, runs its installer
 * hidden and watches it with a one-second timer. UpdateButton_Click (which may first ask through
 * the dependency dialog) and ProcessedUpdate start the same chain: DownloadZipCompleted (MD5 mode
 * only), then DownloadIdxCompleted, then an extraction task, the installer process, and Timeout
 * ticks that read flags set by InstallFinish. The progress bar goes to 10 at start, up to 70 with
 * the download, 80 after extraction, plus one per tick for ten ticks, then Maximum. Start, install
 * and finish are reported through three events.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using System.Net;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using BIOSUpdate;

namespace DriverUpdater.Controls
{        
    public partial class UpdateItem : UserControl
    {
        /// <summary>
        /// Supplies every URL, path, command line and flag the update chain reads.
        /// </summary>
        public InstallItem m_InstallItem;

        /// <summary>
        /// The index path is the temp path plus "\" plus szIndex, e.g. temp "C:\Tmp" and index "7"
        /// give "C:\Tmp\7"; it is deleted and recreated each time an update starts.
        /// </summary>
        String m_szUpdateTempPath, m_szUpdateTempIndexPath;
        String m_szUpdateFileZipPath, m_szUpdateFileZipMD5Path;
        String m_szCurrentPath;

        /// <summary>
        /// Shared between the extraction continuation (which creates the process and starts the
        /// timer), InstallFinish (which sets bInstallFinish or pushes m_TimerTick past the limit)
        /// and Timeout (which reads both).
        /// </summary>
        Process m_Process;
        DispatcherTimer m_ProcessTimer;
        int m_TimerTick;
        Boolean bInstallFinish = false;

        public UpdateItem (InstallItem Item ,String szUpdateTempPath , String szCurrentPath)
        {
            this.InitializeComponent();
            m_InstallItem = Item;

            m_szCurrentPath = szCurrentPath;
            m_szUpdateTempPath = szUpdateTempPath;
            // Every file for this item, including the zip, the MD5 file and the extracted
            // installer, lives under this folder.
            m_szUpdateTempIndexPath = m_szUpdateTempPath + "\\" + m_InstallItem.szIndex;
            
            Style t_StyleResource = (Style)FindResource("UpdateBtnStyle");
            UpdateButton.Style = t_StyleResource;
            UpdateButton.Content = Multi_Language.Translate("Update");
            UpdateButton.Visibility = Visibility.Visible;

            // "AP" items show their own version; every other type shows the driver version.
            UpdateVersion.Text = m_InstallItem.szType.Equals("AP") ? m_InstallItem.szVersion : m_InstallItem.szDriverVersion;
            UpdateSize.Text = m_InstallItem.szSize;
            if(m_InstallItem.bPromotion)
                GoodIcon.Visibility = Visibility.Visible;

            // A promote URL moves the title into the clickable UrlLink instead of UpdateName; the
            // tooltip below is set on UpdateName in both cases.
            if (m_InstallItem.szPromoteURL != null)
                UrlLink.Text = m_InstallItem.szTitle;
            else
                UpdateName.Text = m_InstallItem.szTitle ;

            // An empty description falls back to the title; a null one does not equal "" and is
            // used as is.
            UpdateName.ToolTip = m_InstallItem.szDescription == "" ? m_InstallItem.szTitle : m_InstallItem.szDescription;

            m_ProcessTimer = new DispatcherTimer();
            m_ProcessTimer.Tick += new EventHandler(Timeout);
            // A one-second interval makes m_TimerTick a count of seconds since the installer
            // started.
            m_ProcessTimer.Interval = new TimeSpan(0, 0, 1);  
        }

        public String szStatus;
        
        /// <summary>
        /// Each On… method checks for null first, so raising an event with no subscribers does
        /// nothing.
        /// </summary>
        public event EventHandler  UpdateStartEvnet;
        protected virtual void OnUpdateStart()
        {
            if (UpdateStartEvnet != null)
                UpdateStartEvnet(this, EventArgs.Empty);
        }

        public event EventHandler UpdateInstallEvnet;
        protected virtual void OnUpdateInstall()
        {
            if (UpdateInstallEvnet != null)
                UpdateInstallEvnet(this, EventArgs.Empty);
        }

        public event EventHandler UpdateFinishEvent;
        protected virtual void OnUpdateFinish()
        {
            if (UpdateFinishEvent != null)
                UpdateFinishEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Field order matches the rectangle layout GetWindowRect fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("FbkGo.dll", CharSet = CharSet.Unicode)]
        static extern Boolean WriteFeedbackFile(String szFbkString ,String szModuleName , String szOutputPath);
        
        [DllImport("user32.dll")]
        private static extern int GetWindowRect(IntPtr hwnd, out RECT lpRect);

        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("BRIVERIA_FBKEncDec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean BRIVERIA_Check_Package_MD5(String szSourceFile, string szDestinationFile);

        /// <summary>
        /// Button entry point: records usage when asked, lets the dependency dialog decide for
        /// items that have dependencies, and otherwise starts the download.
        /// </summary>
        public void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            if (Constants.bNeedRecord)
                Constants.RecordUseCount();

            // Refusing the dialog returns without downloading; accepting records the types in
            // Process.ini and either hands off to the host (BIOS present) or continues to the
            // download below.
            if (m_InstallItem.bHasDependence)
            {
                Boolean bIsIncludeBIOS = false;
                String szInfo = Multi_Language.Translate("New critical updates are available for your computer");
                ErrorMessageBox m_ErrorMessageBox = new ErrorMessageBox(ErrorMessageBox._WARNING_, szInfo);
                RECT m_Rect = new RECT();
                IntPtr hMatrx = Constants.GetMatrixHandle();
                // The dialog is placed at a fixed offset, 565 right and 300 down, from the
                // top-left of the host window.
                GetWindowRect(hMatrx, out m_Rect);
                m_ErrorMessageBox.Top = m_Rect.Top + 300;
                m_ErrorMessageBox.Left = m_Rect.Left + 565;
                if (m_ErrorMessageBox.ShowWPFMessageBox(m_InstallItem.DependenceItem))
                {
                    // Writes one section per item index with a "Type" key to Process.ini in the
                    // current path, first for this item and then for each dependency.
                    String szIniLogFile = m_szCurrentPath + "\\Process.ini";
                    WritePrivateProfileString(m_InstallItem.szIndex, "Type", m_InstallItem.szType, szIniLogFile);
                    foreach (InstallItem Item in m_InstallItem.DependenceItem)
                    {
                        WritePrivateProfileString(Item.szIndex, "Type", Item.szType, szIniLogFile);
                        if (Item.szType.Equals("BIOS"))
                            bIsIncludeBIOS = true;
                    }

                    // When any dependency is BIOS, this item is not downloaded here: two messages
                    // go to the host window and the method returns.
                    if (bIsIncludeBIOS)
                    {
                        IntPtr t_IntPtr1 = (IntPtr)Convert.ToInt32("9");
                        UIntPtr t_UIntPtr2 = (UIntPtr)Convert.ToUInt32("528");
                        IntPtr hMatrx2 = Constants.GetMatrixHandle();
                        if (IntPtr.Zero != hMatrx2)
                        {
                            SendMessage(hMatrx2, Constants.m_Message_SendMsg, t_UIntPtr2, t_IntPtr1);
                            //For Matrix Cold ,Make delay xxx ms
                            System.Threading.Thread.Sleep(100);
                            SendMessage(hMatrx2, Constants.m_Message_OpenGadget, t_UIntPtr2, (IntPtr)IntPtr.Zero);
                        }
                        return;
                    }

                }
                else
                {
                    return;
                }               
            }

            // Reached when there are no dependencies, or when they were accepted and none is BIOS.
            OnUpdateStart();
            WebClient m_WebClient = new WebClient();
            m_WebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.ProgressChanged);

            //Check IndexPath 
            String[] Tempth = m_InstallItem.szZipPath.Split('/');            
            // Recursive delete clears anything left from an earlier attempt before the new
            // download.
            if (Directory.Exists(m_szUpdateTempIndexPath))
                Directory.Delete(m_szUpdateTempIndexPath, true);

            Directory.CreateDirectory(m_szUpdateTempIndexPath);

            // MD5 mode downloads the zip, then the MD5 file, then verifies; otherwise extraction
            // follows straight after the zip.
            if (m_InstallItem.bSecurityMD5Update)
                m_WebClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadZipCompleted);
            else
                m_WebClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadIdxCompleted);

            m_szUpdateFileZipPath = m_szUpdateTempIndexPath + "\\" + Tempth[Tempth.Length - 1].ToString();
            m_WebClient.DownloadFileAsync(new Uri(m_InstallItem.szZipPath), m_szUpdateFileZipPath);

            UpdateButton.Visibility = Visibility.Hidden;
            UpdateProgress.Visibility = Visibility.Visible;
            // The bar starts at 10 and stays there until the download passes 15 percent.
            UpdateProgress.Value = 10;
        }

        /// <summary>
        /// Same download start as UpdateButton_Click, without usage recording or the dependency
        /// dialog.
        /// </summary>
        public void ProcessedUpdate()//one & process
        {

            OnUpdateStart();
            WebClient m_WebClient = new WebClient();
            m_WebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.ProgressChanged);

            //Check IndexPath 
            String[] Tempth = m_InstallItem.szZipPath.Split('/');
            if (Directory.Exists(m_szUpdateTempIndexPath))
                Directory.Delete(m_szUpdateTempIndexPath, true);

            Directory.CreateDirectory(m_szUpdateTempIndexPath);

            if (m_InstallItem.bSecurityMD5Update)
                m_WebClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadZipCompleted);
            else
                m_WebClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadIdxCompleted);

            m_szUpdateFileZipPath = m_szUpdateTempIndexPath + "\\" + Tempth[Tempth.Length - 1].ToString();
            m_WebClient.DownloadFileAsync(new Uri(m_InstallItem.szZipPath), m_szUpdateFileZipPath);

            UpdateButton.Visibility = Visibility.Hidden;
            UpdateProgress.Visibility = Visibility.Visible;
            UpdateProgress.Value = 10;
        }

        void ProgressChanged(object sender,DownloadProgressChangedEventArgs e)
        {
            // Scales download progress into the 0–70 band, e.g. 50 % gives 35 and 100 % gives 70;
            // up to 15 % leaves the bar unchanged.
            if (e.ProgressPercentage > 15)
                UpdateProgress.Value = ((e.ProgressPercentage * 0.7));
        }

        /// <summary>
        /// First completion in MD5 mode: on success it starts the MD5-file download, which leads to
        /// DownloadIdxCompleted.
        /// </summary>
        protected void DownloadZipCompleted(object sender ,AsyncCompletedEventArgs e)
        {

            try
            {
                if (e.Error != null)
                {
                    // Rethrowing sends download errors into the catch below, which shows "Fail ( 0
                    // )" and raises the finish event.
                    throw e.Error;
                }
                else//Download Zip File Finish
                {
                    WebClient m_WebClient = new WebClient();
                    m_WebClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadIdxCompleted);

                    String[] TempThMD5 = m_InstallItem.szZipPath.Split('/');
                    // The suffix goes in before the last four characters, e.g. "drv.zip" (length
                    // 7) becomes "drv" + suffix + ".zip"; this expects a four-character extension
                    // such as ".zip".
                    int IdxEp = TempThMD5[TempThMD5.Length - 1].ToString().Length;
                    String ZipMD5 = TempThMD5[TempThMD5.Length - 1].ToString().Insert(IdxEp - 4, "-1467331200");

                    m_szUpdateFileZipMD5Path = m_szUpdateTempIndexPath + "\\" + ZipMD5;
                    // The MD5 file comes from its own URL, szZipMD5Path, not from the zip URL.
                    m_WebClient.DownloadFileAsync(new Uri(m_InstallItem.szZipMD5Path), m_szUpdateFileZipMD5Path);
                }
            }
            catch (Exception Ex)
            {
                Debug.WriteLine("UpdateItem Update Exception !!! ");
                UpdateProgress.Visibility = Visibility.Hidden;

                UpdateStatus.Visibility = Visibility.Visible;
                UpdateStatus.Text = Multi_Language.Translate("Fail ( 0 )");
                OnUpdateFinish();
            }
        }

        /// <summary>
        /// Runs when the last download finishes: checks MD5 if needed, then extracts and launches
        /// the installer, showing failures in UpdateStatus.
        /// </summary>
        private void DownloadIdxCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Boolean bResult = true;
            // The failure text shows 0 for errors before the installer step and 1 once launching
            // has begun.
            int iError = 0;
            try
            {
                if (e.Error != null)
                    throw e.Error;
                // Without MD5 mode bResult stays true, so the downloaded zip is extracted without
                // a check.
                if (m_InstallItem.bSecurityMD5Update)
                    bResult = BRIVERIA_Check_Package_MD5(m_szUpdateFileZipPath, m_szUpdateFileZipMD5Path);

                if (bResult)
                {
                    OnUpdateInstall();
                    // Extraction runs on the thread pool; the continuations below use the captured
                    // UI context so they may touch controls.
                    Task m_NextTask = Task.Factory.StartNew(() => { ZipFile.ExtractToDirectory(m_szUpdateFileZipPath, m_szUpdateTempIndexPath); })
                    .ContinueWith((t) =>
                    {
                        // Wait rethrows an extraction failure, which faults this continuation
                        // while iError is still 0, so the next one shows "Fail (0)"; a failure
                        // while starting the process shows "Fail (1)".
                        t.Wait();
                        UpdateProgress.Value = 80;
                        iError = 1;

                        m_Process = new Process();
                        m_Process.StartInfo.FileName = m_InstallItem.szExe;
                        m_Process.StartInfo.Arguments = m_InstallItem.szCommandLine;
                        m_Process.StartInfo.WorkingDirectory = m_szUpdateTempIndexPath;
                        m_Process.StartInfo.ErrorDialog = true;
                        m_Process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        // EnableRaisingEvents must be set for Exited to call InstallFinish.
                        m_Process.EnableRaisingEvents = true;
                        m_Process.Exited += new EventHandler(InstallFinish);
                        m_Process.Start();
                        Debug.WriteLine("[BRIVERIA Update] m_ProcessTimer.Start()");
                        // The tick count and finish flag are reset before the timer starts, so
                        // Timeout sees a fresh state for this run.
                        m_TimerTick = 0;
                        bInstallFinish = false;
                        m_ProcessTimer.Start();

                    }, TaskScheduler.FromCurrentSynchronizationContext())
                    .ContinueWith((t) =>
                    {
                        // Runs after both outcomes; on success it does nothing, and Timeout
                        // reports the finish later.
                        if (t.IsFaulted)
                        {
                            UpdateProgress.Visibility = Visibility.Hidden;
                            UpdateStatus.Visibility = Visibility.Visible;
                            UpdateStatus.Text = Multi_Language.Translate("Fail (" + iError + ")");
                            OnUpdateFinish();
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    // A failed MD5 check stops here, before extraction or any install step.
                    Debug.WriteLine("MD5 Error");
                    UpdateProgress.Visibility = Visibility.Hidden;
                    UpdateStatus.Visibility = Visibility.Visible;
                    UpdateStatus.Text = Multi_Language.Translate("Fail ( MD5 Error )");
                    OnUpdateFinish();
                }
            }
            catch (Exception Ex)
            {
                Debug.WriteLine("[BRIVERIA Update] DownloadIdxCompleted Exception");
                UpdateProgress.Visibility = Visibility.Hidden;

                UpdateStatus.Visibility = Visibility.Visible;
                // Reached only before the extraction task exists, so iError is still 0 here.
                UpdateStatus.Text = Multi_Language.Translate("Fail (" + iError + ")");
                OnUpdateFinish();
            }
        }

        /// <summary>
        /// Each tick checks in this order: over the limit (kill and fail), finished but bar not
        /// full (fill it), finished and full (stop and show "Finish"), otherwise count one more
        /// second.
        /// </summary>
        private void Timeout(object sender, EventArgs e)
        {
            try
            {
                Debug.WriteLine("[BRIVERIA Update] Timeout Start");
                // More than 1800 ticks at one per second is a little over 1800 seconds.
                if (m_TimerTick > 1800 && !bInstallFinish)//30分鐘
                {
                    if (!m_Process.HasExited)
                        m_Process.Kill();
                    m_ProcessTimer.Stop();
                    UpdateProgress.Visibility = Visibility.Hidden;
                    UpdateStatus.Visibility = Visibility.Visible;
                    UpdateStatus.Text = Multi_Language.Translate("Fail") + "(-1)";
                    OnUpdateFinish();
                }
                else if ((bInstallFinish == true) && (UpdateProgress.Value != UpdateProgress.Maximum))
                {
                    UpdateProgress.Value = UpdateProgress.Maximum;
                    Debug.WriteLine("[BRIVERIA Update] UpdateProgress.Maximum");
                }
                else if ((bInstallFinish == true) && (UpdateProgress.Value == UpdateProgress.Maximum))
                {
                    Debug.WriteLine("[BRIVERIA Update] bInstallFinish && UpdateProgress.Value == UpdateProgress.Maximum");
                    m_ProcessTimer.Stop();
                    UpdateProgress.Visibility = Visibility.Hidden;
                    UpdateStatus.Visibility = Visibility.Visible;
                    UpdateStatus.Text = Multi_Language.Translate("Finish");
                    OnUpdateFinish();
                }
                else
                {
                    Debug.WriteLine("m_TimerTick += 1");
                    // Only the first ten ticks move the bar, e.g. 80 → 90, after which it holds
                    // until the install ends.
                    m_TimerTick += 1;
                    if (m_TimerTick <= 10)
                        UpdateProgress.Value += 1;
                }

            }
            catch (Exception Ex)
            {
                // Any error during a tick shows "Fail(T)", stops the timer and kills the installer
                // if it is still running.
                Debug.WriteLine("[BRIVERIA Update] Timeout Exception");
                UpdateProgress.Visibility = Visibility.Hidden;
                UpdateStatus.Visibility = Visibility.Visible;
                UpdateStatus.Text = Multi_Language.Translate("Fail(T)");
                OnUpdateFinish();
                m_ProcessTimer.Stop();
                if (!m_Process.HasExited)
                {
                    m_Process.Kill();
                }

            }
        }

        /// <summary>
        /// Exited handler: exit code -1 counts as failure through the tick count; every other code,
        /// including other non-zero ones, counts as finished.
        /// </summary>
        protected void InstallFinish(object sender, EventArgs e)
        {
            Debug.WriteLine("[BRIVERIA Update] InstallFinish");
            if (m_Process.ExitCode != -1)
            {
                bInstallFinish = true;
                // Debug-mode items also write a feedback file with the SMBIOS product name into
                // the current path.
                if (m_InstallItem.bIsDebugMode)
                    WriteFeedbackFile(m_InstallItem.szFbkPath, SMBiosReader.Type1.ProductName, m_szCurrentPath);
            }
            else
                m_TimerTick = 1801; // past the 30-minute limit, so the next tick reports the failure
        }

        private void Url_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens szPromoteURL through the shell; any failure to start it is ignored.
                Process.Start(m_InstallItem.szPromoteURL);
            }
            catch (Exception Ex)
            {
                ;
            }
        }

    }
}
