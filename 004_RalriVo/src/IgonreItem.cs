namespace RalriVo
{
    /// <summary>
    /// One section of Application Update\ignore.ini: an item the user asked not to be reminded
    /// of, up to the version written with it.
    /// </summary>
    public class IgonreItem
    {
        public string szItemName;
        public string szItemVersion;
    }
}
