/*
 * Hardware ID, driver ID, version and release date of one installed driver.
 */
namespace BIOSUpdate
{
    public class InstalledDriver
    {
        public string szHWID;
        public string szDriverID;
        public string szVersion;
        public string szReleaseDate;
    }
}
