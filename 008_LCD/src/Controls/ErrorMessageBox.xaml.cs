/*
 * Shows a modal warning or confirmation box and reports which button closed it. ShowWPFMessageBox
 * sends Constants.m_Message_Mask with wParam 1 to the handle from Constants.GetMatrixHandle before
 * showing the dialog. The OK, Cancel and X handlers each send the same message with wParam 0
 * before closing. SaveIf carries the result out of the modal loop: it is reset before ShowDialog
 * and set only by the left button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BIOSUpdate;

namespace LCD.Controls
{
    /// <summary>
    /// ErrorMessageBox.xaml 的互動邏輯
    /// </summary>
    public partial class ErrorMessageBox : Window
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Type codes for the constructor: _WARNING_ shows the icon and only the right button,
        /// labelled OK, while _CONFIRM_ puts Cancel on the right and OK on the left. Any other
        /// value keeps the layout from the XAML.
        /// </summary>
        public const int _WARNING_ = 0;
        public const int _CONFIRM_ = 1;

        //***非Static變數***//

        bool SaveIf = false;
        //***建構式***//
        public ErrorMessageBox(int iType, string szDescription)
        {
            InitializeComponent();
            Message.Text = szDescription;

            //依訊息的類別，初始化視窗設定
            switch (iType)
            {
                case _WARNING_:
                    Rightbtn.Content = Multi_Language.Translate("OK");  //多國語言 - 照OCX用法， last change 12-05-2011
                    Leftbtn.Visibility = Visibility.Hidden;
                    WarningIcon.Visibility = Visibility.Visible;
                    Message.Width = 286;
                    Message.Height = 80;
                    Message.Margin = new Thickness(85, 61, 0, 0);
                    break;
                case _CONFIRM_:
                    Rightbtn.Content = Multi_Language.Translate("Cancel");  //多國語言 - 照OCX用法， last change 12-05-2011
                    Leftbtn.Content = Multi_Language.Translate("OK");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ShowDialog is modal, so this blocks until the window closes and then returns true only
        /// if the left button was pressed. In a warning box the single OK is the right button, so
        /// this returns false there, as it does for Cancel and X.
        /// </summary>
        public bool ShowWPFMessageBox()
        {
            UIntPtr WParam = (UIntPtr)Convert.ToUInt32("1");
            IntPtr MatrixHandle = Constants.GetMatrixHandle();
            if (IntPtr.Zero != MatrixHandle)
                SendMessage(MatrixHandle, Constants.m_Message_Mask, WParam, IntPtr.Zero);

            Topmost = true;
            SaveIf = false;
            ShowDialog();

            return SaveIf;
        }
        /// <summary>
        /// 確認視窗 - 確認按鈕按下去的事件，如果是遮罩視窗呼叫的則送出解除遮罩訊息
        /// </summary>
        private void LeftbtnClick(object sender, RoutedEventArgs e)
        {
            UIntPtr WParam = (UIntPtr)Convert.ToUInt32("0");
            IntPtr MatrixHandle = Constants.GetMatrixHandle();
            if (IntPtr.Zero != MatrixHandle)
                SendMessage(MatrixHandle, Constants.m_Message_Mask, WParam, IntPtr.Zero);

            // Set before Close so the value is already in place when ShowDialog returns in
            // ShowWPFMessageBox.
            SaveIf = true;
            this.Close();
        }

        /// <summary>
        /// 確認視窗 - 取消按鈕按下去的事件，如果是遮罩視窗呼叫的則送出解除遮罩訊息
        /// </summary>
        private void RightbtnClick(object sender, RoutedEventArgs e)
        {
            UIntPtr WParam = (UIntPtr)Convert.ToUInt32("0");
            IntPtr MatrixHandle = Constants.GetMatrixHandle();
            if (IntPtr.Zero != MatrixHandle)
                SendMessage(MatrixHandle, Constants.m_Message_Mask, WParam, IntPtr.Zero);

            this.Close();
        }

        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left mouse button is down, which this handler ensures.
            DragMove();
        }

        private void X_btn_Click_1(object sender, RoutedEventArgs e)
        {
            UIntPtr WParam = (UIntPtr)Convert.ToUInt32("0");
            IntPtr MatrixHandle = Constants.GetMatrixHandle();
            if (IntPtr.Zero != MatrixHandle)
                SendMessage(MatrixHandle, Constants.m_Message_Mask, WParam, IntPtr.Zero);
            Close();
        }
    }
}
