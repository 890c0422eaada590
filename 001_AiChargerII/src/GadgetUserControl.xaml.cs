/*
 * Shows and changes a device charging mode that is read and written through a native WMI library.
 * Command is the entry point. Start loads the UI: it sets up the language, reads the version from
 * AppSetup.ini, and selects the radio button that matches the current device status. Show starts
 * the control first if no start has succeeded, hide collapses it, and exit closes the driver.
 * ChargerMode holds the name of the button matching the last known mode; it lets
 * RadioButton_CheckedChanged enable Apply, and Applybtn_Click writes the mode, reads it back and,
 * on a match, notifies the tray window.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Ai_ChargerII.Controls;

namespace Ai_ChargerII
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class GadgetUserControl : UserControl
    {
        /// <summary>
        /// Set only after the start branch returns normally; CMD_SHOW_GADGET checks it to decide
        /// whether to run the start branch first.
        /// </summary>
        private bool initIF;
        /// <summary>
        /// Name of the radio button for the mode last read or applied, compared against the
        /// sender's Name to decide whether Apply has anything to change; stays null if the status
        /// read was neither 0 nor 1.
        /// </summary>
        private String ChargerMode;

        #region "Import_WMI_API"
        //Open Driver
        [DllImport("ACPIWMI.dll", EntryPoint = "AsWMI_Open")]
        internal static extern bool AsWMI_Open();

        //Close Driver
        [DllImport("ACPIWMI.dll", EntryPoint = "AsWMI_Close")]
        internal static extern bool AsWMI_Close();

        //Control Specify device
        [DllImport("ACPIWMI.dll", EntryPoint = "AsWMI_DeviceControl")]
        internal static extern bool AsWMI_DeviceControl(uint dwID, uint dwAction);

        //Get Device Status
        [DllImport("ACPIWMI.dll", EntryPoint = "AsWMI_GetDeviceStatus")]
        internal static extern bool AsWMI_GetDeviceStatus(uint dwID, ref uint dwResult);
        #endregion

        #region "Import User32.dll And Kernel32.dll"
        // Find Window
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(
                 string lpClassName,
                 string lpWindowName);

        // Send Message to a window.
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(
                 IntPtr hWnd,
                 uint Msg,
                 UIntPtr wParam,
                 IntPtr lParam);

        // Read data of ini file.
        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
                 int size, string filePath);
        #endregion

        /// <summary>
        /// Buffer for ini reads, sized to match the 255 passed as the size argument.
        /// </summary>
        private StringBuilder temp = new StringBuilder(255);

        //Configuration of application path.
        private string AppSetupINI = System.AppDomain.CurrentDomain.BaseDirectory + "Ai Charger II" + "\\" + "AppSetup.ini";

        public GadgetUserControl()
        {
            InitializeComponent();
        }

        public bool Command(uint commandid, object initData = null)
        {
            try
            {
                switch (commandid)
                {
                    case Constants.CMD_START_GADGET:
                        {
                            InitUI_AiCharger();
                            initIF = true;
                            return true;
                        }
                    case Constants.CMD_SHOW_GADGET:
                        {
                            if (!initIF)
                            {
                                // The nested call catches its own failure and returns false, but
                                // that result is ignored here, so the control is still shown while
                                // initIF stays unset.
                                Command(Constants.CMD_START_GADGET, initData);
                            }

                            this.Visibility = Visibility.Visible;

                            return true;
                        }
                    case Constants.CMD_HIDE_GADGET:
                        {
                            this.Visibility = Visibility.Collapsed;

                            return true;
                        }
                    case Constants.CMD_EXIT_GADGET:
                        {
                            // The driver is opened in InitUI_AiCharger and closed only here.
                            AsWMI_Close();
                            return true;
                        }
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Command ids not handled by the switch fall through to false.
            return false;
        }

        private void InitUI_AiCharger()
        {
            try
            {
                // Must run before any Translate call because it sets the language file path. Its
                // result is not checked; if the language file is missing, Translate returns each
                // key unchanged, since the key is also passed as the default value.
                Multi_Language.IniInitial();

                //Get version from AppSetup.
                GetPrivateProfileString("Setup", "Version", "-.--.--", temp, 255, AppSetupINI);
                // When the file or key is missing, the default "-.--.--" is shown.
                GadgetVersion.Text = temp.ToString();

                // Get status from special device.
                AsWMI_Open();
                uint resultINT = 0;
                AsWMI_GetDeviceStatus(Constants.BIOS_ID, ref resultINT);
                // Status 1 checks Enable and 0 checks Disable; any other value leaves both buttons
                // as they were and ChargerMode unset.
                if (resultINT == 1)
                {
                    R_EnableBtn.IsChecked = true;
                    ChargerMode = "R_EnableBtn";
                }
                else if (resultINT == 0)
                {
                    R_DisableBtn.IsChecked = true;
                    ChargerMode = "R_DisableBtn";
                }

                // Disabled after the buttons are set, so Apply starts off whatever the
                // check-change handler did during loading.
                Applybtn.IsEnabled = false;

                //Translate UI with Multi_Language
                GadgetName.Text = Multi_Language.Translate("Ai Charger II");
                GadgetIntroduction01.Text = Multi_Language.Translate("Ai Charger II is BRIVERIA unique fast-charging software which supports various USB devices. For some devices, to charge even faster, please choose Enable below(The device will not be able to do data transfer once Enable fast charging below).");
                GadgetIntroduction02.Text = Multi_Language.Translate("Note: The actual charging speed may vary with your USB device's conditions. Please read the manual for further instructions.");
                T_Enable.Text = Multi_Language.Translate("Enable");
                T_Disable.Text = Multi_Language.Translate("Disable");
                Applybtn.Content = Multi_Language.Translate("Apply");
            }
            catch (Exception)
            {
                // Command reports the failure, and initIF stays unset so the next show retries.
                throw;
            }
        }

        //If click Apply button then send message.
        private void Applybtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabled before the device write so the same mode is not applied twice; the
                // catch turns it back on if anything throws.
                Applybtn.IsEnabled = false;
                IntPtr intPtrWParam = new IntPtr(0);
                IntPtr hwnd = new IntPtr(0);
                // Looks up the tray window by the standard dialog class name and its title; hwnd
                // is zero when no such window exists.
                hwnd = FindWindow("#32770", "BRIVERIA_Manager Ai_ChargerII_TrayIcon");//tray icon
                if (R_EnableBtn.IsChecked == true)
                {
                    AsWMI_DeviceControl(Constants.BIOS_ID, System.Convert.ToUInt32(1));
                    uint resultINT = 0;
                    // Reads the status back so the tray is told only when the device reports the
                    // requested value.
                    AsWMI_GetDeviceStatus(Constants.BIOS_ID, ref resultINT);
                    // ChargerMode follows the request even when the read-back value differs.
                    ChargerMode = "R_EnableBtn";

                    if (resultINT == 1)
                    {
                        // The menu command id goes in wParam of WM_COMMAND, with lParam zero.
                        UIntPtr wParam = new UIntPtr(Constants.IDM_Charge);
                        SendMessage(hwnd,Constants.WM_COMMAND, wParam, intPtrWParam);
                    }
                }
                else if (R_DisableBtn.IsChecked == true)
                {
                    // Writes 0, the value that InitUI_AiCharger reads as Disable.
                    AsWMI_DeviceControl(Constants.BIOS_ID, System.Convert.ToUInt32(0));
                    uint resultINT = 0;
                    AsWMI_GetDeviceStatus(Constants.BIOS_ID, ref resultINT);
                    ChargerMode = "R_DisableBtn";

                    if (resultINT == 0)
                    {
                        UIntPtr wParam = new UIntPtr(Constants.IDM_TransMode);
                        SendMessage(hwnd,Constants.WM_COMMAND, wParam, intPtrWParam);
                    }
                }
            }
            catch (Exception)
            {
                // The mode was not applied, so Apply stays available.
                Applybtn.IsEnabled = true;
            }
        }

        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                RadioButton mytemp = (RadioButton)sender;

                // Apply is enabled only when the sender is not the button for the current mode;
                // nothing here disables it again.
                if (mytemp.Name.Equals(ChargerMode) == false)
                {
                    Applybtn.IsEnabled = true;
                }
            }
            catch (Exception)
            {
              
            }
        }// End RadioButton_CheckedChanged().

    }

    #region "Constant definitions"

    internal static class Constants
    {
        public const uint CMD_START_GADGET = 0x00010001;
        public const uint CMD_SHOW_GADGET = 0x00010002;
        public const uint CMD_HIDE_GADGET = 0x00010003;
        public const uint CMD_EXIT_GADGET = 0x00010004;

        /// <summary>
        /// The one device id used by every status read and mode write in GadgetUserControl.
        /// </summary>
        public const uint BIOS_ID = 0xC0004000;
        /// <summary>
        /// The standard Win32 WM_COMMAND message value.
        /// </summary>
        public const uint WM_COMMAND = 0x0111;
        public const uint IDM_Charge = 0x8009;
        public const uint IDM_TransMode = 0x800a;
    }
    #endregion

}//End Aicharger.
