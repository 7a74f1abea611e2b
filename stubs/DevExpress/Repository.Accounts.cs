// Stand-in for DevExpress WinForms: the editor settings the current-account screens call (the firm card's spin
// editors set their masks through MaskSettings). No DevExpress code is used.
using System.Collections.Generic;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Mask settings by name; "mask" is the edit mask of the editor's Mask (numeric on spin editors).</summary>
    public partial class MaskSettingsCollection
    {
        private readonly RepositoryItemTextEdit owner;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal MaskSettingsCollection(RepositoryItemTextEdit owner) => this.owner = owner;

        public void Set(string name, object value)
        {
            values[name] = value;
            if (name == "mask")
            {
                owner.Mask.EditMask = value as string;
                if (owner is RepositoryItemSpinEdit) owner.Mask.MaskType = MaskType.Numeric;
            }
        }

        public object Get(string name) => values.TryGetValue(name, out var value) ? value : null;
    }

    public partial class RepositoryItemTextEdit
    {
        private MaskSettingsCollection maskSettings;

        public MaskSettingsCollection MaskSettings => maskSettings ?? (maskSettings = new MaskSettingsCollection(this));
    }
}
