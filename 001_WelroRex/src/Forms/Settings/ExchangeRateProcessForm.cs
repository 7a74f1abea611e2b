/*
 * Lets the user enter or edit one manual exchange rate between two currencies on a given date. The
 * constructor builds two currency combo boxes from the same currency list, a six-decimal numeric
 * rate field and a date picker. When an edit id is given, it loads that stored rate into the
 * controls; otherwise it preselects the company base currency as the target. SaveRecord checks the
 * inputs in a fixed order and stops at the first failure with a warning. In edit mode it updates
 * the stored row directly; otherwise the rate goes to the currency service.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;
using WelroRex.Services;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WelroRex.Forms.Settings
{
    public class ExchangeRateProcessForm : BaseProcessForm
    {
        private ComboBoxEdit cmbSourceCurrency;
        private ComboBoxEdit cmbTargetCurrency;
        private TextEdit txtRate;
        private DateEdit dateRate;
        private LayoutControl layoutControl;
        private LayoutControlGroup layoutGroup;
        private LayoutControlItem itemSource;
        private LayoutControlItem itemTarget;
        private LayoutControlItem itemRate;
        private LayoutControlItem itemDate;
        /// <summary>
        /// Both combos are filled from this list in its order, so each combo's item indexes follow
        /// the list order.
        /// </summary>
        private readonly List<CurrencyInfo> _currencies;
        private readonly CurrencyInfo _baseCurrency;
        private readonly ICurrencyService _currencyService;
        /// <summary>
        /// Null means a new rate. It also decides IsNewForm, the title, what the constructor loads
        /// and which branch SaveRecord takes.
        /// </summary>
        private readonly int? _editId;

        protected override AppPermission? FormModule => null;
        public override bool IsNewForm => !_editId.HasValue;

        /// <summary>
        /// Creates the form for a new rate by chaining to the full constructor with a null edit id.
        /// </summary>
        public ExchangeRateProcessForm(List<CurrencyInfo> currencies, CurrencyInfo baseCurrency, DateTime defaultDate)
            : this(currencies, baseCurrency, defaultDate, null)
        {
        }

        public ExchangeRateProcessForm(List<CurrencyInfo> currencies, CurrencyInfo baseCurrency, DateTime defaultDate, int? editId)
        {
            _currencies = currencies;
            _baseCurrency = baseCurrency;
            _editId = editId;
            // Used by SaveRecord when a new rate is saved, which includes an edit whose row can no
            // longer be found.
            _currencyService = new CurrencyService(MainForm.ConnectionString);
            // Must run before the steps below, because the combos and the date editor stay null
            // until InitializeControls creates them.
            InitializeControls();
            FormTitle = _editId.HasValue
                ? LanguageManager.T("ExchangeRate.EditTitle")
                : LanguageManager.T("ExchangeRate.ProcessTitle");
            this.Text = FormTitle;
            this.ClientSize = new Size(450, 250);
            this.StartPosition = FormStartPosition.CenterParent;

            // Default tarih
            dateRate.EditValue = defaultDate;

            // In edit mode the stored RateDate overwrites defaultDate. If the row is missing, the
            // default date stays and neither combo gets a selection, not even the base-currency
            // target.
            if (_editId.HasValue)
            {
                LoadExistingRate();
            }
            else
            {
                // Default hedef = şirket temel para birimi
                SetDefaultTarget();
            }
        }

        /// <summary>
        /// Scans the target items and selects the first one whose Id equals the base currency Id.
        /// If the base currency is null or not in the list, nothing is selected, and SaveRecord
        /// will then reject the missing target.
        /// </summary>
        private void SetDefaultTarget()
        {
            if (_baseCurrency == null) return;
            for (int i = 0; i < cmbTargetCurrency.Properties.Items.Count; i++)
            {
                var item = cmbTargetCurrency.Properties.Items[i] as CurrencyComboItem;
                if (item != null && item.Id == _baseCurrency.Id)
                {
                    cmbTargetCurrency.SelectedIndex = i;
                    break;
                }
            }
        }

        private void LoadExistingRate()
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Find looks the row up by primary key. A null result leaves the controls as the
                // constructor set them.
                var rate = context.currencyExchangeRates.Find(_editId.Value);
                if (rate == null) return;

                // Kaynak komboda
                for (int i = 0; i < cmbSourceCurrency.Properties.Items.Count; i++)
                {
                    // Matching is by Id. A source currency that is not in the list leaves the
                    // combo blank.
                    var item = cmbSourceCurrency.Properties.Items[i] as CurrencyComboItem;
                    if (item != null && item.Id == rate.SourceCurrencyId)
                    {
                        cmbSourceCurrency.SelectedIndex = i;
                        break;
                    }
                }

                // Hedef komboda
                for (int i = 0; i < cmbTargetCurrency.Properties.Items.Count; i++)
                {
                    var item = cmbTargetCurrency.Properties.Items[i] as CurrencyComboItem;
                    if (item != null && item.Id == rate.TargetCurrencyId)
                    {
                        cmbTargetCurrency.SelectedIndex = i;
                        break;
                    }
                }

                // The rate is shown through the N6 numeric mask set in InitializeControls, which
                // displays six decimal places.
                txtRate.EditValue = rate.Rate;
                dateRate.EditValue = rate.RateDate;
            }
        }

        private void InitializeControls()
        {
            layoutControl = new LayoutControl { Dock = DockStyle.Fill };

            // Kaynak para birimi
            cmbSourceCurrency = new ComboBoxEdit();
            // With the text editor disabled the user can only pick listed items, so SelectedItem
            // is either a CurrencyComboItem or null.
            cmbSourceCurrency.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            foreach (var c in _currencies)
            {
                cmbSourceCurrency.Properties.Items.Add(new CurrencyComboItem
                {
                    Id = c.Id,
                    Code = c.Code,
                    Name = c.Name
                });
            }

            // Hedef para birimi
            cmbTargetCurrency = new ComboBoxEdit();
            cmbTargetCurrency.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            foreach (var c in _currencies)
            {
                // These are separate item objects from the source combo's items. SaveRecord
                // compares currencies by Id, not by reference, so that is enough.
                cmbTargetCurrency.Properties.Items.Add(new CurrencyComboItem
                {
                    Id = c.Id,
                    Code = c.Code,
                    Name = c.Name
                });
            }

            // Kur
            txtRate = new TextEdit();
            // N6 means numeric input with six decimal places. UseMaskAsDisplayFormat keeps the
            // same format when the editor is not focused.
            txtRate.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtRate.Properties.Mask.EditMask = "N6";
            txtRate.Properties.Mask.UseMaskAsDisplayFormat = true;

            // Tarih
            dateRate = new DateEdit();
            // Shows only day, month and year. Any time part of the value is not displayed.
            dateRate.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateRate.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;

            layoutControl.Controls.Add(cmbSourceCurrency);
            layoutControl.Controls.Add(cmbTargetCurrency);
            layoutControl.Controls.Add(txtRate);
            layoutControl.Controls.Add(dateRate);

            // The items are added to the root group in this order: source, target, rate, date.
            layoutGroup = layoutControl.Root;
            layoutGroup.TextVisible = false;

            itemSource = layoutGroup.AddItem();
            itemSource.Control = cmbSourceCurrency;
            itemSource.Text = LanguageManager.T("ExchangeRate.SourceCurrency");

            itemTarget = layoutGroup.AddItem();
            itemTarget.Control = cmbTargetCurrency;
            itemTarget.Text = LanguageManager.T("ExchangeRate.TargetCurrency");

            itemRate = layoutGroup.AddItem();
            itemRate.Control = txtRate;
            itemRate.Text = LanguageManager.T("ExchangeRate.Rate");

            itemDate = layoutGroup.AddItem();
            itemDate.Control = dateRate;
            itemDate.Text = LanguageManager.T("ExchangeRate.RateDate");

            // BringToFront puts the Fill-docked layout control last in docking order, so it takes
            // the space left by the other controls on the form.
            this.Controls.Add(layoutControl);
            layoutControl.BringToFront();
        }

        /// <summary>
        /// Validates in a fixed order: source, target, distinct currencies, rate, then date. Each
        /// failure shows a warning and returns false.
        /// </summary>
        protected override bool SaveRecord()
        {
            var source = cmbSourceCurrency.SelectedItem as CurrencyComboItem;
            var target = cmbTargetCurrency.SelectedItem as CurrencyComboItem;
            // The text is parsed further down with decimal.TryParse, which uses the current
            // culture.
            string rateStr = txtRate.EditValue?.ToString();
            // The cast yields null when no date is chosen, which the check below rejects.
            DateTime? rateDate = dateRate.EditValue as DateTime?;

            if (source == null)
            {
                XtraMessageBox.Show(LanguageManager.T("ExchangeRate.SelectSourceCurrency"),
                    LanguageManager.T("Common.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (target == null)
            {
                XtraMessageBox.Show(LanguageManager.T("ExchangeRate.SelectTargetCurrency"),
                    LanguageManager.T("Common.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // The same currency on both sides is rejected, because a currency has no rate against
            // itself.
            if (source.Id == target.Id)
            {
                XtraMessageBox.Show(LanguageManager.T("ExchangeRate.SameCurrencyError"),
                    LanguageManager.T("Common.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            decimal rate;
            // The rate must parse and be above zero. For example, 0 or -1.5 fails, while 1.25
            // passes.
            if (!decimal.TryParse(rateStr, out rate) || rate <= 0)
            {
                XtraMessageBox.Show(LanguageManager.T("ExchangeRate.InvalidRate"),
                    LanguageManager.T("Common.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (!rateDate.HasValue)
            {
                XtraMessageBox.Show(LanguageManager.T("ExchangeRate.SelectDate"),
                    LanguageManager.T("Common.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Edit path: the row is reloaded in a new context and overwritten field by field.
            if (_editId.HasValue)
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var existing = context.currencyExchangeRates.Find(_editId.Value);
                    if (existing != null)
                    {
                        existing.SourceCurrencyId = source.Id;
                        existing.TargetCurrencyId = target.Id;
                        existing.Rate = rate;
                        existing.RateDate = rateDate.Value;
                        // Saving an edit always resets the type to Manual and stamps the local
                        // time. UpdatedBy is null when no delegate for the active user is set.
                        existing.RateType = ExchangeRateType.Manual;
                        existing.UpdateDate = DateTime.Now;
                        existing.UpdatedBy = SuiteDbContext.GetActiveUserLogin?.Invoke();
                        context.SaveChanges();
                        return true;
                    }
                }
            }

            // Reached for new rates, and also in edit mode when the edited row no longer exists,
            // so the input is then saved as a new rate. The category is always ForexBuying, and
            // the company is the active one.
            _currencyService.SaveRate(
                source.Id, target.Id, rateDate.Value, rate,
                ExchangeRateType.Manual, MainForm.ActiveCompanyId,
                ExchangeRateCategory.ForexBuying);

            return true;
        }
    }

    /// <summary>
    /// ComboBox için para birimi wrapper.
    /// </summary>
    internal class CurrencyComboItem
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Supplies the combo display text. For example, Code "EUR" and Name "Euro" give "EUR -
        /// Euro".
        /// </summary>
        public override string ToString() => $"{Code} - {Name}";
    }
}
