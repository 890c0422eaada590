// Example host, standing in for the manager window that is not in the repository: it creates
// each gadget's control, places it in a tab of its window and sends it start (0x10001) and
// show (0x10002), then shows Power Manager's save-changes dialog. WPF: it runs on Windows only,
// from the manager's folder, where the gadgets find their files and DLLs.
using System;
using System.Windows;
using System.Windows.Controls;

namespace GadgetHost
{
    static class Program
    {
        const uint CMD_START_GADGET = 0x10001;
        const uint CMD_SHOW_GADGET = 0x10002;

        [STAThread]
        static void Main()
        {
            Application app = new Application();
            TabControl tabs = new TabControl();
            Window window = new Window { Title = "Gadget host example", Content = tabs, Width = 1180, Height = 680 };

            Ai_ChargerII.GadgetUserControl aiCharger = new Ai_ChargerII.GadgetUserControl();
            Host(tabs, "Ai Charger II", aiCharger, aiCharger.Command);
            APUpdater.GadgetUserControl apUpdater = new APUpdater.GadgetUserControl();
            Host(tabs, "Application Update", apUpdater, apUpdater.Command);
            BIOSUpdate.GadgetUserControl biosUpdate = new BIOSUpdate.GadgetUserControl();
            Host(tabs, "BIOS Update", biosUpdate, biosUpdate.Command);
            SupportUI.UserControl1 support = new SupportUI.UserControl1();
            Host(tabs, "Support", support, support.Command);
            LCD.UserControl1 lcd = new LCD.UserControl1();
            Host(tabs, "LCD Panel Setting", lcd, lcd.Command);
            USBLock.UserControl1 usbLock = new USBLock.UserControl1();
            Host(tabs, "USB Lock", usbLock, usbLock.Command);

            window.ContentRendered += (sender, e) =>
            {
                Power_Manager.Controls.Multi_Language.IniInitial();
                new Power_Manager.Controls.WPF_MessageBox().ShowWPFMessageBox();
            };
            app.Run(window);
        }

        static void Host(TabControl tabs, string szName, UserControl gadget, Func<uint, object, bool> command)
        {
            tabs.Items.Add(new TabItem { Header = szName, Content = gadget });
            command(CMD_START_GADGET, null);
            command(CMD_SHOW_GADGET, null);
        }
    }
}
