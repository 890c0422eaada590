/*
 * Holds command codes and window message ids; the message ids repeat the DriverUpdater values and
 * add WM_ONOFF_LOADING.
 */
namespace RecoveryUI
{
    static class Constants
    {
        public const uint CMD_START_GADGET = 0x00010001;
        public const uint CMD_SHOW_GADGET = 0x00010002;
        public const uint CMD_HIDE_GADGET = 0x00010003;
        public const uint CMD_EXIT_GADGET = 0x00010004;

        public const uint WM_USER = 0x0400;
        public const uint WM_CLOSE_APPS = WM_USER + 0x0128;
        public const uint WM_SEND_MSG = WM_USER + 0x0129;
        public const uint WM_OPEN_GADGET = WM_USER + 0x0131;
        /// <summary>
        /// Offsets keep these ids out of the system range below WM_USER, for example 0x0400 +
        /// 0x0132 = 0x0532.
        /// </summary>
        public const uint WM_ONOFF_LOADING = WM_USER + 0x0132;
    }
}
