/*
 * Writes a DevExpress grid's contents to an xlsx or PDF file. The two dialog-taking methods both
 * go through ExportWithDialog, which checks that the grid has rows and asks for a path with a save
 * dialog. It then calls the matching path-taking overload, reports any exception in a message box
 * and offers to open the written file. The path-taking overloads can also be called directly; they
 * only guard against a null grid, and their export exceptions reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// Liste ve rapor ekranlarındaki grid'in satırlarını dosyaya aktarır (Excel xlsx, PDF).
    /// Kullanıcıya dosya adını sorar, grid'in gösterdiği kolon ve satırları yazar, sonra dosyayı açmayı önerir.
    /// </summary>
    public static class ExportManager
    {
        /// <summary>
        /// Grid'i Excel (xlsx) dosyasına aktarır; dosya adını kullanıcıya sorar.
        /// </summary>
        public static bool ExportGridToXlsx(GridControl gridControl, string title, IWin32Window owner)
        {
            return ExportWithDialog(gridControl, title, owner, ExportFormat.Xlsx);
        }

        /// <summary>
        /// Grid'i PDF dosyasına aktarır; dosya adını kullanıcıya sorar.
        /// </summary>
        public static bool ExportGridToPdf(GridControl gridControl, string title, IWin32Window owner)
        {
            return ExportWithDialog(gridControl, title, owner, ExportFormat.Pdf);
        }

        /// <summary>
        /// Grid'in gösterdiği kolon ve satırları verilen xlsx dosyasına yazar.
        /// </summary>
        public static void ExportGridToXlsx(GridControl gridControl, string filePath)
        {
            if (gridControl == null) throw new ArgumentNullException(nameof(gridControl));
            gridControl.ExportToXlsx(filePath);
        }

        /// <summary>
        /// Grid'in gösterdiği kolon ve satırları verilen PDF dosyasına yazar.
        /// </summary>
        public static void ExportGridToPdf(GridControl gridControl, string filePath)
        {
            if (gridControl == null) throw new ArgumentNullException(nameof(gridControl));
            gridControl.ExportToPdf(filePath);
        }

        /// <summary>
        /// Kaydetme penceresinin önereceği dosya adı: başlıktaki geçersiz karakterler "_" olur, uzantı eklenir.
        /// </summary>
        public static string SuggestFileName(string title, string extension)
        {
            // A null or blank title falls back to "Liste", and any other title is trimmed before
            // invalid characters are replaced, so "A/B" becomes "A_B" on systems where '/' is
            // invalid.
            string name = string.IsNullOrWhiteSpace(title) ? "Liste" : title.Trim();
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            // The extension is added only when it is missing, compared without case: "Report"
            // becomes "Report.xlsx", while "Report.XLSX" stays as it is.
            if (!name.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase))
            {
                name += "." + extension;
            }
            return name;
        }

        private enum ExportFormat
        {
            Xlsx,
            Pdf
        }

        private static bool ExportWithDialog(GridControl gridControl, string title, IWin32Window owner, ExportFormat format)
        {
            if (gridControl == null)
                return false;

            var view = gridControl.MainView as GridView;
            // Only a GridView main view is handled; any other view type and a grid with zero rows
            // both get the same no-records warning.
            if (view == null || view.RowCount <= 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("BaseList.NoRecordToExport"));
                return false;
            }

            string extension = format == ExportFormat.Xlsx ? "xlsx" : "pdf";
            string filePath;
            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = format == ExportFormat.Xlsx ? LanguageManager.T("Common.ExportExcel") : LanguageManager.T("Common.ExportPdf");
                dialog.Filter = format == ExportFormat.Xlsx ? LanguageManager.T("Export.ExcelFilter") : LanguageManager.T("Export.PdfFilter");
                dialog.DefaultExt = extension;
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                dialog.FileName = SuggestFileName(title, extension);
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                DialogResult result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
                // Cancelling the dialog or ending with an empty name returns false without any
                // message.
                if (result != DialogResult.OK || string.IsNullOrWhiteSpace(dialog.FileName))
                    return false;

                // The chosen path is copied out before the dialog is disposed at the end of the
                // using block.
                filePath = dialog.FileName;
            }

            try
            {
                if (format == ExportFormat.Xlsx)
                    ExportGridToXlsx(gridControl, filePath);
                else
                    ExportGridToPdf(gridControl, filePath);
            }
            catch (Exception ex)
            {
                string error = format == ExportFormat.Xlsx ? LanguageManager.T("BaseList.ExcelExportError") : LanguageManager.T("Common.PdfExportError");
                // The export failure is shown with the exception text appended, and false tells
                // the caller no file was produced.
                BravatixMessageBox.ShowError(error + "\n\n" + LanguageManager.T("BaseProcess.DetailPrefix") + " " + ex.Message);
                return false;
            }

            // True is returned whether or not the user chooses to open the file.
            if (BravatixMessageBox.AskQuestion(LanguageManager.T("Export.OpenFileConfirm", filePath), LanguageManager.T("MsgTitle.Success")))
            {
                OpenFile(filePath);
            }
            return true;
        }

        private static void OpenFile(string filePath)
        {
            try
            {
                // UseShellExecute makes the operating system open the file with the program
                // registered for its extension.
                Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // A failure to open the file only warns; the export itself still counts as a
                // success.
                BravatixMessageBox.ShowWarning(LanguageManager.T("Export.OpenFileError") + "\n\n" + ex.Message);
            }
        }
    }
}
