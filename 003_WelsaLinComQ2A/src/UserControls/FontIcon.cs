
/*
 * Collects named icon character strings to use as label text with the icon font.
 */
namespace WelsaLin.Com.Q2A.UserControls
{
    public static class FontIcon
    {
        /// <summary>
        /// These are static readonly rather than const, so none of them can serve as a switch case
        /// label.
        /// </summary>
        public static readonly string IconGlass = "\xf000";
        public static readonly string IconMusic = "\xf001";
        public static readonly string IconSearch = "\xf002";
        public static readonly string IconEnvelope = "\xf003";
        public static readonly string IconSetting = "\xf013";
        public static readonly string IconDelete = "\xf1f8";
    }
}
