/*
 * Runs a support panel that the host drives through numeric commands. Construction translates the
 * visible labels through Multi_Language, which needs IniInitial before Translate, and fills the
 * version text from an INI file. Command marks the panel initialized and shows or hides it. The
 * first three buttons open support sites in the default browser and swallow any launch error, and
 * the contact button opens a ShowWEB window that blocks until it is closed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SupportUI
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Reads one value from an INI file and copies it into retVal, up to size characters. If
        /// the key is absent, def is copied instead.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation,string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        /// <summary>
        /// Set by the start command. The show command checks it, so showing first runs the start
        /// step when the host skipped it.
        /// </summary>
        private bool initIF = false;

        public UserControl1()
        {
            InitializeComponent();
            SetFromMultiLanguage();
            ReadFileVersion();
        }

        /// <summary>
        /// Returns true for the four known command ids and false for any other id. The exit command
        /// does nothing beyond returning true.
        /// </summary>
        public bool Command(uint commandid, object initData = null)
        {
            switch (commandid)
            {
                case Constants.CMD_START_GADGET:
                    initIF = true;
                    return true;

                case Constants.CMD_SHOW_GADGET:
                    if (!initIF)
                        Command(Constants.CMD_START_GADGET, initData);
                    this.Visibility = Visibility.Visible;
                    return true;

                case Constants.CMD_HIDE_GADGET:
                    // Hidden keeps the control's layout space, unlike Collapsed.
                    this.Visibility = Visibility.Hidden;
                    return true;

                case Constants.CMD_EXIT_GADGET:
                    return true;
            }
            return false;
        }
        private void SetFromMultiLanguage()
        {
            // Translate All Control
            Multi_Language.IniInitial();
            SupportFromGadgetName.Text = Multi_Language.Translate("Support");
            WebTextbox.Text = Multi_Language.Translate("ObroDor Computer - International Web Site");
            SupportTextbox.Text = Multi_Language.Translate("ObroDor Computer - Online Technical Support Web Site");
            DownloadTextbox.Text = Multi_Language.Translate("ObroDor Computer - Online Download Support Web Site");
            ContactTextbox.Text = Multi_Language.Translate("ObroDor Computer - Contact Information");
        }

        private void ReadFileVersion()
        {
            // The path is built from the process's current working directory, not the executable's
            // folder. A missing file or key leaves the version text empty through the empty
            // default.
            string curDir = Directory.GetCurrentDirectory();
            string path = curDir + "\\Support\\AppSetup.ini";
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString("Setup", "Version", "", temp, 255, path);

            VersionTEXT.Text = temp.ToString();
        }

        private void Support_button_Web_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Launch website with default browser 
                System.Diagnostics.Process.Start("http://www.briveria.example");
            }
            catch { } 
        }

        private void Support_button_Support_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Launch website with default browser 
                System.Diagnostics.Process.Start("http://support.briveria.example");
            }
            catch { } 
           
        }

        private void Support_button_Download_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Launch website with default browser 
                System.Diagnostics.Process.Start("http://support.briveria.example/download");
            }
            catch { }
           
        }

        private void Support_button_Contect_Click(object sender, RoutedEventArgs e)
        {
            Controls.ShowWEB showWEB = new Controls.ShowWEB();
            // Places the window's top-left corner 200 above and 320 left of the primary screen's
            // center. On a 1920x1080 screen that gives Top 340 and Left 640.
            showWEB.Top = SystemParameters.PrimaryScreenHeight / 2 - 200;
            showWEB.Left = SystemParameters.PrimaryScreenWidth / 2 - 320;
            showWEB.ShowWPFMessageBox();
        }
    }

    static class Constants
    {
        // V3 文件交握代碼
        public const uint CMD_START_GADGET = 0x00010001;    // 啟動小工具所屬視窗, 初始化
        public const uint CMD_SHOW_GADGET = 0x00010002;     // 顯示小工具所屬視窗
        public const uint CMD_HIDE_GADGET = 0x00010003;     // 隱藏小工具所屬視窗
        public const uint CMD_EXIT_GADGET = 0x00010004;     // 關閉小工具所屬視窗以及其他非必要執行緒及程序

        public const uint WM_USER = 0x00000400;
        /// <summary>
        /// Private window message ids are offset from WM_USER (0x400 = 1024), so WM_CLOSE_APPS is
        /// 1320, WM_SEND_MSG 1321 and WM_OPEN_GADGET 1329.
        /// </summary>
        public const uint WM_CLOSE_APPS = WM_USER + 296;
        public const uint WM_SEND_MSG = WM_USER + 297;
        public const uint WM_OPEN_GADGET = WM_USER + 305;
    }
}
