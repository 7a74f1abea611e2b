namespace WelroRex.Core.Numbering
{
    /// <summary>
    /// Yeni kayıt açılışında bir sonraki belge numarasını üretir.
    /// </summary>
    public interface IDocumentNumberator
    {
        /// <summary>
        /// The connection string comes with each call, so the caller picks the database.
        /// </summary>
        DocumentNumberResult GetNext(string connectionString, DocumentNumberRequest request);
    }
}
