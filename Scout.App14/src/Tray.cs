/*
 * Owns the tray icon and its Open and Exit menu. It follows App.WorkerInfo, turning each update
 * into a status icon. It also follows culture changes from App.AppConfig, rewriting the tooltip
 * and menu text. Worker updates reach the icon through the synchronization context captured when
 * the tray is built.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Scout.Common14;
using Scout.App14.Properties;
using System.Globalization;
using System.Threading;

namespace Scout.App14
{
    public class Tray
    {
        public NotifyIcon NotifyIcon;

        private App App { get; set; }

        public Tray(App app)
        {
            App = app;

            NotifyIcon = new NotifyIcon()
            {
                Icon = Resources.icon_status_none,
                Visible = true,
                ContextMenuStrip = new ContextMenuStrip(),
            };

            // Items are named "open" and "exit" so Localize can find them; their first text is
            // replaced by Localize at the end of the constructor.
            NotifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Scout.Common14.Localization.Close, null, Open, "open"));
            NotifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            NotifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(Scout.Common14.Localization.Exit, null, Exit, "exit"));

            App.AppConfig.CultureChanged += Localize;
            // Worker news comes on the pipe's timer thread: the icon is changed on this one.
            var ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            App.WorkerInfo.Changed += info => ui.Post(_ => OnWorkerInfo(info), null);
            // Sets the icon from the current state rather than waiting for the first Changed
            // event.
            OnWorkerInfo(App.WorkerInfo);

            // This must follow the menu setup, because Localize looks items up by name and the
            // indexer returns null for a missing one.
            Localize(App.AppConfig.Culture);
        }

        private void Open(Object sender, EventArgs e)
        {
            App.OpenForm(null, null);
        }

        private void Exit(Object sender, EventArgs e)
        {
            App.Exit();
        }

        private void Localize(CultureInfo culture)
        {
            Scout.Common14.Localization.Culture = culture;

            NotifyIcon.Text = Scout.Common14.Localization.Platform + " - " + Scout.Common14.Localization.Module;
            NotifyIcon.ContextMenuStrip.Items["open"].Text = Scout.Common14.Localization.Open;
            NotifyIcon.ContextMenuStrip.Items["exit"].Text = Scout.Common14.Localization.Exit;
        }

        /// <summary>
        /// Maps worker state to a status. No Id gives Warning, and an Id with no UserStatus gives
        /// Information. Success with a floor-interface message gives Warning, so an Id, Success and
        /// a message "x" show the warning icon.
        /// </summary>
        private void OnWorkerInfo(WorkerInfo info)
        {
            UserStatus? status = null;

            if (info.Id != null)
            {
                status = info.UserStatus ?? UserStatus.Information;
                if (status == UserStatus.Success && !String.IsNullOrEmpty(App.WorkerInfo.FloorInterfaceMessage))
                    status = UserStatus.Warning;
            }
            else
            {
                status = UserStatus.Warning;
            }
            SetUserStatusFeedback(status);
        }

        private void SetUserStatusFeedback(UserStatus? status)
        {
            if (NotifyIcon != null)
            {
                // A null or unlisted status keeps this default icon.
                Icon icon = Resources.icon_logostatus_none;

                switch (status)
                {
                    case UserStatus.Success: icon = Resources.icon_logostatus_success; break;
                    case UserStatus.Information: icon = Resources.icon_logostatus_information; break;
                    case UserStatus.Warning: icon = Resources.icon_logostatus_warning; break;
                    case UserStatus.Error: icon = Resources.icon_logostatus_error; break;
                    default: break;
                }

                NotifyIcon.Icon = icon;
            }
        }
    }
}
