/*
 * Edits product attribute definitions in a grid bound to a BindingList of active attributes that
 * are either global (null CategoryId) or tied to the form's category. Add only appends to the
 * in-memory list; delete soft-deletes a stored row at once, and SaveAll writes inserts and updates
 * in one SaveChanges call. SaveAll records failure in _saveFailed, which every caller checks
 * before reloading or closing. Managing options for a List attribute needs a database ID, so an
 * unsaved attribute is saved and reloaded before the options dialog opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms
{
    public partial class ProductAttributeManagementForm : XtraForm
    {
        /// <summary>
        /// Null here means the load filter matches only global attributes, and choosing the
        /// category scope also writes null, so rows stay global.
        /// </summary>
        private int? _categoryId;
        private BindingList<ProductAttribute> _attributes;
        /// <summary>
        /// Set only by SaveAll; callers read it right after the call to decide whether to continue.
        /// </summary>
        private bool _saveFailed;

        /// <summary>
        /// Builds the controls only; it does not wire the grid events, fill the scope combo or load
        /// data, which the categoryId constructor does.
        /// </summary>
        public ProductAttributeManagementForm()
        {
            InitializeComponent();
        }

        public ProductAttributeManagementForm(int? categoryId) : this()
        {
            _categoryId = categoryId;
            ApplyLocalization();
            SetupEvents();
            LoadData();
        }

        private void ApplyLocalization()
        {
            Text = LanguageManager.T("Form.ProductAttr.Title");
            btnAdd.Text = LanguageManager.T("Form.ProductAttr.Add");
            btnDelete.Text = LanguageManager.T("Form.ProductAttr.Delete");
            btnOptions.Text = LanguageManager.T("Form.ProductAttr.ManageOptions");
            btnSave.Text = LanguageManager.T("Common.Save");
            btnClose.Text = LanguageManager.T("Common.Close");
            colName.Caption = LanguageManager.T("Form.ProductAttr.ColName");
            colDataType.Caption = LanguageManager.T("Form.ProductAttr.ColDataType");
            colIsRequired.Caption = LanguageManager.T("Form.ProductAttr.ColRequired");
            colSortOrder.Caption = LanguageManager.T("Form.ProductAttr.ColSortOrder");
            colCategoryScope.Caption = LanguageManager.T("Form.ProductAttr.ColScope");

            // Repository items
            repoScope.Items.Clear();
            // The CellValueChanging handler maps the chosen text back by comparing it with the
            // ScopeAll string, so these items must come from the same localization keys.
            repoScope.Items.AddRange(new object[] {
                LanguageManager.T("Form.ProductAttr.ScopeAll"),
                LanguageManager.T("Form.ProductAttr.ScopeCategory")
            });
        }

        private void SetupEvents()
        {
            // A null CategoryId shows as the ScopeAll text and any other value as the
            // ScopeCategory text, whatever its category number.
            gridViewAttrs.CustomColumnDisplayText += (s, e) =>
            {
                if (e.Column == colDataType && e.Value is AttributeDataType dt)
                    e.DisplayText = dt.ToString();
                if (e.Column == colCategoryScope)
                    e.DisplayText = e.Value == null ? LanguageManager.T("Form.ProductAttr.ScopeAll") : LanguageManager.T("Form.ProductAttr.ScopeCategory");
            };

            // Scope edits set the bound object's CategoryId directly rather than writing the
            // combo's string into the int? field. Example: on a form opened for category 5,
            // choosing the ScopeCategory text sets CategoryId to 5, and choosing ScopeAll sets it
            // to null.
            gridViewAttrs.CellValueChanging += (s, e) =>
            {
                if (e.Column == colCategoryScope)
                {
                    var attr = gridViewAttrs.GetRow(e.RowHandle) as ProductAttribute;
                    if (attr == null) return;
                    string val = e.Value?.ToString();
                    attr.CategoryId = val == LanguageManager.T("Form.ProductAttr.ScopeAll") ? null : this._categoryId;
                    gridViewAttrs.RefreshRow(e.RowHandle);
                }
            };
        }

        private void LoadData()
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // For category 5 this returns active rows whose CategoryId is null or 5,
                    // ordered by SortOrder and then by Name.
                    var list = db.productAttributes
                        .Where(a => a.IsActive && (a.CategoryId == null || a.CategoryId == _categoryId))
                        .OrderBy(a => a.SortOrder)
                        .ThenBy(a => a.Name)
                        .ToList();
                    // Replaces the previous list, so rows that SaveAll skipped, such as
                    // blank-named ones, disappear on reload.
                    _attributes = new BindingList<ProductAttribute>(list);
                    gridControlAttrs.DataSource = _attributes;
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(ex.Message);
            }
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // SortOrder takes the current row count, so a fourth row gets 3; the blank Name keeps
            // it out of SaveAll until the user types one.
            var newAttr = new ProductAttribute
            {
                Name = "",
                DataType = AttributeDataType.Text,
                CategoryId = null,
                IsRequired = false,
                SortOrder = _attributes.Count,
                IsActive = true,
                CreatedDate = DateTime.Now
            };
            _attributes.Add(newAttr);
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            int idx = gridViewAttrs.FocusedRowHandle;
            // A negative handle means no data row is focused.
            if (idx < 0) return;
            var attr = gridViewAttrs.GetFocusedRow() as ProductAttribute;
            if (attr == null) return;
            if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Form.ProductAttr.ConfirmDelete"))) return;

            // Stored rows are soft-deleted by clearing IsActive, which the LoadData filter then
            // hides; rows with ID 0 exist only in the list. If the database update fails, the row
            // stays in the grid.
            if (attr.ID > 0)
            {
                try
                {
                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var dbAttr = db.productAttributes.Find(attr.ID);
                        if (dbAttr != null)
                        {
                            dbAttr.IsActive = false;
                            db.SaveChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    BravatixMessageBox.ShowError(ex.Message);
                    return;
                }
            }
            _attributes.Remove(attr);
        }

        private void BtnOptions_Click(object sender, EventArgs e)
        {
            int idx = gridViewAttrs.FocusedRowHandle;
            if (idx < 0) return;
            var attr = gridViewAttrs.GetFocusedRow() as ProductAttribute;
            if (attr == null) return;

            if (attr.DataType != AttributeDataType.List)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.ProductAttr.OptionsOnlyForList"));
                return;
            }

            if (attr.ID == 0)
            {
                if (string.IsNullOrWhiteSpace(attr.Name)) { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.ProductAttr.SaveFirst")); return; }
                // Yeni ozellik henuz kayitli degil, once kaydet
                SaveAll();
                if (_saveFailed) return;
                LoadData();
                // Reloading creates new objects, so the attribute is found again by name and List
                // type; if two List attributes share that name, the first in sort order is used.
                attr = _attributes.FirstOrDefault(a => a.Name == attr.Name && a.DataType == AttributeDataType.List);
                if (attr == null || attr.ID == 0) return;
            }

            using (var frm = new ProductAttributeOptionsForm(attr.ID, attr.Name))
            {
                frm.ShowDialog(this);
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            SaveAll();
            if (_saveFailed) return;
            // Reloading picks up rows as stored, including those just inserted.
            LoadData();
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            // Closing always saves first, and a failed save keeps the form open.
            SaveAll();
            if (_saveFailed) return;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void SaveAll()
        {
            // Cleared on every call so an earlier failure does not block later actions.
            _saveFailed = false;
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    foreach (var attr in _attributes)
                    {
                        // Blank names are neither inserted nor updated, so a stored attribute
                        // whose name was cleared keeps its old stored values.
                        if (string.IsNullOrWhiteSpace(attr.Name)) continue;
                        if (attr.ID == 0)
                        {
                            db.productAttributes.Add(attr);
                        }
                        else
                        {
                            // Only the editable columns are copied onto the tracked entity;
                            // IsActive and CreatedDate keep their stored values.
                            var dbAttr = db.productAttributes.Find(attr.ID);
                            if (dbAttr != null)
                            {
                                dbAttr.Name = attr.Name;
                                dbAttr.DataType = attr.DataType;
                                dbAttr.CategoryId = attr.CategoryId;
                                dbAttr.IsRequired = attr.IsRequired;
                                dbAttr.SortOrder = attr.SortOrder;
                            }
                        }
                    }
                    // One SaveChanges call submits all inserts and updates together.
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                _saveFailed = true;
                BravatixMessageBox.ShowError(ex.Message);
            }
        }
    }
}
