/*
 * Modal dialog that shows a translated message above a list of dependent install items and reports
 * whether the user accepted. ShowWPFMessageBox adds one ItemControl row per item, sends
 * Constants.m_Message_Mask with wParam 1 to the window from Constants.GetMatrixHandle, and then
 * blocks in ShowDialog. Each way of closing (OK, Cancel, the X button) sends the same message with
 * wParam 0. The SaveIf field carries the answer out: it is cleared before the dialog opens and set
 * only by the OK handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Runtime.InteropServices;
using BIOSUpdate;

namespace DriverUpdater.Controls
{
    public partial class ErrorMessageBox : Window
    {
        public const int _WARNING_ = 0;
        public const int _CONFIRM_ = 1;
        /// <summary>
        /// Result returned by ShowWPFMessageBox; becomes true only in LeftbtnClick, so Cancel, X or
        /// any other close gives false.
        /// </summary>
        bool SaveIf = false;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, UIntPtr wParam, IntPtr lParam);
        
        /// <summary>
        /// Fills the fixed labels and both button captions from Multi_Language; the description is
        /// shown exactly as passed.
        /// </summary>
        public ErrorMessageBox(int iType , string szDescription)
        {
            this.InitializeComponent();
            this.TxtPopWarning.Text = Multi_Language.Translate("Drivers");
            this.TxtItem.Text = Multi_Language.Translate("Item");
            this.TxtVersion.Text = Multi_Language.Translate("Version");
            
            Message.Text = szDescription ;
            Rightbtn.Content = Multi_Language.Translate("Cancel");
            Leftbtn.Content = Multi_Language.Translate("OK");
        }
        public Boolean ShowWPFMessageBox(List<InstallItem> DependenceItem)
        {

            // wParam 1 here pairs with the wParam 0 sent by every close handler, so the two values
            // must change together; nothing is sent when no host handle is found.
            UIntPtr t_UIntPtr1 = (UIntPtr)Convert.ToUInt32("1");
            IntPtr hMatrx = Constants.GetMatrixHandle();
            if (IntPtr.Zero != hMatrx)
                SendMessage(hMatrx, Constants.m_Message_Mask, t_UIntPtr1, (IntPtr)IntPtr.Zero);


            foreach (InstallItem Item in DependenceItem)
            {
                ItemControl m_ItemControl ;
                // Type strings map to ItemControl codes: "BIOS" → 1, "driver" → 2, anything else →
                // 3. Equals is case-sensitive, so "Driver" falls into the AP case 3.
                if (Item.szType.Equals("BIOS"))
                {
                     m_ItemControl = new ItemControl(1);
                }
                else if (Item.szType.Equals("driver"))
                {
                     m_ItemControl = new ItemControl(2);
                }
                else
                {
                     m_ItemControl = new ItemControl(3);
                }
                m_ItemControl.ItemName.Text = Item.szTitle   ;
                m_ItemControl.ItemName.ToolTip = Item.szTitle;
                m_ItemControl.ItemVersion.Text = Item.szVersion ;
                m_ItemControl.ItemVersion.ToolTip = Item.szVersion;
                UpdateItemsPanel.Children.Add(m_ItemControl);
            }

            // Five or more rows, for example five dependencies, make ExtendGridView visible; four
            // or fewer leave it as the XAML set it.
            if (UpdateItemsPanel.Children.Count > 4)
            {
                ExtendGridView.Visibility = Visibility.Visible;
            }

            Topmost = true;
            // Cleared right before the blocking ShowDialog so the return value reflects only this
            // showing.
            SaveIf = false;
            ShowDialog();
            return SaveIf;
        }
        private void LeftbtnClick(object sender, RoutedEventArgs e)
        {
            UIntPtr t_UIntPtr1 = (UIntPtr)Convert.ToUInt32("0");
            IntPtr hMatrx = Constants.GetMatrixHandle();
            if (IntPtr.Zero != hMatrx)
                SendMessage(hMatrx, Constants.m_Message_Mask, t_UIntPtr1, (IntPtr)IntPtr.Zero);

            // Set before Close so that the ShowDialog call in ShowWPFMessageBox returns and then
            // reports true.
            SaveIf = true;
            Close();
        }

        private void RightbtnClick(object sender, RoutedEventArgs e)
        {
            UIntPtr t_UIntPtr1 = (UIntPtr)Convert.ToUInt32("0");
            IntPtr hMatrx = Constants.GetMatrixHandle();
            if (IntPtr.Zero != hMatrx)
                SendMessage(hMatrx, Constants.m_Message_Mask, t_UIntPtr1, (IntPtr)IntPtr.Zero);

            // Leaves SaveIf false, so the caller treats Cancel as a refusal.
            Close();
        }
        private void Window_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Lets the dialog be moved by dragging wherever this left-button event is raised.
            this.DragMove();
        }

        private void X_btn_Click_1(object sender, RoutedEventArgs e)
        {
            UIntPtr t_UIntPtr1 = (UIntPtr)Convert.ToUInt32("0");
            IntPtr hMatrx = Constants.GetMatrixHandle();
            if (IntPtr.Zero != hMatrx)
                SendMessage(hMatrx, Constants.m_Message_Mask, t_UIntPtr1, (IntPtr)IntPtr.Zero);

            // The X button behaves like Cancel: it clears the mask and returns false.
            this.Close();
        }

    }
}
