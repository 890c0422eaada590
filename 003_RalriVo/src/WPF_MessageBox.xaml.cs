/*
 * A modal dialog that shows a message with one or two buttons and reports whether the left button
 * was chosen. The constructor takes its texts from Multi_Language.Translate and picks the layout
 * from the type constant. ShowWPFMessageBox shows the window on top, blocks until it closes and
 * returns SaveIf, which only LeftbtnClick sets to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Runtime.InteropServices;
using System.Runtime;
using System.Windows.Threading;
using System.Media;
using System.Xml.Serialization;
using System.Windows.Interop;


namespace RalriVo
{
    /// <summary>
    /// WPF_MessageBox.xaml 的互動邏輯
    /// </summary>
    public partial class WPF_MessageBox : Window
    {
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(String lpString);

        public const int _WARNING_ = 0;
        public const int _CONFIRM_ = 1;
        public const int _RETRY_ = 2;
        /// <summary>
        /// Closing with the right button, the X button or any other way leaves this false.
        /// </summary>
        bool SaveIf = false;
        /// <summary>
        /// _WARNING_ hides the left button and shows the warning icon, leaving a single OK button
        /// on the right. _CONFIRM_ and _RETRY_ keep both buttons, with OK or Retry on the left.
        /// Other values keep the layout from the XAML.
        /// </summary>
        public WPF_MessageBox(int iType, String szDescription)
        {
            InitializeComponent();

            TxtPopWarning.Text = Multi_Language.Translate("BIOS");
            Message.Text = szDescription;
            switch (iType)
            {
                case (_WARNING_):
                    Rightbtn.Content = Multi_Language.Translate("OK");
                    Leftbtn.Visibility = System.Windows.Visibility.Hidden;
                    WarningIcon.Visibility = System.Windows.Visibility.Visible;
                    // Resizes and shifts the message to make room beside the warning icon.
                    Message.Width = 286;
                    Message.Height = 80;
                    Message.Margin = new Thickness(85,61,0,0);
                    break;
                case (_CONFIRM_):
                    Rightbtn.Content = Multi_Language.Translate("Cancel");
                    Leftbtn.Content = Multi_Language.Translate("OK");
                    break;
                case (_RETRY_):
                    Rightbtn.Content = Multi_Language.Translate("Cancel");
                    Leftbtn.Content = Multi_Language.Translate("Retry");
                    break;
            }
        }

        public bool ShowWPFMessageBox()
        {
            Topmost = true;
            // Reset before showing; ShowDialog returns only after the window closes, so the
            // returned value reflects the button used.
            SaveIf = false;
            this.ShowDialog();
            return SaveIf;
        }

        private void LeftbtnClick(object sender, RoutedEventArgs e)
        {
            SaveIf = true;
            this.Close();
        }

        private void RightbtnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging anywhere with the left mouse button.
            this.DragMove();
        }

        private void X_btn_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
