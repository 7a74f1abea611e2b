// Part of the DevExpress stand-in (stubs/DevExpress): grid members the shared screen classes call: the
// embedded record navigator, double-click on the grid, visible columns, the filter editor, RowUpdated, export to
// xlsx / pdf / csv / html and the print preview (through DevExpress.XtraPrinting.GridExporter in Printing.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraEditors
{
    public enum NavigatorButtonsTextLocation { None, Begin, Center, End }

    /// <summary>One button of a record navigator.</summary>
    public partial class NavigatorButton
    {
        internal event EventHandler Changed;
        private bool visible = true, enabled = true;

        internal NavigatorButton(string glyph, string hint)
        {
            Glyph = glyph;
            Hint = hint;
        }

        internal string Glyph { get; }
        public string Hint { get; set; }
        public object Tag { get; set; }
        public bool Visible { get { return visible; } set { visible = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }

    /// <summary>The navigator's buttons: moving (First ... Last) and editing (Append ... CancelEdit).</summary>
    public partial class NavigatorButtons
    {
        internal NavigatorButtons()
        {
            First = new NavigatorButton("|◀", "First");
            PrevPage = new NavigatorButton("◀◀", "Previous page");
            Prev = new NavigatorButton("◀", "Previous");
            Next = new NavigatorButton("▶", "Next");
            NextPage = new NavigatorButton("▶▶", "Next page");
            Last = new NavigatorButton("▶|", "Last");
            Append = new NavigatorButton("+", "Append");
            Remove = new NavigatorButton("−", "Delete");
            Edit = new NavigatorButton("✎", "Edit");
            EndEdit = new NavigatorButton("✔", "End edit");
            CancelEdit = new NavigatorButton("✖", "Cancel edit");
        }

        public NavigatorButton First { get; }
        public NavigatorButton PrevPage { get; }
        public NavigatorButton Prev { get; }
        public NavigatorButton Next { get; }
        public NavigatorButton NextPage { get; }
        public NavigatorButton Last { get; }
        public NavigatorButton Append { get; }
        public NavigatorButton Remove { get; }
        public NavigatorButton Edit { get; }
        public NavigatorButton EndEdit { get; }
        public NavigatorButton CancelEdit { get; }

        /// <summary>Font and colours of the buttons and the record text.</summary>
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        internal IEnumerable<NavigatorButton> All =>
            new[] { First, PrevPage, Prev, Next, NextPage, Last, Append, Remove, Edit, EndEdit, CancelEdit };
    }

    /// <summary>
    /// Bar under a grid with buttons that move the focused row and a text such as "Kayıt 3 / 10" (TextStringFormat,
    /// {0} the focused record, {1} the record count).
    /// </summary>
    public partial class ControlNavigator : Panel
    {
        private readonly FlowLayoutPanel bar;
        private readonly Label text;
        private NavigatorButtonsTextLocation textLocation = NavigatorButtonsTextLocation.None;
        private string textStringFormat = "Record {0} of {1}";

        internal ControlNavigator()
        {
            Dock = DockStyle.Bottom;
            Height = 28;
            Buttons = new NavigatorButtons();
            bar = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight, WrapContents = false, Padding = new Padding(2) };
            text = new Label { AutoSize = true, Margin = new Padding(8, 4, 4, 0), TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(bar);
            foreach (var b in Buttons.All) b.Changed += (s, e) => Build();
            Buttons.Appearance.Changed += (s, e) => Build();
            Build();
        }

        internal Func<int> Position;
        internal Func<int> Count;
        internal Action<NavigatorButton> Pressed;

        public NavigatorButtons Buttons { get; }

        public NavigatorButtonsTextLocation TextLocation
        {
            get { return textLocation; }
            set { textLocation = value; Build(); }
        }

        public string TextStringFormat
        {
            get { return textStringFormat; }
            set { textStringFormat = value ?? string.Empty; UpdateText(); }
        }

        /// <summary>The record text as shown ("Kayıt 3 / 10").</summary>
        public string RecordText => text.Text;

        /// <summary>Presses a button as the user would.</summary>
        public void PerformClick(NavigatorButton button) => Pressed?.Invoke(button);

        private void Build()
        {
            bar.SuspendLayout();
            bar.Controls.Clear();
            var font = Buttons.Appearance.HasFont ? Buttons.Appearance.Font : Font;
            if (textLocation == NavigatorButtonsTextLocation.Begin) bar.Controls.Add(text);
            foreach (var b in Buttons.All.Where(x => x.Visible))
            {
                var nb = b;
                var button = new Button
                {
                    Text = b.Glyph,
                    Enabled = b.Enabled,
                    Font = font,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    MinimumSize = new Size(28, 22),
                    Margin = new Padding(1),
                    TabStop = false,
                    FlatStyle = FlatStyle.Flat
                };
                button.Click += (s, e) => Pressed?.Invoke(nb);
                bar.Controls.Add(button);
            }
            if (textLocation == NavigatorButtonsTextLocation.End || textLocation == NavigatorButtonsTextLocation.Center) bar.Controls.Add(text);
            text.Font = font;
            text.Visible = textLocation != NavigatorButtonsTextLocation.None;
            Height = Math.Max(28, TextRenderer.MeasureText("Ag", font).Height + 14);
            bar.ResumeLayout();
            UpdateText();
        }

        internal void UpdateText()
        {
            var count = Count?.Invoke() ?? 0;
            var position = Position?.Invoke() ?? -1;
            try
            {
                text.Text = string.Format(textStringFormat, position >= 0 ? position + 1 : 0, count);
            }
            catch (FormatException)
            {
                text.Text = textStringFormat;
            }
        }
    }
}

namespace DevExpress.XtraGrid
{
    /// <summary>The grid's own navigator: moves the main view's focused row.</summary>
    public partial class GridControlNavigator : ControlNavigator
    {
    }

    public partial class GridControl
    {
        private GridControlNavigator navigator;
        private bool useEmbeddedNavigator;
        private bool doubleClickWired;

        /// <summary>Shows the record navigator under the rows.</summary>
        public bool UseEmbeddedNavigator
        {
            get { return useEmbeddedNavigator; }
            set
            {
                useEmbeddedNavigator = value;
                if (value || navigator != null) EmbeddedNavigator.Visible = value;
            }
        }

        public GridControlNavigator EmbeddedNavigator
        {
            get
            {
                if (navigator == null)
                {
                    navigator = new GridControlNavigator { Visible = useEmbeddedNavigator };
                    navigator.Count = () => (MainView as GridView)?.RowCount ?? 0;
                    navigator.Position = () => (MainView as GridView)?.FocusedRowHandle ?? -1;
                    navigator.Pressed = Navigate;
                    Controls.Add(navigator);
                    Table.BringToFront();
                    Table.RowsAdded += (s, e) => navigator.UpdateText();
                    Table.RowsRemoved += (s, e) => navigator.UpdateText();
                    Table.CurrentCellChanged += (s, e) => navigator.UpdateText();
                    if (MainView is GridView view) view.FocusedRowChanged += (s, e) => navigator.UpdateText();
                    navigator.UpdateText();
                }
                return navigator;
            }
        }

        private void Navigate(NavigatorButton button)
        {
            var view = MainView as GridView;
            if (view == null || view.RowCount == 0) return;
            var page = Math.Max(1, Table.DisplayedRowCount(false));
            var b = navigator.Buttons;
            // Only the six moving buttons move the focus here; Append, Remove, Edit, EndEdit and
            // CancelEdit fall through and just refresh the record text. In DevExpress those
            // buttons add a record, delete the focused one, and start, post or cancel its editing.
            if (button == b.First) view.MoveFirst();
            else if (button == b.Last) view.MoveLast();
            else if (button == b.Next) view.MoveNext();
            else if (button == b.Prev) view.MovePrev();
            else if (button == b.NextPage) view.FocusedRowHandle = Math.Min(view.RowCount - 1, Math.Max(0, view.FocusedRowHandle) + page);
            else if (button == b.PrevPage) view.FocusedRowHandle = Math.Max(0, view.FocusedRowHandle - page);
            if (view.FocusedRowHandle >= 0) view.MakeRowVisible(view.FocusedRowHandle);
            navigator.UpdateText();
        }

        /// <summary>A double click on the rows is a double click on the grid control (DevExpress raises both).</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (doubleClickWired) return;
            doubleClickWired = true;
            Table.DoubleClick += (s, args) => OnDoubleClick(args);
        }

        public void ExportToXlsx(string filePath) => ExportView().ExportToXlsx(filePath);

        public void ExportToPdf(string filePath) => ExportView().ExportToPdf(filePath);

        public void ExportToCsv(string filePath) => ExportView().ExportToCsv(filePath);

        public void ExportToHtml(string filePath) => ExportView().ExportToHtml(filePath);

        public void ShowPrintPreview() => ExportView().ShowPrintPreview();

        public void Print() => ExportView().Print();

        private GridView ExportView()
        {
            var view = MainView as GridView;
            if (view == null) throw new InvalidOperationException("The grid has no GridView to export.");
            return view;
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public partial class GridColumnReadOnlyCollection : ReadOnlyCollection<GridColumn>
    {
        public GridColumnReadOnlyCollection(IList<GridColumn> columns) : base(columns)
        {
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public partial class RowObjectEventArgs : EventArgs
    {
        public RowObjectEventArgs(int rowHandle, object row)
        {
            RowHandle = rowHandle;
            Row = row;
        }

        public int RowHandle { get; }
        public object Row { get; }
    }

    public delegate void RowObjectEventHandler(object sender, RowObjectEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridOptionsMenu : ViewOptionsBase
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
        public bool EnableGroupPanelMenu { get; set; } = true;
        public bool ShowAutoFilterRowItem { get; set; } = true;
    }

    public partial class GridView
    {
        private RowObjectEventHandler rowUpdated;
        private int modifiedRowHandle = GridControl.InvalidRowHandle;
        private bool rowUpdatedWired;

        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();

        /// <summary>The shown columns, in their order.</summary>
        public GridColumnReadOnlyCollection VisibleColumns =>
            new GridColumnReadOnlyCollection(Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList());

        /// <summary>Raised when the user leaves a row whose cells were changed (or UpdateCurrentRow posts it).</summary>
        public event RowObjectEventHandler RowUpdated
        {
            add
            {
                WireRowUpdated();
                rowUpdated += value;
            }
            remove { rowUpdated -= value; }
        }

        private void WireRowUpdated()
        {
            if (rowUpdatedWired) return;
            rowUpdatedWired = true;
            CellValueChanged += (s, e) => modifiedRowHandle = e.RowHandle;
            FocusedRowChanged += (s, e) =>
            {
                if (modifiedRowHandle != GridControl.InvalidRowHandle && modifiedRowHandle == e.PrevFocusedRowHandle) RaiseRowUpdated();
            };
        }

        private void RaiseRowUpdated()
        {
            var handle = modifiedRowHandle;
            modifiedRowHandle = GridControl.InvalidRowHandle;
            rowUpdated?.Invoke(this, new RowObjectEventArgs(handle, GetRow(handle)));
        }

        /// <summary>Focuses the grid's rows.</summary>
        public bool Focus() => Grid != null && Grid.Table.Focus();

        /// <summary>Opens the search box above the rows (this stand-in's filter editor) and puts the cursor in it.</summary>
        public void ShowFilterEditor(GridColumn defaultColumn)
        {
            // In this stub, defaultColumn is ignored and the find panel opens. In DevExpress,
            // ShowFilterEditor opens the filter editor dialog, which builds filter criteria, and
            // defaultColumn is the column that its new conditions start with.
            if (Grid == null) return;
            ShowFindPanel();
            Grid.FindBox.Focus();
        }

        // ---- export and print: the shown columns and rows, with the texts the grid shows ----

        public void ExportToXlsx(string filePath) => GridExporter.ExportToXlsx(ExportTable(), filePath);

        public void ExportToPdf(string filePath) => GridExporter.ExportToPdf(ExportTable(), filePath);

        public void ExportToCsv(string filePath) => GridExporter.ExportToCsv(ExportTable(), filePath);

        public void ExportToHtml(string filePath) => GridExporter.ExportToHtml(ExportTable(), filePath);

        public void ShowPrintPreview() => GridExporter.ShowPrintPreview(ExportTable(), Grid?.FindForm());

        public void Print() => GridExporter.Print(ExportTable());

        /// <summary>The shown columns and rows as the grid shows them (values, texts and column formats).</summary>
        internal GridExportTable ExportTable()
        {
            var table = new GridExportTable { Title = Grid?.FindForm()?.Text ?? string.Empty };
            var columns = VisibleColumns.ToList();
            foreach (var c in columns)
            {
                table.Columns.Add(new GridExportColumn
                {
                    Caption = c.GetCaption(),
                    Width = Math.Max(20, c.Width),
                    ValueType = Nullable.GetUnderlyingType(c.ColumnType) ?? c.ColumnType,
                    FormatString = c.DisplayFormat.FormatString,
                    Summary = c.SummaryItem.SummaryType == Data.SummaryItemType.None ? null : c.SummaryItem.SummaryText
                });
            }
            for (var h = 0; h < RowCount; h++)
            {
                var row = new GridExportRow();
                foreach (var c in columns)
                {
                    row.Values.Add(GetRowCellValue(h, c));
                    row.Texts.Add(GetRowCellDisplayText(h, c));
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
