/*
 * Lists the active company's bank movements in a grid and sends new, edit and delete actions
 * either to modal dialogs or to direct database deletes. LoadData left-joins bankMovements to
 * banks, then runs over every row in memory to build a display text and to normalize MovementType
 * from SlipType. A dropdown button offers four kinds of new slip, and each dialog refreshes the
 * list only when it closes with OK. Edit picks its dialog from the row's SlipType and falls back
 * to MovementType when SlipType is missing or not a defined enum value. Delete runs from the
 * toolbar or from Shift+Delete, while a plain Delete key is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
  /// <summary>
  /// Banka Fişleri listesi.
  /// </summary>
  public class BankaFisListForm : BaseListForm
  {
    /// <summary>
    /// Popup menu listing the kinds of new slip; it opens under _btnNewSlip when that button is
    /// clicked.
    /// </summary>
    private ContextMenuStrip _newSlipMenu;
    private DevExpress.XtraEditors.SimpleButton _btnNewSlip;
    /// <summary>
    /// Designer container; Dispose releases it only when it is non-null.
    /// </summary>
    private System.ComponentModel.IContainer components;

    protected override AppPermission? FormModule => AppPermission.BankSlips;

    public BankaFisListForm()
    {
      // Runs the designer setup first, so InitializeList adds its grid and button to a form whose
      // size and name are already set.
      InitializeComponent();
      InitializeList();
    }

    private void InitializeList()
    {
      // The grid is built in code and registered with the base class through SetGridControl.
      var grid = new DevExpress.XtraGrid.GridControl();
      var gridView = new GridView(grid);
      grid.Dock = DockStyle.Fill;
      grid.MainView = gridView;
      Controls.Add(grid);
      SetGridControl(grid, gridView);
      // Moving the grid to z-order index 0 makes WinForms dock it last, so DockStyle.Fill takes
      // only the space the other docked controls leave.
      Controls.SetChildIndex(grid, 0);

      // The key handler is attached only if the base class exposes a view.
      if (mainGridView != null)
      {
        mainGridView.KeyDown += MainGridView_KeyDown;
      }

      FormTitle = LanguageManager.T("Form.BankaFis.ListTitle");
      ShowAutoFilterRow = true;
      MultiSelect = false;
      ShowToolbar = true;
      // The standard New button is hidden because the dropdown button below replaces it.
      ShowNewButton = false;
      ShowEditButton = true;
      ShowDeleteButton = true;
      ShowRefreshButton = true;
      ShowPrintButton = false;

      // Yeni Fiş butonu (dropdown menü ile).
      AddNewSlipButton();
    }

    /// <summary>
    /// Builds four menu items that share one pattern: a padded localized label, a bold Tahoma font,
    /// a distinct colour and a matching SVG icon rendered at 18x18. Each item's click passes its
    /// BankSlipType to OpenNewSlip. No item is created for KasadanBankaya or KasadanKasaya.
    /// </summary>
    private void AddNewSlipButton()
    {
      _newSlipMenu = new ContextMenuStrip();
      _newSlipMenu.Font = new System.Drawing.Font("Tahoma", 9.5f);

      var incomingItem = new ToolStripMenuItem("  " + LanguageManager.T("Form.BankaFis.IncomingTransfer"));
      incomingItem.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
      incomingItem.ForeColor = System.Drawing.Color.FromArgb(0x2E, 0x7D, 0x32);
      var svgIn = WelroRex.Helpers.MenuIcons.GetColored("FilePlus", "#2E7D32");
      // When MenuIcons returns null, the item simply keeps no image and shows text only.
      if (svgIn != null) incomingItem.Image = new DevExpress.Utils.Svg.SvgBitmap(svgIn).Render(new System.Drawing.Size(18, 18));
      incomingItem.Click += (s, args) => OpenNewSlip(BankSlipType.GelenHavale);
      _newSlipMenu.Items.Add(incomingItem);

      var outgoingItem = new ToolStripMenuItem("  " + LanguageManager.T("Form.BankaFis.OutgoingTransfer"));
      outgoingItem.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
      outgoingItem.ForeColor = System.Drawing.Color.FromArgb(0xD3, 0x2F, 0x2F);
      var svgOut = WelroRex.Helpers.MenuIcons.GetColored("FilePlus", "#D32F2F");
      if (svgOut != null) outgoingItem.Image = new DevExpress.Utils.Svg.SvgBitmap(svgOut).Render(new System.Drawing.Size(18, 18));
      outgoingItem.Click += (s, args) => OpenNewSlip(BankSlipType.GidenHavale);
      _newSlipMenu.Items.Add(outgoingItem);

      var bankToCashItem = new ToolStripMenuItem("  " + LanguageManager.T("Form.BankaFis.BankToCash"));
      bankToCashItem.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
      bankToCashItem.ForeColor = System.Drawing.Color.FromArgb(0x15, 0x65, 0xC0);
      var svgBtC = WelroRex.Helpers.MenuIcons.GetColored("FilePlus", "#1565C0");
      if (svgBtC != null) bankToCashItem.Image = new DevExpress.Utils.Svg.SvgBitmap(svgBtC).Render(new System.Drawing.Size(18, 18));
      bankToCashItem.Click += (s, args) => OpenNewSlip(BankSlipType.BankadanKasaya);
      _newSlipMenu.Items.Add(bankToCashItem);

      // This label comes from the AccountTransfer resource group, not from the BankaFis keys.
      var bankToBankItem = new ToolStripMenuItem("  " + LanguageManager.T("Form.AccountTransfer.BankToBank"));
      bankToBankItem.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
      bankToBankItem.ForeColor = System.Drawing.Color.FromArgb(0x8E, 0x44, 0xAD);
      var svgBtB = WelroRex.Helpers.MenuIcons.GetColored("FilePlus", "#8E44AD");
      if (svgBtB != null) bankToBankItem.Image = new DevExpress.Utils.Svg.SvgBitmap(svgBtB).Render(new System.Drawing.Size(18, 18));
      bankToBankItem.Click += (s, args) => OpenNewSlip(BankSlipType.BankadanBankaya);
      _newSlipMenu.Items.Add(bankToBankItem);

      _btnNewSlip = new DevExpress.XtraEditors.SimpleButton();
      _btnNewSlip.Text = "+ " + LanguageManager.T("Form.BankaFis.NewSlip") + "  ▼";
      _btnNewSlip.Name = "btnNewSlip";
      _btnNewSlip.Size = new System.Drawing.Size(160, 34);
      _btnNewSlip.Appearance.Font = new System.Drawing.Font("Tahoma", 9.5f, System.Drawing.FontStyle.Bold);
      _btnNewSlip.Appearance.Options.UseFont = true;
      _btnNewSlip.Appearance.BackColor = System.Drawing.Color.FromArgb(0x29, 0x80, 0xB9);
      _btnNewSlip.Appearance.ForeColor = System.Drawing.Color.White;
      _btnNewSlip.Appearance.Options.UseBackColor = true;
      _btnNewSlip.Appearance.Options.UseForeColor = true;
      _btnNewSlip.ImageOptions.SvgImageSize = new System.Drawing.Size(16, 16);
      var svgNew = WelroRex.Helpers.MenuIcons.GetColored("FilePlus", "#FFFFFF");
      if (svgNew != null) _btnNewSlip.ImageOptions.SvgImage = svgNew;
      _btnNewSlip.Click += (s, args) =>
      {
        // Point(0, Height) anchors the menu at the button's bottom-left corner, so it drops down
        // below the button.
        _newSlipMenu.Show(_btnNewSlip, new System.Drawing.Point(0, _btnNewSlip.Height));
      };
      toolbarPanel.Controls.Add(_btnNewSlip);
      PriorityToolbarControls.Add(_btnNewSlip);
    }

    /// <summary>
    /// Maps each slip type to a dialog and a mode argument: GelenHavale opens BankaHavaleForm(0),
    /// GidenHavale opens BankaHavaleForm(1), BankadanKasaya opens AccountTransferForm(1) and
    /// BankadanBankaya opens AccountTransferForm(2). Any other type matches no case and does
    /// nothing. The using blocks dispose each dialog, because a form shown with ShowDialog is not
    /// disposed when it closes.
    /// </summary>
    private void OpenNewSlip(BankSlipType slipType)
    {
      switch (slipType)
      {
        case BankSlipType.GelenHavale:
          using (var frm = new BankaHavaleForm(0))
          {
            frm.StartPosition = FormStartPosition.CenterParent;
            if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
          }
          break;

        case BankSlipType.GidenHavale:
          using (var frm = new BankaHavaleForm(1))
          {
            frm.StartPosition = FormStartPosition.CenterParent;
            if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
          }
          break;

        case BankSlipType.BankadanKasaya:
          using (var frm = new AccountTransferForm(1))
          {
            frm.StartPosition = FormStartPosition.CenterParent;
            if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
          }
          break;

        case BankSlipType.BankadanBankaya:
          using (var frm = new AccountTransferForm(2))
          {
            frm.StartPosition = FormStartPosition.CenterParent;
            if (frm.ShowDialog(this) == DialogResult.OK) RefreshData();
          }
          break;
      }
    }

    /// <summary>
    /// Opens a new context for each load. With no active company, companyId becomes 0, so only rows
    /// whose CompanyId is 0 match. Rows are sorted newest date first, and ID descending breaks ties
    /// between movements on the same date.
    /// </summary>
    protected override void LoadData()
    {
      using (var db = new SuiteDbContext(MainForm.ConnectionString))
      {
        var companyId = MainForm.ActiveCompanyId ?? 0;
        // The join with DefaultIfEmpty is a left join: a movement whose BankId matches no bank
        // still appears, with BankName null.
        var rows = (from m in db.bankMovements
                    join b in db.banks on m.BankId equals b.ID into bj
                    from b in bj.DefaultIfEmpty()
                    where m.CompanyId == companyId
                    orderby m.MovementDate descending, m.ID descending
                    select new BankaFisRow
                    {
                      ID = m.ID,
                      BankId = m.BankId,
                      BankName = b != null ? b.BankName : null,
                      SlipNumber = m.SlipNumber,
                      MovementDate = m.MovementDate,
                      MovementType = m.MovementType,
                      SlipType = m.SlipType,
                      Amount = m.Amount,
                      Description = m.Description
                    }).ToList();

        // This step runs after ToList because the helpers call LanguageManager, which EF cannot
        // translate to SQL. The text must be computed before MovementType is overwritten, so that
        // its legacy fallback sees the stored value. Example: SlipType GelenHavale with stored
        // MovementType 2 shows the enum text, and MovementType becomes 1.
        foreach (var row in rows)
        {
          row.MovementTypeText = GetMovementTypeText(row.SlipType, row.Description, row.MovementType);
          row.MovementType = GetMovementTypeFromSlip(row.SlipType, row.MovementType);
        }

        mainGridControl.DataSource = new System.ComponentModel.BindingList<BankaFisRow>(rows);
      }
    }

    /// <summary>
    /// Adds seven columns, then hides every column in the view, including any added by the base
    /// class. It then shows only the six names in visibleCols, in that order, with VisibleIndex 0
    /// to 5. A name that is not found is skipped and uses up no index.
    /// </summary>
    protected override void ConfigureGridColumns()
    {
      base.ConfigureGridColumns();
      if (mainGridView == null) return;

      mainGridView.Columns.AddVisible("ID", "ID");
      mainGridView.Columns.AddVisible("SlipNumber", LanguageManager.T("Form.BankaFis.SlipNumber"));
      mainGridView.Columns.AddVisible("BankName", LanguageManager.T("Form.BankaFis.Bank"));
      mainGridView.Columns.AddVisible("MovementDate", LanguageManager.T("Form.BankaFis.Date"));
      mainGridView.Columns.AddVisible("MovementTypeText", LanguageManager.T("Form.BankaFis.Type"));
      mainGridView.Columns.AddVisible("Amount", LanguageManager.T("Form.BankaFis.Amount"));
      mainGridView.Columns.AddVisible("Description", LanguageManager.T("Form.BankaFis.Description"));

      // ID ve diğer gereksiz kolonları gizle.
      string[] visibleCols = { "SlipNumber", "BankName", "MovementDate", "MovementTypeText", "Amount", "Description" };
      foreach (DevExpress.XtraGrid.Columns.GridColumn col in mainGridView.Columns)
        col.Visible = false;

      int idx = 0;
      foreach (var colName in visibleCols)
      {
        var col = mainGridView.Columns[colName];
        if (col != null)
        {
          col.Visible = true;
          col.VisibleIndex = idx++;
        }
      }

      // ID gizlensin.
      var idCol = mainGridView.Columns["ID"];
      if (idCol != null) idCol.Visible = false;

      // Tutar sağa hizalanmış ve formatlanmış.
      var amountCol = mainGridView.Columns["Amount"];
      if (amountCol != null)
      {
        // The "n2" format shows two decimals with group separators from the current culture; for
        // example, 1234.5 appears as 1,234.50 under en-US.
        amountCol.DisplayFormat.FormatString = "n2";
        amountCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        amountCol.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
        amountCol.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
      }
    }

    /// <summary>
    /// Opens the selected row in a dialog chosen by its slip type. Only the two transfer kinds can
    /// be edited.
    /// </summary>
    protected override void OnEditRecord()
    {
      var selected = GetSelectedRecord<BankaFisRow>();
      if (selected == null)
      {
        ShowWarning(LanguageManager.T("BaseList.SelectEditRecord"));
        return;
      }

      // Fallback when SlipType is null or undefined: a MovementType of 2 means GidenHavale and any
      // other value means GelenHavale. Example: SlipType null with MovementType 2 opens
      // BankaHavaleForm(1, ID).
      var slipType = !selected.SlipType.HasValue || !System.Enum.IsDefined(typeof(BankSlipType), selected.SlipType.Value)
        ? (selected.MovementType == 2 ? BankSlipType.GidenHavale : BankSlipType.GelenHavale)
        : (BankSlipType)selected.SlipType.Value;

      switch (slipType)
      {
        case BankSlipType.GelenHavale:
          using (var frm = new BankaHavaleForm(0, selected.ID))
          {
            frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            if (frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
              RefreshData();
          }
          break;

        case BankSlipType.GidenHavale:
          using (var frm = new BankaHavaleForm(1, selected.ID))
          {
            frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            if (frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
              RefreshData();
          }
          break;

        // Transfer kinds only show a warning here; no dialog opens and nothing is refreshed.
        case BankSlipType.BankadanKasaya:
        case BankSlipType.BankadanBankaya:
        case BankSlipType.KasadanBankaya:
        case BankSlipType.KasadanKasaya:
          ShowWarning(LanguageManager.T("Form.BankaFis.UnsupportedEditType"));
          return;

        // Reached only for defined BankSlipType members not listed above, because slipType is cast
        // only after the IsDefined check; these rows open as incoming transfers.
        default:
          using (var frm = new BankaHavaleForm(0, selected.ID))
          {
            frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            if (frm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
              RefreshData();
          }
          break;
      }
    }

    /// <summary>
    /// Asks for confirmation with the row's ID, then deletes inside TryExecute and passes the
    /// DeleteError text along with the action. The record is looked up again by key in a new
    /// context, so the entity the grid row came from is not needed.
    /// </summary>
    protected override void OnDeleteRecord()
    {
      var selected = GetSelectedRecord<BankaFisRow>();
      if (selected == null)
      {
        ShowWarning(LanguageManager.T("BaseList.SelectDeleteRecord"));
        return;
      }

      if (!BravatixMessageBox.AskDelete(LanguageManager.T("Form.BankaFis.DeleteConfirm", selected.ID))) return;

      TryExecute(() =>
      {
        using (var db = new SuiteDbContext(MainForm.ConnectionString))
        {
          var movement = db.bankMovements.Find(selected.ID);
          // This return leaves only the lambda, so when the record has already gone, the success
          // message and the refresh are both skipped.
          if (movement == null) { ShowWarning(LanguageManager.T("Common.RecordNotFound")); return; }
          db.bankMovements.Remove(movement);
          db.SaveChanges();
        }
        ShowInfo(LanguageManager.T("Common.RecordDeleted"));
        RefreshData();
      }, LanguageManager.T("Form.BankaFis.DeleteError"));
    }

    /// <summary>
    /// Picks the label in priority order: the enum text for a defined SlipType, then a Turkish
    /// prefix at the start of the description, then the legacy MovementType code. An unknown code
    /// is shown as its number, so 5 displays as "5". StartsWith(string) compares using the current
    /// culture.
    /// </summary>
    private string GetMovementTypeText(int? slipType, string description, int movementType)
    {
      if (slipType.HasValue && System.Enum.IsDefined(typeof(BankSlipType), slipType.Value))
      {
        return LanguageManager.GetEnumText((BankSlipType)slipType.Value);
      }

      if (!string.IsNullOrEmpty(description))
      {
        if (description.StartsWith("Gelen Havale"))
          return LanguageManager.T("Form.BankaFis.IncomingTransfer");
        if (description.StartsWith("Giden Havale"))
          return LanguageManager.T("Form.BankaFis.OutgoingTransfer");
      }

      // Legacy fallback.
      switch (movementType)
      {
        case 2: return LanguageManager.T("Form.BankaFis.Payment");
        case 1: return LanguageManager.T("Form.BankaFis.Collection");
        default: return movementType.ToString();
      }
    }

    /// <summary>
    /// Only the two transfer kinds override the stored code (GelenHavale gives 1, GidenHavale gives
    /// 2). A null or undefined SlipType, and every other defined kind, keeps the legacy value.
    /// </summary>
    private int GetMovementTypeFromSlip(int? slipType, int legacyMovementType)
    {
      if (!slipType.HasValue) return legacyMovementType;

      if (!System.Enum.IsDefined(typeof(BankSlipType), slipType.Value))
        return legacyMovementType;

      switch ((BankSlipType)slipType.Value)
      {
        case BankSlipType.GelenHavale: return 1; // Tahsilat
        case BankSlipType.GidenHavale: return 2; // Ödeme
        default: return legacyMovementType;
      }
    }

    /// <summary>
    /// A plain Delete is marked Handled and SuppressKeyPress so the grid does not act on it.
    /// Shift+Delete repeats the toolbar delete flow, but its confirmation text carries no ID. All
    /// other keys pass through untouched. The outer catch reports exceptions raised outside
    /// TryExecute, such as ones from the selection lookup or the confirmation prompt.
    /// </summary>
    private void MainGridView_KeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        // Delete tuşu blokla — yanlışlıkla silmeyi önle.
        if (e.KeyCode == Keys.Delete)
        {
          if (!e.Shift)
          {
            e.Handled = true;
            e.SuppressKeyPress = true;
            return;
          }
          // Shift+Delete: Satır sil.
          var selected = GetSelectedRecord<BankaFisRow>();
          if (selected == null)
          {
            ShowWarning(Localization.LanguageManager.T("BaseList.SelectDeleteRecord"));
            return;
          }

          if (!BravatixMessageBox.AskDelete(Localization.LanguageManager.T("Form.BankaFis.DeleteRowConfirm"))) return;

          TryExecute(() =>
          {
            using (var db = new Data.SuiteDbContext(MainForm.ConnectionString))
            {
              var movement = db.bankMovements.Find(selected.ID);
              if (movement == null) { ShowWarning(Localization.LanguageManager.T("Common.RecordNotFound")); return; }
              db.bankMovements.Remove(movement);
              db.SaveChanges();
            }
            ShowInfo(Localization.LanguageManager.T("Common.RecordDeleted"));
            RefreshData();
          }, Localization.LanguageManager.T("Form.BankaFis.DeleteError"));
        }
      }
      catch (Exception ex) { ShowError(Localization.LanguageManager.T("Form.BankaFis.RowDeleteError") + " " + ex.Message); }
    }

    /// <summary>
    /// Releases components only during explicit disposal, and always calls base.Dispose so the base
    /// form releases its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Sets the form's design-time client size to 1073x568 and its caption. SuspendLayout and
    /// ResumeLayout batch these changes into one layout pass.
    /// </summary>
    protected void InitializeComponent()
    {
        this.SuspendLayout();
        //
        // BankaFisListForm
        //
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.ClientSize = new System.Drawing.Size(1073, 568);
        this.Name = "BankaFisListForm";
        this.Text = "Banka Fişleri";
        this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Flat row the grid binds to, filled by the projection in LoadData. After loading,
    /// MovementType holds the normalized code, 1 for incoming and 2 for outgoing transfers, while
    /// SlipType stays null for rows stored without a slip type.
    /// </summary>
    private class BankaFisRow
    {
      public int ID { get; set; }
      public int BankId { get; set; }
      public string BankName { get; set; }
      public string SlipNumber { get; set; }
      public DateTime MovementDate { get; set; }
      public int MovementType { get; set; }
      public int? SlipType { get; set; }
      public string MovementTypeText { get; set; }
      public decimal Amount { get; set; }
      public string Description { get; set; }
    }
  }
}
