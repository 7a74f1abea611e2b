namespace WelroRex.Helpers
{
    /// <summary>
    /// Mesaj kutusu butonları
    /// </summary>
    public enum MessageButtons
    {
        /// <summary>
        /// OK is 0, so an unassigned MessageButtons reads as OK.
        /// </summary>
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }

    /// <summary>
    /// Mesaj tipi
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Info is 0, so an unassigned MessageType reads as Info.
        /// </summary>
        Info,
        Success,
        Warning,
        Error,
        Question,
        Delete
    }
}
