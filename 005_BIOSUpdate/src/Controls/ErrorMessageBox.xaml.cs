/*
 * Shows a modal, topmost dialog that lists dependent install items under translated labels, and
 * reports whether the user pressed OK. ShowWPFMessageBox sends wParam 1 to the window from
 * Constants.GetMatrixHandle, adds one ItemControl row per item, then blocks in ShowDialog. Each
 * closing handler sends wParam 0 to that same window before closing. SaveIf carries the result: it
 * is reset before showing, set true only by the OK handler, and read once ShowDialog returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace BIOSUpdate.Controls
{
    /// <summary>
    /// ErrorMessageBox.xaml
    /// </summary>
    public partial class ErrorMessageBox : Window
    {
        #region Constants
        public const int _WARNING_ = 0;
        public const int _CONFIRM_ = 1;
        #endregion

        #region Attributes
        /// <summary>
        /// Result read by ShowWPFMessageBox after the dialog closes; only LeftbtnClick sets it to
        /// true.
        /// </summary>
        bool SaveIf = false;
        #endregion

        #region Constructors
        public ErrorMessageBox(int iType, string szDescription)
        {
            InitializeComponent();

            TxtPopWarning.Text = Multi_Language.Translate("BIOS");
            TxtItem.Text = Multi_Language.Translate("Item");
            TxtVersion.Text = Multi_Language.Translate("Version");
            Message.Text = szDescription;

            Rightbtn.Content = Multi_Language.Translate("Cancel");
            Leftbtn.Content = Multi_Language.Translate("OK");
        }
        #endregion

        #region Functions
        /// <summary>
        /// Win32 SendMessage is synchronous, so each call waits until the target window has
        /// processed the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
        public bool ShowWPFMessageBox(System.Collections.Generic.List<InstallItem> DependenceItem)
        {
            UIntPtr umsg_shutdown = (UIntPtr)Convert.ToUInt32("1");
            IntPtr hWnd = Constants.GetMatrixHandle();
            // A zero handle skips the notification, but the dialog is still shown.
            if (IntPtr.Zero != hWnd) SendMessage(hWnd, Constants.m_Message_Mask, umsg_shutdown, IntPtr.Zero);


            foreach (InstallItem item in DependenceItem)
            {
                ItemControl UIItem;
                // The match is case-sensitive. "BIOS" gives code 1, "driver" gives 2, and anything
                // else (e.g. "Driver") gives 3. A null szType throws here.
                if (item.szType.Equals("BIOS"))
                {
                    UIItem = new ItemControl(1);
                }
                else if (item.szType.Equals("driver"))
                {
                    UIItem = new ItemControl(2);
                }
                else
                {
                    UIItem = new ItemControl(3);
                }
                UIItem.ItemName.Text = item.szTitle;
                UIItem.ItemName.ToolTip = item.szTitle;
                UIItem.ItemVersion.Text = item.szVersion;
                UIItem.ItemVersion.ToolTip = item.szVersion;
                UpdateItemsPanel.Children.Add(UIItem);
            }
            // Five or more rows make the extended grid area visible.
            if (UpdateItemsPanel.Children.Count > 4)
            {
                ExtendGridView.Visibility = Visibility.Visible;
            }
            Topmost = true;
            // The reset keeps a repeated call from returning a stale true left by an earlier OK.
            SaveIf = false;
            // This blocks until a handler calls Close, so the return below sees the user's choice.
            this.ShowDialog();
            return SaveIf;
        }
        #endregion

        #region Events
        private void LeftbtnClick(object sender, RoutedEventArgs e)
        {
            UIntPtr usetreboot = (UIntPtr)Convert.ToUInt32("0");
            IntPtr hWnd = Constants.GetMatrixHandle();
            if (IntPtr.Zero != hWnd) SendMessage(hWnd, Constants.m_Message_Mask, usetreboot, IntPtr.Zero);

            // The flag is set before Close so it is already in place when ShowDialog returns.
            SaveIf = true;
            Close();
        }

        private void RightbtnClick(object sender, RoutedEventArgs e)
        {
            // Cancel and the X button behave alike: they send wParam 0 and leave SaveIf false.
            UIntPtr umsg_shutdown = (UIntPtr)Convert.ToUInt32("0");
            IntPtr hWnd = Constants.GetMatrixHandle();
            if (IntPtr.Zero != hWnd) SendMessage(hWnd, Constants.m_Message_Mask, umsg_shutdown, IntPtr.Zero);

            Close();
        }
        #endregion

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the borderless window with the left mouse button.
            this.DragMove();
        }

        private void X_btn_Click_1(object sender, RoutedEventArgs e)
        {
            UIntPtr umsg_shutdown = (UIntPtr)Convert.ToUInt32("0");
            IntPtr hWnd = Constants.GetMatrixHandle();
            if (IntPtr.Zero != hWnd) SendMessage(hWnd, Constants.m_Message_Mask, umsg_shutdown, IntPtr.Zero);
            Close();
        }
    }
}
