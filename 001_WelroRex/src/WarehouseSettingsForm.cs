/*
 * A fixed-size dialog for switching two per-company warehouse options, location tracking and
 * picking order, and storing them in the database. The constructor builds every control and layout
 * item in code. On load, the form copies the cached settings from MainForm into the toggles, and
 * UpdatePickingState keeps picking order off and disabled whenever location tracking is off. Save
 * finds or creates the company's settings row, copies both toggle states and audit fields into it,
 * commits, and asks MainForm to reload its cache before closing with OK, while Cancel just closes
 * with Cancel.
 */
using System;
using System.Linq;
using DevExpress.XtraEditors;
using WelroRex.Helpers;
using WelroRex.Data;

namespace WelroRex
{
    /// <summary>
    /// Shown as a dialog whose DialogResult tells the caller whether the settings were saved (OK)
    /// or left alone (Cancel).
    /// </summary>
    public class WarehouseSettingsForm : DevExpress.XtraEditors.XtraForm
    {
        private DevExpress.XtraLayout.LayoutControl layoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        
        private DevExpress.XtraEditors.ToggleSwitch toggleLocationTracking;
        private DevExpress.XtraEditors.ToggleSwitch togglePickingOrder;
        private DevExpress.XtraEditors.LabelControl lblLocationInfo;
        private DevExpress.XtraEditors.LabelControl lblPickingInfo;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        
        private DevExpress.XtraLayout.LayoutControlItem lciLocationTracking;
        private DevExpress.XtraLayout.LayoutControlItem lciLocationInfo;
        private DevExpress.XtraLayout.LayoutControlItem lciPickingOrder;
        private DevExpress.XtraLayout.LayoutControlItem lciPickingInfo;
        private DevExpress.XtraLayout.LayoutControlItem lciBtnSave;
        private DevExpress.XtraLayout.LayoutControlItem lciBtnCancel;
        
        /// <summary>
        /// Only builds the UI; reading the stored settings waits for the Load event so a missing
        /// active company can close the form before it is used.
        /// </summary>
        public WarehouseSettingsForm()
        {
            InitForm();
        }
        
        private void InitForm()
        {
            Text = Localization.LanguageManager.T("Form.WarehouseSettings.Title");
            Size = new System.Drawing.Size(500, 320);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            
            // Create LayoutControl
            layoutControl = new DevExpress.XtraLayout.LayoutControl();
            layoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            
            Root = layoutControl.Root;
            Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            Root.Padding = new DevExpress.XtraLayout.Utils.Padding(12, 12, 12, 12);
            
            // Toggle Switches
            toggleLocationTracking = new DevExpress.XtraEditors.ToggleSwitch();
            toggleLocationTracking.StyleController = layoutControl;
            toggleLocationTracking.Properties.OnText = Localization.LanguageManager.T("Common.Active");
            toggleLocationTracking.Properties.OffText = Localization.LanguageManager.T("Common.Passive");
            // Hooking Toggled here makes turning tracking off immediately clear and disable the
            // picking toggle, so picking order can never be saved as on while tracking is off.
            toggleLocationTracking.Toggled += (s, e) => { UpdatePickingState(); };
            
            lblLocationInfo = new DevExpress.XtraEditors.LabelControl();
            lblLocationInfo.StyleController = layoutControl;
            lblLocationInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            lblLocationInfo.Appearance.ForeColor = System.Drawing.Color.Gray;
            lblLocationInfo.Appearance.Font = new System.Drawing.Font("Tahoma", 8F);
            lblLocationInfo.Text = Localization.LanguageManager.T("Form.WarehouseSettings.LocationTrackingInfo");
            
            togglePickingOrder = new DevExpress.XtraEditors.ToggleSwitch();
            togglePickingOrder.StyleController = layoutControl;
            togglePickingOrder.Properties.OnText = Localization.LanguageManager.T("Common.Active");
            togglePickingOrder.Properties.OffText = Localization.LanguageManager.T("Common.Passive");
            
            lblPickingInfo = new DevExpress.XtraEditors.LabelControl();
            lblPickingInfo.StyleController = layoutControl;
            lblPickingInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            lblPickingInfo.Appearance.ForeColor = System.Drawing.Color.Gray;
            lblPickingInfo.Appearance.Font = new System.Drawing.Font("Tahoma", 8F);
            lblPickingInfo.Text = Localization.LanguageManager.T("Form.WarehouseSettings.PickingOrderInfo");
            
            // Buttons
            btnSave = new DevExpress.XtraEditors.SimpleButton();
            btnSave.StyleController = layoutControl;
            btnSave.Text = Localization.LanguageManager.T("Common.Save");
            btnSave.Click += BtnSave_Click;
            
            btnCancel = new DevExpress.XtraEditors.SimpleButton();
            btnCancel.StyleController = layoutControl;
            btnCancel.Text = Localization.LanguageManager.T("Common.Cancel");
            btnCancel.Click += (s, e) => { DialogResult = System.Windows.Forms.DialogResult.Cancel; Close(); };
            
            // Layout Items
            lciLocationTracking = Root.AddItem(Localization.LanguageManager.T("Form.WarehouseSettings.LocationTracking") + ":", toggleLocationTracking);
            // Info labels take an empty caption with the caption hidden and a fixed 30-pixel
            // height; the 0 width leaves their width free to follow the form.
            lciLocationInfo = Root.AddItem("", lblLocationInfo);
            lciLocationInfo.TextVisible = false;
            lciLocationInfo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciLocationInfo.MinSize = new System.Drawing.Size(0, 30);
            lciLocationInfo.MaxSize = new System.Drawing.Size(0, 30);
            
            lciPickingOrder = Root.AddItem(Localization.LanguageManager.T("Form.WarehouseSettings.PickingOrder") + ":", togglePickingOrder);
            lciPickingInfo = Root.AddItem("", lblPickingInfo);
            lciPickingInfo.TextVisible = false;
            lciPickingInfo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciPickingInfo.MinSize = new System.Drawing.Size(0, 30);
            lciPickingInfo.MaxSize = new System.Drawing.Size(0, 30);
            
            // Spacer
            var spacer = new DevExpress.XtraLayout.EmptySpaceItem();
            // Without an explicit position each AddItem goes below the previous item, and this
            // empty space item takes up the leftover height between the options and the buttons.
            Root.AddItem(spacer);
            
            // Equal min and max sizes pin the buttons at a fixed size, 120 by 32 for Save and 100
            // by 32 for Cancel.
            lciBtnSave = Root.AddItem("", btnSave);
            lciBtnSave.TextVisible = false;
            lciBtnSave.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciBtnSave.MaxSize = new System.Drawing.Size(120, 32);
            lciBtnSave.MinSize = new System.Drawing.Size(120, 32);
            
            lciBtnCancel = Root.AddItem("", btnCancel);
            lciBtnCancel.TextVisible = false;
            lciBtnCancel.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciBtnCancel.MaxSize = new System.Drawing.Size(100, 32);
            lciBtnCancel.MinSize = new System.Drawing.Size(100, 32);
            
            Controls.Add(layoutControl);
            
            // Settings are read in Load rather than the constructor so that Close can end the
            // dialog right after a warning.
            Load += Form_Load;
        }
        
