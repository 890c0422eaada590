/*
 * Row for one dependency in the dialog, whose icon is picked by type code: 1 BIOS, 2 driver, 3 AP,
 * matching ErrorMessageBox's mapping.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DriverUpdater;

namespace DriverUpdater
{
    public partial class ItemControl : UserControl
    {
        public ItemControl(int iType)
        {
            this.InitializeComponent();
            // A code other than 1, 2 or 3 matches no case and leaves the background as the XAML
            // set it.
            switch (iType)
            {
                case (1):
                {                
                    ItemTypeImage.Background = (ImageBrush)FindResource("BiosIcon");
                    break;                 
                }
                case (2):
                {
                    ItemTypeImage.Background = (ImageBrush)FindResource("DriverIcon");
                    break;
                }
                case (3):
                {
                    ItemTypeImage.Background = (ImageBrush)FindResource("APIcon");
                    break;
                }
            }
        }

    }
}
