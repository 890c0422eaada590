using System;
using System.Diagnostics;
using System.Windows;

namespace RalriVo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(AppEventHandler);
        }

        private void AppEventHandler(Object sender, EventArgs e)
        {
#if DEBUG
            Debug.WriteLine("Application is exiting");
#endif
        }
    }
}
