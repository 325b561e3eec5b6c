/*
 * A status window for a background worker, kept in step with it through events. Form_Load
 * subscribes each per-property handler to the matching change event on App.WorkerInfo, and
 * OnAppCulture to App.AppConfig. It then replays the current state once. Form_FormClosing removes
 * the same subscriptions. Each handler works out its text on the calling thread, then marshals the
 * control update onto the UI thread with Invoke. It returns early while the window handle does not
 * exist, because Invoke needs one. Choosing a mirror-table folder, or clearing it, stores a
 * WorkerMirrorTableRequest on App and may restart the worker.
 */
using System;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

using Scout.Common14;
using System.Runtime.InteropServices;

namespace Scout.App14
{
    [ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public partial class MainForm : Form
    {
        #region Context
        /// <summary>
        /// Shared application context: the worker state and its change events, the saved
        /// configuration, the pending mirror-table request and the worker restart action.
        /// </summary>
        private App App { get; set; }
        #endregion

        #region Constructor
        public MainForm(App app)
        {
            this.App = app;

            this.InitializeComponent();

            // Items are added after InitializeComponent, which creates the combo box. The combo is
            // Sorted, so the display order is alphabetical; later lookups therefore go by text
            // through FindStringExact, never by a fixed index.
            this.cboLanguage.Items.Add(eLanguage.French.DescriptionAttr());
            this.cboLanguage.Items.Add(eLanguage.English.DescriptionAttr());
        }
        #endregion 

        #region Event Handlers

        private void OnServiceInfo(ServiceInfo info)
        {
        }
        /// <summary>
        /// Full refresh, calling every per-property handler with the current values. OnWorkerInfoId
        /// runs first, and with an id it already refreshes the status text. UserStatus is applied
        /// before Status.
        /// </summary>
        private void OnWorkerInfo(WorkerInfo info)
        {
            this.OnWorkerInfoId(info.Id);

            this.OnWorkerInfoUserStatus(info.UserStatus);
            this.OnWorkerInfoStatus(info.Status);

            this.OnWorkerInfoContext(info.Context);
            this.OnWorkerInfoVersion(info.Version);
            this.OnWorkerInfoMirrorTableAvailable(info.MirrorTableAvailable);
            this.OnWorkerInfoMirrorTable(info.MirrorTable);
            this.OnWorkerInfoPOS(info.POS);

            this.OnWorkerInfoCanConfigure(info.CanConfigure);

            this.OnWorkerInfoFloorInterfaceMessage(info.FloorInterfaceMessage);
        }
        /// <summary>
        /// Without an id, the form shows the searching text and a warning icon, and disables the
        /// worker buttons. With an id, the buttons are enabled and the status text is refreshed
        /// from WorkerInfo. Updates that arrive before the handle exists are dropped; Form_Load
        /// replays the full state later.
        /// </summary>
        public void OnWorkerInfoId(Guid? id)
        {
            if (!this.IsHandleCreated) return;

            var text = string.Empty;
            bool enabled = false;
            UserStatus? userStatus = null;

            if (id != null)
            {
                enabled = true;
                // This nested call does its own Invoke, so the status text is written before the
                // button states below.
                this.OnWorkerInfoStatus(this.App.WorkerInfo.Status);
            }
            else
            {
                enabled = false;
                text = Localization.SearchingAdapter;
                userStatus = UserStatus.Warning;
            }

            this.Invoke(new MethodInvoker(() =>
            {
                this.btnRestart.Enabled = enabled;
                this.btnPair.Enabled = enabled;
                this.btnMirrorTable.Enabled = enabled;
                // The clear button follows only whether a relevant mirror-table path is set, not
                // whether there is an id.
                this.btnMirrorTableClear.Enabled = this.App.WorkerInfo?.MirrorTable?.IsRelevant() ?? false;
                // With an id, the status text was just set above and the icon is the worker's own.
                if (id == null)
                {
                    this.txtStatus.Text = text;
                    this.SetUserStatusFeedback(userStatus);
                }
            }));
        }
        /// <summary>
        /// The status string is a resource key. An empty or unknown key shows "…". When the key
        /// resolves, a FloorInterfaceMessage whose key also resolves replaces it. If that message
        /// key does not resolve, the status text stays.
        /// </summary>
        public void OnWorkerInfoStatus(string status)
        {
            if (this.App.WorkerInfo.Id != null)
            {
                if (!this.IsHandleCreated) return;

                string defaultText = "…";
                string text = defaultText;

                if (this.App.WorkerInfo.Id != null)
                {
                    string detailledText = string.IsNullOrEmpty(status) ? null : Localization.ResourceManager.GetStringOrNull(status);
                    if (detailledText == null)
                    {
                        text = defaultText;
                    }
                    else
                    {
                        text = detailledText;

                        string detailledMessage = string.IsNullOrEmpty(this.App.WorkerInfo.FloorInterfaceMessage) ? null : Localization.ResourceManager.GetStringOrNull(this.App.WorkerInfo.FloorInterfaceMessage);
                        if (detailledMessage != null)
                        {
                            text = detailledMessage;
                        }
                    }
                }

                this.Invoke(new MethodInvoker(() =>
                {
                    this.txtStatus.Text = text;
                }));
            }
        }
        /// <summary>
        /// A null status becomes default(UserStatus). Success is shown as Warning whenever the raw
        /// FloorInterfaceMessage is non-empty, even if that message has no resource text.
        /// </summary>
        public void OnWorkerInfoUserStatus(UserStatus? userStatus)
        {
            if (this.App.WorkerInfo.Id != null)
            {
                if (!this.IsHandleCreated) return;

                var status = userStatus ?? default(UserStatus);

                if (status == UserStatus.Success && !string.IsNullOrEmpty(this.App.WorkerInfo.FloorInterfaceMessage))
                    status = UserStatus.Warning;

                this.Invoke(new MethodInvoker(() =>
                {
                    this.SetUserStatusFeedback(status);
                }));
            }
        }
        public void OnWorkerInfoCanConfigure(bool? canConfigure)
        {
            if (this.App.WorkerInfo.Id != null)
            {
                if (!this.IsHandleCreated) return;

                this.Invoke(new MethodInvoker(() =>
                {
                }));
            }
        }
        /// <summary>
        /// The pairing key is shown only in partially masked form. "…" appears when there is no id
        /// or no context.
        /// </summary>
        public void OnWorkerInfoContext(Guid? context)
        {
            if (!this.IsHandleCreated) return;

            var text = this.App.WorkerInfo.Id != null && context != null ? context.Value.ToPartiallyMaskedString() : "…";

            this.Invoke(new MethodInvoker(() =>
            {
                this.txtContext.Text = text;
            }));
        }
        public void OnWorkerInfoVersion(string version)
        {
            if (!this.IsHandleCreated) return;

            var text = this.App.WorkerInfo.Id != null && !string.IsNullOrEmpty(version) ? version: "…";

            this.Invoke(new MethodInvoker(() =>
            {
                this.txtAdapter.Text = text;
            }));
        }

        /// <summary>
        /// Builds the point-of-sale summary. A null info gives "…". An empty name gives the unknown
        /// label. An empty version gives the name followed by the version label and an unknown
        /// marker. Otherwise spaces are stripped from the version, so Name "Shop" with Version "3
        /// .1" gives "Shop ( " + version label + " : 3.1 )".
        /// </summary>
        public void OnWorkerInfoPOS(POSInfo info)
        {
            if (!this.IsHandleCreated) return;

            var defaultText = "…";
            string resume = null;

            if (info == null) resume = defaultText;
            else if (string.IsNullOrEmpty(info.Name)) resume = Localization.Unknown_Masculine;
            else if (string.IsNullOrEmpty(info.Version)) resume = info.Name + " ( " + Localization.Version + " : " + Localization.Unknown_Feminine + " )";
            else resume = info.Name + " ( " + Localization.Version + " : " + info.Version.Replace(" ", string.Empty) + " )";

            this.Invoke(new MethodInvoker(() =>
            {
                this.txtPOS.Text = resume;
            }));
        }

        /// <summary>
        /// A null availability counts as unavailable, so all four mirror-table controls are hidden.
        /// </summary>
        public void OnWorkerInfoMirrorTableAvailable(bool? available)
        {
            if (!this.IsHandleCreated) return;

            this.Invoke(new MethodInvoker(() =>
            {
                this.lblMirrorTable.Visible = available == true;
                this.txtMirrorTable.Visible = available == true;
                this.btnMirrorTableClear.Visible = available == true;
                this.btnMirrorTable.Visible = available == true;
            }));
        }
        /// <summary>
        /// With an id, a missing path shows as blank rather than "…". The text is lower-cased for
        /// display, matching the lower-cased comparisons in btnMirror_Click.
        /// </summary>
        public void OnWorkerInfoMirrorTable(string path)
        {
            if (!this.IsHandleCreated) return;

            string text = null;

            if (this.App.WorkerInfo.Id != null)
            {
                text = !string.IsNullOrEmpty(path) ? path : string.Empty;
            }
            else
            {
                text = "…";
            }

            this.Invoke(new MethodInvoker(() =>
            {
                this.txtMirrorTable.Text = text?.ToLower();
                this.btnMirrorTableClear.Enabled = this.App.WorkerInfo?.Id != null && this.App.WorkerInfo?.MirrorTable?.IsRelevant()==true;
            }));
        }

        public void OnWorkerInfoFloorInterfaceMessage(string message)
        {
            if (!this.IsHandleCreated) return;
        }
        /// <summary>
        /// The culture is set first so that the refresh and all labels below read their resources
        /// in the new language.
        /// </summary>
        public void OnAppCulture(System.Globalization.CultureInfo culture)
        {
            Localization.Culture = culture;

            // Implicit call
            this.OnWorkerInfo(this.App.WorkerInfo);

            this.Text = Localization.Platform + " - " + Localization.Module;
            this.lblLanguage.Text = Localization.Language + " :";
            this.lblAdapter.Text = Localization.Adapter + " :";
            this.lblStatus.Text = Localization.Status + " :";
            this.lblPOS.Text = Localization.POS + " :";
            this.lblContext.Text = Localization.PairingKey + " :";
            this.lblMirrorTable.Text = Localization.MirrorTable + " :";
            // The fallback keeps the button text non-null when a resource is missing.
            this.btnRestart.Text = Localization.Restart ?? "";
            this.btnPair.Text = Localization.Pair ?? "";
            this.btnClose.Text = Localization.Close ?? "";
            this.btnHelp.Text = Localization.Help ?? "";

            // Setting SelectedIndex raises cboLanguage_SelectedIndexChanged. That handler finds
            // the language equal to the configured one and saves nothing.
            if (this.App.AppConfig.Language == eLanguage.French)
            {
                this.cboLanguage.SelectedIndex = this.cboLanguage.FindStringExact(eLanguage.French.DescriptionAttr());
            }
            else if (this.App.AppConfig.Language == eLanguage.English)
            {
                this.cboLanguage.SelectedIndex = this.cboLanguage.FindStringExact(eLanguage.English.DescriptionAttr());
            }
        }
        #endregion
    
        #region Actions
        /// <summary>
        /// Maps the displayed description back to eLanguage. Unmatched text leaves null and changes
        /// nothing. The configuration is saved only on a real change.
        /// </summary>
        private void cboLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            eLanguage? language = null;

            var value = (sender as ComboBox).Text;

            if (value == eLanguage.French.DescriptionAttr())
            {
                language = eLanguage.French;
            }
            else if (value == eLanguage.English.DescriptionAttr())
            {
                language = eLanguage.English;
            }

            if (language != null && language != this.App.AppConfig.Language)
            {
                this.App.AppConfig.Language = language.Value;
                this.App.AppConfig.Save();
            }
        }
        /// <summary>
        /// The close button only minimizes the window; it does not close the form.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }
        private void button1_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// This hides Form.Close. A call made through a MainForm reference minimizes the window,
        /// while a call through a Form reference still runs the base Close.
        /// </summary>
        public void Close()
        {
            this.btnClose_Click(null, null);
        }

        public void Test(string message)
        {
            MessageBox.Show(message, "client code");
        }
        public void setKey(string message)
        {                        
            MessageBox.Show(message, "setKey");
        }
        /// <summary>
        /// Opens the pairing form modally with this form as owner, blocking until it is dismissed.
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {                        
            var form = new PairingForm(this.App);
            form.ShowDialog(this);
        }

        private void lblWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenUrl("https://www.vendor.example");
        }

        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {

        }

