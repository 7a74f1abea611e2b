namespace WelroRex.Services
{
    /// <summary>
    /// Güncelleme kontrol sonucu
    /// </summary>
    public enum UpdateCheckStatus
    {
        /// <summary>
        /// UpToDate is 0, so an unset status reads as up to date.
        /// </summary>
        UpToDate,
        UpdateAvailable,
        LicenseNotSufficient,
        CheckFailed
    }
}
