/*
 * Name and version of one installed application, a plain data record.
 */
namespace BIOSUpdate
{
    public class InstalledAP
    {
        public string szDisplayName;
        public string szDisplayVersion;
    }
}
