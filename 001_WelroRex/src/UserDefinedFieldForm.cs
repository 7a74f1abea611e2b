/*
 * Holds the id, code and description of one user-defined info entry as a plain data item.
 */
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
    public class UdiGridItem
    {
        public int UserDefinedInfoId { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
