/*
 * A plain record for one offered package, filled and read elsewhere, with no behaviour of its own.
 * Every string field except szDescription, which starts empty, starts null. All list fields start
 * empty, so code can add to them without checking for null.
 */
using System.Collections.Generic;

namespace BIOSUpdate
{
    public class InstallItem
    {
        public string szTitle;
        public string szFriendlyTitle;
        public string szType;
        public string szOS;
        public string szVersion;
        public string szSize;
        public string szReleaseData;
        public string szZipPath;
        public string szFbkPath;
        public string szExe;
        public string szCommandLine;
        public string szPromotion;
        public string szIndex;
        public string szSWID;
        public string szDriverDate;
        public string szDriverVersion;
        public string szZipMD5Path;
        public string szDescription = "";
        public string szPromoteURL = null;
        /// <summary>
        /// DependenceIndex holds dependency keys as strings, while DependenceItem holds item
        /// objects; nothing here keeps the two in step.
        /// </summary>
        public List<string> DependenceIndex = new List<string>();
        public List<InstallItem> DependenceItem = new List<InstallItem>();
        public List<string> szHWID = new List<string>();
        public List<string> szMultiLanguageTitle = new List<string>();
        public bool bHasDependence = false;
        public bool bNeedReboot = false;
        public bool bPromotion = false;
        public bool bUpdtaeOnly = false;
        public bool bSecurityMD5Update = false;
        public bool bIsDebugMode = false;
        public bool bIsUpgraded = false;
        /// <summary>
        /// Starts true: an application stays offered as a new install until an installed copy is
        /// found.
        /// </summary>
        public bool bIsInstall = true;
    }
}
