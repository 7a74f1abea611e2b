/*
 * Lets the user choose a SQL Server, database and credentials, test them, and store them in the
 * INI section Veritabani_Ayarlari. On load, the saved values fill the fields and a thread-pool
 * search for network servers starts. Its results come back to the UI thread through BeginInvoke.
 * Save and Test both connect to master through BuildConnectionStringFor. Save also makes sure the
 * database exists and writes the INI only after that succeeds.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
    public partial class DBAyarForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Set only inside the UI-thread callback, after the server list has been filled, so a
        /// later call to DiscoverSqlServersAsync skips a second network search.
        /// </summary>
        private bool _serversLoaded = false;
        /// <summary>
        /// Uses the static iniFilePath from the designer part, which is initialized before any
        /// instance field.
        /// </summary>
        private IniFile iniFile = new IniFile(iniFilePath);

        public DBAyarForm()
        {
            InitializeComponent();
        }

        private void ApplyLocalization()
        {
            Text = LanguageManager.T("Form.Settings.DbSettingsTitle");
            labelControl1.Text = LanguageManager.T("Form.Settings.Server");
            labelControl2.Text = LanguageManager.T("Form.Settings.Database");
            labelControl3.Text = LanguageManager.T("Form.Settings.UserName");
            labelControl4.Text = LanguageManager.T("Form.Settings.Password");
            btnSave.Text = LanguageManager.T("Common.Save");
            btnTest.Text = LanguageManager.T("Form.Settings.TestConnection");
        }

        private void DBAyarForm_Load(object sender, EventArgs e)
        {
            ApplyLocalization();

            string UserName = iniFile.Read("Veritabani_Ayarlari", "KullaniciAdi");
            // The password is kept in protected form in the INI, so it is unprotected before
            // display. Save writes it back through Protect.
            string Password = CredentialProtector.Unprotect(iniFile.Read("Veritabani_Ayarlari", "Sifre"));
            string Server = iniFile.Read("Veritabani_Ayarlari", "Server");
            string Database = iniFile.Read("Veritabani_Ayarlari", "Veritabani");

            txtUserName.Text = UserName;
            txtPassword.Text = Password;
            cmbServer.Text = Server;
            txtDatabase.Text = string.IsNullOrEmpty(Database) ? "WelroRex" : Database;

            DiscoverSqlServersAsync();
        }

        private void DiscoverSqlServersAsync()
        {
            if (_serversLoaded)
            {
                return;
            }

            lblStatus.Text = LanguageManager.T("Form.Settings.SearchingSqlServer");
            lblStatus.ForeColor = System.Drawing.Color.Gray;
            // This placeholder item shows that the search is running. It is replaced when the
            // results arrive.
            cmbServer.Properties.Items.Clear();
            cmbServer.Properties.Items.Add(LanguageManager.T("Form.Settings.SearchingSqlServer"));

            // The enumerator blocks while it waits for network replies, so it runs off the UI
            // thread. Nothing in this lambda touches controls except through BeginInvoke.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var servers = new List<string>();
                try
                {
                    var enumerator = SqlDataSourceEnumerator.Instance;
                    var dataTable = enumerator.GetDataSources();

                    foreach (DataRow row in dataTable.Rows)
                    {
                        string serverName = row["ServerName"]?.ToString();
                        string instanceName = row["InstanceName"]?.ToString();

                        // Rows without a server name are dropped. For example, ServerName PC1 with
                        // InstanceName SQLEXPRESS becomes PC1\SQLEXPRESS, and PC1 alone when there
                        // is no instance.
                        if (!string.IsNullOrEmpty(serverName))
                        {
                            // Format: Server\Instance or just Server
                            string fullName = string.IsNullOrEmpty(instanceName)
                                ? serverName
                                : $"{serverName}\\{instanceName}";
                            servers.Add(fullName);
                        }
                    }
                }
                catch
                {
                }

                // Any enumeration error is ignored and keeps whatever was gathered so far. The
                // local server "." is then put first unless a local form is already listed, so the
                // list always holds at least one entry.
                if (!servers.Any(s => s.Equals(".", StringComparison.OrdinalIgnoreCase)
                    || s.Equals("(local)", StringComparison.OrdinalIgnoreCase)
                    || s.StartsWith("localhost", StringComparison.OrdinalIgnoreCase)))
                {
                    servers.Insert(0, ".");
                }

                try
                {
                // Controls can only be changed on the UI thread. If the form was closed or
                // disposed before the search finished, BeginInvoke throws and the catches below
                // drop the result.
                BeginInvoke(new Action(() =>
                {
                    string currentValue = cmbServer.Text;
                    cmbServer.Properties.Items.Clear();

                    foreach (string srv in servers)
                    {
                        cmbServer.Properties.Items.Add(srv);
                    }

                    // A value loaded from the INI or typed by the user is kept. Otherwise a single
                    // entry is chosen directly and several entries open the dropdown. Example: the
                    // search finds only PC1, "." is added, Count is 2, so the popup opens.
                    if (string.IsNullOrEmpty(currentValue) || currentValue == LanguageManager.T("Form.Settings.SearchingSqlServer"))
                    {
                        if (servers.Count == 1)
                        {
                            cmbServer.Text = servers[0];
                        }
                        else if (servers.Count > 1)
                        {
                            cmbServer.ShowPopup();
                        }
                    }
                    else
                    {
                        cmbServer.Text = currentValue;
                    }

                    _serversLoaded = true;
                    lblStatus.Text = string.Format(LanguageManager.T("Form.Settings.SqlServerFound"), servers.Count);
                    lblStatus.ForeColor = System.Drawing.Color.Green;
                }));
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            });
        }

        /// <summary>
        /// Nothing is written unless the connection to master succeeds and the database exists or
        /// gets created. Declining creation, or any exception, returns with the form still open.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string serverName = cmbServer.Text?.Trim();
            string databaseName = txtDatabase.Text?.Trim();

            if (string.IsNullOrEmpty(serverName) || string.IsNullOrEmpty(databaseName))
            {
                BravatixMessageBox.ShowWarning("Server ve Veritabanı alanları boş olamaz.");
                return;
            }

            // Connects to master instead of the target database, because the target may not exist
            // yet.
            string masterConnStr = BuildConnectionStringFor(
                serverName, "master",
                txtUserName.Text?.Trim(),
                txtPassword.Text);

            try
            {
                using (SqlConnection connection = new SqlConnection(masterConnStr))
                {
                    connection.Open();

                    using (SqlCommand checkCmd = new SqlCommand(
                        "SELECT DB_ID(@dbName)", connection))
                    {
                        checkCmd.Parameters.AddWithValue("@dbName", databaseName);
                        object result = checkCmd.ExecuteScalar();

                        // DB_ID returns NULL for an unknown name, and ExecuteScalar reports that
                        // as DBNull.Value.
                        if (result == null || result == DBNull.Value)
                        {
                            var answer = BravatixMessageBox.AskQuestion(
                                $"'{databaseName}' veritabanı bulunamadı.\n\nOluşturulsun mu?");

                            if (!answer)
                            {
                                return;
                            }

                            // Closing brackets are doubled so the name stays inside the bracketed
                            // identifier; for example, a]b becomes [a]]b].
                            string escapedName = databaseName.Replace("]", "]]");
                            using (SqlCommand createCmd = new SqlCommand(
                                $"CREATE DATABASE [{escapedName}]", connection))
                            {
                                createCmd.ExecuteNonQuery();
                            }

                            BravatixMessageBox.ShowSuccess($"'{databaseName}' veritabanı oluşturuldu.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError($"Sunucuya bağlanılamadı:\n\n{ex.Message}");
                return;
            }

            iniFile.Write("Veritabani_Ayarlari", "KullaniciAdi", txtUserName.Text?.Trim());
            // The password is saved untrimmed and passed through Protect. The other values are
            // saved trimmed.
            iniFile.Write("Veritabani_Ayarlari", "Sifre", CredentialProtector.Protect(txtPassword.Text));
            iniFile.Write("Veritabani_Ayarlari", "Server", serverName);
            iniFile.Write("Veritabani_Ayarlari", "Veritabani", databaseName);

            BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.Settings.SettingsSaved"));
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Only the server and credentials are checked, by opening master. The database field is
        /// not used here, and an empty server simply fails to connect and shows the error.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            string serverName = cmbServer.Text?.Trim();
            string userName = txtUserName.Text?.Trim();
            string password = txtPassword.Text;

            string connStr = BuildConnectionStringFor(serverName, "master", userName, password);

            try
            {
                using (SqlConnection connection = new SqlConnection(connStr))
                {
                    connection.Open();
                }

                BravatixMessageBox.ShowSuccess(LanguageManager.T("Form.Settings.ConnectionSuccess"));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.Settings.ConnectionError") + "\n\n" + ex.Message);
            }
        }

        /// <summary>
        /// Verilen server ve database ile bağlantı string'i oluşturur.
        /// </summary>
        private static string BuildConnectionStringFor(string server, string database,
            string userName, string password)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server ?? string.Empty,
                InitialCatalog = database ?? string.Empty
            };

            // Windows authentication is chosen only when both the user name and the password are
            // empty. A user name with an empty password, such as sa with nothing typed, still uses
            // SQL authentication with an empty Password.
            if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(password))
            {
                builder.IntegratedSecurity = true;
                return builder.ConnectionString;
            }

            builder.UserID = userName ?? string.Empty;
            builder.Password = password ?? string.Empty;
            return builder.ConnectionString;
        }
    }
}
