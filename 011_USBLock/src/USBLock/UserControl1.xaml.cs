/*
 * Builds the password-protected settings panel for locking USB storage, card readers and DVD
 * drives, handing each lock change to a native helper DLL. The constructor fills in the text,
 * reads the current lock state from the helper, and shows either the activation dialog or the
 * password-entry dialog, depending on whether a password already exists. From there, the button
 * handlers move the user between the overlaid dialogs by toggling their Visibility: activation,
 * first password, lock choices, password entry and password change. The helper keeps the password,
 * hint and lock flags. The control only reads them back into checkboxes and labels, and sends
 * "Lock"/"UnLock", "ReadOnly"/"Write" strings on Apply, Unlocked and Relocked. The press and
 * release handlers only recolour button labels, while the click handlers carry the logic.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;        //Dllimport
using System.Text;                           //StringBuilder
using System.IO;


namespace USBLock
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl

    {
        /// <summary>
        /// Message text shared with ShowWPFMessageBox, which reads it when called, so every caller
        /// assigns it just before showing the box.
        /// </summary>
        public string szDescription;

        // Get Private API from AsManagerHelper.dll(Load DLL)
        [DllImport("AsManagerHelper.dll")]
        public static extern bool LoadSecurityHelperDLL();

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern bool PasswordIsExistOrNot();

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern void LoadDescription([MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath);

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern void LoadStateFunction(byte[] A);

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern int ReadOnlyState();

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern int FirstPassword(string str1, string str2, string str3);

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern bool CheckPassword(string str);

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern int PasswordModify(string str1, string str2, string str3);

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern void USBDeviceLockOrUnlock(string str);

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern void CDDVDLockOrUnlock(string str1);

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern void USBReadOnlyOrWrite(string str1);

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern void OnceUnlocked();

        // Get Private API from AsManagerHelper.dll
        [DllImport("AsManagerHelper.dll", CharSet = CharSet.Unicode)]
        public static extern bool CheckOnceUnlockedState();

        /// <summary>
        /// Win32 INI reader, used here for the version number and the language-name lookup. It
        /// returns the number of characters copied, and 0 means the key was not found and the empty
        /// default was used.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);


        /// <summary>
        /// Returns the system default locale ID as an integer, which MarginTEXTBox turns into a hex
        /// string to look up a language name.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();

        /// <summary>
        /// Shell call that writes a special folder path into the caller's buffer, which must hold
        /// at least MAX_PATH (260) characters.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken,
            uint dwFlags, [Out] StringBuilder pszPath);


        /// <summary>
        /// Set by the Init command, so that Show runs Init first if the host never sent it.
        /// </summary>
        bool initIF = false;
        public UserControl1()
        {
            // Must run before every later step, because each of them writes to named XAML elements
            // that exist only after InitializeComponent. LoadSecurityHelperDLL also runs before
            // PasswordHint and the state query, since both call into the helper.
            InitializeComponent();
            // Set File version
            ReadFileVersion();
            // Set text by multi-language
            SetFromMultiLanguage();




            // Load whole Function Helper API
            LoadSecurityHelperDLL();
            // Show the password hint
            PasswordHint();
            // Get state of USB\Card reader Reading and Writing locked \ DVD Reading and Writing locked
            GetUSBorDVDStateFunction();

            // Margin USB lock TextBox position
            MarginTEXTBox();

            // All dialogs start hidden, so exactly one entry dialog is revealed here. With no
            // stored password the user must go through activation; otherwise the password-entry
            // dialog appears.
            if (PasswordIsExistOrNot() == false)      // If user has not set their passwords.
            {
                DlgActivateFrom.Visibility = Visibility.Visible;
            }
            else
            {
                // If the helper reports that the lock was already unlocked once in this session,
                // password entry stays off. Relocked is made usable, so the only action left is to
                // restore the stored locks.
                DlgSetFrom.Visibility = Visibility.Visible;
                // Check PowerControl unlocked or not
                if (CheckOnceUnlockedState() == true)       // PowerControl was unlocked once, only Relocked is available
                {
                    // Disable CurrentPassword input
                    SetFromCurrentPassword.IsEnabled = false;

                    //使按鍵Relocked呈現enable
                    BrushConverter convert = new BrushConverter();
                    // The opaque light-gray brush marks an enabled label, and the same colour with
                    // alpha 0x4C marks a disabled one. This convention is used throughout the
                    // control.
                    SetFrom_Text_Relocked.Foreground =
                        (Brush)convert.ConvertFrom("#FFE6E6E6");
                    SetFrom_button_Relocked.IsEnabled = true;
                }
            }
        }

        // Hint word
        void PasswordHint()
        {
            // The helper writes the stored password hint into this buffer, which has capacity 20,
            // and the result is shown after the translated "Hint :" prefix.
            StringBuilder shortPath = new StringBuilder("", 20);
            LoadDescription(shortPath);
            SetFrom_Hint.Text = Multi_Language.Translate("Hint :") + " " + shortPath.ToString();
        }

        // Get state of USB\Card reader Reading and Writing locked \ DVD Reading and Writing locked
        void GetUSBorDVDStateFunction()
        {
            // The helper fills this two-byte array. Byte 0 is the USB/card-reader full lock flag
            // and byte 1 the DVD lock flag, and only the value 1 counts as locked.
            byte[] A = new byte[2];
            LoadStateFunction(A);

            if (A[0] == 1)
                chbUSBLock.IsChecked = true;
            else
                chbUSBLock.IsChecked = false;

            if (A[1] == 1)
                chbCDDVDLock.IsChecked = true;
            else
                chbCDDVDLock.IsChecked = false;

            // Read-only has its own helper call rather than a third byte. Any result other than 1
            // leaves the box unchecked.
            if (ReadOnlyState() == 1)
                chbReadOnly.IsChecked = true;
            else
                chbReadOnly.IsChecked = false;
        }

        /// <summary>
        /// Entry point for the host to drive the control with numeric command IDs. Known IDs return
        /// true and unknown ones return false.
        /// </summary>
        public bool Command(uint commandid, object initData = null)
        {
            switch (commandid)
            {
                // Init
                case 0x00010001:
                    initIF = true;
                    return true;
                // Show
                case 0x00010002:
                    // Show performs Init on demand, so a host may send Show without Init first.
                    // initData is forwarded unchanged.
                    if (initIF == false)
                        this.Command(0x00010001, initData);

                    this.Visibility = Visibility.Visible;
                    return true;
                // Hide
                case 0x00010003:
                    this.Visibility = Visibility.Hidden;
                    return true;
                // CheckUpdateNum
                case 0x00010004:
                    // This ID is accepted and reported as handled, but does nothing.
                    return true;
            }
            return false;
        }



        //mouse more on and out,then setting effect show
        private void button_Apply_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Press feedback: Apply's label drops to the faint alpha-0x4C colour while held, and
            // release restores the opaque colour.
            BrushConverter convert = new BrushConverter();
            Text_apply.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");
        }

        private void button_Apply_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Text_apply.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }
        //----------------------------------------------------    

        private void button_ChangePassword_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The other buttons darken their label to #FF414141 while pressed and return to opaque
            // light gray on release. This pattern repeats for every button below.
            BrushConverter convert = new BrushConverter();
            Text_ChangPassword.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void button_ChangePassword_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Text_ChangPassword.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");

        }
        //---------------------------------------------------------------------


        private void chbReadOnly_Checked(object sender, RoutedEventArgs e)
        {
            // Read-only and full USB lock are mutually exclusive. Checking one clears the other,
            // so at most one of the two is ever checked.
            if (chbUSBLock.IsChecked == true)
                chbUSBLock.IsChecked = false;
        }

        /// <summary>
        /// Mirror of chbReadOnly_Checked. Clearing chbReadOnly here does not raise Checked again,
        /// so the two handlers cannot loop.
        /// </summary>
        private void chbUSBLock_Checked(object sender, RoutedEventArgs e)
        {
            if (chbReadOnly.IsChecked == true)
                chbReadOnly.IsChecked = false;
        }

        private void button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Apply is disabled right after use and enabled again only by a checkbox mouse-capture
            // change, so repeated clicks without a change do nothing.
            button_Apply.IsEnabled = false;
            BrushConverter convert = new BrushConverter();
            Text_apply.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");

            // If USBLock
            if (chbUSBLock.IsChecked == true)
            {
                // Call DLL Function USBDeviceLockOrUnlock
                USBDeviceLockOrUnlock("Lock");
            }
            else                                           // USBDeviceUnLock
            {
                // Call DLL Function USBDeviceLockOrUnlock
                USBDeviceLockOrUnlock("UnLock");

                // If ReadOnly
                if (chbReadOnly.IsChecked == true)
                {
                    // Read-only is sent only when the USB device was unlocked first. With full
                    // lock checked, no read-only/write call is made at all.
                    USBReadOnlyOrWrite("ReadOnly");
                }
                else                                        // Writable
                {
                    // An unchecked read-only box explicitly restores write access, rather than
                    // leaving the previous helper setting in place.
                    USBReadOnlyOrWrite("Write");
                }
            }
            // If CDDVDLock
            if (chbCDDVDLock.IsChecked == true)
            {
                // Call DLL Function CDDVDLockOrUnlock
                CDDVDLockOrUnlock("Lock");
            }
            else
            {
                // The DVD setting is applied independently of the USB choice, so every Apply sends
                // exactly one DVD call.
                CDDVDLockOrUnlock("UnLock");
            }

            // After applying, the control returns to password entry, where the user must type the
            // password again to change settings.
            DlgUSBLockChoose.Visibility = Visibility.Hidden;
            DlgSetFrom.Visibility = Visibility.Visible;

        }
        //-----------------------------------------------------------------

        private void button_Ok_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Text_Ok.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void button_Ok_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Text_Ok.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }
        ////----------------------------------------------------------------------

        private void button_ClearAll_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Text_ClearAll.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void button_ClearAll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Text_ClearAll.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }
        //-----------------------------------------------------------------

        private void button_ChangePassword_Click(object sender, RoutedEventArgs e)
        {
            // Opens the password-change dialog over the lock-choice dialog. Btn_Modify_back_Click
            // reverses this.
            DlgModifyPassword.Visibility = Visibility.Visible;
            DlgUSBLockChoose.Visibility = Visibility.Hidden;
        }

        private void button_Ok_Click(object sender, RoutedEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            // The current password is verified before any change is attempted. On failure only the
            // message box appears, and the typed fields are kept.
            if (!CheckPassword(CurrentPassword.Password.ToString()))
            {
                szDescription = Multi_Language.Translate("Wrong password. Please input password again!");
                ShowWPFMessageBox();
            }
            else
            {
                // The helper's result decides the branch: 1 means a field was blank and 2 means
                // the two entries differ. Any other value counts as success, and the dialog
                // switches to password entry with the new hint reloaded.
                switch (PasswordModify(NewPassword.Password.ToString(), ReInputPassword.Password.ToString(), Hint.Text))
                {
                    case 1:
                        MessageTEXT.Text = Multi_Language.Translate("\"New password\" and \"Re-Input password\" can not be blank!");
                        szDescription = Multi_Language.Translate("\"New password\" and \"Re-Input password\" can not be blank!");
                        ShowWPFMessageBox();
                        break;
                    case 2:
                        MessageTEXT.Text = Multi_Language.Translate("New password is not identical to the Re-Input Password!");
                        szDescription = Multi_Language.Translate("New password is not identical to the Re-Input Password!");
                        ShowWPFMessageBox();
                        break;
                    default:

                        // On success, control goes to password entry rather than back to the lock
                        // choices, so the new password must be typed before further changes.
                        DlgModifyPassword.Visibility = Visibility.Hidden;
                        DlgSetFrom.Visibility = Visibility.Visible;
                        PasswordHint();
                        break;
                }
                // Runs after every helper result, including the error cases, so the user must
                // retype all four fields after a blank or mismatch error.
                ClearAllModifyPassword();
            }
        }

        private void Message_Ok_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Text_Message_Ok.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void Message_Ok_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Text_Message_Ok.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        private void Message_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Closing the message restores both password dialogs and resets their labels and
            // inputs to opaque light gray, undoing any pressed-state colour left when the box
            // opened.
            DlgMessage.Visibility = Visibility.Hidden;
            DlgModifyPassword.IsEnabled = true;
            DlgFirstSecurity.IsEnabled = true;
            BrushConverter convert = new BrushConverter();
            Text_Ok.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            Text_ClearAll.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            Txt_Modify_back.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            CurrentPassword.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            NewPassword.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            ReInputPassword.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            Hint.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");

            FirstSecurity_Text_Ok.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            FirstSecurityPassword.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            FirstSecurityReInputPassword.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            FirstSecurityHint.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        private void MessageX_button_Click(object sender, RoutedEventArgs e)
        {
            // The close-X path hides the message and re-enables only the password-change dialog.
            DlgMessage.Visibility = Visibility.Hidden;
            DlgModifyPassword.IsEnabled = true;
        }

        private void button_ClearAll_Click(object sender, RoutedEventArgs e)
        {
            ClearAllModifyPassword();
        }


        /// <summary>
        /// Empties all four password-change inputs. It is shared by Clear All, by every outcome of
        /// the change attempt and by the first-password flow.
        /// </summary>
        private void ClearAllModifyPassword()
        {
            CurrentPassword.Password = "";
            NewPassword.Password = "";
            ReInputPassword.Password = "";
            Hint.Text = "";
        }

        private void FirstSecurity_button_Ok_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            FirstSecurity_Text_Ok.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void FirstSecurity_button_Ok_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            FirstSecurity_Text_Ok.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        private void FirstSecurity_button_Ok_Click(object sender, RoutedEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            // Same result codes as PasswordModify: 1 for blank, 2 for mismatch, anything else for
            // success. On success the user goes straight to the lock choices, and the hint is
            // reloaded from the helper.
            switch (FirstPassword(FirstSecurityPassword.Password.ToString(), FirstSecurityReInputPassword.Password.ToString(), FirstSecurityHint.Text))
            {
                case 1:
                    MessageTEXT.Text = Multi_Language.Translate("\"New password\" and \"Re-Input password\" can not be blank!");
                    szDescription = Multi_Language.Translate("\"New password\" and \"Re-Input password\" can not be blank!");
                    ShowWPFMessageBox();
                    break;
                case 2:
                    MessageTEXT.Text = Multi_Language.Translate("New password is not identical to the Re-input Password!");
                    szDescription = Multi_Language.Translate("New password is not identical to the Re-input Password!");
                    ShowWPFMessageBox();
                    break;
                default:
                    DlgFirstSecurity.Visibility = Visibility.Hidden;
                    DlgUSBLockChoose.Visibility = Visibility.Visible;
                    PasswordHint();
                    break;

            }
            // The first-password fields are cleared whatever the outcome, but the hint field
            // FirstSecurityHint is left as typed.
            ClearAllModifyPassword();
            FirstSecurityPassword.Password = "";
            FirstSecurityReInputPassword.Password = "";
        }

        private void Btn_Modify_back_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Txt_Modify_back.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void Btn_Modify_back_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Txt_Modify_back.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        private void Btn_Modify_back_Click(object sender, RoutedEventArgs e)
        {
            // Leaving the password-change dialog returns to the lock choices and wipes its inputs,
            // so a half-typed password is not shown again.
            DlgModifyPassword.Visibility = Visibility.Hidden;
            DlgUSBLockChoose.Visibility = Visibility.Visible;

            //復位Textbox
            CurrentPassword.Password = "";
            NewPassword.Password = "";
            ReInputPassword.Password = "";
            Hint.Text = "";
        }

        private void SetFrom_button_Setting_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_Setting.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void SetFrom_button_Setting_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_Setting.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }
        /////////////////////////////////
        private void SetFrom_button_Relocked_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_Relocked.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void SetFrom_button_Relocked_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_Relocked.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }
        ////////////////////////////////////
        private void SetFrom_button_ClearAll_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_ClearAll.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void SetFrom_button_ClearAll_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_ClearAll.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }
        ///////////////////////////////////////

        private void SetFrom_button_Unlocked_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_Unlocked.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void SetFrom_button_Unlocked_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_Unlocked.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        private void SetFromCurrentPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            BrushConverter convert = new BrushConverter();

            // Checked on every keystroke. The Setting and Unlocked buttons become usable only
            // while the typed text matches the stored password, and the X and check images show
            // the match state.
            if (CheckPassword(SetFromCurrentPassword.Password.ToString()))
            {
                // Check Reading and Writing and DVD status
                byte[] A = new byte[2];
                LoadStateFunction(A);
                // Unlocked is offered only when at least one lock is active: read-only, full USB
                // lock or DVD lock. With nothing locked, the button keeps its previous state.
                if (ReadOnlyState() == 1 || A[0] == 1 || A[1] == 1)
                {
                    SetFrom_Text_Unlocked.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
                    SetFrom_button_Unlocked.IsEnabled = true;
                }
                SetFrom_Text_Setting.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
                SetFrom_button_Setting.IsEnabled = true;
                SetFrom_StateImg_X.Visibility = Visibility.Hidden;
                SetFrom_StateImg_NIKE.Visibility = Visibility.Visible;
            }
            else
            {
                SetFrom_Text_Unlocked.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");
                SetFrom_button_Unlocked.IsEnabled = false;

                SetFrom_Text_Setting.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");
                SetFrom_button_Setting.IsEnabled = false;
                SetFrom_StateImg_X.Visibility = Visibility.Visible;
                SetFrom_StateImg_NIKE.Visibility = Visibility.Hidden;
            }

            // Clear All follows only whether the box has text, independent of whether the password
            // is correct.
            if (SetFromCurrentPassword.Password.ToString() == "")
            {
                SetFrom_button_ClearAll.IsEnabled = false;
                SetFrom_Text_ClearAll.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");
            }
            else
            {
                SetFrom_button_ClearAll.IsEnabled = true;
                SetFrom_Text_ClearAll.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
            }
        }

        private void SetFrom_button_ClearAll_Click(object sender, RoutedEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            // Resets the password-entry dialog: clears the input and disables Setting, Relocked,
            // Clear All and Unlocked. Only Relocked's label is dimmed here.
            SetFromCurrentPassword.Password = "";
            SetFrom_button_Setting.IsEnabled = false;

            SetFrom_button_Relocked.IsEnabled = false;
            SetFrom_Text_Relocked.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");

            SetFrom_button_ClearAll.IsEnabled = false;

            SetFrom_button_Unlocked.IsEnabled = false;
        }

        private void SetFrom_button_Setting_Click(object sender, RoutedEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            // Moving to the lock choices clears the typed password and disables the entry buttons,
            // so returning to this dialog requires the password again.
            SetFromCurrentPassword.Password = "";
            DlgSetFrom.Visibility = Visibility.Hidden;
            DlgUSBLockChoose.Visibility = Visibility.Visible;

            SetFrom_button_Setting.IsEnabled = false;

            SetFrom_button_Relocked.IsEnabled = false;
            SetFrom_Text_Relocked.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");

            SetFrom_button_ClearAll.IsEnabled = false;

            SetFrom_button_Unlocked.IsEnabled = false;
        }

        private void SetFrom_button_Unlocked_Click(object sender, RoutedEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            SetFromCurrentPassword.Password = "";
            SetFrom_button_Setting.IsEnabled = false;

            // Unlocking enables Relocked, so the stored locks can be put back later.
            SetFrom_button_Relocked.IsEnabled = true;
            SetFrom_Text_Relocked.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");

            SetFrom_button_ClearAll.IsEnabled = false;

            SetFrom_button_Unlocked.IsEnabled = false;

            // Password entry is frozen until Relocked is clicked, matching the startup state when
            // CheckOnceUnlockedState is true.
            SetFromCurrentPassword.IsEnabled = false;    // Disable CurrentPassword input

            // Tells the helper that the unlock happened. CheckOnceUnlockedState reads this flag at
            // the next construction.
            OnceUnlocked();      // Add to disable the PowerControl

        }

        private void ActivateFrom_button_Setting_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            ActivateFrom_Text_Setting.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void ActivateFrom_button_Setting_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            ActivateFrom_Text_Setting.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        private void ActivateFrom_button_Setting_Click(object sender, RoutedEventArgs e)
        {
            // Activation leads to first-password setup, whose success handler then opens the lock
            // choices.
            DlgActivateFrom.Visibility = Visibility.Hidden;
            DlgFirstSecurity.Visibility = Visibility.Visible;
        }

        private void Btn_USBLock_back_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Txt_USBLock_back.Foreground = (Brush)convert.ConvertFrom("#FF414141");
        }

        private void Btn_USBLock_back_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrushConverter convert = new BrushConverter();
            Txt_USBLock_back.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }


        private void Btn_USBLock_back_Click(object sender, RoutedEventArgs e)
        {
            // Back discards unapplied checkbox edits by re-reading the helper state, and it
            // disables Apply again.
            DlgUSBLockChoose.Visibility = Visibility.Hidden;
            DlgSetFrom.Visibility = Visibility.Visible;
            GetUSBorDVDStateFunction();
            button_Apply.IsEnabled = false;
            BrushConverter convert = new BrushConverter();
            Text_apply.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");
        }

        private void chbReadOnly_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any click on a lock checkbox changes mouse capture, and that change is what
            // re-enables Apply after it was dimmed.
            button_Apply.IsEnabled = true;
            BrushConverter convert = new BrushConverter();
            Text_apply.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        private void chbUSBLock_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            button_Apply.IsEnabled = true;
            BrushConverter convert = new BrushConverter();
            Text_apply.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        private void chbCDDVDLock_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            button_Apply.IsEnabled = true;
            BrushConverter convert = new BrushConverter();
            Text_apply.Foreground = (Brush)convert.ConvertFrom("#FFE6E6E6");
        }

        // Click on Relocked in page SetFrom
        private void SetFrom_button_Relocked_Click(object sender, RoutedEventArgs e)
        {
            // Relocked re-enables password entry and reapplies the lock state the helper still
            // holds, so it brings back whatever was active before Unlocked.
            BrushConverter convert = new BrushConverter();
            SetFrom_Text_Relocked.Foreground = (Brush)convert.ConvertFrom("#4CE6E6E6");
            SetFrom_button_Relocked.IsEnabled = false;
            SetFromCurrentPassword.IsEnabled = true;

            // Same byte layout as in GetUSBorDVDStateFunction: index 0 for USB, index 1 for DVD.
            byte[] A = new byte[2];
            LoadStateFunction(A);

            // Set USB lock : locked or unlocked
            if (A[0] == 1)
            {
                USBDeviceLockOrUnlock("Lock");
            }
            else
            {
                USBDeviceLockOrUnlock("UnLock");
            }

            // Set CDDVD lock : locked or unlocked
            if (A[1] == 1)
            {
                CDDVDLockOrUnlock("Lock");
            }
            else
            {
                CDDVDLockOrUnlock("UnLock");
            }

            // Set Card reader : Read Only or Write

            if (ReadOnlyState() == 1)
            {
                // Unlike Apply, Relocked sends the read-only or write setting even when the USB
                // device is being locked.
                USBReadOnlyOrWrite("ReadOnly");
            }
            else
            {
                USBReadOnlyOrWrite("Write");
            }

        }

        // Set text by multi-language
        void SetFromMultiLanguage()
        {
            // Set text by multi-language initial
            Multi_Language.IniInitial();

            // ActivateFrom
            ActivateFromGadgetName.Text = Multi_Language.Translate("USB Lock");
            // Each label's English key is passed through the translator, which IniInitial must
            // have loaded first.
            ActivateFromTextbox.Text = Multi_Language.Translate("Click Activate to start this function");
            ActivateFrom_Text_Setting.Text = Multi_Language.Translate("Activate");

            // FirstSecurity
            FirstSecurityGadgetName.Text = Multi_Language.Translate("USB Lock");
            FirstSecurity_Text_Ok.Text = Multi_Language.Translate("Ok");

            FirstSecurityTital.Text = Multi_Language.Translate("Please enter the password to start this function.");
            // Labels for required fields get a leading asterisk outside the translated text. The
            // hint label in the change dialog at HintTextbox has none.
            FirstSecurityPasswordTextbox.Text = "*" + Multi_Language.Translate("Type your password(20 character max) :");
            FirstSecurityReInuptPasswordTextbox.Text = "*" + Multi_Language.Translate("Type your password again :");
            FirstSecurityHintTextbox.Text = "*" + Multi_Language.Translate("Password tip :");

            // SetFrom
            SetFromGadgetName.Text = Multi_Language.Translate("USB Lock");
            // The doubled backslash in these literals produces a single backslash in the displayed
            // text.
            SetFromTextbox.Text = Multi_Language.Translate("Type the current password to lock \\ unlock the function:");
            SetFrom_Text_Setting.Text = Multi_Language.Translate("Setting");
            SetFrom_Text_Relocked.Text = Multi_Language.Translate("Relocked");
            SetFrom_Text_ClearAll.Text = Multi_Language.Translate("Clear All");
            SetFrom_Text_Unlocked.Text = Multi_Language.Translate("Unlocked");

            // USBLockChoose
            GadgetName.Text = Multi_Language.Translate("USB Lock");
            Text_ChooesYour.Text = Multi_Language.Translate("Choose the function that you want to lock. When the function is locked, you will not be able to access the storage device.");
            Text_ReadOnly.Text = Multi_Language.Translate("USB \\ Card reader Writing locked only");
            Text_USBLock.Text = Multi_Language.Translate("USB \\ Card reader Reading and Writing locked");
            Text_CDDVDLock.Text = Multi_Language.Translate("DVD Reading and Writing locked");
            Text_ChangPassword.Text = Multi_Language.Translate("Change Password");
            Text_apply.Text = Multi_Language.Translate("Apply");
            Txt_USBLock_back.Text = Multi_Language.Translate("Back");

            // ModifyPassword
            ModifyPasswordGadgetName.Text = Multi_Language.Translate("USB Lock");
            CurrentPasswordTextbox.Text = "*" + Multi_Language.Translate("Type your current password :");
            NewPasswordTextbox.Text = "*" + Multi_Language.Translate("Type your password(20 character max) :");
            ReInuptPasswordTextbox.Text = "*" + Multi_Language.Translate("Type your password again :");
            HintTextbox.Text = Multi_Language.Translate("Password tip :");
            Txt_Modify_back.Text = Multi_Language.Translate("Back");
            Text_ClearAll.Text = Multi_Language.Translate("Clear All");
            Text_Ok.Text = Multi_Language.Translate("Ok");
            Text_Message_Ok.Text = Multi_Language.Translate("Ok");
        }

        // WPF MessageBox Call by set text
        void ShowWPFMessageBox()
        {
            bool Result = false;
            // The message box is built from szDescription, so callers must assign that field
            // before calling.
            DriverUpdater.Controls.WPF_MessageBox wPF_MessageBox = new DriverUpdater.Controls.WPF_MessageBox(0, szDescription, false);
            // Places the box relative to the centre of the desktop work area, offset by 115 units
            // upward and 203 to the left.
            wPF_MessageBox.Top = SystemParameters.WorkArea.Height / 2 - 115;
            wPF_MessageBox.Left = SystemParameters.WorkArea.Width / 2 - 203;
            Result = wPF_MessageBox.ShowWPFMessageBox();
        }
        // Get VersionNumber from ini
        void ReadFileVersion()
        {
            // Read filename from ini
            string AppPath = Directory.GetCurrentDirectory();
            // The path is relative to the process's current directory, not to the executable, so a
            // different working directory gives a different INI file.
            string ImagesPathFile = AppPath + "\\USB Lock\\AppSetup.ini";

            StringBuilder shortPath = new StringBuilder(255);
            // Reads key Version in section Setup. If the file or key is missing, every version
            // label shows an empty string.
            GetPrivateProfileString("Setup", "Version", "", shortPath, 255, ImagesPathFile);
            ActivateVersionTEXT.Text = shortPath.ToString();
            SetFromVersionTEXT.Text = shortPath.ToString();
            ModifyVersionTEXT.Text = shortPath.ToString();
            ChooseVersionTEXT.Text = shortPath.ToString();
            FirstSecurityVersionTEXT.Text = shortPath.ToString();
        }

        // Margin USB lock TextBox position
        void MarginTEXTBox()
        {
            // CSIDL value for the 32-bit Program Files folder, which holds the language files.
            const int CSIDL_PROGRAM_FILESX86 = 0x002a;

            // capacity must be 260 (max path)
            StringBuilder path = new StringBuilder(260);
            // Writes the folder path into the 260-character buffer. The buffer is then joined with
            // the relative language folder below.
            SHGetFolderPath(IntPtr.Zero, CSIDL_PROGRAM_FILESX86, IntPtr.Zero, 0, path);

            // Get the current application directory
            string strPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // for multiple language
            string LangPath = path + @"\ASUS\BRIVERIA Manager\USB lock\resource\LangFiles";

            // for multiple language
            string LangPathFile = LangPath + "\\" + "AsMultiLang.ini";

            // Stays empty if neither locale key is found, and then no margin change is made.
            string strValue = "";
            const string keyName = "Languages";

            string lang = null;
            string lan = null;

            int LCID;
            // The LCID becomes lowercase hex padded to four digits. For example, 0x0409 gives
            // "409", padded to "0409", so lan is "09", the last two digits.
            LCID = GetSystemDefaultLCID();
            lang = Convert.ToString(LCID, 16);
            if (lang.Length < 4) lang = "0" + lang;
            lan = lang.Substring(2, 2);

            StringBuilder temp = new StringBuilder(255);
            // Looks up the full four-digit code first and falls back to the two-digit suffix. temp
            // is reused for both lookups.
            if (GetPrivateProfileString(keyName, lang, "", temp, 255, LangPathFile) != 0)
            {
                strValue = temp.ToString();
            }
            else if (GetPrivateProfileString(keyName, lan, "", temp, 255, LangPathFile) != 0)
            {
                strValue = temp.ToString();
            }

            // Only French and Spanish move labels: French shifts both the read-only and full-lock
            // labels, and Spanish shifts only the full-lock label.
            if (strValue == "French")
            {
                Thickness margin1 = Text_ReadOnly.Margin;
                margin1.Left = 177;
                margin1.Top = 206;
                Text_ReadOnly.Margin = margin1;

                Thickness margin2 = Text_USBLock.Margin;
                margin2.Left = 177;
                margin2.Top = 276;
                Text_USBLock.Margin = margin2;

            }
            else if (strValue == "Spanish")
            {
                Thickness margin3 = Text_USBLock.Margin;
                margin3.Left = 177;
                margin3.Top = 276;
                Text_USBLock.Margin = margin3;
            }
        }

    }

}
