/*
 * Collects an e-mail address, password, mail server and SSL flag, checks them by logging in
 * through IMAPInterface, and on success writes them to Mail.ini under the folder passed to the
 * constructor. The save handler reads the controls on the UI thread and runs the login on a worker
 * task. It then continues on the UI thread to show the result and start a 200 ms timer that blinks
 * WarnningGrid. The mask message is sent with wParam 1 when the window is shown and with 0 when X
 * closes it, and ShowWPFMessageBox returns whether an account was saved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using IMAPLib;
using System.Runtime.InteropServices;
using BIOSUpdate;

namespace LCD.Controls
{
    /// <summary>
    /// WPF_MessageBox.xaml 的互動邏輯
    /// </summary>
    public partial class WPF_MessageBox : Window
    {
        int m_TimerTick = 0;
        string m_szCurrentPath = "";
        //具有時間性的動畫
        private System.Windows.Threading.DispatcherTimer m_ProcessTimer; ///警告訊息閃爍動畫

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        private System.Timers.Timer m_ConnectMailServer;  

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        bool SaveIf = false;
        System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        //***建構式***//
        public WPF_MessageBox(string szCurrentPath)
        {
            InitializeComponent();

            TxtPopTitle.Text = Multi_Language.Translate("Create new e-mail account");
            TxtEmailAddress.Text = Multi_Language.Translate("Email Address");
            TxtPassword.Text = Multi_Language.Translate("Login password");
            TxtPop3.Text = Multi_Language.Translate("Incoming mail server (POP3)");
            TxtSSL.Text = Multi_Language.Translate("Use secure connection (SSL)");
            EmailSaveBtn.Content = Multi_Language.Translate("Save");

            m_szCurrentPath = szCurrentPath;

            m_ProcessTimer = new System.Windows.Threading.DispatcherTimer();
            m_ProcessTimer.Tick += new EventHandler(ErrorAnimation);
            // The timer is created stopped and is started only after a save attempt.
            m_ProcessTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
        }

        public bool ShowWPFMessageBox()
        {
            UIntPtr WParam = (UIntPtr)Convert.ToUInt32("1");
            IntPtr MatrixHandle = Constants.GetMatrixHandle();
            if (IntPtr.Zero != MatrixHandle)
                SendMessage(MatrixHandle, Constants.m_Message_Mask, WParam, IntPtr.Zero);

            Topmost = true;
            SaveIf = false;
            ShowDialog();
            // True if any login succeeded while the window was open; a later failed attempt does
            // not clear it.
            return SaveIf;
        }
        private void X_btn_Click_1(object sender, RoutedEventArgs e)
        {
            UIntPtr WParam = (UIntPtr)Convert.ToUInt32("0");
            IntPtr MatrixHandle = Constants.GetMatrixHandle();
            if (IntPtr.Zero != MatrixHandle)
                SendMessage(MatrixHandle, Constants.m_Message_Mask, WParam, IntPtr.Zero);

            Close();
        }

        private void EmailSaveBtn_Click_1(object sender, RoutedEventArgs e)
        {
            var uiScheduler = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            bool bLoginSuccess = false;
            // IsChecked is a nullable bool, so a null state counts as no SSL.
            bool bSSL = SSLCheckBox.IsChecked == true ? true : false;
            string szPop3 = Pop3Input.Text.Trim().ToString();
            string szMail = MailInput.Text.Trim().ToString();
            string szPass = PasswordInput.Password.Trim().ToString();

            // Stays disabled until the continuation re-enables it, so a second login cannot start
            // while one is running.
            EmailSaveBtn.IsEnabled = false;

            // The control values were copied into locals above because this body runs off the UI
            // thread and must not touch WPF controls.
            var task = System.Threading.Tasks.Task.Factory.StartNew(() => {

                IMAPInterface IMAP_Interface = new IMAPInterface();
                int iResult = IMAP_Interface.Login(szPop3, bSSL, szMail, szPass);

                if (iResult == 0)
                {
                    // Each account is a section named by its address, so saving the same address
                    // again overwrites its keys; isDefault is always written as 0 here.
                    string LoginFile = m_szCurrentPath + @"\LCD Panel Setting\Mail.ini";

                    WritePrivateProfileString(szMail, "password", szPass, LoginFile);
                    WritePrivateProfileString(szMail, "pop3", szPop3, LoginFile);
                    string szSSL = bSSL == true ? "1" : "0";
                    WritePrivateProfileString(szMail, "ssl", szSSL, LoginFile);
                    WritePrivateProfileString(szMail, "isDefault", "0", LoginFile);
                    bLoginSuccess = true;
                }
            }).ContinueWith(t =>
            {
                // FromCurrentSynchronizationContext is captured while the click handler runs on
                // the UI thread, so this continuation runs there and can update controls. It runs
                // whether or not the task faulted; if Login throws, bLoginSuccess stays false and
                // the failure text is shown.
                EmailSaveBtn.IsEnabled = true;

                if (bLoginSuccess == true)
                {
                    SaveIf = true;
                    TxtDataError.Text = Multi_Language.Translate("Successfully saved") + "!";
                }
                else
                    TxtDataError.Text = Multi_Language.Translate("Invalid input or this email address is not supported this function");

                // Resetting the count lets every attempt blink again. Ticks one to three toggle
                // the grid, and the fourth makes it visible and stops the timer, so a blink lasts
                // about 800 ms.
                m_TimerTick = 0;
                m_ProcessTimer.Start();

            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());


        }

        private void DoLongRunningWork()
        {
           
        }  
        private void ErrorAnimation(object sender, EventArgs e)
        {
            try
            {
                if (m_TimerTick < 3)
                {
                    m_TimerTick++;

                    if (WarnningGrid.Visibility == Visibility.Hidden)
                        WarnningGrid.Visibility = Visibility.Visible;
                    else
                        WarnningGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    WarnningGrid.Visibility = Visibility.Visible;
                    m_ProcessTimer.Stop();
                }
            }
            catch (Exception)
            {
                // Stopping here keeps a failing toggle from repeating every 200 ms.
                m_ProcessTimer.Stop();               
            }

        }

        private void MailInput_LostFocus(object sender, RoutedEventArgs e)
        {
            string szMailInput = MailInput.Text.ToString().Trim();

            // Fills in the server for a few known domains. The first substring match wins, and an
            // address matching none leaves the server field as typed.
            if (szMailInput.Contains("@163.com"))
                Pop3Input.Text = "imap.163.com";
            else if (szMailInput.Contains("@126.com"))
                Pop3Input.Text = "imap.126.com";
            else if (szMailInput.Contains("@qq.com"))
                Pop3Input.Text = "imap.qq.com";
            else if (szMailInput.Contains("@sina.com"))
                Pop3Input.Text = "imap.sina.com";
            else if (szMailInput.Contains("@sohu.com"))
                Pop3Input.Text = "mail.sohu.com";
            else if (szMailInput.Contains("@139.com"))
                Pop3Input.Text = "imap.139.com";
        }
    }
}
