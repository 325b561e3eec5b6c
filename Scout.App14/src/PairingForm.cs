/*
 * Dialog for editing the pairing key, a Guid, held in App.WorkerInfo.Context. Each edit re-parses
 * the text and enables Save only for a valid key that differs from the current one. Save,
 * confirmed first when a key already exists, puts the parsed key on App.WorkerContextRequest and
 * restarts the worker unless it can be configured.
 */
using System;
using System.Windows.Forms;

using Scout.Common14;

namespace Scout.App14
{
    public partial class PairingForm : Form
    {
        private App App { get; set; }

        public PairingForm(App app)
        {
            App = app;
            InitializeComponent();
        }

        private String ContextKeyString => App.WorkerInfo.Context.HasValue ? App.WorkerInfo.Context.Value.ToPartiallyMaskedString() : String.Empty;

        private void Configure_Load(object sender, EventArgs e)
        {
            App.AppConfig.CultureChanged += OnAppCulture;
            // AppConfig outlives the form, so the handler is removed on close to stop culture
            // changes from reaching a closed form.
            FormClosed += (s, a) => App.AppConfig.CultureChanged -= OnAppCulture;
            OnAppCulture(App.AppConfig.Culture);

            txtKey.Text = ContextKeyString;
        }

        public void OnAppCulture(System.Globalization.CultureInfo culture)
        {
            Scout.Common14.Localization.Culture = culture;
            Text = Scout.Common14.Localization.Pairing;
            lblPairingKey.Text = Scout.Common14.Localization.PairingKey + " :";
            btnSave.Text = Scout.Common14.Localization.Save;
            btnCancel.Text = Scout.Common14.Localization.Cancel;
        }

        /// <summary>
        /// Normalizes the text before parsing: " AB 12 " becomes "ab12".
        /// </summary>
        public String TextInput => txtKey.Text.Trim().ToLower().Replace(" ", String.Empty);

        public Boolean IsInputValid
        {
            get
            {
                // An empty box is valid and makes Input null, which clears the key on save.
                if (String.IsNullOrEmpty(TextInput))
                    return true;
                return Input != null;
            }
        }

        public Guid? Input
        {
            get
            {
                // The Guid constructor throws on text in no accepted format; that case comes back
                // as null.
                try
                {
                    return new Guid(TextInput);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Boolean change = false;
            Boolean close = true;
            if (App.WorkerInfo.Context != null)
            {
                if (MessageBox.Show(this, Scout.Common14.Localization.ReconfigureWarning, Scout.Common14.Localization.Reconfigure, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    change = true;
                    close = true;
                }
                else
                {
                    close = false;
                }
            }
            else
            {
                change = true;
                close = true;
            }

            if (close) Close();

            // A No to the warning leaves close and change false, so the form stays open and
            // nothing is applied.
            if (change)
            {
                // A null CanConfigure counts as false, which restarts the worker.
                Boolean isConfigurable = App.WorkerInfo.CanConfigure ?? false;

                if (App.WorkerContextRequest == null)
                    App.WorkerContextRequest = new WorkerContextRequest();
                App.WorkerContextRequest.Context = Input;

                if (!isConfigurable)
                    App.RestartWorker();
            }
        }

        private void txtKey_TextChanged(object sender, EventArgs e)
        {
            // With no current key, empty input gives null != null, which is false, so Save stays
            // disabled.
            btnSave.Enabled = IsInputValid && Input != App.WorkerInfo.Context;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
