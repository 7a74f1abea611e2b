/*
 * Declares the static connection string that the forms here pass to each SuiteDbContext they open;
 * it starts as an empty string until something assigns it.
 */
using WelroRex.Data;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Microsoft.Win32;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using WelroRex.Helpers;
using DevExpress.XtraTab;
using DevExpress.XtraReports.UI;
using WelroRex.Properties;
using System.Security.Principal;
using Newtonsoft.Json;

namespace WelroRex
{
    public partial class MainForm : XtraForm
    {
        public static string ConnectionString = "";
    }
}
