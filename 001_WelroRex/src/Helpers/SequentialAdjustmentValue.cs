/*
 * Shows a modal dialog in which the user enters rows of rate and amount values, and returns them
 * as a list. ShowValues builds the form in code, with a grid bound to a BindingList that starts
 * with one blank row. The OK handler filters and clamps the rows into a list captured by its
 * closure, and that list is returned after ShowDialog ends. Cancel or closing the window gives an
 * empty list, so the result is never null and callers only need to check Count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Localization;

namespace WelroRex.Helpers
{
    /// <summary>
    /// One adjustment line. Rate is a plain percentage number, as the label's example shows (20 for
    /// 20%), and either field or both may be set.
    /// </summary>
    public class SequentialAdjustmentValue
    {
        public decimal Rate { get; set; }
        public decimal Amount { get; set; }
    }

    public static class SequentialAdjustmentInputDialog
    {
        public static List<SequentialAdjustmentValue> ShowValues(IWin32Window owner, string title)
        {
            // Disposing the form also disposes its controls; the results already live in
            // resultValues, so disposal does not affect what is returned.
            using (var form = new XtraForm())
            {
                form.Text = title;
                form.StartPosition = FormStartPosition.CenterParent;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.Width = 520;
                form.Height = 420;

                // The grid adds and deletes rows directly in this BindingList. The seed row means
                // the dialog opens with one editable line.
                var rows = new System.ComponentModel.BindingList<SequentialAdjustmentValue>
                {
                    new SequentialAdjustmentValue()
                };

                var infoLabel = new LabelControl
                {
                    Text = "Satır satır yüzde ve/veya tutar girin. (Örn: %20 için Yüzde=20)",
                    Left = 12,
                    Top = 12,
                    Width = 480
                };

                var grid = new GridControl
                {
                    Left = 12,
                    Top = 36,
                    Width = 480,
                    Height = 290,
                    DataSource = rows
                };

                var view = new GridView(grid);
                // The view must be both the MainView and part of ViewCollection for the grid to
                // display it.
                grid.MainView = view;
                grid.ViewCollection.Add(view);
                view.OptionsView.ShowGroupPanel = false;
                view.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
                view.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
                view.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
                view.OptionsBehavior.Editable = true;
                view.Columns.Clear();

                GridColumn colRate = view.Columns.AddField("Rate");
                colRate.Caption = "Yüzde";
                colRate.Visible = true;
                colRate.VisibleIndex = 0;
                colRate.Width = 160;
                colRate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                colRate.DisplayFormat.FormatString = "n2";

                GridColumn colAmount = view.Columns.AddField("Amount");
                colAmount.Caption = "Tutar";
                colAmount.Visible = true;
                colAmount.VisibleIndex = 1;
                colAmount.Width = 220;
                colAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                colAmount.DisplayFormat.FormatString = "n2";

                var btnOk = new SimpleButton
                {
                    Text = "Tamam",
                    Left = 322,
                    Top = 338,
                    Width = 80
                };

                var btnCancel = new SimpleButton
                {
                    Text = "Vazgeç",
                    Left = 412,
                    Top = 338,
                    Width = 80
                };

                // Assigned only by the OK handler after validation passes, and read once
                // ShowDialog returns.
                List<SequentialAdjustmentValue> resultValues = null;

                btnOk.Click += (_, __) =>
                {
                    // Commits a value still held in the active cell; without these two calls the
                    // last value typed could be missing from rows.
                    view.CloseEditor();
                    view.UpdateCurrentRow();

                    // Drops null rows and rows where both fields are zero, then copies the rest
                    // with negative values clamped to zero. For example, Rate=-5 and Amount=100
                    // becomes Rate=0 and Amount=100.
                    var valid = rows
                        .Where(x => x != null && (x.Rate != 0 || x.Amount != 0))
                        .Select(x => new SequentialAdjustmentValue
                        {
                            Rate = x.Rate < 0 ? 0 : x.Rate,
                            Amount = x.Amount < 0 ? 0 : x.Amount
                        })
                        .ToList();

                    // With no usable rows, a warning is shown and the dialog stays open for more
                    // input.
                    if (valid.Count == 0)
                    {
                        BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.AtLeastOneRowAmountRequired"));
                        return;
                    }

                    resultValues = valid;
                    // Setting DialogResult to OK is what makes ShowDialog below return OK.
                    form.DialogResult = DialogResult.OK;
                    form.Close();
                };

                btnCancel.Click += (_, __) =>
                {
                    // Setting Cancel explicitly makes ShowDialog return Cancel, so an empty list
                    // is returned.
                    form.DialogResult = DialogResult.Cancel;
                    form.Close();
                };

                form.Controls.Add(infoLabel);
                form.Controls.Add(grid);
                form.Controls.Add(btnOk);
                form.Controls.Add(btnCancel);

                // Any result other than OK returns a new empty list. The ?? fallback also guards
                // against a null resultValues.
                return form.ShowDialog(owner) == DialogResult.OK
                    ? (resultValues ?? new List<SequentialAdjustmentValue>())
                    : new List<SequentialAdjustmentValue>();
            }
        }
    }
}
