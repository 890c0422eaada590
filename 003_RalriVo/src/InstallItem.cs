/*
 * Holds the text, path and flag values of one installable item as public fields, plus a link to
 * the ItemControl that shows it; it has no behaviour of its own.
 */
using System.Collections.Generic;

namespace RalriVo
{
    public class InstallItem
    {
        public string szTitle;
        public string szFriendlyTitle;
        public string szType;
        public string szOS;
        public string szVersion;
        public string szIndex;
        public string szZipPath;
        public string szExe;
        public string szCommandLine;
        public string szReleaseData;
        public string szDriverDate;
        public string szDriverVersion;
        /// <summary>
        /// Stays null until other code assigns it, so check it before calling ItemStateChange
        /// through it.
        /// </summary>
        public ItemControl UIObject;
        public string szDescription="";
        /// <summary>
        /// Starts as an empty list rather than null, so entries can be added without a check.
        /// </summary>
        public List<string> szHWID = new List<string>();
        public bool bNeedReboot = false;
        public bool bIsFourceItem = false;
        public bool bSecurityMD5Update = false;
        public bool bUpdtaeOnly = false;
        public string szFileIndexPath;
        public string szLoaclZipFileName;
        public string szIndexZipFileName;
        public string szLoaclZipMD5FileName;
        public string szZipMD5Path;
        public List<string> szMultiLanguageTitle = new List<string>();

        public bool bIsDebugMode = false;
    }
}
