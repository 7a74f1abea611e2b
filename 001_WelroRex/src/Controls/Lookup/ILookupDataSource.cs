using DevExpress.XtraGrid.Views.Grid;
using System.Collections.Generic;

namespace WelroRex.Controls.Lookup
{
    /// <summary>
    /// Lookup kontrolü için veri kaynağı interface'i
    /// </summary>
    /// <typeparam name="T">Entity tipi</typeparam>
    public interface ILookupDataSource<T> where T : class
    {
        /// <summary>
        /// ID'ye göre kayıt getirir
        /// </summary>
        T GetById(int id);

        /// <summary>
        /// Tam olarak eslesen kayit getirir (code/name)
        /// </summary>
        T GetByExactCode(string code);

        /// <summary>
        /// Metne göre arama yapar
        /// </summary>
        /// <param name="searchText">Aranacak metin</param>
        /// <returns>Sonuç listesi</returns>
        List<T> Search(string searchText);

        /// <summary>
        /// ID döner
        /// </summary>
        int GetId(T item);

        /// <summary>
        /// Code döner
        /// </summary>
        string GetCode(T item);

        /// <summary>
        /// Display text döner (Definition/Name)
        /// </summary>
        string GetDisplayText(T item);

        /// <summary>
        /// Grid kolonlarını konfigüre eder
        /// </summary>
        void ConfigureGridColumns(GridView gridView);
        /// <summary>
        /// Any cache belongs to the implementation, since an interface holds no state of its own.
        /// </summary>
        void ClearCache();
    }

    /// <summary>
    /// Görüntüleme modları
    /// </summary>
    public enum LookupDisplayMode
    {
        /// <summary>
        /// Members get implicit values 0, 1 and 2 in declaration order, so inserting or reordering
        /// one changes the numeric value of the others.
        /// </summary>
        Code,       // Sadece kod göster
        Name,       // Sadece ad göster
        CodeAndName // Kod + Ad göster
    }
}
