/*
 * Lets the user either follow the system language or pick Simplified Chinese or English for the
 * interface. The constructor loads both choices from the application settings and binds the check
 * box to UseSystemLanguage. It then selects the saved language in the list, with fallbacks. OK
 * writes any changed choice back, saves the settings and tells the user a restart is needed;
 * Cancel only closes the dialog.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Globalization;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Language setting form.
    /// </summary>
    public partial class FrmLanguage : Form
    {
        bool _useSystemLanguage;
        /// <summary>
        /// 获取或设置指示是否使用系统语言的值。
        /// Get or set value indicates whether to use the system language.
        /// </summary>
        public bool UseSystemLanguage
        {
            get { return _useSystemLanguage; }
            set { this._useSystemLanguage = value; }
        }

        public FrmLanguage()
        {
            InitializeComponent();
            this.StartPosition = FormStartPosition.CenterScreen;

            // The field is set before the binding is added, so the check box starts with the saved
            // setting. Later toggles flow back into the field through UseSystemLanguage.
            _useSystemLanguage = Properties.Settings.Default.UseSystemLanguage;
            this.cbUseSystemLanguage.DataBindings.Add("Checked", this, "UseSystemLanguage");

            if (string.IsNullOrEmpty(Properties.Settings.Default.SelectedLanguage))
            {
                // A two-letter code such as "zh" matches no item value like "zh-CN". The item is
                // then found by its language part below.
                Properties.Settings.Default.SelectedLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }

            DataTable comboboxItems = new DataTable();
            comboboxItems.Columns.Add("Name", typeof(string));
            comboboxItems.Columns.Add("Value", typeof(string));
            comboboxItems.Rows.Add(new object[] { WriterStrings.SimplifiedChinese, "zh-CN" });
            comboboxItems.Rows.Add(new object[] { WriterStrings.English, "en" });
            // Items are ordered by their localized display names, so their order depends on the
            // current interface strings. So does which item index 0 picks below.
            comboboxItems.DefaultView.Sort = "Name";
            this.cmbLanguage.DataSource = comboboxItems.DefaultView;
            this.cmbLanguage.DisplayMember = "Name";
            this.cmbLanguage.ValueMember = "Value";

            this.cmbLanguage.SelectedValue = Properties.Settings.Default.SelectedLanguage;
            // Falls back to matching the part before the dash, so a saved "zh" selects "zh-CN".
            // The full value is then written back to the in-memory setting, so OK compares against
            // it.
            if (this.cmbLanguage.SelectedIndex == -1)
            {
                foreach (DataRowView row in comboboxItems.DefaultView)
                {
                    string value = (string)row["Value"];
                    if (value.Split('-')[0] == Properties.Settings.Default.SelectedLanguage)
                    {
                        this.cmbLanguage.SelectedValue = value;
                        Properties.Settings.Default.SelectedLanguage = value;
                        break;
                    }
                }
            }
            // When nothing matches, for example a saved "fr", the first sorted item is selected.
            if (this.cmbLanguage.SelectedIndex == -1)
            {
                this.cmbLanguage.SelectedIndex = 0;
            }

        }
        /// <summary>
        /// Cancel setting language.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            bool needShowMessage = false;
            // Settings are changed and saved only when a choice differs from the stored one. The
            // restart notice is shown once, before the save.
            if (Properties.Settings.Default.UseSystemLanguage != _useSystemLanguage
                || Properties.Settings.Default.SelectedLanguage != (string)cmbLanguage.SelectedValue)
            {
                Properties.Settings.Default.UseSystemLanguage = _useSystemLanguage;
                Properties.Settings.Default.SelectedLanguage = (string)cmbLanguage.SelectedValue;
                Global.ShowMessage(WriterStrings.ProgramRestartSettings);
                needShowMessage = true;
            }

            if (needShowMessage)
            {
                Properties.Settings.Default.Save();
            }

            this.DialogResult = DialogResult.OK;
        }

        private void cbUseSystemLanguage_CheckedChanged(object sender, EventArgs e)
        {
            // The language list and its label are disabled while the system language is used.
            this.cmbLanguage.Enabled = this.lbSelectLanguage.Enabled = !this.cbUseSystemLanguage.Checked;
        }
    }
}
