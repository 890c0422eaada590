/*
 * Shows a modal, always-on-top contact window that hosts a web browser control. The constructor
 * sizes the window and browser from the screen DPI through ResizeFrame. ShowWPFMessageBox then
 * loads the language file, translates the title, reads a model value from the registry, picks the
 * contact page and blocks in ShowDialog until the window closes.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace SupportUI.Controls
{
    /// <summary>
    /// ShowWEB.xaml 的互動邏輯
    /// </summary>
    public partial class ShowWEB : Window
    {
        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();

        public ShowWEB()
        {
            this.InitializeComponent();
            // Must come after InitializeComponent, because ResizeFrame sizes webBrowser and that
            // call is what creates it.
            ResizeFrame(0, 0);

            this.ShowInTaskbar = false;
            this.Topmost = true;
        }

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int Index);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr Hwnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr Hwnd, IntPtr hDC);

        /// <summary>
        /// GDI GetDeviceCaps indexes for logical pixels per inch, horizontally and vertically.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        public void ShowWPFMessageBox()
        {
            Multi_Language.IniInitial();
            this.Title = Multi_Language.Translate("ObroDor Contact Information");

            int modelType = 0;

            // The key is read from the 32-bit registry view under Wow6432Node. If it is missing,
            // modelType stays 0 and the default branch is taken.
            const string registryString_x86_amd64 = @"SOFTWARE\Wow6432Node\BRIVERIA\BRIVERIA Manager";

            RegistryKey registryKeyLOM = Registry.LocalMachine;

            // Check Model Info
            using (RegistryKey registryKeyModelInfo = registryKeyLOM.OpenSubKey(registryString_x86_amd64))
            if (registryKeyModelInfo != null)
            {
                modelType = (int)registryKeyModelInfo.GetValue("Model Type WMI", 0);
            }

            if (modelType == 4 || modelType == 5)
            {
                webBrowser.Source = new Uri(@"pack://siteoforigin:,,,/Support/resource/Contact/contact_256_n00.htm", UriKind.Absolute);
            }
            else /*[Default]*/
            {
                webBrowser.Source = new Uri(@"pack://siteoforigin:,,,/Support/resource/Contact/contact_256_n00.htm", UriKind.Absolute);
            }
            // ShowDialog blocks the caller until the window is closed.
            this.ShowDialog();
        }

        public void ResizeFrame(int valueH, int valueW)
        {
            //取得DPI解析度設定
            IntPtr hDC = GetDC(IntPtr.Zero);
            double pixelX1 = (double)GetDeviceCaps(hDC, LOGPIXELSX);
            double pixelY1 = (double)GetDeviceCaps(hDC, LOGPIXELSY);
            ReleaseDC(IntPtr.Zero, hDC);
            // Scales the 625x413 base by DPI/100 and subtracts the base. At 120 DPI, widthDiff =
            // 750 - 625 = 125 and heightDiff = 495.6 - 413 = 82.6, so the window shrinks to 500 x
            // 330.4. At 96 DPI both differences are negative and the base size is kept.
            double widthDiff = 625 * pixelX1 / 100 - 625;
            double heightDiff = 413 * pixelY1 / 100 - 413;

            if (widthDiff > 0)
                this.Width = 625 - widthDiff;
            else
                this.Width = 625;

            if (heightDiff > 0)
                this.Height = 413 - heightDiff;
            else
                this.Height = 413;

            // The browser is made 20 wider and 40 taller than the window.
            webBrowser.Width = this.Width + 20;
            webBrowser.Height = this.Height + 40;
        }
    }
}
