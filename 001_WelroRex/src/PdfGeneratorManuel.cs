/*
 * Builds a one-page A4 price offer PDF for a manually entered offer stored in the database. The
 * offer ID loads the offer row, then its detail lines and its firm (limited to the active
 * company), all inside one short-lived context before any drawing starts. The page is then drawn
 * top-down at fixed coordinates: header images and titles, date, a greeting with the firm name,
 * one price table and a footer. The finished document is written either to a path the caller gives
 * or to a PDF folder beside the executable, named after the firm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using WelroRex.Data;

namespace WelroRex
{
    public class PdfGeneratorManuel
    {

        /// <summary>
        /// Convenience overload that passes a null path, so the file goes to the default PDF
        /// folder.
        /// </summary>
        public void GeneratePdf(int ManuelOfferID)
        {
            GeneratePdf(ManuelOfferID, null);
        }

        public void GeneratePdf(int ManuelOfferID, string customFilePath)
        {
            // Base directory of the running application, used both to find the logo images and as
            // the root of the default output folder.
            string resimYolu = AppDomain.CurrentDomain.BaseDirectory;

            // Font tanımlamaları
            XFont fntH3Bold = new XFont("Verdana", 10, XFontStyleEx.Bold);
            XFont fntH4Bold = new XFont("Verdana", 9, XFontStyleEx.Bold);
            XFont fntH5Bold = new XFont("Verdana", 7, XFontStyleEx.Bold);
            XFont fntH5 = new XFont("Verdana", 7, XFontStyleEx.Regular);
            XFont fntH4 = new XFont("Verdana", 8, XFontStyleEx.Regular);
            XFont fntH4Bold2 = new XFont("Verdana", 8, XFontStyleEx.Bold);
            XFont fntH4_0 = new XFont("Verdana", 8, XFontStyleEx.Regular);

            PdfDocument document = new PdfDocument();

            // Verilerin alınması
            WelroRex.Core.Entities.ManualOffer offerModel = null;
            List<WelroRex.Core.Entities.ManualOfferDetail> offerDetails = null;
            WelroRex.Core.Entities.Firm common = null;
            
            // DbContext oluşturma
            using (SuiteDbContext dbcontext = new SuiteDbContext(MainForm.ConnectionString))
            {
                offerModel = dbcontext.manualOffers.Where(e => e.ID == ManuelOfferID).FirstOrDefault();
                // Details and firm are looked up through the loaded offer's own ID and FirmID, so
                // the offer query has to run first.
                offerDetails= dbcontext.manualOfferDetails.Where(e => e.OfferID == offerModel.ID).ToList();
                common = dbcontext.firms.Where(e => e.ID == offerModel.FirmID && e.CompanyId == MainForm.ActiveCompanyId).FirstOrDefault();
            }
            
            // The firm's Definition feeds the document title, the greeting line and the default
            // file name.
            document.Info.Title = common.Definition + " Fiyat Teklifi";

            PdfPage page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;

            XGraphics gfx = XGraphics.FromPdfPage(page);

            // Paints the whole page white as a background before anything is drawn on top of it.
            gfx.DrawRectangle(XBrushes.White, 0, 0, page.Width, page.Height);

            // Sayfa Tasarımı
            XImage logoImage = XImage.FromFile(Path.Combine(resimYolu, "Images/logo.png"));
            gfx.DrawImage(logoImage, 40, 20, 90, 70);

            XImage helalImage = XImage.FromFile(Path.Combine(resimYolu, "Images/helal.png"));
            gfx.DrawImage(helalImage, 430, 20, 110, 70);

            XSolidBrush redBrush = new XSolidBrush(XColor.FromArgb(255, 51, 51, 51));

            gfx.DrawString("ISO 22000:2005", fntH4Bold, redBrush, 245, 50);
            gfx.DrawString("FİYAT LİSTESİ", fntH3Bold, redBrush, 245, 60);

            gfx.DrawLine(new XPen(XColors.LightGray, 0.5), 40, 95, page.Width - 50, 95);

            // OfferDate is nullable here. When it has no value, the label is drawn with nothing
            // after it.
            gfx.DrawString("Teklif Tarihi :" + offerModel.OfferDate?.ToString("dd.MM.yyyy"), fntH5, XBrushes.Black, 465, 110);

            gfx.DrawString("Sayın ", fntH4_0, XBrushes.Black, 50, 150);
            gfx.DrawString(common.Definition + ",", fntH4Bold2, XBrushes.Black, 76, 150);

            gfx.DrawString("Fiyat teklifimizi tarafınıza iletmekten memnuniyet duyarız. Etlerimiz Afyon ve Balıkesir bölgesinden temin edilmektedir. ", fntH4, XBrushes.Black, 50, 170);

            // Table geometry: rows start at x=85, are 350 points wide and 11 points tall, and sola
            // is the base offset of the price column from x.
            int y = 220;
            int x = 85;
            int sola = 214;
            double width = 350;
            double height = 11.0;
            XSolidBrush ustcizgibrush = new XSolidBrush(XColor.FromArgb(255, 154, 24, 19));
            // Header bar runs from y 218 to 229. After y += 10 the labels sit at baseline 227, and
            // the first data row at y=240 gets a box from 229 to 240, directly under the bar.
            gfx.DrawRectangle(ustcizgibrush, x - 2, y - 2, width, 11);
            y += 10;
            gfx.DrawString("ÜRÜN ADI", fntH5Bold, XBrushes.White, x + 2, y - 3);
            gfx.DrawString("FİYAT", fntH5Bold, XBrushes.White, (x + sola - 10 + 100), y - 3);
            y += 10;

            // Detail lines are drawn in the order the query returns them, with no sorting or
            // status filter. Each row moves y down by 11, and all rows go on this one page.
            foreach (var product in offerDetails)
            {
                int solabosluk = sola;
                double x2 = x - 2;
                double y2 = y - 11;

                gfx.DrawRectangle(new XPen(XColors.LightGray, 0.5), x2, y2, width, height);
                gfx.DrawString(product.ProductName, fntH5, XBrushes.Black, x + 2, y - 3);

                // Shifts the price text left as its printed length grows, as a rough right
                // alignment. Example: a price printed as 12.5 has length 4, so solabosluk = 214 -
                // 14 = 200 and the text starts at 85 + 200 + 100 = 385. Lengths above 7 keep the
                // unshifted 214.
                switch (product.Price.ToString().Length)
                {
                    case 0:
                    case 1:
                    case 2:
                        solabosluk = sola;
                        break;
                    case 3:
                        solabosluk = sola - 3;
                        break;
                    case 4:
                        solabosluk = sola - 14;
                        break;
                    case 5:
                        solabosluk = sola - 17;
                        break;
                    case 6:
                        solabosluk = sola - 21;
                        break;
                    case 7:
                        solabosluk = sola - 24;
                        break;
                }

                // Price and unit share one string and sit one point lower than the product name.
                gfx.DrawString(product.Price.ToString() + " " + product.Unit, fntH5, XBrushes.Black, (x + solabosluk + 100), y - 2);
                y += (int)height;
            }

            // Footer lines are anchored to the page bottom, so their positions do not depend on
            // how many rows the table has.
            gfx.DrawString("Not: Fiyatlarımız KDV hariçtir. ", fntH4Bold2, ustcizgibrush, 40, page.Height - 100);
            gfx.DrawString("Ahmet Demir : 0 555 000 00 00 ", fntH4Bold2, XBrushes.Black, 40, page.Height - 70);
            gfx.DrawLine(new XPen(XColors.LightGray, 0.5), 40, page.Height - 60, page.Width - 50, page.Height - 60);
            gfx.DrawString("Örnek Mah., Deneme Cd. No:1, 34000 Merkez/İstanbul | 0212 000 0000 | muhasebe@ornekgida.example", fntH4Bold2, XBrushes.Black, 80, page.Height - 50);

            string pdfPath;

            // Eğer özel dosya yolu belirtilmemişse, varsayılan yolu kullan
            if (string.IsNullOrEmpty(customFilePath))
            {
                // Proje dizinindeki PDF klasörünü kullan
                string folderPath = Path.Combine(resimYolu, "PDF");

                // Eğer PDF klasörü yoksa oluştur
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // PDF dosyasının tam yolu
                pdfPath = Path.Combine(folderPath, common.Definition + " Fiyat Teklifi.pdf");
            }
            else
            {
                // Özel dosya yolu belirtilmişse onu kullan
                pdfPath = customFilePath;
            }

            // A null or empty customFilePath selects the default path built above. Any other value
            // is written to exactly as given.
            document.Save(pdfPath);

            document.Close();
            document.Dispose();
        }
    }
}
