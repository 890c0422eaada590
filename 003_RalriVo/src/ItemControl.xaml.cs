/*
 * A WPF row control that shows an item's kind and progress as two icons taken from its resources.
 * The constructor sets the kind icon once from a type number. ItemStateChange replaces the state
 * icon each time it is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalriVo
{
    /// <summary>
    /// Interaction logic for ItemControl.xaml
    /// </summary>
    public partial class ItemControl : UserControl
    {
        /// <summary>
        /// State codes for ItemStateChange; code 0 shows the install-failure icon, not a neutral
        /// one.
        /// </summary>
        public const int iUninstaill = 0;
        public const int iInstall = 1;
        public const int iFinish = 2;

        

        /// <summary>
        /// Type 1, 2 or 3 selects the BiosIcon, DriverIcon or APIcon brush; any other value leaves
        /// the kind image unset.
        /// </summary>
        public ItemControl(int iType)
        {
            InitializeComponent();
            switch (iType)
            {
                case (1):
                    ItemTypeImage.Background = (ImageBrush)this.FindResource("BiosIcon");
                    break;
                case (2):
                    ItemTypeImage.Background = (ImageBrush)this.FindResource("DriverIcon");
                    break;
                case (3):
                    ItemTypeImage.Background = (ImageBrush)this.FindResource("APIcon");
                    break;
            }
        }

        /// <summary>
        /// An unknown state code leaves the current state icon unchanged.
        /// </summary>
        public void ItemStateChange(int iState)
        {
            switch (iState)
            {
                case (iFinish):
                    StateImage.Background = (ImageBrush)this.FindResource("FinishIcon");
                    break;
                case (iInstall):
                    StateImage.Background = (ImageBrush)this.FindResource("InstallIcon");
                    break;
                case (iUninstaill):
                    StateImage.Background = (ImageBrush)this.FindResource("InstallFailIcon");
                    break;
            }
        }
    }
}
