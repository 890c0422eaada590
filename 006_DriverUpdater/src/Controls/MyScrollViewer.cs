/*
 * Plain ScrollViewer subclass that adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;


namespace DriverUpdater.Controls
{
    class MyScrollViewer : System.Windows.Controls.ScrollViewer
    {
        public MyScrollViewer() : base ()
        {      
        }

    }
}
