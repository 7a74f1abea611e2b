/*
 * Lets the user edit a report template in the DevExpress report designer and save it to the
 * reportTemplates table. On load, the form reads the saved XML layout by template id, or builds a
 * default report in code for the template type. It then attaches an empty sample DataSet so the
 * designer has fields to offer, opens the designer, and closes itself. Saving asks for a name and
 * a default flag, detaches the sample data before writing the layout to XML bytes, and keeps one
 * default per Type. Static helpers fetch templates for other code and create or fill in default
 * layouts for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms
{
    /// <summary>
    /// Formularz zawierający wbudowany projektant raportów DevExpress (ReportDesignTool).
    /// Pozwala użytkownikowi na przeciąganie i upuszczanie pól, zmianę czcionek, stylów i szerokości.
    /// </summary>
    public class ReportDesignerForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// The report being edited. LoadOrCreateReport sets it before ShowDesigner reads it, and
        /// SaveReport serializes it; SaveReport only warns and returns if it is still null.
        /// </summary>
        private XtraReport currentReport;
        /// <summary>
        /// A null or non-positive id makes LoadOrCreateReport build a default report. SaveReport
        /// replaces it with the saved row's ID, so a later save in the same session updates that
        /// row instead of inserting a new one.
        /// </summary>
        private int? currentTemplateId;
        /// <summary>
        /// Picks the default layout and the sample data by a case-insensitive "Invoice" or
        /// "Waybill" prefix. It is also stored as the Type of new templates and scopes which
        /// templates lose their default flag.
        /// </summary>
        private string templateType;

        /// <summary>
        /// Only stores the arguments; the database is not touched until OnLoad. The default type
        /// "RetailLabel" matches neither prefix, so it gets the generic one-label report and no
        /// sample data.
        /// </summary>
        public ReportDesignerForm(string type = "RetailLabel", int? templateId = null)
        {
            InitializeComponent();
            this.Text = LanguageManager.T("Form.ReportDesigner.Title");
            this.WindowState = FormWindowState.Maximized;
            
            this.templateType = type;
            this.currentTemplateId = templateId;
        }

        /// <summary>
        /// Buduje w pamięci przykładowy DataSet o właściwej strukturze (nagłówek + pozycje),
        /// aby projektant raportów zamiast błędu "…has no data source" pokazał listę
        /// dostępnych pól do przeciągnięcia.
        /// </summary>
        private static System.Data.DataSet BuildSampleDataSet(string type)
        {
            // The tables only define columns and have no rows, which is enough for the designer's
            // field list. The method returns null for an empty type, for an unrecognised type, or
            // when building the set throws, and the caller then leaves DataSource unset.
            try
            {
                if (string.IsNullOrEmpty(type)) return null;
                var ds = new System.Data.DataSet("DesignDataSet");

                // Matches any type beginning with "Invoice" in any letter case, so this branch is
                // tried before the Waybill one.
                if (type.StartsWith("Invoice", StringComparison.OrdinalIgnoreCase))
                {
                    var inv = new System.Data.DataTable("Invoice");
                    inv.Columns.Add("ID", typeof(int));
                    inv.Columns.Add("InvoiceNumber", typeof(string));
                    inv.Columns.Add("InvoiceDate", typeof(DateTime));
                    inv.Columns.Add("InvoiceType", typeof(int));
                    inv.Columns.Add("FirmId", typeof(int));
                    inv.Columns.Add("CompanyId", typeof(int));
                    inv.Columns.Add("WarehouseId", typeof(int));
                    inv.Columns.Add("Currency", typeof(int));
                    inv.Columns.Add("Description", typeof(string));
                    inv.Columns.Add("Status", typeof(bool));

                    var details = new System.Data.DataTable("InvoiceDetails");
                    details.Columns.Add("ID", typeof(int));
                    details.Columns.Add("InvoiceId", typeof(int));
                    details.Columns.Add("LineNr", typeof(int));
                    details.Columns.Add("ItemType", typeof(int));
                    details.Columns.Add("ProductId", typeof(int));
                    details.Columns.Add("ServiceId", typeof(int));
                    details.Columns.Add("Quantity", typeof(decimal));
                    details.Columns.Add("Unit", typeof(int));
                    details.Columns.Add("UnitPrice", typeof(decimal));
                    details.Columns.Add("VatRate", typeof(decimal));
                    details.Columns.Add("Description", typeof(string));

                    ds.Tables.Add(inv);
                    ds.Tables.Add(details);
                    // Links the header ID to InvoiceDetails.InvoiceId. This lets the detail table
                    // appear nested under Invoice in the field list. Both columns are int, as
                    // DataRelation needs matching types.
                    ds.Relations.Add(new System.Data.DataRelation("Invoice_InvoiceDetails", inv.Columns["ID"], details.Columns["InvoiceId"]));
                    return ds;
                }
                else if (type.StartsWith("Waybill", StringComparison.OrdinalIgnoreCase))
                {
                    var wb = new System.Data.DataTable("Waybill");
                    wb.Columns.Add("ID", typeof(int));
                    wb.Columns.Add("WaybillNumber", typeof(string));
                    wb.Columns.Add("WaybillDate", typeof(DateTime));
                    ds.Tables.Add(wb);

                    var wbDetails = new System.Data.DataTable("WaybillDetails");
                    wbDetails.Columns.Add("ID", typeof(int));
                    wbDetails.Columns.Add("WaybillId", typeof(int));
                    wbDetails.Columns.Add("LineNr", typeof(int));
                    wbDetails.Columns.Add("ProductId", typeof(int));
                    wbDetails.Columns.Add("Quantity", typeof(decimal));
                    ds.Tables.Add(wbDetails);
                    // Same header-to-lines shape as the invoice set, linked through WaybillId,
                    // with fewer columns.
                    ds.Relations.Add(new System.Data.DataRelation("Waybill_WaybillDetails", wb.Columns["ID"], wbDetails.Columns["WaybillId"]));
                    return ds;
                }
                // Any other type, including the default "RetailLabel", gets no sample data.
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only sets the initial client size; the form has no child controls, and OnLoad maximizes
        /// it anyway through the constructor's WindowState.
        /// </summary>
        private void InitializeComponent()
        {
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.SuspendLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The order matters: currentReport must exist before ShowDesigner checks its DataSource
        /// and hands it to the design tool.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadOrCreateReport();
            ShowDesigner();
        }

        /// <summary>
        /// Ends with currentReport set either to the stored layout or to the default report. Any
        /// failure, such as a database error, falls back to the default after showing the message.
        /// </summary>
        private void LoadOrCreateReport()
        {
            try
            {
                // Próba załadowania z bazy danych
                if (currentTemplateId.HasValue && currentTemplateId.Value > 0)
                {
                    // The context lives only for this lookup; only the layout bytes are used after
                    // it is disposed.
                    using (var UOW = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var template = UOW.reportTemplates.Find(currentTemplateId.Value);
                        // A missing row, or one with a null or zero-length layout, falls through
                        // to the default report.
                        if (template != null && template.ReportLayout != null && template.ReportLayout.Length > 0)
                        {
                            currentReport = new XtraReport();
                            ReportLayoutHelper.TryLoadLayout(currentReport, template.ReportLayout);
                            // Returns straight away so the default report does not replace the
                            // loaded one.
                            return;
                        }
                    }
                }

                // Nie znaleziono lub nowy raport
                currentReport = CreateDefaultReport();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show($"{LanguageManager.T("Common.TemplateLoadFailed")} {ex.Message}", LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Rebuilding the default here keeps ShowDesigner supplied with a report after a
                // load error, unless building the default throws too.
                currentReport = CreateDefaultReport();
            }
        }

        private XtraReport CreateDefaultReport()
        {
            // Uses the instance's templateType; BuildDefaultReport itself is static so
            // GetDefaultLayoutBytes can reuse it without a form.
            return BuildDefaultReport(templateType);
        }

        /// <summary>
        /// Buduje domyślny raport dla danego typu szablonu, np. Invoice.
        /// Używany także do inicjalnego wypełnienia nowych szablonów w bazie.
        /// </summary>
        private static XtraReport BuildDefaultReport(string type)
        {
            // Any type starting with "Invoice", ignoring case, gets the invoice layout. A null or
            // empty type falls through to the generic report.
            if (string.Equals(type, "Invoice", StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(type) && type.StartsWith("Invoice", StringComparison.OrdinalIgnoreCase)))
            {
                // 827 × 1169 matches A4 (8.27 × 11.69 in) in the report's default
                // hundredths-of-an-inch units, with 40-unit margins on every side.
                var invReport = new XtraReport
                {
                    Name = "Invoice_DefaultReport",
                    DisplayName = LanguageManager.T("Form.ReportDesigner.DefaultInvoice"),
                    PageWidth = 827,
                    PageHeight = 1169,
                    Margins = new System.Drawing.Printing.Margins(40, 40, 40, 40)
                };

                // Four hidden parameters hold empty or zero defaults. The labels below read them
                // through expressions, so whoever prints the report must set their values. Visible
                // = false keeps the preview from prompting for them.
                var invParameters = new DevExpress.XtraReports.Parameters.Parameter
                {
                    Name = "InvoiceNumber", Type = typeof(string), Visible = false, Value = ""
                };
                var invParam2 = new DevExpress.XtraReports.Parameters.Parameter
                {
                    Name = "InvoiceDate", Type = typeof(string), Visible = false, Value = ""
                };
                var invParam3 = new DevExpress.XtraReports.Parameters.Parameter
                {
                    Name = "FirmName", Type = typeof(string), Visible = false, Value = ""
                };
                var invParam4 = new DevExpress.XtraReports.Parameters.Parameter
                {
                    Name = "TotalAmount", Type = typeof(decimal), Visible = false, Value = 0m
                };
                invReport.Parameters.AddRange(new[] { invParameters, invParam2, invParam3, invParam4 });

                // The company name and the invoice number and date lines sit in a 120-high
                // top-margin band.
                var invTopMargin = new DevExpress.XtraReports.UI.TopMarginBand { HeightF = 120 };
                var invCompanyLabel = new XRLabel
                {
                    ExpressionBindings = { new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", "Text", "[Parameters.FirmName]") },
                    Font = new System.Drawing.Font("Arial", 16, System.Drawing.FontStyle.Bold),
                    BoundsF = new System.Drawing.RectangleF(0f, 0f, 500f, 30f)
                };
                invTopMargin.Controls.Add(invCompanyLabel);

                // Translated captions are spliced into single-quoted literals of the expression.
                // The result is caption, space, invoice number, four spaces, date caption, space,
                // date.
                var invInvoiceNoLabel = new XRLabel
                {
                    ExpressionBindings = { new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", "Text", "Concat('" + LanguageManager.T("Form.ReportDesigner.InvoiceNoLabel") + " ', [Parameters.InvoiceNumber], '    " + LanguageManager.T("Form.ReportDesigner.DateLabel") + " ', [Parameters.InvoiceDate])") },
                    Font = new System.Drawing.Font("Arial", 9),
                    BoundsF = new System.Drawing.RectangleF(0f, 40f, 600f, 18f)
                };
                invTopMargin.Controls.Add(invInvoiceNoLabel);
                invReport.Bands.Add(invTopMargin);

                // The detail band holds only static placeholder text; no data-bound line items are
                // created here.
                var invDetail = new DevExpress.XtraReports.UI.DetailBand { HeightF = 80 };
                var invHeaderLabel = new XRLabel
                {
                    Text = LanguageManager.T("Form.ReportDesigner.ItemsPlaceholder"),
                    Font = new System.Drawing.Font("Arial", 9),
                    BoundsF = new System.Drawing.RectangleF(0f, 0f, 700f, 18f)
                };
                invDetail.Controls.Add(invHeaderLabel);
                invReport.Bands.Add(invDetail);

                var invFooter = new ReportFooterBand { HeightF = 60 };
                // '{0:n2}' prints two decimals with group separators, so 1234.5 becomes "1,234.50"
                // under an en-US culture.
                var invTotalLabel = new XRLabel
                {
                    ExpressionBindings = { new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", "Text", "Concat('" + LanguageManager.T("Form.ReportDesigner.GrandTotalLabel") + " ', FormatString('{0:n2}', [Parameters.TotalAmount]))") },
                    Font = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold),
                    BoundsF = new System.Drawing.RectangleF(400f, 0f, 300f, 20f),
                    TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopRight
                };
                invFooter.Controls.Add(invTotalLabel);
                invReport.Bands.Add(invFooter);

                return invReport;
            }

            // Generic fallback report. A null type concatenates as empty, giving the Name
            // "_DefaultReport".
            var report = new XtraReport
            {
                Name = type + "_DefaultReport",
                DisplayName = type + " " + LanguageManager.T("Form.ReportDesigner.DefaultReportSuffix"),
                PageWidth = 827,
                PageHeight = 1169,
                Margins = new System.Drawing.Printing.Margins(40, 40, 40, 40)
            };

            // The Title parameter carries the type string itself, so the single label prints, for
            // example, "RetailLabel".
            var parameter = new DevExpress.XtraReports.Parameters.Parameter
            {
                Name = "Title",
                Type = typeof(string),
                Value = type,
                Visible = false
            };
            report.Parameters.Add(parameter);

            var detailBand = new DevExpress.XtraReports.UI.DetailBand { HeightF = 120 };
            var titleLabel = new XRLabel
            {
                ExpressionBindings = { new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", "Text", "[Parameters.Title]") },
                Font = new System.Drawing.Font("Arial", 14, System.Drawing.FontStyle.Bold),
                BoundsF = new System.Drawing.RectangleF(0, 0, 500, 30)
            };
            detailBand.Controls.Add(titleLabel);
            report.Bands.Add(detailBand);

            return report;
        }

        /// <summary>
        /// Serializes the default report for a type to XML bytes, the same format SaveReport
        /// stores. It returns null if building or saving throws, and GetAvailableTemplates relies
        /// on this to seed templates.
        /// </summary>
        public static byte[] GetDefaultLayoutBytes(string type)
        {
            try
            {
                var rep = BuildDefaultReport(type);
                using (var ms = new System.IO.MemoryStream())
                {
                    rep.SaveLayoutToXml(ms);
                    // ToArray returns the bytes written so far as a new array, which stays usable
                    // after the stream is disposed.
                    return ms.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        private void ShowDesigner()
        {
            try
            {
                // Jeśli raport nie ma DataSource (także po załadowaniu z bazy), wypełnij go
                // danymi testowymi, żeby projektant raportów pokazywał listę dostępnych pól
                // zamiast błędu "…has no data source". Dzięki temu użytkownik przeciąga pola,
                // ustawia czcionki/szerokości i zapisuje do szablonu.
                if (currentReport.DataSource == null)
                {
                    var ds = BuildSampleDataSet(templateType);
                    if (ds != null)
                    {
                        currentReport.DataSource = ds;
                        // DataMember points the report at the header table; the relation then
                        // exposes the detail table under it.
                        if (!string.IsNullOrEmpty(templateType)
                            && templateType.StartsWith("Invoice", StringComparison.OrdinalIgnoreCase))
                            currentReport.DataMember = "Invoice";
                        else if (!string.IsNullOrEmpty(templateType)
                            && templateType.StartsWith("Waybill", StringComparison.OrdinalIgnoreCase))
                            currentReport.DataMember = "Waybill";
                    }
                }

                // The design tool edits currentReport in place, so SaveReport sees the user's
                // changes through the same field.
                var designTool = new DevExpress.XtraReports.UI.ReportDesignTool(currentReport);

                // The close prompt is hooked up only when the designer window is a Form.
                if (designTool.DesignForm is Form designForm)
                {
                    designForm.FormClosing += (sender, e) =>
                    {
                        // Closing with any result other than OK asks the user: Yes saves and then
                        // closes, No closes without saving, and Cancel keeps the designer open. If
                        // the user cancels the name prompt inside SaveReport, the designer still
                        // closes.
                        if ((sender as Form)?.DialogResult != DialogResult.OK)
                        {
                            var result = WelroRex.Helpers.BravatixMessageBox.AskYesNoCancel(WelroRex.Localization.LanguageManager.T("Form.ReportDesigner.SaveChangesConfirm"), WelroRex.Localization.LanguageManager.T("Common.Save"));
                            if (result == DialogResult.Yes)
                            {
                                SaveReport();
                            }
                            else if (result == DialogResult.Cancel)
                            {
                                e.Cancel = true; // Anuluj zamknięcie
                            }
                        }
                    };
                }

                designTool.ShowDesigner();
                // Runs after ShowDesigner returns, so this host form is closed from inside its own
                // OnLoad.
                this.Close(); // zamknij ten prosty ReportDesignerForm
            }
            catch (Exception ex)
            {
                // If the designer cannot be created or shown, the user gets a preview of the
                // current report instead of an editor.
                XtraMessageBox.Show($"{LanguageManager.T("Form.ReportDesigner.DesignerError")} {ex.Message}", LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                var preview = new ReportPrintTool(currentReport, false);
                preview.ShowPreviewDialog();
                this.Close();
            }
        }

        /// <summary>
        /// Public because the designer's closing handler calls it. Every failure is reported in a
        /// message box and nothing is rethrown to the caller.
        /// </summary>
        public void SaveReport()
        {
            try
            {
                if (currentReport == null)
                {
                    XtraMessageBox.Show(LanguageManager.T("Form.ReportTemplate.NoReportToSave"), LanguageManager.T("MsgTitle.Warning"));
                    return;
                }

                // The default name is the type, an underscore, then the local time as
                // yyyyMMdd_HHmmss.
                string defaultName = string.Format("{0}_{1:yyyyMMdd_HHmmss}", templateType, DateTime.Now);
                string templateName = DevExpress.XtraEditors.XtraInputBox.Show(
                    LanguageManager.T("Form.ReportDesigner.TemplateName"), LanguageManager.T("Form.ReportDesigner.SaveTemplate"), defaultName);

                // A cancelled or empty name aborts before any database work.
                if (string.IsNullOrEmpty(templateName))
                    return;

                bool setAsDefault = false;
                if (XtraMessageBox.Show(LanguageManager.T("Form.ReportTemplate.MakeDefault"),
                        LanguageManager.T("Form.ReportDesigner.Default"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    setAsDefault = true;
                }

                // allowSave stays false, so the branch below is decided by currentTemplateId
                // alone.
                bool allowSave = false;

                using (var UOW = new SuiteDbContext(MainForm.ConnectionString))
                {
                    ReportTemplate template;
                    // With an id, the existing row is renamed and timestamped. If that row no
                    // longer exists, a new row is added instead, without CreatedDate.
                    if (currentTemplateId.HasValue && !allowSave)
                    {
                        template = UOW.reportTemplates.Find(currentTemplateId.Value);
                        if (template == null)
                        {
                            template = new ReportTemplate { Name = templateName, IsActive = true, Type = templateType };
                            UOW.reportTemplates.Add(template);
                        }
                        else
                        {
                            template.Name = templateName;
                            template.ModifiedDate = DateTime.Now;
                        }
                    }
                    else
                    {
                        // No id yet: always inserts a new active row of this type.
                        template = new ReportTemplate { Name = templateName, IsActive = true, Type = templateType, CreatedDate = DateTime.Now };
                        UOW.reportTemplates.Add(template);
                    }

                    using (var ms = new System.IO.MemoryStream())
                    {
                        // The sample DataSet and member are saved so they can be put back after
                        // serializing.
                        var ds = currentReport.DataSource;
                        var dm = currentReport.DataMember;
                        try
                        {
                            // Nie serializuj testowego źródła danych razem z układem
                            currentReport.DataSource = null;
                            // Clearing them keeps the empty sample schema out of the stored XML.
                            // The finally block restores them even if SaveLayoutToXml throws, so
                            // the designer keeps its field list.
                            currentReport.DataMember = null;

                            currentReport.SaveLayoutToXml(ms);
                            template.ReportLayout = ms.ToArray();
                        }
                        finally
                        {
                            currentReport.DataSource = ds;
                            currentReport.DataMember = dm;
                        }
                    }

                    // Keeps at most one default per Type. Other defaults of the same type are
                    // cleared in the same unit of work as the new flag.
                    if (setAsDefault)
                    {
                        // Wyłącz ustawienie defaultu dla innych szablonów
                        foreach (var t in UOW.reportTemplates.Where(t => t.Type == templateType && t.IsDefault && t.ID != template.ID).ToList())
                        {
                            t.IsDefault = false;
                        }
                        template.IsDefault = true;
                    }

                    // A single SaveChanges commits the name, the layout and the default flags
                    // together.
                    UOW.SaveChanges();
                    // Read after SaveChanges, when a newly inserted row has its database ID, so
                    // later saves update this row.
                    currentTemplateId = template.ID;

                    // Weryfikacja bajtów za pomocą XtraReport
                    try
                    {
                        // Reloads the stored bytes into a throwaway report as a check. A failure
                        // only warns; the row is already committed.
                        if (template.ReportLayout != null && template.ReportLayout.Length > 0)
                        {
                            using (var ms2 = new System.IO.MemoryStream(template.ReportLayout))
                            {
                                var rep = new XtraReport();
                                rep.LoadLayoutFromXml(ms2, false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        XtraMessageBox.Show($"{LanguageManager.T("Form.ReportDesigner.SaveVerifyFailed")} {ex.Message}", LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    // Shown even after a verification warning, since the save itself succeeded.
                    XtraMessageBox.Show(LanguageManager.T("Form.ReportTemplate.TemplateSaved"), LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Covers database errors as well as errors from the dialogs; any partial changes
                // in the disposed context are not saved.
                XtraMessageBox.Show($"{LanguageManager.T("Common.ErrorDuringSave")} {ex.Message}", LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the entity detached from a context that is already disposed. The result is null
        /// if the row is not found or the query throws.
        /// </summary>
        public static ReportTemplate LoadReportTemplate(int templateId)
        {
            try
            {
                using (var UOW = new SuiteDbContext(MainForm.ConnectionString))
                {
                    return UOW.reportTemplates.Find(templateId);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns active templates, filtered when a type is given by exact Type equality rather
        /// than the prefix rules used elsewhere. Any error yields an empty list.
        /// </summary>
        public static List<ReportTemplate> GetAvailableTemplates(string type = null)
        {
            try
            {
                using (var UOW = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var query = UOW.reportTemplates.Where(t => t.IsActive);
                    if (!string.IsNullOrEmpty(type))
                        query = query.Where(t => t.Type == type);
                    var list = query.ToList();

                    // Utwórz domyślny szablon, jeśli dla typu nie ma żadnego
                    if (!string.IsNullOrEmpty(type) && list.Count == 0)
                    {
                        var tpl = new ReportTemplate
                        {
                            Name = type + " " + LanguageManager.T("Form.ReportDesigner.DefaultSuffix"),
                            Description = LanguageManager.T("Form.ReportDesigner.AutoGeneratedTemplate"),
                            Type = type,
                            IsActive = true,
                            IsDefault = true,
                            CreatedDate = DateTime.Now
                        };
                        tpl.ReportLayout = GetDefaultLayoutBytes(type);
                        UOW.reportTemplates.Add(tpl);
                        UOW.SaveChanges();
                        list.Add(tpl);
                        return list;
                    }

                    // Uzupełnij domyślnym układem szablony bez zapisanych bajtów XML
                    if (!string.IsNullOrEmpty(type))
                    {
                        // The default bytes are built once and the same array is assigned to every
                        // template that lacks a layout. SaveChanges runs only if at least one row
                        // changed; with no type given, no template is created or filled in.
                        var defaultLayoutBytes = GetDefaultLayoutBytes(type);
                        bool anyFixed = false;
                        foreach (var t in list)
                        {
                            if (t.ReportLayout == null || t.ReportLayout.Length == 0)
                            {
                                if (defaultLayoutBytes != null)
                                {
                                    t.ReportLayout = defaultLayoutBytes;
                                    t.ModifiedDate = DateTime.Now;
                                    anyFixed = true;
                                }
                            }
                        }
                        if (anyFixed)
                            UOW.SaveChanges();
                    }
                    
                    return list;
                }
            }
            catch
            {
                return new List<ReportTemplate>();
            }
        }
    }
}
