/*
 * A WPF settings panel for a front-bezel LCD that loads its state from INI files and writes it
 * back. The constructor fills the controls through kernel32 profile calls and IniTool.IniFile:
 * brightness, display mode, temperature unit, hotkey and mail accounts. Selecting a country fills
 * the area list from that country file's section names, and selecting an area fills the city list
 * from that section's keys; each step then reselects the value saved in LCDSetting.ini. Edits
 * enable Apply, which saves the choices and posts a message to a window titled "AsLEDSetting". The
 * host drives visibility through Command.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using IniTool;
using LCD.Controls;
using BIOSUpdate;

namespace LCD
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Passing a null key deletes the whole section, which DeleteButton_Click_1 uses to remove
        /// a mail account.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Copies the value, or def when the key is missing, into retVal, truncated to size
        /// characters, and returns the number of characters copied.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        private static extern int GetWindowRect(IntPtr hwnd, out Constants.RECT lpRect);
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Set by MYCMD_INIT, also run implicitly by MYCMD_SHOW; until then MYCMD_LEDCHANGE is
        /// ignored.
        /// </summary>
        private bool initIF = false;

        /// <summary>
        /// Folder of the entry assembly. Every INI path except the hotkey file is built from it.
        /// </summary>
        private string szCurrentPath;
        private string LCDSttingIni;
        private string MailIni;
        private string HotKeyIni;
        private string CountryFileFolder;

        private string KeepWatherArea;
        private string KeepWeatherCity;

        #region IPC Messages

        /// <summary>
        /// Both values lie above WM_USER (0x0400), the range for private messages. The first is
        /// posted after Apply; the second is posted on mail delete with wParam 1 and on Refresh
        /// with wParam 0.
        /// </summary>
        const uint WM_EMAILREFRESH = 0x0600;
        const uint WM_EMAILDEFAULTCHANGED = 0x0602;
        #endregion IPC Messages

        #region Commands

        /// <summary>
        /// Command ids understood by Command; any other id makes it return false.
        /// </summary>
        const uint MYCMD_INIT = 0x10001;
        const uint MYCMD_SHOW = 0x10002;
        const uint MYCMD_HIDE = 0x10003;
        const uint MYCMD_QUIT = 0x10004;
        const uint MYCMD_LEDCHANGE = 0x10005;
        #endregion Commands

        #region Private methods

        public UserControl1()
        {
            InitializeComponent();
            Multi_Language t_Language = new Multi_Language();
            t_Language.IniInitial("LCD Panel Setting");
            Constants.RegistryMessage();
            TxtGadgetName.Text = Multi_Language.Translate("LCD Panel Setting");
            TxtLedDesrciption.Text = Multi_Language.Translate("The LCD panel in front of the desktop bezel can display current temperature, weather condition, humidity and unread emails when you set up your location and email account");
            TxtLedSwitch.Text = Multi_Language.Translate("LCD Screen") + " :";
            Txtcountry.Text = Multi_Language.Translate("Country") + " :";
            Txtcity.Text = Multi_Language.Translate("City") + " :";
            TxtMail.Text = Multi_Language.Translate("Panel info") + " :";
            this.TxtMail.Text = Multi_Language.Translate("Select Email Account") + " :";
            TxtTemperature.Text = Multi_Language.Translate("Temperature") + " :";
            txtLifeMode.Text = Multi_Language.Translate("Life Mode") + " :";
            txtSystemMode.Text = Multi_Language.Translate("System Mode") + " :";
            BtnApply.Content = Multi_Language.Translate("Apply");
            TxtHotKey.Text = Multi_Language.Translate("Hot Key") + " :";
            Txtarea.Text = Multi_Language.Translate("State") + " :";
            txtLight3.Text = Multi_Language.Translate("Bright");
            txtLight2.Text = Multi_Language.Translate("Neutral");
            txtLight1.Text = Multi_Language.Translate("Dim");
            txtLight0.Text = Multi_Language.Translate("Off");
            TxtMode.Text = Multi_Language.Translate("Panel info");
            BtnReset.Content = Multi_Language.Translate("Refresh");
            
            // One 255-character buffer is reused by every profile read below, so each value must
            // be taken with ToString before the next call overwrites it.
            StringBuilder Ini_Text = new StringBuilder(255);
            szCurrentPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            int RetVal;
            string Appsetup_Ini = szCurrentPath + @"\LCD Panel Setting\AppSetup.ini";
            
            //Initial System Mmail Ini   
            LCDSttingIni = szCurrentPath + @"\LCD Panel Setting\LCDSetting.ini";
            MailIni = szCurrentPath + @"\LCD Panel Setting\Mail.ini";

            // Despite the field name, this is a single country file. It becomes the Tag of the
            // only country item, and the selection handler opens it to list areas.
            CountryFileFolder = szCurrentPath + @"\LCD Panel Setting\CountryFiles\China.ini";

            // Per-user path under local application data, unlike the other INI files, which sit
            // beside the executable.
            HotKeyIni = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            HotKeyIni += @"\BRIVERIA\BRIVERIA Manager\Hotkey\AsHotkey.ini";

            // The saved country name is only shown. The list holds this one entry and is disabled,
            // so the user cannot switch files.
            GetPrivateProfileString("Weather", "Country", "", Ini_Text, 255, LCDSttingIni);
            String TextCountry = Ini_Text.ToString();
            ComboBoxItem Countryitem = new ComboBoxItem();
            Countryitem.Tag = CountryFileFolder;
            Countryitem.Content = TextCountry;
            this.CountryComboBox.Items.Add(Countryitem);
            CountryComboBox.SelectedIndex = 0;
            CountryComboBox.IsEnabled = false;
            GetPrivateProfileString("Setup", "Version", "", Ini_Text, 255, Appsetup_Ini);
            TxtGadgetVersion.Text = Ini_Text.ToString();

            //Initial  Screen Mode
            GetPrivateProfileString("Mode", "ScreenMode", "0", Ini_Text, 255, LCDSttingIni);
            // A missing key reads as the default "0" and checks Light0. A value outside 0 to 3
            // checks nothing, and non-numeric text throws FormatException out of the constructor.
            switch (Convert.ToInt32(Ini_Text.ToString()))
            {
                case 0:
                    Light0.IsChecked = true;
                    break;
                case 1:
                    Light1.IsChecked = true;
                    break;
                case 2:
                    Light2.IsChecked = true;
                    break;
                case 3:
                    Light3.IsChecked = true;
                    break;
            }

            //Initial  Display Mode
            GetPrivateProfileString("Mode", "DisplayMode", "0", Ini_Text, 255, LCDSttingIni);
            // Any non-zero value selects SystemMode, so "2" behaves like "1".
            RetVal = Convert.ToInt32(Ini_Text.ToString());
            if (RetVal == 0)
                LifeMode.IsChecked = true;
            else
                SystemMode.IsChecked = true;

            #region Initial Hook Key

            // "N/A" stands for no modifier. Choosing it disables the second box here and in
            // HotKeyCombox_SelectionChanged.
            String[] Combox1_Item = new string[] {
    "Ctrl", "Shift","Alt","N/A"
             };
            String[] Combox2_Item = new string[] {
    "A", "B","C","D","E","F","G","H","I","J","K","L","M","N","O","P","Q","R","S","T","U","V","W","X","Y","Z","0","1","2","3","4","5","6","7","8","9"
             };
            HotKey1Combox.ItemsSource = Combox1_Item;
            HotKey2Combox.ItemsSource = Combox2_Item;

            // Without AsHotkey.ini both boxes stay disabled, and Apply later skips writing
            // hotkeys.
            if (System.IO.File.Exists(HotKeyIni))
            {
                GetPrivateProfileString("5", "Key1", "", Ini_Text, 255, HotKeyIni);
                String key1 = Ini_Text.ToString();
                GetPrivateProfileString("5", "Key2", "", Ini_Text, 255, HotKeyIni);
                String key2 = Ini_Text.ToString();

                // IndexOf returns -1 when the stored text is not in the list, for example an empty
                // Key1, which leaves the box with no selection.
                HotKey1Combox.SelectedIndex = HotKey1Combox.Items.IndexOf(key1);
                HotKey2Combox.SelectedIndex = HotKey2Combox.Items.IndexOf(key2);

                if (key1.Equals("N/A")) HotKey2Combox.IsEnabled = false;
            }
            else
            {

                HotKey1Combox.IsEnabled = false;
                HotKey2Combox.IsEnabled = false;
            }
            #endregion

            //Initial  Temperature
            GetPrivateProfileString("Weather", "TemperatureMode", "0", Ini_Text, 255, LCDSttingIni);
            // 0 or a missing key checks CMode; any other number checks FMode.
            RetVal = Convert.ToInt32(Ini_Text.ToString());
            if (RetVal == 0)
                CMode.IsChecked = true;
            else
                FMode.IsChecked = true;

            #region Initial ComBox of Mail

            // Each section name in Mail.ini is one account. The one with isDefault=1 is selected,
            // and if several have it, the last in section order wins. Delete is enabled only when
            // some account is marked default.
            IniTool.IniFile _IniFile = new IniTool.IniFile(MailIni);
            string[] _Mail = _IniFile.GetSectionNames();


            if (_Mail.Count() > 0)
            {
                foreach (String text in _Mail)
                {
                    MailComboBox.Items.Add(text);

                    GetPrivateProfileString(text, "isDefault", "0", Ini_Text, 255, MailIni);
                    RetVal = Convert.ToInt32(Ini_Text.ToString());
                    if (RetVal == 1)
                    {
                        DeleteButton.IsEnabled = true;
                        MailComboBox.SelectedIndex = MailComboBox.Items.IndexOf(text);
                    }
                }
            }
            #endregion
            // Disabled after every initial selection has been made, so change handlers fired by
            // those selections cannot leave Apply enabled at start-up.
            this.BtnApply.IsEnabled = false;

            // Both values are read last, after the country, area and city lists have had their
            // selections set.
            KeepWatherArea = this.AreaComboBox.Text.ToString().Trim();
            KeepWeatherCity = this.CityComboBox.Text.ToString().Trim();
        }


        /// <summary>
        /// Returns true for each known command. With MYCMD_LEDCHANGE, initData must hold a boxed
        /// int: 0 checks LifeMode, 1 checks SystemMode, other values change nothing, and a null or
        /// non-int value throws on the cast.
        /// </summary>
        public bool Command(uint commandid, object initData = null)
        {
            switch (commandid)
            {
                case MYCMD_INIT:
                    initIF = true;
                    return true;
                case MYCMD_SHOW:
                    if (!initIF)
                        Command(MYCMD_INIT, initData);
                    this.Visibility = Visibility.Visible;
                    return true;
                case MYCMD_HIDE:
                    this.Visibility = Visibility.Collapsed;
                    return true;
                case MYCMD_LEDCHANGE:
                    if (initIF)
                    {
                        switch ((int)initData)
                        {
                            case 0:
                                LifeMode.IsChecked = true;
                                break;
                            case 1:
                                SystemMode.IsChecked = true;
                                break;
                        }
                    }
                    return true;
                case MYCMD_QUIT:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Saves every setting, then notifies the LED window.
        /// </summary>
        private void BtnApply_Click_1(object sender, RoutedEventArgs e)
        {
            Boolean IsChanged = false;

            BtnApply.IsEnabled = false;
            IniFile _IniFile = new IniFile(MailIni);
            string[] _Mail = _IniFile.GetSectionNames();
            if (_Mail.Count() > 0)
            {
                // Rewrites isDefault on every account, so exactly one is marked 1 when the combo
                // text equals a section name, and none when it matches nothing.
                foreach (String text in _Mail)
                {
                    if (MailComboBox.Text.Equals(text))
                        WritePrivateProfileString(text, "isDefault", "1", MailIni);
                    else
                        WritePrivateProfileString(text, "isDefault", "0", MailIni);
                }
            }

            // Checked from brightest to off. If no radio button is checked, ScreenMode is left
            // unchanged.
            if (Light3.IsChecked == true)
                WritePrivateProfileString("Mode", "ScreenMode", "3", LCDSttingIni);
            else if (Light2.IsChecked == true)
                WritePrivateProfileString("Mode", "ScreenMode", "2", LCDSttingIni);
            else if (Light1.IsChecked == true)
                WritePrivateProfileString("Mode", "ScreenMode", "1", LCDSttingIni);
            else if (Light0.IsChecked == true)
                WritePrivateProfileString("Mode", "ScreenMode", "0", LCDSttingIni);

            //Displey Mode
            String Value = (LifeMode.IsChecked == true) ? "0" : "1";
            WritePrivateProfileString("Mode", "DisplayMode", Value , LCDSttingIni);

    

            //Temperature Mode
            Value = (CMode.IsChecked == true) ? "0" : "1";
            WritePrivateProfileString("Weather", "TemperatureMode", Value, LCDSttingIni);

            //Weather

            string CurrentWatherArea = AreaComboBox.Text.ToString().Trim();

            WritePrivateProfileString("Weather", "State", CurrentWatherArea, LCDSttingIni);

            // The city is stored by its Tag, the key name in the country file, not the displayed
            // text. AreaComboBox_SelectionChanged_1 therefore matches saved cities against Tag as
            // well as Content.
            string City_Value = ((ComboBoxItem)CityComboBox.SelectedItem).Tag.ToString();

            WritePrivateProfileString("Weather", "City", City_Value, LCDSttingIni);



            //Hook Key
            if (System.IO.File.Exists(HotKeyIni) && this.HotKey1Combox.SelectedValue != null && this.HotKey2Combox.SelectedValue != null)
            {
                // Hotkeys are written only if AsHotkey.ini already exists and both boxes hold a
                // key, so this never creates the file.
                WritePrivateProfileString("5", "Key1", this.HotKey1Combox.SelectedValue.ToString(), HotKeyIni);
                WritePrivateProfileString("5", "Key2", this.HotKey2Combox.SelectedValue.ToString(), HotKeyIni);
            }



            // wParam 0 goes with the refresh message. PostMessage queues it and returns without
            // waiting, and nothing is sent when no window titled "AsLEDSetting" exists.
            UIntPtr LedMode = new UIntPtr(Convert.ToUInt32("0"));
            IntPtr hAsLedSettingWnd = FindWindow(null, "AsLEDSetting");
            if (IntPtr.Zero != hAsLedSettingWnd)
                PostMessage(hAsLedSettingWnd, WM_EMAILREFRESH, LedMode, IntPtr.Zero);
        }

        private void StatusChanged(object sender, RoutedEventArgs e)
        {
            
            BtnApply.IsEnabled = true;
        }

        /// <summary>
        /// Opens the add-account dialog offset 250 down and 565 right from the main gadget window's
        /// top-left corner, then rebuilds the account list from Mail.ini once ShowWPFMessageBox
        /// returns.
        /// </summary>
        private void AddButton_Click_1(object sender, RoutedEventArgs e)
        {
            WPF_MessageBox AddMail = new WPF_MessageBox(szCurrentPath);
            Constants.RECT mainRect = new Constants.RECT();
            IntPtr GadgetMainHWND = Constants.GetMatrixHandle();
            GetWindowRect(GadgetMainHWND, out mainRect);
            AddMail.Top = mainRect.Top + 250;
            AddMail.Left = mainRect.Left + 565;
            AddMail.ShowWPFMessageBox();
            this.MailAccountReload();
        }


        #endregion Private methods

        /// <summary>
        /// Clears and refills the account list from Mail.ini, reselecting the one with isDefault=1.
        /// Any exception is swallowed, so a non-numeric isDefault on the third of five accounts
        /// leaves only three in the list. Unlike the constructor, it does not touch DeleteButton.
        /// </summary>
        private void MailAccountReload()
        {
            try
            {
                this.MailComboBox.Items.Clear();
                StringBuilder Ini_Text = new StringBuilder(255);
                int RetVal;

                IniTool.IniFile _IniFile = new IniTool.IniFile(MailIni);
                string[] _Mail = _IniFile.GetSectionNames();
                if (_Mail.Count() > 0)
                {
                    foreach (String text in _Mail)
                    {

                        this.MailComboBox.Items.Add(text);
                        GetPrivateProfileString(text, "isDefault", "0", Ini_Text, 255, MailIni);
                        RetVal = Convert.ToInt32(Ini_Text.ToString());
                        if (RetVal == 1)
                        {
                            MailComboBox.SelectedIndex = this.MailComboBox.Items.IndexOf(text);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Asks for confirmation with the translated prompt, two spaces and the account name,
        /// placed at the same offset as the add dialog.
        /// </summary>
        private void DeleteButton_Click_1(object sender, RoutedEventArgs e)
        {
            string DeleteMailAccount = this.MailComboBox.Text.ToString();
            String Delete = Multi_Language.Translate("Are you sure to Delete");
            Delete = Delete + "  " + DeleteMailAccount;


            ErrorMessageBox DeleteMail = new ErrorMessageBox(1, Delete);
            Constants.RECT mainRect = new Constants.RECT();
            IntPtr GadgetMainHWND = Constants.GetMatrixHandle();
            GetWindowRect(GadgetMainHWND, out mainRect);
            DeleteMail.Top = mainRect.Top + 250;
            DeleteMail.Left = mainRect.Left + 565;
            if (DeleteMail.ShowWPFMessageBox())
            {
                // The null key removes the whole account section from Mail.ini. The item is then
                // dropped from the list and the text cleared, and Delete stays disabled until
                // another account is selected.
                WritePrivateProfileString(this.MailComboBox.Text.ToString(), null, null, MailIni);
                this.MailComboBox.Items.Remove(this.MailComboBox.Text.ToString());
                this.MailComboBox.Text = "";
                this.DeleteButton.IsEnabled = false;
                // wParam 1 on this message marks a deletion; Refresh posts the same message with
                // 0.
                UIntPtr MailNum = new UIntPtr(Convert.ToUInt32("1"));
                IntPtr hAsLedSettingWnd = FindWindow(null, "AsLEDSetting");
                if (IntPtr.Zero != hAsLedSettingWnd)
                    PostMessage(hAsLedSettingWnd, WM_EMAILDEFAULTCHANGED, MailNum, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Unlike the other settings, hotkeys are written to AsHotkey.ini as soon as either box
        /// changes, without waiting for Apply.
        /// </summary>
        private void HotKeyCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BtnApply.IsEnabled = true;
            try
            {
                StringBuilder Ini_Text = new StringBuilder(255);
                // A null SelectedValue in either box throws and is caught. If only the second box
                // is empty, Key1 has already been written when the exception stops the method.
                if (this.HotKey1Combox.SelectedValue.Equals("N/A"))
                    this.HotKey2Combox.IsEnabled = false;
                else
                    this.HotKey2Combox.IsEnabled = true;
                WritePrivateProfileString("5", "Key1", this.HotKey1Combox.SelectedValue.ToString(), HotKeyIni);
                WritePrivateProfileString("5", "Key2", this.HotKey2Combox.SelectedValue.ToString(), HotKeyIni);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the area list from the section names of the file in the selected country's Tag,
        /// each item carrying the name as both Tag and Content.
        /// </summary>
        private void CountryComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            this.AreaComboBox.Items.Clear();
            StringBuilder Ini_Text = new StringBuilder(255);
            string CountryFile = ((ComboBoxItem)CountryComboBox.SelectedItem).Tag.ToString();
            IniTool.IniFile _IniFile = new IniTool.IniFile(CountryFile);
            string[] AreaSetting = _IniFile.GetSectionNames();
            if (AreaSetting.Count() > 0)
            {
                foreach (String text in AreaSetting)
                {
                    ComboBoxItem _Item = new ComboBoxItem();
                    _Item.Tag = text;
                    _Item.Content = text;
                    this.AreaComboBox.Items.Add(_Item);
                }
            }
            // Index 0 is selected first so an area is always chosen, then replaced by the saved
            // State when one matches. Either change raises the area handler, which rebuilds the
            // city list.
            this.AreaComboBox.SelectedIndex = 0;
            GetPrivateProfileString("Weather", "State", "", Ini_Text, 255, LCDSttingIni);
            String TextArea = Ini_Text.ToString();
            foreach (ComboBoxItem Item in this.AreaComboBox.Items)
            {
                if (Item.Content.Equals(TextArea))
                    AreaComboBox.SelectedItem = Item;
            }

        }

        /// <summary>
        /// Cities are the key names under the selected state's section. Each item's Tag is the key
        /// and its Content is the key's value, so a line k1=Name yields Tag "k1" and Content
        /// "Name".
        /// </summary>
        private void AreaComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            this.CityComboBox.Items.Clear();
            StringBuilder Ini_Text = new StringBuilder(255);
            string CountryFile = ((ComboBoxItem)CountryComboBox.SelectedItem).Tag.ToString();
            String State = ((ComboBoxItem)this.AreaComboBox.SelectedItem).Content.ToString();
            IniTool.IniFile _IniFile = new IniTool.IniFile(CountryFile);
            string[] CitySetting = _IniFile.GetKeyNames(State);
            if (CitySetting.Count() > 0)
            {
                foreach (String text in CitySetting)
                {
                    ComboBoxItem _Item = new ComboBoxItem();
                    _Item.Tag = text;
                    Object temp = _IniFile.GetString(State, text, "");
                    _Item.Content = temp.ToString();
                    this.CityComboBox.Items.Add(_Item);
                }
            }
            // Starts on the first city, then switches to the saved City if it equals either the
            // shown name or the key. Apply stores the key, so a saved "k1" selects the item shown
            // as "Name".
            this.CityComboBox.SelectedIndex = 0;
            GetPrivateProfileString("Weather", "City", "", Ini_Text, 255, LCDSttingIni);
            String TextCity = Ini_Text.ToString();
            foreach (ComboBoxItem Item in this.CityComboBox.Items)
            {
                if (Item.Content.Equals(TextCity) || Item.Tag.Equals(TextCity))
                    CityComboBox.SelectedItem = Item;
            }
        }

        /// <summary>
        /// Asks the LED window to refresh by posting the default-changed message with wParam 0.
        /// Nothing is written to disk.
        /// </summary>
        private void BtnReset_Click_1(object sender, RoutedEventArgs e)
        {
            UIntPtr Reset = new UIntPtr(Convert.ToUInt32("0"));
            IntPtr hAsLedSettingWnd = FindWindow(null, "AsLEDSetting");
            if (IntPtr.Zero != hAsLedSettingWnd)
                PostMessage(hAsLedSettingWnd, WM_EMAILDEFAULTCHANGED, Reset, IntPtr.Zero);
        }

        /// <summary>
        /// Any selected account can be deleted or saved as the default, so both buttons are
        /// enabled.
        /// </summary>
        private void MailComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            BtnApply.IsEnabled = true;
            DeleteButton.IsEnabled = true;
        }
    }
}
