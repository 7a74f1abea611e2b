/*
 * Builds a reusable DevExpress report screen: a title bar, a left filter panel, a right content
 * area that can show a grid, a chart or both, and a bottom action bar for export, report design,
 * print and close. Subclasses add filters through the Add*Filter helpers, which stack controls
 * down the panel using one shared vertical cursor and record each one for favorites. They also
 * register their grid with SetReportGrid so the export, print and designer actions have something
 * to act on. On Load, the virtual Show* properties decide which panels and buttons appear, the
 * chart is configured, and favorite save/load buttons are placed under the filters. Favorites
 * store filter values as JSON rows keyed by user, company, form type and name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraCharts;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms.Base
{
    /// <summary>
    /// Rapor ekranları için ortak temel form.
    /// Sol panel: Filtreler + Çalıştır butonu
    /// Sağ panel: Grid içeriği
    /// Alt panel: Dışa Aktar + Rapor Tasarla + Yazdır + Kapat
    /// </summary>
    public class BaseReportForm : BaseForm
    {
        #region UI Elements

        private readonly PanelControl topPanel;
        private readonly PanelControl bottomPanel;
        private readonly LabelControl lblTitle;
        private readonly SimpleButton btnExportExcel;
        private readonly SimpleButton btnDesignReport;
        private readonly SimpleButton btnPrint;
        private readonly SimpleButton btnClose;
        /// <summary>
        /// Outer horizontal splitter. Panel1 holds FilterPanel at a fixed 260 px width and Panel2
        /// holds the grid/chart splitter; only Panel2 stays visible when ShowFilterPanel is false.
        /// </summary>
        private readonly SplitContainerControl _splitContainer;
        /// <summary>
        /// Subclasses place filters here through the Add*Filter helpers, which position each
        /// control absolutely from _filterY. AutoScroll lets a long filter list scroll instead of
        /// being clipped.
        /// </summary>
        protected readonly PanelControl FilterPanel;
        /// <summary>
        /// Subclasses put their grid (or other content) into this panel. It sits in Panel1 of
        /// _contentSplitter, so the Grid and Both view modes show it and the Chart mode hides it.
        /// </summary>
        protected readonly PanelControl ReportContentPanel;

        /// <summary>
        /// Dışa aktarma ve yazdırma işlemleri bu grid üzerinden yapılır.
        /// SetReportGrid() ile atanmalıdır.
        /// </summary>
        protected GridControl ReportGridControl;
        /// <summary>
        /// Paired with ReportGridControl. The export, print and design actions read RowCount and
        /// VisibleColumns from it and refuse to run while either reference is null.
        /// </summary>
        protected GridView ReportGridView;

        // --- Chart Panel ---
        private ChartControl _chartControl;
        /// <summary>
        /// Vertical splitter (Horizontal = false): Panel1 holds ReportContentPanel above, Panel2
        /// holds the chart below. It starts with only Panel1 visible, which matches the initial
        /// Grid mode.
        /// </summary>
        private SplitContainerControl _contentSplitter;
        private SimpleButton _btnViewGrid;
        private SimpleButton _btnViewChart;
        private SimpleButton _btnViewBoth;
        /// <summary>
        /// Current view mode. UpdateViewModeButtons reads it to colour the three toggle buttons, so
        /// SetViewMode assigns it before the buttons are recoloured.
        /// </summary>
        private ReportViewMode _viewMode = ReportViewMode.Grid;

        /// <summary>
        /// Chart paneli gösterilsin mi? Alt sınıflar override eder.
        /// </summary>
        protected virtual bool ShowChartPanel => false;

        #endregion

        #region Configuration

        /// <summary>
        /// Filtre paneli gösterilsin mi? Alt sınıflar override eder.
        /// </summary>
        protected virtual bool ShowFilterPanel => true;

        /// <summary>
        /// Yazdır butonu gösterilsin mi? Alt sınıflar override eder.
        /// </summary>
        protected virtual bool ShowPrintButton => true;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the whole layout at once. Visibility that depends on the virtual Show* properties
        /// is left to the Load handler, because subclass overrides are only consulted there.
        /// </summary>
        public BaseReportForm()
        {
            // Default size for a report window. CenterParent places it over the owning form when
            // it is shown as a dialog.
            Width = 1100;
            Height = 700;
            StartPosition = FormStartPosition.CenterParent;
            Icon = Properties.Resources.AppIcon;

            // ---- Top Panel (Title) ----
            topPanel = new PanelControl
            {
                Dock = DockStyle.Top,
                Height = 56
            };

            // Left-docked title label. SetReportTitle fills in its text; the top padding of 18
            // pushes the text down toward the middle of the 56 px top panel.
            lblTitle = new LabelControl
            {
                Dock = DockStyle.Left,
                Appearance = { Font = new Font("Tahoma", 11F, FontStyle.Bold) },
                Padding = new Padding(12, 18, 0, 0)
            };
            // The view-mode panel is added to topPanel later and docks on the right, so the title
            // and the mode buttons share this strip.
            topPanel.Controls.Add(lblTitle);

            // ---- Bottom Panel (Actions) ----
            bottomPanel = new PanelControl
            {
                Dock = DockStyle.Bottom,
                Height = 56
            };

            // Each action button gets a localized caption and a fixed colour. Its position is not
            // set here, because BottomPanel_Resize lays the buttons out from the right edge.
            btnExportExcel = CreateBottomButton(LanguageManager.T("Common.Export"), System.Drawing.Color.SeaGreen);
            btnExportExcel.Click += BtnExportExcel_Click;

            btnDesignReport = CreateBottomButton(LanguageManager.T("Common.DesignReport"), System.Drawing.Color.FromArgb(106, 90, 205));
            btnDesignReport.Click += BtnDesignReport_Click;

            btnPrint = CreateBottomButton(LanguageManager.T("Common.Print"), System.Drawing.Color.SteelBlue);
            btnPrint.Click += BtnPrint_Click;

            btnClose = CreateBottomButton(LanguageManager.T("Common.Close"), System.Drawing.Color.Firebrick);
            // Close needs no handler method of its own; it simply closes this form.
            btnClose.Click += (s, e) => Close();

            bottomPanel.Controls.Add(btnExportExcel);
            bottomPanel.Controls.Add(btnDesignReport);
            bottomPanel.Controls.Add(btnPrint);
            bottomPanel.Controls.Add(btnClose);

            // The buttons are positioned by code rather than by docking, so the layout is
            // recomputed on every resize. The Load handler calls the same method once after button
            // visibility is known.
            bottomPanel.Resize += BottomPanel_Resize;

            // ---- Filter Panel (Left) ----
            FilterPanel = new PanelControl
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                Padding = new Padding(8)
            };

            // ---- Report Content Panel ----
            ReportContentPanel = new PanelControl
            {
                Dock = DockStyle.Fill,
                BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder
            };

            // ---- Chart Control ----
            _chartControl = new ChartControl { Dock = DockStyle.Fill };
            // BeginInit/EndInit batch the legend and diagram setup so the chart applies them
            // together. The Y-axis pattern {V:N0} shows values with group separators and no
            // decimals.
            _chartControl.BeginInit();
            _chartControl.Legend.Visibility = DevExpress.Utils.DefaultBoolean.True;
            var xyDiagram = new XYDiagram();
            xyDiagram.AxisY.Label.TextPattern = "{V:N0}";
            _chartControl.Diagram = xyDiagram;
            _chartControl.EndInit();

            // ---- Vertical Splitter (Grid + Chart) ----
            _contentSplitter = new SplitContainerControl
            {
                Dock = DockStyle.Fill,
                Horizontal = false,
                SplitterPosition = 350,
                PanelVisibility = SplitPanelVisibility.Panel1,
                BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder
            };
            // Grid content goes on top (Panel1) and the chart below (Panel2). SetViewMode only
            // switches PanelVisibility, so both controls stay in place for every mode.
            _contentSplitter.Panel1.Controls.Add(ReportContentPanel);
            _contentSplitter.Panel2.Controls.Add(_chartControl);

            // ---- View Mode Buttons (top-right) ----
            _btnViewGrid = CreateViewModeButton("Grid", isActive: true);
            // Only the Grid button starts highlighted, matching the default _viewMode of Grid.
            _btnViewChart = CreateViewModeButton("Chart", isActive: false);
            _btnViewBoth = CreateViewModeButton("Both", isActive: false);

            // Each toggle button routes to SetViewMode, which updates the mode, the button colours
            // and the splitter panels together.
            _btnViewGrid.Click += (s, e) => SetViewMode(ReportViewMode.Grid);
            _btnViewChart.Click += (s, e) => SetViewMode(ReportViewMode.Chart);
            _btnViewBoth.Click += (s, e) => SetViewMode(ReportViewMode.Both);

            var viewModePanel = new PanelControl
            {
                Dock = DockStyle.Right,
                Width = 210,
                BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder
            };
            // Buttons are 64 px wide and placed 68 px apart (6, 74, 142), leaving 4 px gaps. The
            // last one ends at 206, inside the 210 px panel.
            _btnViewBoth.Location = new Point(142, 12);
            _btnViewChart.Location = new Point(74, 12);
            _btnViewGrid.Location = new Point(6, 12);
            viewModePanel.Controls.Add(_btnViewBoth);
            viewModePanel.Controls.Add(_btnViewChart);
            viewModePanel.Controls.Add(_btnViewGrid);
            // The panel's Dock = Right and Width = 210 are also what the Load handler uses to find
            // it again. Changing either value here means changing that lookup too.
            viewModePanel.Visible = false; // Varsayılan gizli, ShowChartPanel true ise gösterilir
            topPanel.Controls.Add(viewModePanel);

            // ---- Splitter (Left: Filter, Right: Report) ----
            _splitContainer = new SplitContainerControl
            {
                Dock = DockStyle.Fill,
                Horizontal = true,
                SplitterPosition = 260,
                FixedPanel = SplitFixedPanel.Panel1
            };

            // Filters go on the left and the grid/chart splitter on the right, so the whole right
            // side swaps between grid, chart and both.
            _splitContainer.Panel1.Controls.Add(FilterPanel);
            _splitContainer.Panel2.Controls.Add(_contentSplitter);

            // ---- Add to Form ----
            Controls.Add(_splitContainer);
            // In WinForms docking, controls added later are laid out first. Adding the Fill
            // splitter before the bottom and top panels lets those panels claim their edges and
            // leaves the remaining area to the splitter.
            Controls.Add(bottomPanel);
            Controls.Add(topPanel);

            // Settings that depend on overridable properties are applied in Load rather than in
            // the constructor. By then the subclass has finished constructing and may have added
            // its filters.
            Load += BaseReportForm_Load;
        }

        /// <summary>
        /// Applies the subclass configuration once, when the form loads. It hides the filter side,
        /// hides the print and design buttons, shows the chart controls, appends favorite buttons
        /// and re-lays out the bottom bar.
        /// </summary>
        private void BaseReportForm_Load(object sender, EventArgs e)
        {
            if (!ShowFilterPanel)
            {

                // Showing only Panel2 collapses the filter side, so the report content takes the
                // full width.
                _splitContainer.PanelVisibility = SplitPanelVisibility.Panel2;

            }

            // Print and Design are tied to the same flag. BottomPanel_Resize skips both slots
            // under that same flag, so Export moves right next to Close.
            btnPrint.Visible = ShowPrintButton;
            btnDesignReport.Visible = ShowPrintButton;

            // Chart panel ve view mode butonlarını yapılandır
            if (ShowChartPanel)
            {
                // Finds the view-mode panel by the Dock and Width given in the constructor,
                // because no field keeps a reference to it.
                var vmPanel = topPanel.Controls.OfType<PanelControl>().FirstOrDefault(p => p.Dock == DockStyle.Right && p.Width == 210);
                if (vmPanel != null) vmPanel.Visible = true;
                // ConfigureChart is a virtual hook that is called once here. Per-run data updates
                // go through RefreshChart and UpdateChart instead.
                ConfigureChart(_chartControl);
            }

            // Favori butonlarını filtre paneline ekle
            if (ShowFilterPanel)
            {
                // Favorite buttons are placed at the current _filterY. They therefore appear below
                // every filter added before Load, and are added only when the filter panel is
                // shown.
                AddFavoriteButtons();
            }

            // Forces a layout pass now that btnPrint and btnDesignReport visibility is final, so
            // the remaining buttons are packed against the right edge from the first paint.
            BottomPanel_Resize(this, EventArgs.Empty);
        }

        #endregion

        #region Filter Helper Methods

        /// <summary>
        /// Vertical cursor for the filter panel. Each helper places its control at this Y and then
        /// advances it. For example, a labelled filter adds 18 for the label plus 30 for the
        /// editor, so 48 px in total.
        /// </summary>
        private int _filterY = 10;

        /// <summary>
        /// Filtre paneline bir başlık (label) ekler.
        /// </summary>
        protected LabelControl AddFilterHeader(string text)
        {
            // Section header that is not tracked for favorites. It is drawn bold at 10 pt and
            // moves the cursor down 28 px.
            var lbl = new LabelControl
            {
                Text = text,
                Location = new Point(10, _filterY),
                AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical,
                Width = 230
            };
            lbl.Appearance.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            FilterPanel.Controls.Add(lbl);
            _filterY += 28;
            return lbl;
        }

        /// <summary>
        /// Filtre paneline DateEdit ekler.
        /// </summary>
        protected DateEdit AddDateFilter(string labelText, DateTime defaultValue)
        {
            // The caption is a separate label placed above the editor, which is why the editor's Y
            // is read after this call moves the cursor.
            AddFilterLabel(labelText);

            var dateEdit = new DateEdit
            {
                Location = new Point(10, _filterY),
                Width = 230,
                EditValue = defaultValue
            };
            // Display, edit text and mask all use day.month.year, so typing and showing a date
            // follow the same pattern.
            dateEdit.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateEdit.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            dateEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.DateTime;
            dateEdit.Properties.Mask.EditMask = "dd.MM.yyyy";

            FilterPanel.Controls.Add(dateEdit);
            // Tracked under its label text. GetFilterValues stores it as a yyyy-MM-dd string and
            // SetFilterValues parses it back.
            _trackedFilters.Add((labelText, dateEdit));
            _filterY += 30;

            return dateEdit;
        }

        /// <summary>
        /// Filtre paneline SearchLookUpEdit ekler.
        /// </summary>
        protected SearchLookUpEdit AddSearchLookupFilter(string labelText, object dataSource,
            string displayMember, string valueMember)
        {
            AddFilterLabel(labelText);

            var lookup = new SearchLookUpEdit
            {
                Location = new Point(10, _filterY),
                Width = 230
            };
            // The caller supplies the data source and member names. An empty selection shows the
            // localized "All" text as its null text.
            lookup.Properties.DataSource = dataSource;
            lookup.Properties.DisplayMember = displayMember;
            lookup.Properties.ValueMember = valueMember;
            lookup.Properties.NullText = WelroRex.Localization.LanguageManager.T("Common.All");
            lookup.Properties.NullValuePromptShowForEmptyValue = true;
            // The auto-filter row and the hidden group panel apply to the popup grid, which lets
            // users type to narrow long lists.
            lookup.Properties.View.OptionsView.ShowAutoFilterRow = true;
            lookup.Properties.View.OptionsView.ShowGroupPanel = false;

            FilterPanel.Controls.Add(lookup);
            _trackedFilters.Add((labelText, lookup));
            _filterY += 30;

            return lookup;
        }

        /// <summary>
        /// Filtre paneline CheckedComboBoxEdit (çoklu seçim) ekler.
        /// displayMember: Liste üzerinde gösterilen alan (ör. "DisplayText")
        /// valueMember: Seçilen değer alanı (ör. "Id")
        /// </summary>
        protected CheckedComboBoxEdit AddCheckedComboFilter(string labelText, string displayMember, string valueMember)
        {
            AddFilterLabel(labelText);

            var combo = new CheckedComboBoxEdit
            {
                Location = new Point(10, _filterY),
                Width = 230
            };
            // No data source is assigned here, so the caller must fill the returned editor's
            // items. The select-all entry uses the localized "All" caption.
            combo.Properties.DisplayMember = displayMember;
            combo.Properties.ValueMember = valueMember;
            combo.Properties.SelectAllItemVisible = true;
            combo.Properties.SelectAllItemCaption = WelroRex.Localization.LanguageManager.T("Common.All");
            combo.Properties.DropDownRows = 12;

            FilterPanel.Controls.Add(combo);
            _trackedFilters.Add((labelText, combo));
            _filterY += 30;

            return combo;
        }

        /// <summary>
        /// Filtre paneline TextEdit ekler.
        /// </summary>
        protected TextEdit AddTextFilter(string labelText, string placeholder = null)
        {
            AddFilterLabel(labelText);

            var textEdit = new TextEdit
            {
                Location = new Point(10, _filterY),
                Width = 230
            };
            // The placeholder is set only when it is non-empty. Otherwise the editor shows no
            // prompt when blank.
            if (!string.IsNullOrEmpty(placeholder))
            {
                textEdit.Properties.NullValuePrompt = placeholder;
                textEdit.Properties.NullValuePromptShowForEmptyValue = true;
            }

            FilterPanel.Controls.Add(textEdit);
            _trackedFilters.Add((labelText, textEdit));
            _filterY += 30;

            return textEdit;
        }

        /// <summary>
        /// Filtre paneline ComboBox ekler.
        /// </summary>
        protected ComboBoxEdit AddComboFilter(string labelText, string[] items, int selectedIndex = 0)
        {
            AddFilterLabel(labelText);

            var combo = new ComboBoxEdit
            {
                Location = new Point(10, _filterY),
                Width = 230
            };
            combo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // The item list must not be null. The selection is applied only when selectedIndex is
            // below the item count; for example, with 2 items and index 2 nothing is preselected.
            combo.Properties.Items.AddRange(items);
            if (items.Length > selectedIndex)
                combo.SelectedIndex = selectedIndex;

            FilterPanel.Controls.Add(combo);
            _trackedFilters.Add((labelText, combo));
            _filterY += 30;

            return combo;
        }

        /// <summary>
        /// Filtre paneline CheckEdit ekler.
        /// </summary>
        protected CheckEdit AddCheckFilter(string labelText, bool defaultValue = false)
        {
            // A check box carries its caption itself, so no separate label is added and the cursor
            // moves 28 px instead of 48.
            var check = new CheckEdit
            {
                Location = new Point(10, _filterY),
                Width = 230,
                Text = labelText,
                Checked = defaultValue
            };

            FilterPanel.Controls.Add(check);
            _trackedFilters.Add((labelText, check));
            _filterY += 28;

            return check;
        }

        /// <summary>
        /// Filtre paneline Para Birimi seçim lookup ekler.
        /// FixedDefinition (Type=3) tablosundan para birimlerini yükler.
        /// </summary>
        protected SearchLookUpEdit AddCurrencyFilter(string labelText = null)
        {
            // A null labelText falls back to the localized currency caption. That resolved text is
            // also the favorite key used when the filter is tracked below.
            var label = labelText ?? WelroRex.Localization.LanguageManager.T("Common.Currency");
            AddFilterLabel(label);

            var lookup = new SearchLookUpEdit
            {
                Location = new Point(10, _filterY),
                Width = 230
            };
            lookup.Properties.DisplayMember = "DisplayText";
            lookup.Properties.ValueMember = "Id";
            lookup.Properties.NullText = WelroRex.Localization.LanguageManager.T("Common.All");
            lookup.Properties.NullValuePromptShowForEmptyValue = true;
            lookup.Properties.View.OptionsView.ShowAutoFilterRow = true;
            lookup.Properties.View.OptionsView.ShowGroupPanel = false;

            try
            {
                using (var context = new WelroRex.Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    // Loads active, non-deleted fixed definitions whose Type is 3, ordered by
                    // code. DisplayText is built after the first ToList, so the string formatting
                    // runs in memory rather than in the query.
                    var currencies = context.fixedDefinitions
                        .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                        .OrderBy(fd => fd.Code)
                        .Select(fd => new { fd.Id, fd.Code, fd.Name })
                        .ToList()
                        .Select(fd => new
                        {
                            fd.Id,
                            fd.Code,
                            fd.Name,
                            DisplayText = $"{fd.Code} - {fd.Name}"
                        })
                        .ToList();

                    // The anonymous rows become the data source. GetSelectedCurrencyCode depends
                    // on them exposing a Code property, which it reads by reflection.
                    lookup.Properties.DataSource = currencies;

                    var view = lookup.Properties.View;
                    // Only Code and Name columns appear in the popup. DisplayText remains the
                    // DisplayMember shown in the edit box.
                    view.Columns.Clear();
                    view.Columns.AddVisible("Code", WelroRex.Localization.LanguageManager.T("Common.Code")).Width = 60;
                    view.Columns.AddVisible("Name", WelroRex.Localization.LanguageManager.T("Common.Name")).Width = 150;
                }
            }
            catch
            {
                // DB bağlantısı yoksa sessizce atla
            }

            // If loading failed, the lookup is still added and tracked, but without a data source.
            FilterPanel.Controls.Add(lookup);
            _trackedFilters.Add((labelText: label, lookup));
            _filterY += 30;

            return lookup;
        }

        /// <summary>
        /// AddCurrencyFilter ile eklenen filtreden seçili para biriminin Id'sini alır.
        /// </summary>
        protected int? GetSelectedCurrencyId(SearchLookUpEdit currencyFilter)
        {
            // Returns null for a missing control or an empty selection (null or DBNull). Otherwise
            // it converts the stored Id, which is the lookup's ValueMember.
            if (currencyFilter == null || currencyFilter.EditValue == null || currencyFilter.EditValue == DBNull.Value)
                return null;
            return Convert.ToInt32(currencyFilter.EditValue);
        }

        /// <summary>
        /// AddCurrencyFilter seçiminden para birimi kodunu döndürür.
        /// </summary>
        protected string GetSelectedCurrencyCode(SearchLookUpEdit currencyFilter)
        {
            if (currencyFilter == null || currencyFilter.EditValue == null || currencyFilter.EditValue == DBNull.Value)
                return null;

            // The selected row is an anonymous object from AddCurrencyFilter's data source, so
            // Code is read via reflection. The result is null if there is no row or no Code
            // property.
            var row = currencyFilter.GetSelectedDataRow();
            if (row != null)
            {
                var code = row.GetType().GetProperty("Code")?.GetValue(row);
                return code?.ToString();
            }
            return null;
        }

        /// <summary>
        /// Tutarı şirket para birimine çevirir. Döviz kurunu cache'den veya DB'den alır.
        /// </summary>
        protected decimal ConvertToBase(decimal amount, string currencyCode, string baseCurrencyCode,
            decimal? exchangeRate, DateTime date, Dictionary<string, decimal> rateCache, WelroRex.Data.SuiteDbContext context)
        {
            // Resolves a conversion rate in this order: same currency (amount returned unchanged),
            // a non-zero rate passed in, the per-call cache, then the database. Every result that
            // uses a rate is rounded to 2 decimals, and Math.Round on decimal rounds half to even.
            if (string.Equals(currencyCode, baseCurrencyCode, StringComparison.OrdinalIgnoreCase))
                return amount;

            // A supplied non-zero rate always wins and is not written to the cache. For example,
            // amount 100 with rate 1.25 gives 125.00.
            if (exchangeRate.HasValue && exchangeRate.Value != 0)
                return Math.Round(amount * exchangeRate.Value, 2);

            // The cache key combines currency code and calendar day (code_yyyyMMdd), so every
            // amount in the same currency on the same day reuses one lookup. The caller owns the
            // dictionary and its lifetime.
            var cacheKey = $"{currencyCode}_{date:yyyyMMdd}";
            if (rateCache.TryGetValue(cacheKey, out decimal cached))
                return Math.Round(amount * cached, 2);

            int currencyId = context.fixedDefinitions
                .Where(fd => fd.Type == 3 && fd.Code == currencyCode && fd.IsActive && !fd.IsDeleted)
                .Select(fd => fd.Id).FirstOrDefault();
            int baseCurrencyId = context.fixedDefinitions
                .Where(fd => fd.Type == 3 && fd.Code == baseCurrencyCode && fd.IsActive && !fd.IsDeleted)
                .Select(fd => fd.Id).FirstOrDefault();

            // If either code has no active definition, the amount is returned unchanged and
            // nothing is cached, so later calls query again.
            if (currencyId == 0 || baseCurrencyId == 0)
                return amount;

            var rateDate = date.Date;
            // Takes the most recent direct rate dated on or before the amount's day, so a missing
            // day falls back to the last earlier rate.
            var rate = context.currencyExchangeRates
                .Where(r => r.SourceCurrencyId == currencyId && r.TargetCurrencyId == baseCurrencyId
                    && r.RateDate <= rateDate)
                .OrderByDescending(r => r.RateDate)
                .Select(r => (decimal?)r.Rate)
                .FirstOrDefault();

            if (rate == null)
            {
                // With no direct rate, the latest reverse-direction rate is inverted. For example,
                // a stored base→currency rate of 0.5 becomes 2, so amount 250 converts to 500.00.
                var inverseRate = context.currencyExchangeRates
                    .Where(r => r.SourceCurrencyId == baseCurrencyId && r.TargetCurrencyId == currencyId
                        && r.RateDate <= rateDate)
                    .OrderByDescending(r => r.RateDate)
                    .Select(r => (decimal?)r.Rate)
                    .FirstOrDefault();
                if (inverseRate != null && inverseRate.Value != 0)
                    rate = 1m / inverseRate.Value;
            }

            // When no rate exists in either direction, 1 is cached. Later amounts for the same
            // currency and day then pass through unchanged without querying again.
            var effectiveRate = rate ?? 1m;
            rateCache[cacheKey] = effectiveRate;

            return Math.Round(amount * effectiveRate, 2);
        }

        /// <summary>
        /// Numeric filter limited to [minValue, maxValue] and shown with two decimals. It is
        /// tracked by label, and its decimal Value is saved in favorites.
        /// </summary>
        protected SpinEdit AddSpinFilter(string labelText, decimal defaultValue = 0,
            decimal minValue = 0, decimal maxValue = decimal.MaxValue)
        {
            AddFilterLabel(labelText);

            var spin = new SpinEdit
            {
                Location = new Point(10, _filterY),
                Width = 230,
                EditValue = defaultValue
            };
            spin.Properties.MinValue = minValue;
            spin.Properties.MaxValue = maxValue;
            spin.Properties.DisplayFormat.FormatString = "N2";
            spin.Properties.EditFormat.FormatString = "N2";

            FilterPanel.Controls.Add(spin);
            _trackedFilters.Add((labelText, spin));
            _filterY += 30;

            return spin;
        }

        /// <summary>
        /// Filtre paneline Çalıştır butonu ekler.
        /// </summary>
        protected SimpleButton AddExecuteButton(string text, EventHandler onClick)
        {
            // The execute button gets 8 px of extra space above it, and 48 px are reserved below
            // for its 38 px height plus spacing. It is not tracked as a filter.
            _filterY += 8;
            var btn = new SimpleButton
            {
                Text = text,
                Location = new Point(10, _filterY),
                Width = 230,
                Height = 38
            };
            btn.Appearance.BackColor = Color.FromArgb(0, 122, 204);
            btn.Appearance.ForeColor = Color.White;
            btn.Appearance.Font = new Font("Tahoma", 9.5F, FontStyle.Bold);
            btn.Appearance.Options.UseBackColor = true;
            btn.Appearance.Options.UseForeColor = true;
            btn.Appearance.Options.UseFont = true;
            // The caller's handler is attached directly. Running the query and then calling
            // RefreshChart are left to that handler.
            btn.Click += onClick;

            FilterPanel.Controls.Add(btn);
            _filterY += 48;

            return btn;
        }

        /// <summary>
        /// Filtre paneline dikey boşluk ekler.
        /// </summary>
        protected void AddFilterSeparator()
        {
            _filterY += 10;
        }

        /// <summary>
        /// Shared caption for labelled filters. It takes 18 px, after which the editor is placed at
        /// the new cursor position.
        /// </summary>
        private void AddFilterLabel(string text)
        {
            var lbl = new LabelControl
            {
                Text = text,
                Location = new Point(10, _filterY),
                AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical,
                Width = 230
            };
            FilterPanel.Controls.Add(lbl);
            _filterY += 18;
        }

        #endregion

        #region Report Helper Methods

        /// <summary>
        /// Form başlığını ayarlar (Text ve üst paneldeki başlık).
        /// </summary>
        protected void SetReportTitle(string title)
        {
            // Sets both the window caption and the top-panel label. The window Text is also used
            // for export file names and the generated report title.
            Text = title;
            lblTitle.Text = title;
        }

        /// <summary>
        /// Rapor grid ve view referanslarını atar.
        /// Alt sınıflar grid ve view oluşturduktan sonra BU METOT ile kaydetmelidir.
        /// Böylece Excel, PDF ve Yazdır işlemleri base class'tan çalışır.
        /// </summary>
        protected void SetReportGrid(GridControl gridControl, GridView gridView)
        {
            // Export, print, Design-from-grid and Save-copy all check these two references. Until
            // they are set, those actions only show the no-record warning.
            ReportGridControl = gridControl;
            ReportGridView = gridView;
        }

        /// <summary>
        /// Grid footer'ı (toplam satırı) gösterir.
        /// </summary>
        protected void EnableGridSummaryFooter()
        {
            // Has no effect if no grid is registered yet, so call it after SetReportGrid.
            if (ReportGridView != null)
                ReportGridView.OptionsView.ShowFooter = true;
        }

        #endregion

        #region Bottom Panel

        /// <summary>
        /// Builds a white bold button anchored top-right. The anchoring keeps buttons near the
        /// right edge between explicit layout passes.
        /// </summary>
        private SimpleButton CreateBottomButton(string text, Color backColor)
        {
            var btn = new SimpleButton
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Width = 130,
                Height = 36,
                Text = text
            };

            btn.Appearance.BackColor = backColor;
            btn.Appearance.ForeColor = Color.White;
            btn.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            btn.Appearance.Options.UseBackColor = true;
            btn.Appearance.Options.UseForeColor = true;
            btn.Appearance.Options.UseFont = true;

            return btn;
        }

        /// <summary>
        /// Places buttons right to left, 12 px from the edge with 8 px gaps. For example, at width
        /// 1100: Close at x=958, Print at 820, Design at 682, Export at 544. Without the print
        /// buttons, Export lands at 820.
        /// </summary>
        private void BottomPanel_Resize(object sender, EventArgs e)
        {
            const int marginRight = 12;
            const int spacing = 8;
            int x = bottomPanel.Width - marginRight;

            btnClose.Location = new Point(x - btnClose.Width, 10);
            x = btnClose.Left - spacing;

            if (ShowPrintButton)
            {
                btnPrint.Location = new Point(x - btnPrint.Width, 10);
                x = btnPrint.Left - spacing;
            }

            if (ShowPrintButton)
            {
                btnDesignReport.Location = new Point(x - btnDesignReport.Width, 10);
                x = btnDesignReport.Left - spacing;
            }

            btnExportExcel.Location = new Point(x - btnExportExcel.Width, 10);
        }

        /// <summary>
        /// Both export entries require a registered grid with at least one row. Each entry builds a
        /// file-name suggestion from the sanitized title plus a yyyyMMdd_HHmm timestamp.
        /// </summary>
        private void BtnExportExcel_Click(object sender, EventArgs e)
        {
            if (ReportGridView == null || ReportGridControl == null || ReportGridView.RowCount <= 0)
            {
                ShowWarning(LanguageManager.T("BaseList.NoRecordToExport"));
                return;
            }

            var menu = new ContextMenuStrip();
            menu.Items.Add(LanguageManager.T("Common.ExportExcel"), null, (s2, e2) =>
            {
                var suggested = $"{SanitizeFileName(Text)}_{DateTime.Now:yyyyMMdd_HHmm}";
                TryExecute(() =>
                {
                    // Excel export receives the grid control itself, so the grid's current
                    // filtering, sorting and visible columns are what the export manager works
                    // from.
                    ExportManager.ExportGridToXlsx(ReportGridControl, suggested, this);
                },
                LanguageManager.T("BaseList.ExcelExportError"));
            });
            menu.Items.Add(LanguageManager.T("Common.ExportPdf"), null, (s2, e2) =>
            {
                var suggested = $"{SanitizeFileName(Text)}_{DateTime.Now:yyyyMMdd_HHmm}";
                TryExecute(() =>
                {
                    ExportManager.ExportGridToPdf(ReportGridControl, suggested, this);
                },
                LanguageManager.T("Common.PdfExportError"));
            });

            // The sender is always the export button. A negative Y equal to the menu's preferred
            // height opens the menu just above the button.
            var anchor = (SimpleButton)sender;
            menu.Show(anchor, new Point(0, -menu.PreferredSize.Height));
        }

        private void BtnPrint_Click(object sender, EventArgs e)
        {
            if (ReportGridView == null || ReportGridControl == null || ReportGridView.RowCount <= 0)
            {
                ShowWarning(LanguageManager.T("BaseList.NoRecordToExport"));
                return;
            }

            TryExecute(() =>
            {
                // The preview is produced from the registered grid through DevExpress's print
                // support. Errors are routed through TryExecute with the print error text.
                ReportGridControl.ShowPrintPreview();
            },
            LanguageManager.T("BaseList.PrintError"));
        }

        #endregion

        #region Designer Integration

        /// <summary>
        /// Offers four designer actions. The menu opens above the Design button, as the export menu
        /// does.
        /// </summary>
        private void BtnDesignReport_Click(object sender, EventArgs e)
        {
            var menu = new ContextMenuStrip();

            menu.Items.Add(LanguageManager.T("Report.Design.FromGrid"), null, (s2, e2) => DesignFromGrid());
            menu.Items.Add(LanguageManager.T("Report.Design.NewReport"), null, (s2, e2) => DesignNewReport());
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(LanguageManager.T("Report.Design.OpenSaved"), null, (s2, e2) => OpenSavedReport());
            menu.Items.Add(LanguageManager.T("Report.Design.SaveCopy"), null, (s2, e2) => SaveReportCopy());

            var anchor = (SimpleButton)sender;
            menu.Show(anchor, new Point(0, -menu.PreferredSize.Height));
        }

        /// <summary>
        /// Needs at least one grid row. It opens the ribbon designer on a report generated from the
        /// grid's visible columns.
        /// </summary>
        private void DesignFromGrid()
        {
            if (ReportGridView == null || ReportGridControl == null || ReportGridView.RowCount <= 0)
            {
                ShowWarning(LanguageManager.T("BaseList.NoRecordToExport"));
                return;
            }

            TryExecute(() =>
            {
                var report = BuildXtraReportFromGrid();
                var designTool = new DevExpress.XtraReports.UI.ReportDesignTool(report);
                designTool.ShowRibbonDesignerDialog();
            },
            LanguageManager.T("BaseList.PrintError"));
        }

        private void DesignNewReport()
        {
            // Unlike the other design actions, an empty grid is allowed here. Only the grid
            // registration is required, because the new report only binds to the data source.
            if (ReportGridView == null || ReportGridControl == null)
            {
                ShowWarning(LanguageManager.T("BaseList.NoRecordToExport"));
                return;
            }

            TryExecute(() =>
            {
                // Starts a blank A4 landscape report bound to the grid's data source, with empty
                // header, detail and page-footer bands to design into.
                var report = new DevExpress.XtraReports.UI.XtraReport();
                report.DataSource = ReportGridControl.DataSource;
                report.PaperKind = DevExpress.Drawing.Printing.DXPaperKind.A4;
                report.Landscape = true;

                var reportHeader = new DevExpress.XtraReports.UI.ReportHeaderBand();
                reportHeader.HeightF = 40f;
                report.Bands.Add(reportHeader);

                var detail = new DevExpress.XtraReports.UI.DetailBand();
                detail.HeightF = 25f;
                report.Bands.Add(detail);

                var footer = new DevExpress.XtraReports.UI.PageFooterBand();
                footer.HeightF = 25f;
                report.Bands.Add(footer);

                var designTool = new DevExpress.XtraReports.UI.ReportDesignTool(report);
                designTool.ShowRibbonDesignerDialog();
            },
            LanguageManager.T("BaseList.PrintError"));
        }

        private void OpenSavedReport()
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Title = LanguageManager.T("Report.Design.OpenSaved");
                dlg.Filter = LanguageManager.T("Report.Design.FileFilter");
                dlg.DefaultExt = "repx";

                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;

                TryExecute(() =>
                {
                    // Loads a saved .repx layout. If a grid is registered, its current data source
                    // replaces the report's, so the layout shows this form's data.
                    var report = DevExpress.XtraReports.UI.XtraReport.FromFile(dlg.FileName, true);

                    if (ReportGridControl != null)
                        report.DataSource = ReportGridControl.DataSource;

                    var designTool = new DevExpress.XtraReports.UI.ReportDesignTool(report);
                    designTool.ShowRibbonDesignerDialog();
                },
                LanguageManager.T("BaseList.PrintError"));
            }
        }

        private void SaveReportCopy()
        {
            // Saving a copy generates the report from the grid, so at least one row is required,
            // as for export.
            if (ReportGridView == null || ReportGridControl == null || ReportGridView.RowCount <= 0)
            {
                ShowWarning(LanguageManager.T("BaseList.NoRecordToExport"));
                return;
            }

            using (var dlg = new SaveFileDialog())
            {
                dlg.Title = LanguageManager.T("Report.Design.SaveCopy");
                dlg.Filter = LanguageManager.T("Report.Design.FileFilter");
                dlg.DefaultExt = "repx";
                // Suggests a file name made of the sanitized title, a timestamp and the .repx
                // extension.
                dlg.FileName = $"{SanitizeFileName(Text)}_{DateTime.Now:yyyyMMdd_HHmm}.repx";

                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;

                TryExecute(() =>
                {
                    var report = BuildXtraReportFromGrid();
                    // SaveLayoutToXml writes only the layout, not the data. OpenSavedReport later
                    // rebinds it to the current grid data source.
                    report.SaveLayoutToXml(dlg.FileName);
                    ShowInfo(LanguageManager.T("Report.Design.SavedSuccess"));
                },
                LanguageManager.T("BaseList.PrintError"));
            }
        }

        /// <summary>
        /// Grid'deki görünür kolonlardan bir XtraReport oluşturur.
        /// </summary>
        private DevExpress.XtraReports.UI.XtraReport BuildXtraReportFromGrid()
        {
            // Builds an A4 landscape report from the registered grid. The bands are a title page
            // header, a repeated caption row, one bound detail row per record and a page-number
            // footer.
            var report = new DevExpress.XtraReports.UI.XtraReport();
            report.DataSource = ReportGridControl.DataSource;
            report.PaperKind = DevExpress.Drawing.Printing.DXPaperKind.A4;
            report.Landscape = true;

            var columns = new List<DevExpress.XtraGrid.Columns.GridColumn>();
            // Collects the columns in the view's display order, keeping those marked Visible. With
            // none, the report is returned with only its data source and page settings.
            for (int i = 0; i < ReportGridView.VisibleColumns.Count; i++)
            {
                var col = ReportGridView.VisibleColumns[i];
                if (col.Visible)
                    columns.Add(col);
            }

            if (columns.Count == 0)
                return report;

            // The printable width is the page width minus both side margins. Column widths are
            // scaled by their share of the total grid width; for example, 100/200/100 on a 1000
            // wide page become 250/500/250.
            float pageWidth = report.PageWidth - report.Margins.Left - report.Margins.Right;
            float totalGridWidth = columns.Sum(c => (float)c.Width);

            float[] colWidths = columns.Select(c =>
                (float)c.Width / totalGridWidth * pageWidth
            ).ToArray();

            // Page header (title)
            var reportHeader = new DevExpress.XtraReports.UI.PageHeaderBand();
            reportHeader.HeightF = 40f;
            var titleLabel = new DevExpress.XtraReports.UI.XRLabel();
            titleLabel.Text = this.Text;
            titleLabel.Font = new Font("Tahoma", 14, FontStyle.Bold);
            titleLabel.LocationF = new PointF(0, 0);
            titleLabel.SizeF = new SizeF(pageWidth, 36);
            titleLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            reportHeader.Controls.Add(titleLabel);
            report.Bands.Add(reportHeader);

            // Header band (column captions)
            var headerBand = new DevExpress.XtraReports.UI.GroupHeaderBand();
            headerBand.HeightF = 25f;
            // Column captions sit in a group header set to repeat on every page, so each printed
            // page starts with the column names.
            headerBand.RepeatEveryPage = true;

            var captionTable = new DevExpress.XtraReports.UI.XRTable();
            captionTable.LocationF = new PointF(0, 0);
            captionTable.SizeF = new SizeF(pageWidth, 25);
            var captionRow = new DevExpress.XtraReports.UI.XRTableRow();

            for (int i = 0; i < columns.Count; i++)
            {
                var cell = new DevExpress.XtraReports.UI.XRTableCell();
                cell.Text = columns[i].Caption;
                cell.WidthF = colWidths[i];
                cell.Font = new Font("Tahoma", 8, FontStyle.Bold);
                cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
                cell.BackColor = Color.FromArgb(220, 230, 241);
                cell.Borders = DevExpress.XtraPrinting.BorderSide.Bottom;
                cell.BorderColor = Color.Gray;
                captionRow.Cells.Add(cell);
            }
            captionTable.Rows.Add(captionRow);
            headerBand.Controls.Add(captionTable);
            report.Bands.Add(headerBand);

            // Detail band
            var detail = new DevExpress.XtraReports.UI.DetailBand();
            detail.HeightF = 22f;

            var detailTable = new DevExpress.XtraReports.UI.XRTable();
            detailTable.LocationF = new PointF(0, 0);
            detailTable.SizeF = new SizeF(pageWidth, 22);
            var detailRow = new DevExpress.XtraReports.UI.XRTableRow();

            for (int i = 0; i < columns.Count; i++)
            {
                var col = columns[i];
                var cell = new DevExpress.XtraReports.UI.XRTableCell();
                cell.WidthF = colWidths[i];
                cell.Font = new Font("Tahoma", 7.5f);
                cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
                cell.Borders = DevExpress.XtraPrinting.BorderSide.Bottom;
                cell.BorderColor = Color.LightGray;

                // Each detail cell binds its Text to the grid column's field by name before
                // printing. Columns must therefore map to real data-source fields, which unbound
                // grid columns may not do.
                cell.ExpressionBindings.Add(
                    new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", "Text", $"[{col.FieldName}]"));

                // Numeric columns reuse the grid's format string and are right-aligned. Date
                // columns reuse the format and keep left alignment; other types print unformatted.
                if (col.DisplayFormat.FormatType == DevExpress.Utils.FormatType.Numeric)
                {
                    cell.TextFormatString = col.DisplayFormat.FormatString;
                    cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleRight;
                }
                else if (col.DisplayFormat.FormatType == DevExpress.Utils.FormatType.DateTime)
                {
                    cell.TextFormatString = col.DisplayFormat.FormatString;
                }

                detailRow.Cells.Add(cell);
            }

            detailTable.Rows.Add(detailRow);
            detail.Controls.Add(detailTable);
            report.Bands.Add(detail);

            // Page footer
            var footer = new DevExpress.XtraReports.UI.PageFooterBand();
            footer.HeightF = 25f;
            var pageInfo = new DevExpress.XtraReports.UI.XRPageInfo();
            // The page-info control is 150 wide and placed flush with the right edge of the
            // printable width.
            pageInfo.LocationF = new PointF(pageWidth - 150, 2);
            pageInfo.SizeF = new SizeF(150, 20);
            pageInfo.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleRight;
            pageInfo.Font = new Font("Tahoma", 7.5f);
            footer.Controls.Add(pageInfo);
            report.Bands.Add(footer);

            return report;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Empty or whitespace titles become "Rapor". Otherwise every character that is invalid in
        /// a file name is replaced with an underscore; for example, "A/B" becomes "A_B".
        /// </summary>
        private static string SanitizeFileName(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "Rapor";
            var invalid = System.IO.Path.GetInvalidFileNameChars();
            foreach (char c in invalid) value = value.Replace(c, '_');
            return value;
        }

        #endregion

        #region Chart Panel Methods

        /// <summary>
        /// Chart kontrolünü yapılandır: serileri ekle, ölçekle. Alt sınıflar override eder.
        /// Form yüklenirken ShowChartPanel true ise çağrılır.
        /// </summary>
        protected virtual void ConfigureChart(ChartControl chart) { }

        /// <summary>
        /// Chart veri kaynaklarını güncelle. RefreshChart tarafından çağrılır.
        /// Alt sınıflar override eder.
        /// </summary>
        protected virtual void UpdateChart(ChartControl chart) { }

        /// <summary>
        /// Alt sınıfların chart kontrolüne erişimini sağlar.
        /// </summary>
        protected ChartControl ReportChart => _chartControl;

        /// <summary>
        /// Rapor çalıştırıldıktan sonra chart verisini yeniler.
        /// </summary>
        protected void RefreshChart()
        {
            // Does nothing for reports without a chart panel, so subclasses can call it after
            // every run unconditionally.
            if (!ShowChartPanel) return;
            UpdateChart(_chartControl);
        }

        /// <summary>
        /// Switches which halves of the vertical splitter are visible and recolours the toggle
        /// buttons to match the chosen mode.
        /// </summary>
        private void SetViewMode(ReportViewMode mode)
        {
            _viewMode = mode;
            UpdateViewModeButtons();
            switch (mode)
            {
                case ReportViewMode.Grid:
                    _contentSplitter.PanelVisibility = SplitPanelVisibility.Panel1;
                    break;
                case ReportViewMode.Chart:
                    _contentSplitter.PanelVisibility = SplitPanelVisibility.Panel2;
                    break;
                case ReportViewMode.Both:
                    _contentSplitter.PanelVisibility = SplitPanelVisibility.Both;
                    // In Both mode the splitter is placed at half the current height; for example,
                    // 500 px high puts the split at 250. This runs on every switch to Both,
                    // replacing any position the user dragged.
                    _contentSplitter.SplitterPosition = _contentSplitter.Height / 2;
                    break;
            }
        }

        private void UpdateViewModeButtons()
        {
            // These are the same two colours CreateViewModeButton uses, so a button's first look
            // matches its later active or inactive state.
            var activeColor = Color.FromArgb(0, 122, 204);
            var inactiveColor = Color.FromArgb(180, 180, 180);

            _btnViewGrid.Appearance.BackColor = _viewMode == ReportViewMode.Grid ? activeColor : inactiveColor;
            _btnViewChart.Appearance.BackColor = _viewMode == ReportViewMode.Chart ? activeColor : inactiveColor;
            _btnViewBoth.Appearance.BackColor = _viewMode == ReportViewMode.Both ? activeColor : inactiveColor;
        }

        /// <summary>
        /// The caption key is "Report.ViewMode." plus the given key, for example
        /// "Report.ViewMode.Chart". Colours follow isActive.
        /// </summary>
        private SimpleButton CreateViewModeButton(string textKey, bool isActive)
        {
            var btn = new SimpleButton
            {
                Text = WelroRex.Localization.LanguageManager.T("Report.ViewMode." + textKey),
                Width = 64,
                Height = 30
            };
            btn.Appearance.BackColor = isActive ? Color.FromArgb(0, 122, 204) : Color.FromArgb(180, 180, 180);
            btn.Appearance.ForeColor = Color.White;
            btn.Appearance.Font = new Font("Tahoma", 8, FontStyle.Bold);
            btn.Appearance.Options.UseBackColor = true;
            btn.Appearance.Options.UseForeColor = true;
            btn.Appearance.Options.UseFont = true;
            return btn;
        }

        #endregion

        #region Report Favorites

        /// <summary>Takip edilen filtre değerlerini ad→değer olarak döndürür.</summary>
        protected virtual Dictionary<string, object> GetFilterValues()
        {
            // Returns null rather than an empty dictionary when nothing is tracked. Keys are label
            // texts, so two filters with the same label share one entry and the later one wins.
            if (_trackedFilters.Count == 0) return null;

            var dict = new Dictionary<string, object>();
            foreach (var (name, control) in _trackedFilters)
            {
                switch (control)
                {
                    // Each editor is saved in a form that survives JSON: dates as yyyy-MM-dd
                    // strings, combo boxes as selected index, lookups and checked combos as their
                    // EditValue, text boxes as their text. TextEdit comes last so the more
                    // specific editors above it match their own case first.
                    case DateEdit de: dict[name] = de.DateTime.ToString("yyyy-MM-dd"); break;
                    case DevExpress.XtraEditors.CheckEdit ce: dict[name] = ce.Checked; break;
                    case SpinEdit se: dict[name] = se.Value; break;
                    case ComboBoxEdit cob: dict[name] = cob.SelectedIndex; break;
                    case DevExpress.XtraEditors.SearchLookUpEdit sle: dict[name] = sle.EditValue; break;
                    case CheckedComboBoxEdit cce: dict[name] = cce.EditValue; break;
                    case TextEdit te: dict[name] = te.Text; break;
                }
            }
            return dict;
        }

        /// <summary>Takip edilen filtrelerin değerlerini geri yükler.</summary>
        protected virtual void SetFilterValues(Dictionary<string, object> values)
        {
            // Entries that are missing or null are skipped, so those controls keep their current
            // values.
            if (values == null) return;

            foreach (var (name, control) in _trackedFilters)
            {
                if (!values.TryGetValue(name, out var val) || val == null) continue;

                switch (control)
                {
                    // Values come back from JSON as general objects, so each one is converted to
                    // the editor's type. A lookup value given as an empty string clears the
                    // selection.
                    case DateEdit de: de.DateTime = DateTime.Parse(val.ToString()); break;
                    case DevExpress.XtraEditors.CheckEdit ce: ce.Checked = Convert.ToBoolean(val); break;
                    case SpinEdit se: se.Value = Convert.ToDecimal(val); break;
                    case ComboBoxEdit cob: cob.SelectedIndex = Convert.ToInt32(val); break;
                    case DevExpress.XtraEditors.SearchLookUpEdit sle:
                        if (val.ToString() == "") sle.EditValue = null;
                        else sle.EditValue = val;
                        break;
                    case CheckedComboBoxEdit cce: cce.EditValue = val; break;
                    case TextEdit te: te.Text = val.ToString(); break;
                }
            }
        }

        /// <summary>Takip edilen filtre kontrolleri. Add*Filter metodları çağrıldığında eklenir.</summary>
        private readonly List<(string Name, Control Ctrl)> _trackedFilters = new List<(string, Control)>();

        /// <summary>
        /// Places the Save and Load buttons side by side at the current cursor: Save at x=10 with
        /// width 110, Load at x=126 with width 114, both ending at 240 like the filters. The cursor
        /// then moves 44 px.
        /// </summary>
        private void AddFavoriteButtons()
        {
            _filterY += 4;

            // Favori Kaydet
            var btnSaveFav = new SimpleButton
            {
                Text = WelroRex.Localization.LanguageManager.T("Report.Favorite.Save"),
                Location = new Point(10, _filterY),
                Width = 110,
                Height = 30
            };
            btnSaveFav.Appearance.BackColor = Color.FromArgb(255, 167, 38);
            btnSaveFav.Appearance.ForeColor = Color.White;
            btnSaveFav.Appearance.Font = new Font("Tahoma", 8.5F, FontStyle.Bold);
            btnSaveFav.Appearance.Options.UseBackColor = true;
            btnSaveFav.Appearance.Options.UseForeColor = true;
            btnSaveFav.Appearance.Options.UseFont = true;
            // Saving reads the values of every tracked filter at click time, not when the button
            // is created.
            btnSaveFav.Click += (s, e) => SaveFavorite();
            FilterPanel.Controls.Add(btnSaveFav);

            // Favori Yükle
            var btnLoadFav = new SimpleButton
            {
                Text = WelroRex.Localization.LanguageManager.T("Report.Favorite.Load"),
                Location = new Point(126, _filterY),
                Width = 114,
                Height = 30
            };
            btnLoadFav.Appearance.BackColor = Color.FromArgb(120, 120, 120);
            btnLoadFav.Appearance.ForeColor = Color.White;
            btnLoadFav.Appearance.Font = new Font("Tahoma", 8.5F, FontStyle.Bold);
            btnLoadFav.Appearance.Options.UseBackColor = true;
            btnLoadFav.Appearance.Options.UseForeColor = true;
            btnLoadFav.Appearance.Options.UseFont = true;
            // The button itself is passed in as the anchor, so the favorites menu opens directly
            // below it.
            btnLoadFav.Click += (s, e) => ShowFavoritesMenu(btnLoadFav);
            FilterPanel.Controls.Add(btnLoadFav);

            _filterY += 40;
        }

        /// <summary>
        /// Does nothing when there are no tracked filters or the entered name is blank. The name is
        /// trimmed before it is used as a key.
        /// </summary>
        private void SaveFavorite()
        {
            var values = GetFilterValues();
            if (values == null || values.Count == 0) return;

            var (ok, res) = BravatixMessageBox.AskInput(LanguageManager.T("Report.Favorite.EnterName"), LanguageManager.T("Report.Favorite.SaveTitle"), "");
            if (!ok || string.IsNullOrEmpty(res?.Trim())) return;
            var favName = res.Trim();

            TryExecute(() =>
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The runtime type name is used, so each concrete report subclass keeps its
                    // own favorites even though they share this base form.
                    var formName = this.GetType().Name;
                    var userLogin = MainForm.ActiveUserLogin;
                    var companyId = MainForm.ActiveCompanyId;

                    // Upsert on user login, company, form name and favorite name. Saving under an
                    // existing name overwrites its JSON instead of adding a duplicate.
                    var existing = context.reportFavorites.FirstOrDefault(f =>
                        f.UserLogin == userLogin && f.CompanyId == companyId &&
                        f.ReportFormName == formName && f.FavoriteName == favName);

                    if (existing != null)
                    {
                        existing.FiltersJson = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                    }
                    else
                    {
                        context.reportFavorites.Add(new ReportFavorite
                        {
                            UserLogin = userLogin,
                            CompanyId = companyId,
                            ReportFormName = formName,
                            FavoriteName = favName,
                            FiltersJson = Newtonsoft.Json.JsonConvert.SerializeObject(values)
                        });
                    }
                    context.SaveChanges();
                    ShowSuccess(LanguageManager.T("Report.Favorite.SaveSuccess"));
                }
            });
        }

        /// <summary>
        /// Builds the menu from the database each time it opens: one entry per favorite that loads
        /// it, then a Delete submenu with the same favorites.
        /// </summary>
        private void ShowFavoritesMenu(SimpleButton anchor)
        {
            var menu = new ContextMenuStrip();

            TryExecute(() =>
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var formName = this.GetType().Name;
                    var userLogin = MainForm.ActiveUserLogin;
                    var companyId = MainForm.ActiveCompanyId;

                    // Lists the favorites of the current user, company and form, ordered by
                    // SortOrder and then by name.
                    var favorites = context.reportFavorites.Where(f =>
                        f.UserLogin == userLogin && f.CompanyId == companyId &&
                        f.ReportFormName == formName)
                        .OrderBy(f => f.SortOrder)
                        .ThenBy(f => f.FavoriteName)
                        .ToList();

                    if (favorites.Count == 0)
                    {
                        // With no favorites, a single disabled entry is added and the lambda
                        // returns early. The menu is still shown below.
                        menu.Items.Add(LanguageManager.T("Report.Favorite.NoFavorites")).Enabled = false;
                        return;
                    }

                    foreach (var fav in favorites)
                    {
                        menu.Items.Add(fav.FavoriteName, null, (s2, e2) => LoadFavorite(fav.FiltersJson));
                    }

                    menu.Items.Add(new ToolStripSeparator());
                    var deleteMenu = new ToolStripMenuItem(LanguageManager.T("Report.Favorite.Delete"));
                    foreach (var fav in favorites)
                    {
                        // The ID and name are copied into locals so each delete entry's closure
                        // keeps its own favorite's values.
                        var favId = fav.ID;
                        var favName = fav.FavoriteName;
                        deleteMenu.DropDownItems.Add(favName, null, (s2, e2) => DeleteFavorite(favId, favName));
                    }
                    menu.Items.Add(deleteMenu);
                }
            });

            menu.Show(anchor, new Point(0, anchor.Height));
        }

        private void LoadFavorite(string filtersJson)
        {
            TryExecute(() =>
            {
                // Deserializes into a string-to-object dictionary, so numbers arrive as general
                // JSON types. SetFilterValues converts each one back for its control.
                var values = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(filtersJson);
                if (values != null)
                {
                    SetFilterValues(values);
                }
            });
        }

        private void DeleteFavorite(int favoriteId, string favoriteName)
        {
            // The favorite's name is appended after a blank line in the confirmation. Declining
            // returns before the database is opened.
            if (!ShowConfirmation(LanguageManager.T("Report.Favorite.DeleteConfirm") + "\n\n" + favoriteName))
                return;

            TryExecute(() =>
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Looks up the favorite by primary key. If it has already been deleted,
                    // nothing is removed and no success message is shown.
                    var fav = context.reportFavorites.Find(favoriteId);
                    if (fav != null)
                    {
                        context.reportFavorites.Remove(fav);
                        context.SaveChanges();
                        ShowSuccess(LanguageManager.T("Report.Favorite.DeleteSuccess"));
                    }
                }
            });
        }

        #endregion
    }

    /// <summary>
    /// Rapor görünüm modu.
    /// </summary>
    public enum ReportViewMode
    {
        /// <summary>
        /// Grid shows only Panel1 of the content splitter, Chart only Panel2, and Both shows the
        /// two halves split at half the height.
        /// </summary>
        Grid, Chart, Both
    }
}
