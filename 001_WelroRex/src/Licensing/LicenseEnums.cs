namespace WelroRex.Licensing
{
    /// <summary>
    /// Lisans durumu
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>
        /// Valid is 0, so an unset LicenseStatus reads as Valid.
        /// </summary>
        Valid,
        Expired,
        InvalidSignature,
        MachineMismatch,
        NotFound,
        Tampered
    }

    /// <summary>
    /// Lisans tipi
    /// </summary>
    public enum LicenseType
    {
        Trial,
        Subscription,
        Perpetual
    }
}
