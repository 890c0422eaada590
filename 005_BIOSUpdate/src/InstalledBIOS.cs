/*
 * Title, friendly title and version of one installed BIOS; a plain record.
 */
namespace BIOSUpdate
{
    public class InstalledBIOS
    {
        public string szTitle;
        public string szFriendlyTitle;
        public string szVersion;
    }
}
