/*
 * A modal dialog with a title, a message and up to two buttons, whose labels come from
 * Multi_Language.Translate, so the language must be set up before one is built. ShowWPFMessageBox
 * asks the manager window to mask itself (wParam 1) and then blocks in ShowDialog. The left, right
 * and close buttons each send the unmask message (wParam 0) before closing. The result is true
 * only when the left button closed the dialog.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BIOSUpdate.Controls
{
    /// <summary>
    /// Interaction logic for WPF_MessageBox.xaml
    /// </summary>
    public partial class WPF_MessageBox : Window
    {
        #region DllImport

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern uint RegisterWindowMessage(string lpString);
        #endregion

        #region message
        /// <summary>
        /// Values for the iType argument of the constructor; any other value keeps the layout from
        /// the XAML unchanged.
        /// </summary>
        public const int _WARNING_ = 0;
        public const int _CONFIRM_ = 1;
        public const int _RETRY_ = 2;
        #endregion

        /// <summary>
        /// Set true only by the left button; ShowWPFMessageBox returns it after the dialog closes.
        /// </summary>
        private Boolean SaveIf = false;

        public WPF_MessageBox(int iType, String szDescription)
        {
            InitializeComponent();
            TxtPopWarning.Text = Multi_Language.Translate("BIOS");
            Message.Text = szDescription;

            switch (iType)
            {
                // A warning shows only the right button, labelled OK, so ShowWPFMessageBox returns
                // false however it is closed. The message is moved and sized to sit beside the
                // warning icon.
                case _WARNING_:
                    Rightbtn.Content = Multi_Language.Translate("OK");
                    Leftbtn.Visibility = Visibility.Collapsed;
                    WarningIcon.Visibility = Visibility.Visible;
                    Message.Width = 286;
                    Message.Height = 80;
                    Message.Margin = new Thickness(85, 61, 0, 0);
                    break;
                case _CONFIRM_:
                    Rightbtn.Content = Multi_Language.Translate("Cancel");
                    Leftbtn.Content = Multi_Language.Translate("OK");
                    break;
                // In a retry dialog the left button is Retry, so true from ShowWPFMessageBox means
                // the user asked to retry.
                case _RETRY_:
                    Leftbtn.Width = 192;
                    Rightbtn.Content = Multi_Language.Translate("Cancel");
                    Leftbtn.Content = Multi_Language.Translate("Retry");
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Show the WPFMessageBox and return for the result if true,click the ok button and vice versa..
        /// </summary>
        public Boolean ShowWPFMessageBox()
        {
            // wParam 1 asks the manager window to mask itself while this dialog is up; nothing is
            // sent when no handle is stored.
            uint UM_Mask = (uint)Convert.ToUInt32("1");
            //for disabling the MainBoard Window
            IntPtr result = Constants.GetMatrixHandle();
            if (IntPtr.Zero != result)
                SendMessage(result, Constants.m_Message_Mask, new UIntPtr(UM_Mask), IntPtr.Zero);

            this.Topmost = true;
            // Cleared before the dialog opens so that only a left-button click during this showing
            // can make the result true.
            SaveIf = false;
            this.ShowDialog();

            return SaveIf;
        }

        private void LeftbtnClick(object sender, RoutedEventArgs e)
        {
            //for Enabling the MainBoard Window
            uint UM_Mask = (uint)Convert.ToUInt32("0");
            IntPtr result = Constants.GetMatrixHandle();
            if (IntPtr.Zero != result)
                SendMessage(result, Constants.m_Message_Mask, new UIntPtr(UM_Mask), IntPtr.Zero);

            SaveIf = true;
            this.Close();
        }

        private void RightbtnClick(object sender, RoutedEventArgs e)
        {
            //for Enabling the MainBoard Window
            uint UM_Mask = (uint)Convert.ToUInt32("0");
            IntPtr result = Constants.GetMatrixHandle();
            if (IntPtr.Zero != result)
                SendMessage(result, Constants.m_Message_Mask, new UIntPtr(UM_Mask), IntPtr.Zero);

            this.Close();
        }

        /// <summary>
        /// Lets the window be dragged by pressing the left button anywhere on it that does not
        /// handle the click itself.
        /// </summary>
        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// The close button cancels like the right button: it unmasks the manager window and leaves
        /// the result false.
        /// </summary>
        private void X_btn_Click_1(object sender, RoutedEventArgs e)
        {
            //for Enabling the MainBoard Window
            uint UM_Mask = (uint)Convert.ToUInt32("0");
            IntPtr result = Constants.GetMatrixHandle();
            if (IntPtr.Zero != result)
                SendMessage(result, Constants.m_Message_Mask, new UIntPtr(UM_Mask), IntPtr.Zero);

            this.Close();
        }
    }
}
