/*
 * Supplies the order form's per-cell editor choices, the layouts of the expenses/discounts and
 * totals grids, the totals arithmetic, and the setup of the combo boxes and the firm,
 * representative and warehouse pickers. Totals come from walking detailsList, where each product
 * or service row may be followed by adjustment rows that compound on that line's running base. The
 * flat amounts typed into expensesDiscountsList are then added, and the result is written into
 * totalsList for the read-only totals grid. The configure methods expect the three BindingLists to
 * exist already. The warehouse picker keeps its choice in _selectedWarehouseId, which the save
 * reads.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace WelroRex.Forms
{
    public partial class OrderProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Chooses the editor for one cell from the row's type. Adjustment rows (ItemType 3 or 4)
        /// get the read-only text editor for unit, quantity, VAT, shipped quantity and product
        /// code/name, while product and service rows get it for AdjustmentRate. A block sets
        /// e.RepositoryItem only when it overrides; otherwise the column's default editor stays.
        /// </summary>
        private void GridView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column.FieldName == "Unit")
            {
                var view = sender as GridView;
                var row = view?.GetRow(e.RowHandle) as OrderDetail;
                if (row != null && IsAdjustment(row.ItemType))
                {
                    // Returning here keeps the product-unit lookup below from replacing the
                    // read-only editor on an adjustment row.
                    e.RepositoryItem = _repoReadOnlyText;
                    return;
                }

                if (row != null && row.ProductId.HasValue)
                {
                    int productId = row.ProductId.Value;
                    // Units are loaded once per product into _productUnitsCache; if the entry is
                    // still missing or empty after the load, the column's default editor is kept.
                    if (!_productUnitsCache.ContainsKey(productId))
                    {
                        LoadProductUnits(productId);
                    }
                    if (_productUnitsCache.ContainsKey(productId) && _productUnitsCache[productId].Count > 0)
                    {
                        // The lookup stores the unit's Key in the cell and shows its Value text,
                        // with no header or footer in the dropdown.
                        var unitEdit = new RepositoryItemLookUpEdit();
                        unitEdit.ValueMember = "Key";
                        unitEdit.DisplayMember = "Value";
                        unitEdit.DataSource = _productUnitsCache[productId];
                        unitEdit.NullText = "";
                        unitEdit.ShowHeader = false;
                        unitEdit.ShowFooter = false;
                        e.RepositoryItem = unitEdit;
                    }
                }
            }

            // Adjustment (Masraf/Iskonto) satirlarinda miktar ve KDV alanlari salt okunur.
            if (e.Column.FieldName == "Quantity" || e.Column.FieldName == "VatRate" || e.Column.FieldName == "ShippedQuantity")
            {
                var view = sender as GridView;
                var row = view?.GetRow(e.RowHandle) as OrderDetail;
                if (row != null && IsAdjustment(row.ItemType))
                {
                    e.RepositoryItem = _repoReadOnlyText;
                }
            }

            // Urun/Hizmet satirlarinda "% / Tutar" alaninin degeri sadece adjustment satirlarinda duzenlenebilir olsun.
            if (e.Column.FieldName == "AdjustmentRate")
            {
                var view = sender as GridView;
                var row = view?.GetRow(e.RowHandle) as OrderDetail;
                if (row != null && !IsAdjustment(row.ItemType))
                {
                    e.RepositoryItem = _repoReadOnlyText;
                }
            }

            if (e.Column.FieldName == "ProductCode" || e.Column.FieldName == "ProductName")
            {
                var view = sender as GridView;
                var row = view?.GetRow(e.RowHandle) as OrderDetail;
                if (row != null && IsAdjustment(row.ItemType))
                {
                    e.RepositoryItem = _repoReadOnlyText;
                }
            }
        }

        #region GRID OLUSTURMA

        /// <summary>
        /// Lays out the order-wide expenses and discounts grid with Type, Amount and Description
        /// columns, and wires totals recalculation to edits and deletions.
        /// </summary>
        private void ConfigureExpensesDiscountsGrid()
        {
            var view = gridControlExpensesDiscounts.MainView as GridView;
            if (view == null) return;

            GridHelper.ConfigureBaseGrid(view);
            view.Columns.Clear();

            // Tip (Masraf/Iskonto)
            var colType = view.Columns.AddField("Type");
            colType.Caption = "Tip";
            colType.VisibleIndex = 0;
            colType.Width = 70;
            colType.OptionsColumn.FixedWidth = true;

            // The Type cell offers only the localized Expense and Discount words; CalculateTotals
            // and the save compare item.Type against these same translated strings, so a row whose
            // text differs is counted nowhere and not saved.
            var editTip = new RepositoryItemComboBox();
            editTip.Items.AddRange(new[] { LanguageManager.T("Common.Expense"), LanguageManager.T("Common.Discount") });
            // With the text editor disabled, Type can only be one of the two listed words or
            // empty.
            editTip.TextEditStyle = TextEditStyles.DisableTextEditor;
            gridControlExpensesDiscounts.RepositoryItems.Add(editTip);
            colType.ColumnEdit = editTip;

            // Tutar
            var colAmount = view.Columns.AddField("Amount");
            colAmount.Caption = LanguageManager.T("Common.Amount");
            colAmount.VisibleIndex = 1;
            colAmount.Width = 110;
            colAmount.OptionsColumn.FixedWidth = true;
            colAmount.DisplayFormat.FormatType = FormatType.Numeric;
            colAmount.DisplayFormat.FormatString = "n2";
            colAmount.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            // Aciklama
            var colDescription = view.Columns.AddField("Description");
            colDescription.Caption = LanguageManager.T("Common.Description");
            colDescription.VisibleIndex = 2;
            colDescription.Width = 280;

            view.RowHeight = 25;

            // Tutar degistiginde toplamlari guncelle
            view.CellValueChanged += (s, e) =>
            {
                // Fires for any column, so changing Type also moves the amount between the expense
                // and discount sums.
                CalculateTotals();
            };

            view.RowDeleted += (s, e) =>
            {
                // Deleting a row needs its own recalculation because no cell value changes.
                CalculateTotals();
            };
        }

        /// <summary>
        /// Shows totalsList as a two-column, header-less, read-only list whose rows CalculateTotals
        /// rebuilds on every call.
        /// </summary>
        private void ConfigureTotalsGrid()
        {
            var view = gridControlTotals.MainView as GridView;
            if (view == null) return;

            GridHelper.ConfigureBaseGrid(view);
            view.Columns.Clear();

            // Sadece Aciklama ve Tutar kolonlari
            var colLabel = view.Columns.AddField("Label");
            colLabel.Caption = LanguageManager.T("Common.Description");
            colLabel.VisibleIndex = 0;
            colLabel.Width = 240;

            var colAmount = view.Columns.AddField("Amount");
            colAmount.Caption = LanguageManager.T("Common.Amount");
            colAmount.VisibleIndex = 1;
            colAmount.Width = 150;
            colAmount.OptionsColumn.FixedWidth = true;
            colAmount.DisplayFormat.FormatType = FormatType.Numeric;
            colAmount.DisplayFormat.FormatString = "n2";
            colAmount.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

            view.OptionsBehavior.Editable = false;
            view.OptionsView.ShowColumnHeaders = false;
            view.OptionsView.ShowIndicator = false;
            view.RowHeight = 25;

            // Styling - Toplam ve Net Tutar satirlarini bold yap
            view.RowStyle += (s, e) =>
            {
                // RowHandle is used as an index into totalsList, so the styling matches rows only
                // while the grid shows the list in its own order; negative handles fail the bounds
                // check and are skipped.
                if (e.RowHandle >= 0 && e.RowHandle < totalsList.Count)
                {
                    var item = totalsList[e.RowHandle];
                    
                    // Rows whose label contains the localized grand-total text or the literal "Net
                    // Tutar" are drawn bold on a light grey background.
                    if (item.Label.Contains(LanguageManager.T("Common.GrandTotal")) || item.Label.Contains("Net Tutar"))
                    {
                        e.Appearance.Font = new System.Drawing.Font("Tahoma", 10f, System.Drawing.FontStyle.Bold);
                        e.Appearance.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
                    }
                }
            };
        }

        #endregion

        #region CALCULATION LOGIC

        /// <summary>
        /// Rebuilds totalsList from the detail rows and the expenses/discounts list, then refreshes
        /// the totals grid. Example: a product line of 10 × 20 = 200 at 20% VAT, followed by a 10%
        /// discount row and a fixed 5 expense row. The discount is 20 (base 180), the expense 5
        /// (base 185) and VAT 37, giving a grand total of 200 + 37 + 5 − 20 = 222.
        /// </summary>
        private void CalculateTotals()
        {
            decimal subTotal = 0;        // Ara toplam (KDV haric)
            decimal vatTotal = 0;        // KDV toplami
            decimal expensesTotal;  // Masraflar grid'inden
            decimal discountsTotal; // Iskontolar grid'inden
            decimal adjValExpense = 0;  // Sondaki expense toplami
            decimal adjValDiscount = 0; // Sondaki discount toplami

            // 1. Grid'deki item ve adjustment satirlari isle
            for (int i = 0; i < detailsList.Count; i++)
            {
                var item = detailsList[i];

                // Adjustment rows are consumed by the inner loop of the product or service row
                // above them; adjustment rows with no such row above, and rows of any other type,
                // add nothing here.
                if (IsProductOrService(item.ItemType))
                {
                    decimal currentLineAmount = item.Quantity * item.UnitPrice;
                    // SubTotal sadece product/service bazinda artar.
                    subTotal += currentLineAmount;

                    decimal lineAdjustedBase = currentLineAmount;
                    // j starts just after this row and stops on the first non-adjustment row. The
                    // outer index is later set to j − 1, so the for-loop's increment lands on that
                    // row and no adjustment is counted twice.
                    int j = i + 1;

                    // Ardindaki adjustment satirlari sadece hemen bu urun/hizmet kaydinin altindaysa uygulanir.
                    while (j < detailsList.Count && IsAdjustment(detailsList[j].ItemType))
                    {
                        var adj = detailsList[j];
                        // Each adjustment is computed on the base left by the previous ones, so
                        // percentages compound: two 10% discounts on 200 give 20 and then 18, not
                        // 40.
                        decimal adjustmentValue = CalculateAdjustmentValue(lineAdjustedBase, adj);

                        // ItemType 3 is a discount and lowers the line base; the other adjustment
                        // type (4, expense) raises it.
                        if (adj.ItemType == 3) // Discount (sondaki)
                        {
                            adjValDiscount += adjustmentValue;
                            lineAdjustedBase -= adjustmentValue;
                        }
                        else // Expense (sondaki)
                        {
                            adjValExpense += adjustmentValue;
                            lineAdjustedBase += adjustmentValue;
                        }
                        j++;
                    }

                    // KDV, kalem iskontolari uygulandiktan sonraki matrah uzerinden hesaplanir.
                    vatTotal += (lineAdjustedBase * (item.VatRate / 100m));

                    // Islenen adjustment satirlarini atla
                    i = j - 1;
                }
            }

            // 2. Alt Masraflar ve Iskontolar toplami
            expensesTotal = 0;
            discountsTotal = 0;

            // Only rows whose Type equals the localized Expense or Discount text count; a row with
            // an empty Type adds nothing.
            foreach (var item in expensesDiscountsList)
            {
                if (item.Type == LanguageManager.T("Common.Expense"))
                    expensesTotal += item.Amount;
                else if (item.Type == LanguageManager.T("Common.Discount"))
                    discountsTotal += item.Amount;
            }

            // 3. Birlestirerek nihai toplamlar (Sondaki Ekler Adjustment Masrafi ile birlestirilmis hali gosterilir)
            decimal totalExpenses = adjValExpense + expensesTotal;
            // Line-level adjustments and order-wide amounts are merged, so the totals grid shows a
            // single expenses row and a single discounts row.
            decimal totalDiscounts = adjValDiscount + discountsTotal;

            // Grand Total (Net Tutar) = SubTotal + KDV + TotalExpenses - TotalDiscounts
            decimal grandTotal = subTotal + vatTotal + totalExpenses - totalDiscounts;

            // UI Toplam Listesini guncelle
            totalsList.Clear();
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.SubTotal"), Amount = subTotal });
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.VatTotal"), Amount = vatTotal });
            // Expense and discount rows appear only when their total is positive. The discount is
            // listed as a negative amount, while grandTotal has already subtracted it.
            if (totalExpenses > 0) totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.ExpensesTotal"), Amount = totalExpenses });
            if (totalDiscounts > 0) totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.DiscountsTotal"), Amount = -totalDiscounts });
            // The grand total goes last; the totals row style and the save's approval step both
            // locate it by its localized label.
            totalsList.Add(new TotalItem { Label = LanguageManager.T("Common.GrandTotal"), Amount = grandTotal });

            gridControlTotals.RefreshDataSource();
        }

        /// <summary>
        /// Product (1) and service (2) rows form the base that following adjustment rows modify.
        /// </summary>
        private bool IsProductOrService(int itemType) => itemType == 1 || itemType == 2;
        /// <summary>
        /// Discount (3) and expense (4) rows apply to the nearest product or service row above
        /// them.
        /// </summary>
        private bool IsAdjustment(int itemType) => itemType == 3 || itemType == 4;

        /// <summary>
        /// Maps any value outside 1..4 to 1, so an unknown or zero type becomes a product row.
        /// </summary>
        private int NormalizeItemType(int itemType)
        {
            // Tablodaki canonical degerler: 1=Product, 2=Service, 3=Discount, 4=Expense
            return (itemType >= 1 && itemType <= 4) ? itemType : 1;
        }

        /// <summary>
        /// Decides which rows btnSave_Click writes. Product and service rows need a product or
        /// service id, adjustment rows need a non-zero Quantity or UnitPrice, and rows of any other
        /// type are dropped.
        /// </summary>
        private bool CanPersistDetail(OrderDetail detail)
        {
            if (detail == null) return false;

            if (IsProductOrService(detail.ItemType))
            {
                // Grid satiri ozellikle bosken kalmis kayitlari DB'ye yollamiyoruz.
                return detail.ProductId.HasValue || detail.ServiceId.HasValue;
            }

            // adjustmentlari her aciklama tutar olabilir.
            return IsAdjustment(detail.ItemType) && (detail.Quantity != 0 || detail.UnitPrice != 0);
        }

        /// <summary>
        /// Adjustment rows use Quantity as a percentage and UnitPrice as a fixed amount. Negatives
        /// count as zero, and a positive rate wins over the fixed amount. Example: base 250,
        /// Quantity 4, UnitPrice 30 gives 250 × 4 / 100 = 10; with Quantity 0 it gives 30.
        /// </summary>
        private decimal CalculateAdjustmentValue(decimal baseAmount, OrderDetail detail)
        {
            decimal rate = detail.Quantity < 0 ? 0 : detail.Quantity;
            decimal fixedAmount = detail.UnitPrice < 0 ? 0 : detail.UnitPrice;

            if (rate > 0) return baseAmount * rate / 100m;
            return fixedAmount;
        }

        /// <summary>
        /// Returns the base an adjustment row is applied to: the nearest product or service line
        /// above it, adjusted by each adjustment in between exactly as CalculateTotals does.
        /// Returns 0 for an out-of-range index, a non-adjustment row, or an adjustment with no
        /// product or service above it.
        /// </summary>
        private decimal GetAdjustmentBaseAmount(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= detailsList.Count) return 0;

            var adjustment = detailsList[rowIndex];
            if (!IsAdjustment(adjustment.ItemType)) return 0;

            int parentIndex = rowIndex - 1;
            // Walks upward past every row that is not a product or service to find the parent
            // line.
            while (parentIndex >= 0 && !IsProductOrService(detailsList[parentIndex].ItemType))
            {
                parentIndex--;
            }

            if (parentIndex < 0) return 0;

            decimal adjustedBase = detailsList[parentIndex].Quantity * detailsList[parentIndex].UnitPrice;

            // The loop stops before rowIndex, so the result excludes the row's own effect.
            for (int i = parentIndex + 1; i < rowIndex; i++)
            {
                var formerAdj = detailsList[i];
                if (!IsAdjustment(formerAdj.ItemType)) break;

                decimal currentFormerAdjVal = CalculateAdjustmentValue(adjustedBase, formerAdj);
                if (formerAdj.ItemType == 3) adjustedBase -= currentFormerAdjVal;
                else adjustedBase += currentFormerAdjVal;
            }

            return adjustedBase;
        }

        /// <summary>
        /// Parses the value's string form with the current culture; null, DBNull and unparseable
        /// text all give 0.
        /// </summary>
        private decimal ToDecimal(object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            if (decimal.TryParse(value.ToString(), out decimal d)) return d;
            return 0;
        }

        /// <summary>
        /// Returns one row's signed contribution: quantity × unit price for products and services,
        /// minus a discount, plus an expense. Each adjustment is computed on the running base from
        /// its parent line. Example: a parent of 100, then a 10% discount (−10), then a 10% expense
        /// on 90, returns 9 for the third row. Out-of-range indexes and other types give 0.
        /// </summary>
        private decimal GetSignedLineAmount(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= detailsList.Count) return 0;

            var detail = detailsList[rowIndex];

            if (IsProductOrService(detail.ItemType))
            {
                return detail.Quantity * detail.UnitPrice;
            }

            if (!IsAdjustment(detail.ItemType)) return 0;

            int parentIndex = rowIndex - 1;
            while (parentIndex >= 0 && !IsProductOrService(detailsList[parentIndex].ItemType))
            {
                parentIndex--;
            }

            if (parentIndex < 0) return 0;

            decimal adjustedBase = detailsList[parentIndex].Quantity * detailsList[parentIndex].UnitPrice;

            // Unlike GetAdjustmentBaseAmount, this loop includes rowIndex so it can return that
            // row's own value.
            for (int i = parentIndex + 1; i <= rowIndex; i++)
            {
                var currentRow = detailsList[i];
                if (!IsAdjustment(currentRow.ItemType)) break;

                decimal value = CalculateAdjustmentValue(adjustedBase, currentRow);
                if (currentRow.ItemType == 3)
                {
                    adjustedBase -= value;
                    if (i == rowIndex) return -value;
                }
                else
                {
                    adjustedBase += value;
                    if (i == rowIndex) return value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Numbers every row from 1 in list order; the save assigns its own LineNr, counting only
        /// rows CanPersistDetail accepts.
        /// </summary>
        private void ReorderLineNumbers()
        {
            for (int i = 0; i < detailsList.Count; i++)
            {
                detailsList[i].LineNr = i + 1;
            }
        }

        #endregion

        #region COMBOBOX SETUP

        /// <summary>
        /// Fills the document-type, status and currency combos. Item positions matter: the save
        /// maps cmbDocumentType.SelectedIndex through _documentTypeValues and casts
        /// cmbStatus.SelectedIndex straight to OrderStatus, so both lists must follow enum order.
        /// </summary>
        private void LoadComboBoxes()
        {
            // Evrak Tipi
            cmbDocumentType.Properties.Items.Clear();
            // The array is kept so a combo index maps back to its DocumentType, and a DocumentType
            // maps to an index through Array.IndexOf.
            _documentTypeValues = (DocumentType[])Enum.GetValues(typeof(DocumentType));
            foreach (DocumentType type in _documentTypeValues)
            {
                cmbDocumentType.Properties.Items.Add(LanguageManager.GetEnumText(type));
            }

            // Durum
            cmbStatus.Properties.Items.Clear();
            foreach (OrderStatus status in Enum.GetValues(typeof(OrderStatus)))
            {
                var field = status.GetType().GetField(status.ToString());
                // Status text comes from each value's Description attribute and falls back to the
                // enum name.
                var attr = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
                cmbStatus.Properties.Items.Add(attr?.Description ?? status.ToString());
            }

            // Dovizler
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Rows of this Type that are active and not deleted are listed by name as
                // CurrencyItem objects, so the save can read the Id back from SelectedItem.
                var currencies = db.fixedDefinitions
                    .Where(fd => fd.Type == 3 && fd.IsActive && !fd.IsDeleted)
                    .OrderBy(fd => fd.Name)
                    .ToList();

                cmbCurrency.Properties.Items.Clear();
                foreach (var c in currencies)
                {
                    cmbCurrency.Properties.Items.Add(new CurrencyItem { Id = c.Id, Name = c.Name, IsDefault = c.IsDefault });
                }

                // Varsayilan dovizi sec
                var defaultCurrency = currencies.FirstOrDefault(c => c.IsDefault);
                // The row flagged as default is selected by matching Id. Without one, nothing is
                // selected and the save stores a null currency.
                if (defaultCurrency != null)
                {
                    for (int i = 0; i < cmbCurrency.Properties.Items.Count; i++)
                    {
                        if (cmbCurrency.Properties.Items[i] is CurrencyItem ci && ci.Id == defaultCurrency.Id)
                        {
                            cmbCurrency.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        #region FIRM & REPRESENTATIVE LOOKUP

        /// <summary>
        /// Binds the code and name firm pickers to data sources for the active company and keeps
        /// both showing the same firm. A failure while creating the data sources is reported, and
        /// the handlers below are still attached.
        /// </summary>
        private void InitializeFirmLookup()
        {
            try
            {
                lookUpFirmCode.DataSource = new WelroRex.Controls.Lookup.FirmLookupDataSource(MainForm.ConnectionString, WelroRex.Controls.Lookup.FirmSearchMode.Code, MainForm.ActiveCompanyId);
                lookUpFirmCode.DisplayMode = WelroRex.Controls.Lookup.LookupDisplayMode.Code;

                lookUpFirmName.DataSource = new WelroRex.Controls.Lookup.FirmLookupDataSource(MainForm.ConnectionString, WelroRex.Controls.Lookup.FirmSearchMode.Name, MainForm.ActiveCompanyId);
                lookUpFirmName.DisplayMode = WelroRex.Controls.Lookup.LookupDisplayMode.Name;
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Common.LookupInitError"));
            }

            lookUpFirmCode.SelectedValueChanged += (s, e) =>
            {
                // _isProcessing stops the echo: setting the other picker's SelectedId could raise
                // its own handler, which would set this one back. btnSave_Click uses the same flag
                // as its re-entry guard.
                if (!_isProcessing && lookUpFirmCode.SelectedId != lookUpFirmName.SelectedId)
                {
                    _isProcessing = true;
                    lookUpFirmName.SelectedId = lookUpFirmCode.SelectedId;
                    _isProcessing = false;
                }
                // Sits outside the guard, so the firm's primary representative is requested on
                // every change of the code picker, including changes made while syncing.
                _repHelper?.LoadPrimaryRepresentativeForFirm(lookUpFirmCode.SelectedId);
            };

            lookUpFirmName.SelectedValueChanged += (s, e) =>
            {
                if (!_isProcessing && lookUpFirmName.SelectedId != lookUpFirmCode.SelectedId)
                {
                    _isProcessing = true;
                    lookUpFirmCode.SelectedId = lookUpFirmName.SelectedId;
                    _isProcessing = false;
                }
            };

        }

        /// <summary>
        /// Creates the helper that drives the representative lookup; the save reads its
        /// SelectedRepresentativeId, and the firm code picker asks it for a firm's primary
        /// representative.
        /// </summary>
        private void InitializeRepresentativeLookup()
        {
            _repHelper = new RepresentativeLookupHelper(MainForm.ConnectionString);
            _repHelper.Initialize(lookUpRepresentative);
        }

        #endregion

        /// <summary>
        /// Builds the warehouse picker in the top panel from the active company's active, undeleted
        /// warehouses. The list is narrowed to the data scope's allowed ids when the user lacks
        /// full access. Does nothing without the top panel or an active company.
        /// </summary>
        private void InitializeWarehouseSelectorControl()
        {
            if (panelTop == null || !MainForm.ActiveCompanyId.HasValue) return;

            var companyId = MainForm.ActiveCompanyId.Value;
            List<WarehouseSelectionItem> warehouseItems;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Id, code and name are projected in the query, then AsEnumerable moves to memory
                // for the text formatting; a blank code shows only the name.
                warehouseItems = db.warehouses
                    .Where(w => !w.IsDeleted && w.IsActive && w.CompanyId == companyId)
                    .OrderBy(w => w.Name)
                    .Select(w => new
                    {
                        w.ID,
                        w.Code,
                        w.Name
                    })
                    .AsEnumerable()
                    .Select(w => new WarehouseSelectionItem
                    {
                        ID = w.ID,
                        DisplayText = string.IsNullOrWhiteSpace(w.Code) ? w.Name : $"{w.Code} - {w.Name}"
                    })
                    .ToList();
            }

            var scope = MainForm.ActiveDataScope;
            // An empty allowed-id list is treated as no restriction.
            if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds.Count > 0)
            {
                warehouseItems = warehouseItems.Where(w => scope.AllowedWarehouseIds.Contains(w.ID)).ToList();
            }

            // Depo etiketi - sağ üst köşede, yukarı hizalı
            if (_lblWarehouse == null)
            {
                // The label and picker are created on the first call only and placed at fixed
                // positions in the top panel.
                _lblWarehouse = new LabelControl
                {
                    Name = "lblWarehouse",
                    Text = "Depo:",
                    Location = new System.Drawing.Point(860, 20) // Sağ üst, yukarı hizalı
                };
                panelTop.Controls.Add(_lblWarehouse);
                _lblWarehouse.BringToFront();
            }

            // Depo dropdown - sağ üst köşede
            if (_lookUpWarehouse == null)
            {
                _lookUpWarehouse = new LookUpEdit
                {
                    Name = "lookUpWarehouse",
                    Location = new System.Drawing.Point(900, 17), // Etiketin yanında, yukarı hizalı
                    Size = new System.Drawing.Size(95, 20)
                };
                _lookUpWarehouse.Properties.NullText = LanguageManager.T("Common.SelectWarehouse");
                _lookUpWarehouse.Properties.ShowHeader = false;
                _lookUpWarehouse.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
                panelTop.Controls.Add(_lookUpWarehouse);
                _lookUpWarehouse.BringToFront();
            }
            _lookUpWarehouse.EditValueChanged += (s, e) =>
            {
                // Any value that is not an int, including a cleared picker, sets the stored choice
                // to null.
                _selectedWarehouseId = _lookUpWarehouse.EditValue is int warehouseId ? warehouseId : (int?)null;
            };

            _lookUpWarehouse.Properties.DataSource = warehouseItems;
            _lookUpWarehouse.Properties.DisplayMember = "DisplayText";
            _lookUpWarehouse.Properties.ValueMember = "ID";
            // The picker is disabled when no warehouse is available; the save then depends on
            // GetOrAskWarehouseId.
            _lookUpWarehouse.Enabled = warehouseItems.Count > 0;

            // The default is stored but not shown; ApplySelectedWarehouseToUi later pushes it into
            // the picker.
            if (!_selectedWarehouseId.HasValue && warehouseItems.Count > 0)
            {
                _selectedWarehouseId = warehouseItems[0].ID;
            }
        }

        /// <summary>
        /// Called at the end of OrderProcessForm_Load, after any order or quote has loaded, so the
        /// picker shows whatever _selectedWarehouseId holds at that point.
        /// </summary>
        private void ApplySelectedWarehouseToUi()
        {
            if (_lookUpWarehouse == null) return;
            if (_selectedWarehouseId.HasValue)
            {
                _lookUpWarehouse.EditValue = _selectedWarehouseId.Value;
            }
        }
    }
}
