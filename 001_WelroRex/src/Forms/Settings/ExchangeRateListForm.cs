/*
 * Shows the active company's exchange rates for one day in a grid and lets the user add, edit,
 * delete or download them. The constructor builds the toolbar controls first, then caches the
 * active currencies, the company's base currency and its country code, and only then loads the
 * grid, because LoadData, the dialogs and the download handler all read those cached values. The
 * date picker is the single filter: changing it reloads the grid, and the add and download actions
 * default to its date. Downloaded rates are matched to cached currencies by code and saved as one
 * batch.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Windows.Forms;
using System.Drawing;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Security;
using WelroRex.Localization;
using WelroRex.Services;
using WelroRex.Services.ExchangeRateProviders;

namespace WelroRex.Forms.Settings
{
    public class ExchangeRateListForm : Base.BaseListForm
    {
        /// <summary>
        /// Created after InitializeComponent and SetGridControl, so the grid is registered before
        /// any data call can reach it.
        /// </summary>
        private readonly ICurrencyService _currencyService;
        private DateEdit _dateFilter;
        private SimpleButton _btnFetchRates;

        /// <summary>
        /// Filled once in the constructor and not reloaded afterwards; LoadData, both dialogs and
        /// the download handler resolve currency codes and IDs from this list.
        /// </summary>
        private List<CurrencyInfo> _currencies;
        /// <summary>
        /// Stays null when no company is active, and is then passed as null to the add and edit
        /// dialogs.
        /// </summary>
        private CurrencyInfo _baseCurrency;
        /// <summary>
        /// Null when no company is active, because LoadCompanyInfo returns before assigning it.
        /// </summary>
        private string _companyCountryCode;

        protected override AppPermission? FormModule => null; // Döviz kurları temel modüldür

        public ExchangeRateListForm()
        {
            // Must run first, since the later setup steps add controls to toolbarPanel and read
            // its width.
            InitializeComponent();
            SetGridControl(gridControl1, gridView1);
            _currencyService = new CurrencyService(MainForm.ConnectionString);

            // BaseListForm Ayarları
            FormTitle = LanguageManager.T("ExchangeRate.ListTitle");
            ShowAutoFilterRow = false;
            MultiSelect = false;

            // Toolbar Ayarları - Kur işlemlerine uygun butonlar
            ShowToolbar = true;
            ShowNewButton = true;      // +Kur Ekle (Manuel veya API)
            ShowEditButton = true;     // Kur Düzenle
            ShowDeleteButton = true;   // Kur Sil
            ShowRefreshButton = true;
            ShowPrintButton = false;

            // Tarih filtresi ekle
            SetupDateFilter();

            // Kurları Getir butonu ekle
            SetupFetchButton();

            // Döviz tiplerini yükle
            LoadCurrencies();

            // Şirket bilgilerini yükle
            LoadCompanyInfo();

            // Runs last because the LINQ projection dereferences _currencies; calling it before
            // LoadCurrencies would fail on a null list.
            LoadData();
        }

        private void SetupDateFilter()
        {
            _dateFilter = new DateEdit();
            // The value is set before the change handler is attached, so building the form doesn't
            // trigger an extra reload.
            _dateFilter.EditValue = DateTime.Today;
            _dateFilter.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            _dateFilter.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            _dateFilter.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            _dateFilter.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            _dateFilter.Size = new Size(130, 24);
            _dateFilter.Dock = DockStyle.None;
            // The position is measured from the panel's right edge. With the 1000-pixel toolbar,
            // the picker sits at x=820 and its label at x=770, and the right anchor keeps those
            // offsets when the form is resized.
            _dateFilter.Location = new Point(toolbarPanel.Width - 180, 18);
            _dateFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _dateFilter.EditValueChanged += (s, e) => RefreshData();
            toolbarPanel.Controls.Add(_dateFilter);

            var lblDate = new LabelControl();
            lblDate.Text = LanguageManager.T("ExchangeRate.Date");
            lblDate.Location = new Point(_dateFilter.Left - 50, 22);
            lblDate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            toolbarPanel.Controls.Add(lblDate);
        }

        private void SetupFetchButton()
        {
            _btnFetchRates = new SimpleButton();
            _btnFetchRates.Text = LanguageManager.T("ExchangeRate.FetchRates");
            _btnFetchRates.Size = new Size(160, 36);
            _btnFetchRates.Dock = DockStyle.None;
            // With a 1000-pixel toolbar the button spans x=630 to 790, which leaves a gap before
            // the date label at x=770.
            _btnFetchRates.Location = new Point(toolbarPanel.Width - 370, 12);
            _btnFetchRates.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _btnFetchRates.Click += BtnFetchRates_Click;
            toolbarPanel.Controls.Add(_btnFetchRates);
        }

        private void LoadCurrencies()
        {
            _currencies = _currencyService.GetActiveCurrencies();
            // The base currency is read once per form instance, so switching companies later does
            // not update it.
            _baseCurrency = MainForm.ActiveCompanyId.HasValue
                ? _currencyService.GetBaseCurrency(MainForm.ActiveCompanyId.Value)
                : null;
        }

        private void LoadCompanyInfo()
        {
            if (!MainForm.ActiveCompanyId.HasValue) return;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var company = db.companies.Find(MainForm.ActiveCompanyId.Value);
                // Falls back to "TR" both when the company row is not found and when its
                // CountryCode is null. The code is only used to pick the rate provider.
                _companyCountryCode = company?.CountryCode ?? "TR";
            }
        }

        protected override void LoadData()
        {
            // Falls back to today if the picker has not been created yet or its value is not a
            // DateTime.
            var selectedDate = _dateFilter?.EditValue as DateTime? ?? DateTime.Today;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Drops the time part so the comparison below matches any rate stored on that
                // calendar day.
                var rateDate = selectedDate.Date;

                // Seçili tarihin ve şirketin kurlarını al
                var exchangeRates = db.currencyExchangeRates
                    .Where(r => DbFunctions.TruncateTime(r.RateDate) == rateDate && r.CompanyId == MainForm.ActiveCompanyId)
                    .ToList();

                // When a currency ID is not in the cached active list, its name shows as the raw
                // ID, so currency 7 appears as "7".
                var rates = exchangeRates.Select(r => new ExchangeRateDisplayItem
                {
                    ID = r.ID,
                    SourceCurrencyId = r.SourceCurrencyId,
                    SourceCurrencyName = _currencies.FirstOrDefault(c => c.Id == r.SourceCurrencyId)?.Code ?? r.SourceCurrencyId.ToString(),
                    TargetCurrencyId = r.TargetCurrencyId,
                    TargetCurrencyName = _currencies.FirstOrDefault(c => c.Id == r.TargetCurrencyId)?.Code ?? r.TargetCurrencyId.ToString(),
                    Rate = r.Rate,
                    RateDate = r.RateDate,
                    RateType = r.RateType,
                    RateCategory = r.RateCategory
                }).ToList();

                // A new BindingList is bound on every load, so earlier rows are replaced, not
                // merged.
                mainGridControl.DataSource = new BindingList<ExchangeRateDisplayItem>(rates);
            }
        }

        protected override void ConfigureGridColumns()
        {
            base.ConfigureGridColumns();

            // Each lookup uses a property name of ExchangeRateDisplayItem. A renamed property
            // makes the lookup return null, and that column's setup is skipped without an error.
            var colId = mainGridView.Columns["ID"];
            if (colId != null) colId.Visible = false;

            var colSourceCurrencyId = mainGridView.Columns["SourceCurrencyId"];
            if (colSourceCurrencyId != null) colSourceCurrencyId.Visible = false;

            var colTargetCurrencyId = mainGridView.Columns["TargetCurrencyId"];
            if (colTargetCurrencyId != null) colTargetCurrencyId.Visible = false;

            var colSourceCurrencyName = mainGridView.Columns["SourceCurrencyName"];
            if (colSourceCurrencyName != null)
            {
                colSourceCurrencyName.Caption = LanguageManager.T("ExchangeRate.SourceCurrency");
                colSourceCurrencyName.Width = 150;
            }

            var colTargetCurrencyName = mainGridView.Columns["TargetCurrencyName"];
            if (colTargetCurrencyName != null)
            {
                colTargetCurrencyName.Caption = LanguageManager.T("ExchangeRate.TargetCurrency");
                colTargetCurrencyName.Width = 150;
            }

            var colRate = mainGridView.Columns["Rate"];
            if (colRate != null)
            {
                colRate.Caption = LanguageManager.T("ExchangeRate.Rate");
                colRate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                // N6 shows six decimals, so a rate of 32.5 is displayed as 32.500000.
                colRate.DisplayFormat.FormatString = "N6";
                colRate.Width = 150;
                colRate.OptionsColumn.AllowEdit = true; // Kur değerini düzenlenebilir yap
            }

            var colRateDate = mainGridView.Columns["RateDate"];
            if (colRateDate != null)
            {
                colRateDate.Caption = LanguageManager.T("ExchangeRate.RateDate");
                colRateDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                colRateDate.DisplayFormat.FormatString = "dd.MM.yyyy";
                colRateDate.Width = 120;
            }

            var colRateType = mainGridView.Columns["RateType"];
            if (colRateType != null)
            {
                colRateType.Caption = LanguageManager.T("ExchangeRate.RateType");
                colRateType.Width = 100;
            }

            var colRateCategory = mainGridView.Columns["RateCategory"];
            if (colRateCategory != null)
            {
                colRateCategory.Caption = LanguageManager.T("ExchangeRate.RateCategory");
                colRateCategory.Width = 120;
            }

            // Sadece Rate kolonu düzenlenebilir, diğerleri salt okunur
            foreach (DevExpress.XtraGrid.Columns.GridColumn col in mainGridView.Columns)
            {
                // Runs after the column-specific settings, so only Rate keeps AllowEdit true. Any
                // column added later is read-only by default.
                if (col.FieldName != "Rate")
                {
                    col.OptionsColumn.AllowEdit = false;
                }
            }
        }

        protected override void OnNewRecord()
        {
            // Dialog sonucu OK ise listeyi yenile
            DateTime rateDate = _dateFilter.EditValue as DateTime? ?? DateTime.Today;

            // New rates default to the date shown in the filter, not to today's date.
            using (var form = new ExchangeRateProcessForm(_currencies, _baseCurrency, rateDate))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            // Nothing happens when no row is selected.
            var record = GetSelectedRecord<ExchangeRateDisplayItem>();

            if (record == null)
                return;

            // Passing the record ID makes the dialog open the existing rate, using that row's own
            // date instead of the filter date.
            using (var form = new ExchangeRateProcessForm(_currencies, _baseCurrency, record.RateDate, record.ID))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var item = GetSelectedRecord<ExchangeRateDisplayItem>();
            if (item == null) return;

            // Builds a label from both currency codes and the rate date in dd.MM.yyyy, which fills
            // the confirmation prompt.
            string info = $"{item.SourceCurrencyName} → {item.TargetCurrencyName} ({item.RateDate:dd.MM.yyyy})";
            if (WelroRex.Helpers.BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Common.DeleteConfirmMsg"), info)))
            {
                // The delete, the message and the reload share one TryExecute block. If DeleteRate
                // throws, the success message and the refresh are both skipped, and the given
                // error text is used.
                TryExecute(() =>
                {
                    _currencyService.DeleteRate(item.ID);
                    ShowInfo(LanguageManager.T("Common.RecordDeleted"));
                    RefreshData();
                }, LanguageManager.T("Common.ErrorDuringOperation"));
            }
        }

        /// <summary>
        /// Declared async void because it is an event handler. Exceptions from the await are
        /// handled by the catch below, so they don't escape the handler.
        /// </summary>
        private async void BtnFetchRates_Click(object sender, EventArgs e)
        {
            var date = _dateFilter?.EditValue as DateTime? ?? DateTime.Today;

            // Ülkeye göre provider seç
            var provider = ExchangeRateProviderFactory.GetProvider(_companyCountryCode);

            // Disabling the button stops a second click from starting another download while the
            // await is pending. The finally block re-enables it on every path, including the early
            // returns.
            _btnFetchRates.Enabled = false;
            _btnFetchRates.Text = LanguageManager.T("ExchangeRate.Fetching");

            try
            {
                // Tüm kurları çek
                var rates = await provider.FetchRatesAsync(date);

                // Each early return below shows a warning and saves nothing.
                if (rates == null || rates.Count == 0)
                {
                    XtraMessageBox.Show(
                        LanguageManager.T("ExchangeRate.NoRatesFound"),
                        LanguageManager.T("Common.Warning"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // Provider'ın base currency'sini bul
                var providerBase = _currencies.FirstOrDefault(c => c.Code == provider.BaseCurrencyCode);
                if (providerBase == null)
                {
                    XtraMessageBox.Show(
                        string.Format(LanguageManager.T("ExchangeRate.BaseCurrencyNotFound"), provider.BaseCurrencyCode),
                        LanguageManager.T("Common.Warning"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // Kayıtlı currency'lere göre filtrele
                var entries = new List<ExchangeRateEntry>();
                foreach (var rate in rates)
                {
                    // Codes that don't match an active currency are skipped. If the provider
                    // returns USD, GBP and XYZ and only USD and GBP are active, two entries are
                    // created, each quoted in the provider's base currency.
                    var sourceCurrency = _currencies.FirstOrDefault(c => c.Code == rate.CurrencyCode);
                    if (sourceCurrency == null) continue;

                    entries.Add(new ExchangeRateEntry
                    {
                        SourceCurrencyId = sourceCurrency.Id,
                        TargetCurrencyId = providerBase.Id,
                        Date = date,
                        Rate = rate.Rate,
                        RateType = ExchangeRateType.CentralBank,
                        RateCategory = rate.RateCategory
                    });
                }

                if (entries.Count == 0)
                {
                    XtraMessageBox.Show(
                        LanguageManager.T("ExchangeRate.NoMatchingCurrencies"),
                        LanguageManager.T("Common.Warning"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }

                // Provider'dan dönen actual tarihi kullan (hafta sonu/tatil fallback varsa UI tarihi farklı olabilir)
                var actualDate = date;
                // These providers can report a different date than the one requested. When they
                // do, that date replaces the requested one, so the rows carry the date the rates
                // actually apply to.
                if (provider is TcmbProvider tcmb && tcmb.ActualRateDate.HasValue)
                    actualDate = tcmb.ActualRateDate.Value;
                if (provider is EcbProvider ecb && ecb.ActualRateDate.HasValue)
                    actualDate = ecb.ActualRateDate.Value;

                // Tüm entry'lerde RateDate'i aynı olduğundan emin ol
                foreach (var entry in entries)
                    entry.Date = actualDate;

                // Veritabanına kaydet
                _currencyService.SaveRatesBatch(entries, MainForm.ActiveCompanyId);

                string successMsg = string.Format(
                    LanguageManager.T("ExchangeRate.FetchSuccess"), entries.Count, provider.Name);

                // The success text gets an extra line naming the substituted date only when it
                // differs from the requested date.
                if (actualDate != date)
                    successMsg += "\n" + string.Format(
                        LanguageManager.T("ExchangeRate.FallbackDate"),
                        actualDate.ToString("dd.MM.yyyy"));

                ShowInfo(successMsg);

                // Setting EditValue fires EditValueChanged, which already calls RefreshData, so
                // the explicit refresh is needed only when the date is unchanged. This avoids
                // loading twice.
                if (actualDate != date)
                    _dateFilter.EditValue = actualDate;
                else
                    RefreshData();
            }
            catch (Exception ex)
            {
                // Catches failures from the download and from SaveRatesBatch alike. Entries
                // already saved before an exception are not rolled back here.
                XtraMessageBox.Show(
                    string.Format(LanguageManager.T("ExchangeRate.FetchError"), ex.Message),
                    LanguageManager.T("Common.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                _btnFetchRates.Enabled = true;
                _btnFetchRates.Text = LanguageManager.T("ExchangeRate.FetchRates");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes only the components container; the base form handles the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private GridControl gridControl1;
        private GridView gridView1;

        /// <summary>
        /// Builds the grid and its view inside the base form's toolbar layout. Layout is suspended
        /// during setup and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new GridControl();
            this.gridView1 = new GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            this.toolbarPanel.Size = new System.Drawing.Size(1000, 60);

            // gridControl1
            this.gridControl1.Dock = DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1000, 440);
            this.gridControl1.TabIndex = 1;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            // gridView1
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            // ExchangeRateListForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 500);
            this.Controls.Add(this.gridControl1);
            this.Name = "ExchangeRateListForm";
            this.Text = "Döviz Kurları";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// One flattened grid row per stored rate, holding resolved currency codes next to their IDs.
    /// The property names double as the grid field names in ConfigureGridColumns, so renaming a
    /// property changes which column that setup finds.
    /// </summary>
    internal class ExchangeRateDisplayItem
    {
        public int ID { get; set; }
        public int SourceCurrencyId { get; set; }
        public string SourceCurrencyName { get; set; }
        public int TargetCurrencyId { get; set; }
        public string TargetCurrencyName { get; set; }
        public decimal Rate { get; set; }
        public DateTime RateDate { get; set; }
        /// <summary>
        /// Set to CentralBank for downloaded rates. Dialog-created rates may carry other types.
        /// </summary>
        public ExchangeRateType RateType { get; set; }
        public ExchangeRateCategory RateCategory { get; set; }
    }
}
