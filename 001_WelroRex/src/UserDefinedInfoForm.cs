/*
 * Provides two modal dialogs for user-defined info entries. UdiSelectForm lists lookup items in a
 * read-only grid and returns the focused one through SelectedItem. Its add button opens
 * UdiAddForm, stores the entered code and description as a new UserDefinedInfo for the form's
 * entity type, and appends the result to the same list. UdiAddForm only collects and checks the
 * two texts, and saving happens in its caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using WelroRex.Helpers;
using WelroRex.Core.Entities;
using System.Data.Entity;
using WelroRex.Data;

namespace WelroRex
{
    public class UdiLookupItem
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class UdiSelectForm : XtraForm
    {
        private GridControl gridControl;
        private GridView gridView;
        private SimpleButton btnOk, btnCancel, btnAddNew;
        /// <summary>
        /// This is the same list object the caller passed in. Items exposes it, so entries added
        /// here are visible to the caller.
        /// </summary>
        private List<UdiLookupItem> _items;
        private readonly int _entityType;

        public UdiLookupItem SelectedItem { get; private set; }
        public List<UdiLookupItem> Items => _items;

        public UdiSelectForm(List<UdiLookupItem> items, int entityType)
        {
            _items = items;
            _entityType = entityType;

            this.Text = "Kullanıcı Tanımlı Bilgi Seç";
            this.Size = new Size(500, 400);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl);
            gridControl.MainView = gridView;
            gridControl.DataSource = _items;

            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsSelection.EnableAppearanceFocusedRow = true;
            // The grid is view-only and shows no new-item row, so new entries come only through
            // the add button.
            gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
            gridView.OptionsBehavior.Editable = false;

            gridView.Columns.AddRange(new GridColumn[]
            {
                new GridColumn { FieldName = "Code", Caption = "Kod", Visible = true, VisibleIndex = 0, Width = 150 },
                new GridColumn { FieldName = "Description", Caption = "Açıklama", Visible = true, VisibleIndex = 1 }
            });

            // Double-click and the OK button both go through SelectAndClose.
            gridView.DoubleClick += (s, e) => SelectAndClose();

            var panel = new Panel { Dock = DockStyle.Bottom, Height = 40 };

            btnAddNew = new SimpleButton { Text = "Yeni Ekle", Size = new Size(90, 28), Location = new Point(6, 6) };

            // Cancel carries DialogResult.Cancel, so it closes the dialog without setting
            // SelectedItem.
            btnOk = new SimpleButton { Text = "Tamam", DialogResult = DialogResult.OK, Size = new Size(80, 28), Location = new Point(320, 6) };
            btnCancel = new SimpleButton { Text = "Vazgeç", DialogResult = DialogResult.Cancel, Size = new Size(80, 28), Location = new Point(406, 6) };



            btnAddNew.Click += BtnAddNew_Click;

            btnOk.Click += (s, e) => SelectAndClose();

            panel.Controls.Add(btnAddNew);
            panel.Controls.Add(btnOk);
            panel.Controls.Add(btnCancel);

            this.Controls.Add(gridControl);
            this.Controls.Add(panel);

            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        private void BtnAddNew_Click(object sender, EventArgs e)
        {
            using (var addForm = new UdiAddForm())
            {
                if (addForm.ShowDialog(this) == DialogResult.OK)
                {
                    // A context opens only after the add dialog returns OK, and it is disposed
                    // once the save finishes.
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // The new record is tied to this dialog's entity type, marked active and
                        // not deleted, and stamped with the local time.
                        var newUdi = new UserDefinedInfo
                        {
                            Code = addForm.UdiCode,
                            Description = addForm.UdiDescription,
                            EntityType = _entityType,
                            IsActive = true,
                            CreatedDate = DateTime.Now,
                            IsDeleted = false
                        };
                        context.userDefinedInfos.Add(newUdi);
                        context.SaveChanges();

                        // Id is copied only after SaveChanges, once the insert has assigned the
                        // key.
                        var newItem = new UdiLookupItem
                        {
                            Id = newUdi.Id,
                            Code = newUdi.Code,
                            Description = newUdi.Description
                        };
                        _items.Add(newItem);

                        // Setting DataSource to null and back makes the grid reread the list,
                        // because List<T> raises no change notifications.
                        gridControl.DataSource = null;
                        gridControl.DataSource = _items;

                        // When the new row is found it gets focus, so pressing OK selects it. A
                        // negative handle means it was not found and focus stays where it was.
                        int rowHandle = gridView.LocateByValue("Id", newItem.Id);
                        if (rowHandle >= 0) gridView.FocusedRowHandle = rowHandle;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the focused row. With no row focused, SelectedItem becomes null and the dialog
        /// stays open.
        /// </summary>
        private void SelectAndClose()
        {
            SelectedItem = gridView.GetFocusedRow() as UdiLookupItem;
            if (SelectedItem != null)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }

    public class UdiAddForm : XtraForm
    {
        private TextEdit txtCode;
        private TextEdit txtDescription;
        private SimpleButton btnSave, btnCancel;

        /// <summary>
        /// Both values are trimmed. Once the dialog returns OK, Code is never blank, but
        /// Description may be empty.
        /// </summary>
        public string UdiCode => txtCode.Text.Trim();
        public string UdiDescription => txtDescription.Text.Trim();

        public UdiAddForm()
        {
            this.Text = "Yeni Kullanıcı Tanımlı Bilgi";
            this.Size = new Size(400, 180);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            var lblCode = new LabelControl { Text = "Kod:", Location = new Point(12, 18) };
            txtCode = new TextEdit { Location = new Point(100, 15), Size = new Size(270, 22) };
            // Input is capped at 50 characters for the code and 200 for the description.
            txtCode.Properties.MaxLength = 50;

            var lblDesc = new LabelControl { Text = "Açıklama:", Location = new Point(12, 50) };
            txtDescription = new TextEdit { Location = new Point(100, 47), Size = new Size(270, 22) };
            txtDescription.Properties.MaxLength = 200;

            // Save has no DialogResult, so its click handler can refuse to close while the code is
            // blank.
            btnSave = new SimpleButton { Text = "Kaydet", Size = new Size(80, 28), Location = new Point(200, 90) };
            btnCancel = new SimpleButton { Text = "Vazgeç", DialogResult = DialogResult.Cancel, Size = new Size(80, 28), Location = new Point(290, 90) };

            btnSave.Click += (s, e) =>
            {
                // Whitespace-only codes are rejected as well, and focus returns to the code field.
                if (string.IsNullOrWhiteSpace(txtCode.Text))
                {
                    BravatixMessageBox.ShowWarning("Kod alanı boş olamaz.");
                    txtCode.Focus();
                    return;
                }
                DialogResult = DialogResult.OK;
                Close();
            };

            this.Controls.AddRange(new Control[] { lblCode, txtCode, lblDesc, txtDescription, btnSave, btnCancel });
            this.AcceptButton = btnSave;
            this.CancelButton = btnCancel;
        }
    }
}
