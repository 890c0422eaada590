/*
 * Defines custom window message ids as offsets above WM_USER, the Win32 base for
 * application-defined messages.
 */
namespace DriverUpdater.Controls
{
    internal static class Constants
    {
        public const uint WM_USER = 0x0400;
        public const uint WM_CLOSE_APPS = WM_USER + 0x0128;
        public const uint WM_SEND_MSG = WM_USER + 0x0129;
        public const uint WM_OPEN_GADGET = WM_USER + 0x0131;
    }
}
