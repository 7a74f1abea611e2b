namespace WelroRex.Controls.Lookup;

/// <summary>
/// Lookup form sonucu
/// </summary>
public class LookupResult<T> where T : class
{
    /// <summary>
    /// Seçilen kaydın ID'si (null = iptal edildi)
    /// </summary>
    public int? SelectedId { get; set; }

    /// <summary>
    /// Seçilen kaydın nesnesi
    /// </summary>
    public T SelectedItem { get; set; }

    /// <summary>
    /// Durum - Seçildi mi?
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Kullanıcı iptal etti mi?
    /// </summary>
    public bool Cancelled { get; set; }
}
