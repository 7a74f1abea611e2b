/*
 * A read-only dialog listing one product's stock per warehouse, plus a consignment row when that
 * balance is positive. The constructor stores the product, sets the title from a localized format
 * string and builds an empty grid. LoadData overrides the base form's load step: it fills a
 * two-column DataTable from StockHelper, binds it, then captions and formats the generated
 * columns. SetReadOnlyMode leaves only the close button visible.
 */
using DevExpress.XtraLayout;
using WelroRex.Data;
using WelroRex.Forms.Base;
using System;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using System.Data;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
	public class StokDepoForm : BaseProcessForm
	{
		private readonly int _productId;
		private readonly string _productName;
		private GridControl _grid;
		private GridView _view;

		public StokDepoForm(int productId, string productName)
		{
			_productId = productId;
			_productName = productName;
			IsReadOnly = true;
			FormTitle = string.Format(LanguageManager.T("Form.StokDepo.Title"), _productName);
			Size = new System.Drawing.Size(500, 420);
			MinimumSize = new System.Drawing.Size(400, 320);
			// The grid is created here so it already exists whenever LoadData binds to it.
			BuildGrid();
		}

		private void BuildGrid()
		{
			_grid = new DevExpress.XtraGrid.GridControl();
			DevExpress.XtraGrid.Views.Grid.GridView gridView1;
			gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView(_grid);
			_view = gridView1;
			gridView1.Name = "gridView1";
			_grid.MainView = _view;
			_grid.Dock = System.Windows.Forms.DockStyle.Fill;
			_view.OptionsBehavior.Editable = false;
			_view.OptionsView.ShowGroupPanel = false;
			_view.OptionsView.ShowAutoFilterRow = false;
			_view.OptionsView.ColumnAutoWidth = true;
			// Filtering, sorting, grouping and column moving are turned off, so rows stay in the
			// order StockHelper returns them.
			_view.OptionsCustomization.AllowFilter = false;
			_view.OptionsCustomization.AllowSort = false;
			_view.OptionsCustomization.AllowGroup = false;
			_view.OptionsCustomization.AllowColumnMoving = false;
			Controls.Add(_grid);
		}

		protected override void LoadData()
		{
			try
			{
				var stocks = WelroRex.Helpers.StockHelper.GetProductStockByWarehouse(MainForm.ConnectionString, MainForm.ActiveCompanyId, _productId);
				decimal konsinye = WelroRex.Helpers.StockHelper.GetConsignmentBalance(MainForm.ConnectionString, MainForm.ActiveCompanyId, _productId);
				var dt = new DataTable();
				dt.Columns.Add("DepoAdi", typeof(string));
				dt.Columns.Add("StokMiktar", typeof(decimal));
				// Each item is a pair: Item1 is the warehouse name and Item2 its quantity.
				foreach (var col in stocks)
				{
					var depo = col.Item1;
					var miktar = col.Item2;
					var row = dt.NewRow();
					row["DepoAdi"] = depo;
					row["StokMiktar"] = miktar;
					dt.Rows.Add(row);
				}
				// A consignment balance of zero or below adds no row.
				if (konsinye > 0)
				{
					var row = dt.NewRow();
					row["DepoAdi"] = LanguageManager.T("Form.StokDepo.ColConsignment");
					row["StokMiktar"] = konsinye;
					dt.Rows.Add(row);
				}
				_grid.DataSource = dt;

				// No columns are declared, so the view creates them from the bound table. Each
				// lookup by field name is null-checked before styling.
				if (_view.Columns["DepoAdi"] != null)
				{
					_view.Columns["DepoAdi"].Caption = LanguageManager.T("Form.StokDepo.ColWarehouse");
					_view.Columns["DepoAdi"].Width = 200;
				}
				if (_view.Columns["StokMiktar"] != null)
				{
					_view.Columns["StokMiktar"].Caption = LanguageManager.T("Form.StokDepo.ColStock");
					_view.Columns["StokMiktar"].Width = 120;
					_view.Columns["StokMiktar"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
					_view.Columns["StokMiktar"].DisplayFormat.FormatString = "n2";
					// Sağa dayalı hizala
					_view.Columns["StokMiktar"].AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
					_view.Columns["StokMiktar"].AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
				}
			}
			catch (Exception ex)
			{
				// Shows the localized error together with the exception text, then closes the
				// dialog instead of leaving an empty grid.
				ShowError(LanguageManager.T("Form.StokDepo.LoadError") + "\n" + ex.Message, null);
				Close();
			}
		}

		/// <summary>
		/// Hides save and cancel and shows close; each button is checked for null first.
		/// </summary>
		protected override void SetReadOnlyMode()
		{
			if (btnSave != null) btnSave.Visible = false;
			if (btnCancel != null) btnCancel.Visible = false;
			if (btnClose != null) btnClose.Visible = true;
		}
	}
}