        private void Form_Load(object sender, EventArgs e)
        {
            // With no active company there is no settings row to edit, and Save would fail on
            // ActiveCompanyId.Value, so the form warns and closes at once.
            if (!MainForm.ActiveCompanyId.HasValue)
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Form.Warehouse.NoActiveCompany"));
                Close();
                return;
            }
            
            var settings = MainForm.ActiveCompanySettings;
            // When there is no cached settings object, both toggles keep their default off state.
            if (settings != null)
            {
                toggleLocationTracking.IsOn = settings.LocationTrackingEnabled;
                togglePickingOrder.IsOn = settings.PickingOrderEnabled;
            }
            
            // Called after the values are assigned, so a stored state with picking on but tracking
            // off is shown, and later saved, with picking off.
            UpdatePickingState();
        }
        
        /// <summary>
        /// Example: tracking off gives picking disabled and forced to false; tracking on only
        /// re-enables it and leaves its value as is, so switching tracking off and back on leaves
        /// picking off until the user turns it on again.
        /// </summary>
        private void UpdatePickingState()
        {
            togglePickingOrder.Enabled = toggleLocationTracking.IsOn;
            if (!toggleLocationTracking.IsOn)
            {
                togglePickingOrder.IsOn = false;
            }
        }
        
        private void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // A fresh context is opened for each save and disposed by the using block once the
                // write and the cache reload are done.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Settings tablosunda kaydı bul veya oluştur
                    var settings = context.companySettings.FirstOrDefault(s => s.CompanyId == MainForm.ActiveCompanyId);
                    
                    // If no row matches the active company, a new one is created with CreatedBy
                    // set and added to the set; the assignments below fill it in, and SaveChanges
                    // inserts it instead of updating.
                    if (settings == null)
                    {
                        settings = new Core.Entities.CompanySettings
                        {
                            CompanyId = MainForm.ActiveCompanyId.Value,
                            CreatedBy = MainForm.ActiveUserLogin
                        };
                        context.companySettings.Add(settings);
                    }
                    
                    // Değerleri güncelle
                    settings.LocationTrackingEnabled = toggleLocationTracking.IsOn;
                    settings.PickingOrderEnabled = togglePickingOrder.IsOn;
                    // Audit fields are written on every save, insert or update, using local time.
                    settings.ModifiedDate = DateTime.Now;
                    settings.ModifiedBy = MainForm.ActiveUserLogin;
                    
                    // Commits the insert or update in one call; the cache reload that follows runs
                    // only once this has succeeded.
                    context.SaveChanges();
                    
                    // MainForm'daki cache'i de yenile
                    MainForm.LoadCompanySettings();
                }
                
                // Reached only when both saving and reloading the cache finished without an
                // exception.
                BravatixMessageBox.ShowSuccess(Localization.LanguageManager.T("Form.WarehouseSettings.SaveSuccess"));
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // Any exception from opening the context, saving or reloading lands here. The
                // dialog stays open with the user's toggle choices so they can retry or cancel.
                BravatixMessageBox.ShowError(Localization.LanguageManager.T("Form.WarehouseSettings.SaveError") + ": " + ex.Message);
            }
        }
    }
}