        private void txtStatus_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The whole WorkerInfo is serialized to JSON and Base64-encoded from UTF-8. It is then
        /// escaped, because Base64 output can contain '+', '/' and '=', which a query string would
        /// misread.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(App.WorkerInfo);
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            OpenUrl($"https://www.vendor.example/support?topic=posadapter&data={Uri.EscapeDataString(encoded)}");
        }

        /// <summary>
        /// Mono does not hand a URL to xdg-open by itself, so under Unix it is called directly.
        /// </summary>
        private static void OpenUrl(string url)
        {
            // The URL is wrapped in quotes so xdg-open receives it as one argument even if it
            // contains spaces.
            if (Win32Helper.IsUnix) Process.Start("xdg-open", "\"" + url + "\"");
            else Process.Start(url);
        }

        private void txtPOS_Click(object sender, EventArgs e)
        {
       
        }
        #endregion [Actions]

        #region Form 
        /// <summary>
        /// The handle exists by Load, so the replay calls below pass their IsHandleCreated guards.
        /// OnAppCulture calls OnWorkerInfo again, so the state is refreshed twice.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            this.Icon = Scout.App14.Properties.Resources.icon_logo;

            this.App.WorkerInfo.Changed += this.OnWorkerInfo;
            this.App.WorkerInfo.IdChanged += this.OnWorkerInfoId;
            this.App.WorkerInfo.StatusChanged += this.OnWorkerInfoStatus;
            this.App.WorkerInfo.UserStatusChanged += this.OnWorkerInfoUserStatus;
            this.App.WorkerInfo.CanConfigureChanged += this.OnWorkerInfoCanConfigure; ;
            this.App.WorkerInfo.ContextChanged += this.OnWorkerInfoContext;
            this.App.WorkerInfo.VersionChanged += this.OnWorkerInfoVersion;
            this.App.WorkerInfo.MirrorTableAvailableChanged += this.OnWorkerInfoMirrorTableAvailable;
            this.App.WorkerInfo.MirrorTableChanged += this.OnWorkerInfoMirrorTable;
            this.App.WorkerInfo.POSChanged += this.OnWorkerInfoPOS;
            this.App.WorkerInfo.FloorInterfaceMessageChanged += this.OnWorkerInfoFloorInterfaceMessage;
            this.App.AppConfig.CultureChanged += this.OnAppCulture;

            this.OnWorkerInfo(this.App.WorkerInfo);
            this.OnAppCulture(this.App.AppConfig.Culture);
        }
        /// <summary>
        /// Each subscription made in Form_Load is removed here, so WorkerInfo and AppConfig stop
        /// calling this form. Any handler added there must be removed here too.
        /// </summary>
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.App.WorkerInfo.Changed -= this.OnWorkerInfo;
            this.App.WorkerInfo.IdChanged -= this.OnWorkerInfoId;
            this.App.WorkerInfo.StatusChanged -= this.OnWorkerInfoStatus;
            this.App.WorkerInfo.UserStatusChanged -= this.OnWorkerInfoUserStatus;
            this.App.WorkerInfo.CanConfigureChanged -= this.OnWorkerInfoCanConfigure; ;
            this.App.WorkerInfo.ContextChanged -= this.OnWorkerInfoContext;
            this.App.WorkerInfo.VersionChanged -= this.OnWorkerInfoVersion;
            this.App.WorkerInfo.MirrorTableAvailableChanged -= this.OnWorkerInfoMirrorTableAvailable;
            this.App.WorkerInfo.MirrorTableChanged -= this.OnWorkerInfoMirrorTable;
            this.App.WorkerInfo.POSChanged -= this.OnWorkerInfoPOS;
            this.App.WorkerInfo.FloorInterfaceMessageChanged -= this.OnWorkerInfoFloorInterfaceMessage;
            this.App.AppConfig.CultureChanged -= this.OnAppCulture;
        }

        private void btnRestart_Click(object sender, EventArgs e)
        {
            this.App.RestartWorker();                    
        }

        private void lblPOS_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Must run on the UI thread; every caller reaches it inside Invoke. A null status, or any
        /// value not listed, shows the neutral image.
        /// </summary>
        private void SetUserStatusFeedback(UserStatus? status)
        {
            var image = Scout.App14.Properties.Resources.image_status_none;

            switch (status)
            {
                case UserStatus.Information:
                    image = Scout.App14.Properties.Resources.image_status_information;
                    break;
                case UserStatus.Warning:
                    image = Scout.App14.Properties.Resources.image_status_warning;
                    break;
                case UserStatus.Error:
                    image = Scout.App14.Properties.Resources.image_status_error;
                    break;
                case UserStatus.Success:
                    image = Scout.App14.Properties.Resources.image_status_success;
                    break;
            }

            this.userStatus.Image = image;
        }
        #endregion

        #region Folder / Mirror Table

        /// <summary>
        /// Opens a folder picker preset to the current mirror table and passes a changed choice on.
        /// Cancel returns with no change. Any result other than OK or Cancel leaves selectedPath
        /// null, which still counts as a change when a path was set.
        /// </summary>
        private void btnMirror_Click(object sender, EventArgs e)
        {
            var lastSelectedPath = App.WorkerInfo?.MirrorTable?.Relevant()?.ToLower();
            string selectedPath = null;
            using (var folderBrowser = new FolderBrowserDialog
            {
                Description = string.Empty
            })
            {
                if (lastSelectedPath.IsRelevant())
                {
                    // The preset uses the stored casing, not the lower-cased copy used for
                    // comparison.
                    folderBrowser.SelectedPath = App.WorkerInfo?.MirrorTable.Relevant();
                }
                var size = new Size(400, 400);
                // Centers the dialog horizontally over the form at the top. For a form 1019 wide,
                // x = 509 - 200 = 309.
                var location = new Point(this.Width / 2 - size.Width / 2, 0);
                using (new OffsetWinDialog(this) { PreferredOffset = location })
                using (new SizeWinDialog(this) { PreferredSize = size })
                {
                    var result = folderBrowser.ShowDialog(this);
                    if (result == DialogResult.Cancel) return;
                    if (result == DialogResult.OK)
                    {
                        selectedPath = folderBrowser.SelectedPath?.Relevant().ToLower();
                    }
                }
            }

            // Both sides are lower-cased, so picking the same folder with different casing
            // triggers nothing.
            if (lastSelectedPath != selectedPath)
                this.HandleMirrorTablePath(selectedPath);
        }

        private void btnMirrorTableClear_Click(object sender, EventArgs e)
        {
            // With no mirror table set, lastSelectedPath is null, which differs from the empty
            // string, so a clear request is still sent.
            var lastSelectedPath = App.WorkerInfo?.MirrorTable?.Relevant()?.ToLower();
            var selectedPath = string.Empty;
            if (lastSelectedPath != selectedPath)
                this.HandleMirrorTablePath(selectedPath);
        }

        /// <summary>
        /// One request object is created lazily and kept on App; each call overwrites its Path. The
        /// worker is restarted only when CanConfigure is not true, and a null value counts as
        /// false. Otherwise the request is only stored.
        /// </summary>
        private void HandleMirrorTablePath(string path)
        {
            var canConfigure = App.WorkerInfo.CanConfigure == true;
            if (App.WorkerMirrorTableRequest == null)
                App.WorkerMirrorTableRequest = new WorkerMirrorTableRequest();

            App.WorkerMirrorTableRequest.Path = path;

            if (!canConfigure)
                this.App.RestartWorker();
        }

        #endregion
    }
}
