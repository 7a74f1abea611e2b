/*
 * Shows a modal picker over a list of firms. The grid is bound to the full list with only Code and
 * Definition visible, and typing in the search box rebinds it to a filtered copy. The firm in the
 * focused row goes into SelectedFirm on a double-click or on OK, and the caller reads it after the
 * dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Localization;

namespace WelroRex
{
    internal class FirmSearchDialog : DevExpress.XtraEditors.XtraForm
    {
        private readonly GridControl _grid;
        private readonly GridView _view;
        /// <summary>
        /// Unfiltered list kept for the dialog's whole life; every search filters from it, so
        /// clearing the box brings all firms back.
        /// </summary>
        private readonly List<Firm> _allFirms;

        /// <summary>
        /// Null when no row is focused, for example when a search matches nothing and OK is
        /// pressed.
        /// </summary>
        public Firm SelectedFirm { get; private set; }

        public FirmSearchDialog(List<Firm> firms)
        {
            _allFirms = firms;
            Text = LanguageManager.T("Validation.SelectAccount");
            Size = new System.Drawing.Size(700, 500);
            StartPosition = FormStartPosition.CenterParent;

            var txtSearch = new TextEdit { Dock = DockStyle.Top, Height = 30 };
            txtSearch.Properties.NullText = LanguageManager.T("Common.Code") + " / " + LanguageManager.T("Entity.CariHesap.Definition") + "...";
            
            _grid = new GridControl { Dock = DockStyle.Fill };
            _view = new GridView(_grid);
            _grid.MainView = _view;
            _view.OptionsBehavior.Editable = false;
            _view.OptionsView.ShowGroupPanel = false;

            var btnPanel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            var btnOk = new SimpleButton 
            { 
                Text = LanguageManager.T("Common.OK"), 
                Dock = DockStyle.Right, 
                Width = 80,
                DialogResult = DialogResult.OK
            };
            var btnCancel = new SimpleButton 
            { 
                Text = LanguageManager.T("Common.Cancel"), 
                Dock = DockStyle.Right, 
                Width = 80,
                DialogResult = DialogResult.Cancel
            };

            btnPanel.Controls.AddRange(new Control[] { btnOk, btnCancel });
            // Docking is applied from the last control in the collection backwards, so the bottom
            // panel and the top search box claim their edges first and the grid, added first,
            // fills what is left.
            Controls.AddRange(new Control[] { _grid, txtSearch, btnPanel });

            // Binding creates one column per public property of Firm, which is why Code and
            // Definition can be looked up by name right after.
            _grid.DataSource = _allFirms;

            // GridColumn açıklamalarını dil dosyasıyla eşleştir
            _view.Columns["Code"].Caption = LanguageManager.T("Common.Code");
            _view.Columns["Definition"].Caption = LanguageManager.T("Entity.CariHesap.Definition");

            _view.Columns["Code"].Width = 100;
            _view.Columns["Definition"].Width = 400;
            
            // Diğer alanları gizle
            foreach (GridColumn col in _view.Columns)
            {
                if (col.FieldName != "Code" && col.FieldName != "Definition")
                    col.Visible = false;
            }

            _view.DoubleClick += (s, e) =>
            {
                // Closes with OK only when a firm row is focused; otherwise the dialog stays open.
                SelectedFirm = _view.GetRow(_view.FocusedRowHandle) as Firm;
                if (SelectedFirm != null)
                    this.DialogResult = DialogResult.OK;
            };

            btnOk.Click += (s, e) =>
            {
                SelectedFirm = _view.GetRow(_view.FocusedRowHandle) as Firm;
            };

            txtSearch.EditValueChanged += (s, e) =>
            {
                // Matching is a case-insensitive substring test, so typing "ab" keeps a firm coded
                // "XAB1"; an empty box keeps every firm because Contains("") is true.
                var q = txtSearch.Text.ToLower();
                _grid.DataSource = _allFirms.Where(f => 
                    f.Code.ToLower().Contains(q) || 
                    f.Definition.ToLower().Contains(q)).ToList();
            };
        }
    }
}
