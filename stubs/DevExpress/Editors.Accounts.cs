// Stand-in for DevExpress WinForms: the editor members the current-account screens call (the firm card's designer
// code initialises its tab control like its other components). No DevExpress code is used.
using System.ComponentModel;

namespace DevExpress.XtraTab
{
    public partial class XtraTabControl : ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();

        public void EndInit() => ResumeLayout();
    }
}
