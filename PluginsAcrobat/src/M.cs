namespace Plugins.Acrobat
{
    /// <summary>
    /// Names that <see cref="AcrobatRetreiver"/> reads. The values are hidden resources that are not
    /// part of this source; the members are declared without them.
    /// </summary>
    internal static class M
    {
        internal static readonly string PDFN;
        internal static readonly string PCME;
        internal static readonly string SPNA;
        internal static readonly string COTX;
        internal static readonly string PAFI;
        internal static readonly string FPS3;
        internal static readonly string DSCL;
        internal static readonly string BMDA;
    }
}
