/*
 * Shows a borderless, topmost dialog in one of two layouts, with either a single OK button or OK
 * and Cancel, and reports whether OK was pressed. The constructor fills both layouts with
 * translated captions, picks the visible layout, and announces the open dialog to another window
 * by message; the Closed handler announces the close. ShowWPFMessageBox blocks in ShowDialog until
 * a button handler closes the window, then returns the flag that only the left button sets.
 */
using System;
using System.Windows;
using System.Windows.Input;

using DriverUpdater.Controls;

using System.Runtime.InteropServices;
using USBLock;

namespace DriverUpdater.Controls
{
    /// <summary>
    /// Interaction logic for WPF_MessageBox.xaml
    /// </summary>
    public partial class WPF_MessageBox : Window
    {
        /// <summary>
        /// Values for iType; any other value leaves the buttons' content and visibility as the
        /// markup defines them.
        /// </summary>
        public const int _WARNING_ = 0;
        public const int _CONFIRM_ = 1;

        /// <summary>
        /// Values for SizeTYPE: false shows the Size1 layout and true shows the Size2 layout.
        /// </summary>
        public const bool _MessageSize1_ = false;
        public const bool _MessageSize2_ = true;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, UIntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Dialog result, set only by Leftbtn_Click and read by ShowWPFMessageBox after ShowDialog
        /// returns.
        /// </summary>
        private bool SaveIf = false;

        public WPF_MessageBox(int iType, String szDescription, bool SizeTYPE)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Topmost = true;

            TxtPopWarning.Text = Multi_Language.Translate("USB Lock");
            Size2TxtPopWarning.Text = Multi_Language.Translate("USB Lock");
            Message.Text = szDescription;
            Size2Message.Text = szDescription;

            // Both layouts are filled the same way so either can be shown. In warning mode the
            // left button is hidden, so OK sits on the right and returns false. In confirm mode OK
            // is on the left, so only OK returns true.
            switch (iType)
            {
                case _WARNING_:
                    Rightbtn.Content = Multi_Language.Translate("OK");
                    Size2Rightbtn.Content = Multi_Language.Translate("OK");
                    Leftbtn.Visibility = Visibility.Hidden;
                    Size2Leftbtn.Visibility = Visibility.Hidden;
                    break;

                case _CONFIRM_:                    
                    Rightbtn.Content = Multi_Language.Translate("Cancel");
                    Leftbtn.Content = Multi_Language.Translate("OK");
                    Size2Rightbtn.Content = Multi_Language.Translate("Cancel");
                    Size2Leftbtn.Content = Multi_Language.Translate("OK");
                    break;
            }

            if (SizeTYPE == _MessageSize1_)
            {
                Size1MessageBox.Visibility = Visibility.Visible;
                Size2MessageBox.Visibility = Visibility.Hidden;
            }
            else
            {
                Size1MessageBox.Visibility = Visibility.Hidden;
                Size2MessageBox.Visibility = Visibility.Visible;
            }

            // Tells the window titled "BRIVERIA Manager" that a dialog is open (wParam 1); closing
            // sends 0. If the window is absent, FindWindow returns zero and the
            // message goes nowhere.
            IntPtr hwnd = FindWindow(null, "BRIVERIA Manager");
            UIntPtr wParam = (UIntPtr)Convert.ToUInt32("1");
            SendMessage(hwnd, 0x531, wParam, new IntPtr());
            // Every way of closing, Alt+F4 included, tells the host with wParam 0.
            Closed += (sender, e) => SendMessage(FindWindow(null, "BRIVERIA Manager"), 0x531, (UIntPtr)Convert.ToUInt32("0"), new IntPtr());
        }

        public bool ShowWPFMessageBox()
        {
            // Starts false, so closing by Cancel, the X button, Alt+F4 or the warning-mode OK all
            // yield false.
            SaveIf = false;
            ShowDialog();
            return SaveIf;
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be down, which holds inside this handler, so
            // the window follows the mouse until the button is released.
            this.DragMove();
        }

        #region events buttons
        /// <summary>
        /// The Closed handler sends wParam 0 however the window closes, so the host leaves its
        /// dialog-open state; Size2 buttons have no Click handlers.
        /// </summary>
        private void Rightbtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting SaveIf leaves the result false.
            this.Close();
        }

        private void Leftbtn_Click(object sender, RoutedEventArgs e)
        {
            // Only this button sets the result to true; it reads OK in confirm mode and is hidden
            // in warning mode.
            SaveIf = true;
            this.Close();
        }

        private void Xbutton_Click(object sender, RoutedEventArgs e)
        {
            // Behaves like Rightbtn: the result stays false.
            this.Close();
        }
        #endregion

    }
}
