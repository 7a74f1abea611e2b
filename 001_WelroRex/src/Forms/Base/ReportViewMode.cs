namespace WelroRex.Forms.Base
{
    /// <summary>
    /// Rapor görünüm modu
    /// </summary>
    public enum ReportViewMode
    {
        /// <summary>
        /// Both is its own value, not a flag combination of Grid and Chart.
        /// </summary>
        Grid,
        Chart,
        Both
    }
}
