/*
 * Displays one install-item row whose icon is chosen from a numeric type code; callers fill in the
 * name and version text.
 */
using System.Windows.Controls;

namespace BIOSUpdate
{
    /// <summary>
    /// ItemControl.xaml
    /// </summary>
    public partial class ItemControl : UserControl
    {
        public ItemControl(int iType)
        {
            InitializeComponent();

            // Codes 1, 2 and 3 select BiosIcon, DriverIcon and APIcon. Any other code leaves the
            // icon background unset.
            switch (iType)
            {
                case 1:
                    {
                        ItemTypeImage.Background = (System.Windows.Media.ImageBrush)FindResource("BiosIcon");
                        break;
                    }
                case 2:
                    {
                        ItemTypeImage.Background = (System.Windows.Media.ImageBrush)FindResource("DriverIcon");
                        break;
                    }
                case 3:
                    {
                        ItemTypeImage.Background = (System.Windows.Media.ImageBrush)FindResource("APIcon");
                        break;
                    }
            }
        }
    }
}
