/*
 * Base DevExpress form for other forms to derive from. It centers itself on screen and wraps the
 * message box, the loading indicator and exception catching, so subclasses report errors in one
 * localized format. The constructor runs designer setup before the virtual InitializeBaseForm
 * hook, so the size and icon are already set when an override runs. Both TryExecute overloads
 * catch any exception, show it, and signal failure through a bool or a fallback value.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms.Base
{
    public class BaseForm : XtraForm
    {
        private System.ComponentModel.IContainer components;

        public BaseForm()
        {
            InitializeComponent();
            // This is a virtual call from the constructor, so an override runs before the derived
            // class's constructor body and cannot rely on state set there.
            InitializeBaseForm();
        }

        protected virtual void InitializeBaseForm()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        protected void ShowError(string message, string title = null)
        {
            BravatixMessageBox.ShowError(message, title);
        }

        protected void ShowInfo(string message, string title = null)
        {
            BravatixMessageBox.ShowInfo(message, title);
        }

        protected void ShowWarning(string message, string title = null)
        {
            BravatixMessageBox.ShowWarning(message, title);
        }

        protected bool ShowConfirmation(string message, string title = null)
        {
            return BravatixMessageBox.AskQuestion(message, title);
        }

        protected void ShowSuccess(string message, string title = null)
        {
            BravatixMessageBox.ShowSuccess(message, title);
        }

        protected void ShowException(Exception ex, string customMessage = "")
        {
            // With no custom message the result is "<ErrorPrefix> <ex.Message>". Otherwise it is
            // the custom text, a blank line, then "<DetailPrefix> <ex.Message>". An empty string
            // counts as no custom message.
            var message = string.IsNullOrEmpty(customMessage)
                ? LanguageManager.T("BaseProcess.ErrorPrefix") + " " + ex.Message
                : customMessage + "\n\n" + LanguageManager.T("BaseProcess.DetailPrefix") + " " + ex.Message;
            BravatixMessageBox.ShowError(message);
        }

        protected void ShowLoading(string message = null)
        {
            BravatixLoadingForm.BeginLoading(this, message);
        }

        protected void HideLoading()
        {
            BravatixLoadingForm.EndLoading();
        }

        /// <summary>
        /// Returns true when the action completes, including when it is null. On an exception it
        /// shows errorMessage, or the localized default, plus the exception text, and returns false
        /// instead of rethrowing.
        /// </summary>
        protected bool TryExecute(Action action, string errorMessage = null)
        {
            try
            {
                if (action != null)
                {
                    action.Invoke();
                }
                return true;
            }
            catch (Exception ex)
            {
                ShowError((errorMessage ?? LanguageManager.T("BaseProcess.OperationError")) + "\n\n" + LanguageManager.T("BaseProcess.DetailPrefix") + " " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A null func returns defaultValue silently. A throwing func also returns defaultValue,
        /// after the message, so the result alone cannot tell a legitimate default from a failure.
        /// </summary>
        protected T TryExecute<T>(Func<T> func, T defaultValue = default, string errorMessage = null)
        {
            try
            {
                return func != null ? func.Invoke() : defaultValue;
            }
            catch (Exception ex)
            {
                ShowError((errorMessage ?? LanguageManager.T("BaseProcess.OperationError")) + "\n\n" + LanguageManager.T("BaseProcess.DetailPrefix") + " " + ex.Message);
                return defaultValue;
            }
        }

        /// <summary>
        /// Disposes the designer container only on explicit disposal, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BaseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Icon = WelroRex.Properties.Resources.AppIcon;
            this.Name = "BaseForm";
            this.Text = "BaseForm";
            this.ResumeLayout(false);
        }
    }
}
