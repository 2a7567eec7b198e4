/*
 * Builds the settings tool's main window. It first loads the saved server settings from the
 * configuration file into public fields, then embeds the Home and Settings forms as tabs. The
 * settings form receives this window and is built after the fields are set.
 */
#region

using System;
using System.Windows.Forms;

#endregion

namespace wlcClientGUI
{
    #region

    /// <summary>
    ///     The settings tool's main window: a Home tab and a Settings tab, each holding its form.
    /// </summary>
    public class WLCClientGui : Form
    {
        #region Fields

        /// <summary>
        ///     The file that WLCClientManager reads its configuration from.
        /// </summary>
        public static string pathOfConfigFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Pelderix\\WLC Client\\wlcc_do_not_delete.txt";

        /// <summary>
        /// These stay null or 0 when the file is missing or lacks a key.
        /// </summary>
        public string serverhost;
        public int serverport;
        public string profileid;
        public string pkey;

        #endregion

        #region Constructors

        public WLCClientGui()
        {
            // The saved values are read first, since ServerSettingsForm shows them when built.
            if (System.IO.File.Exists(pathOfConfigFile))
            {
                foreach (var line in System.IO.File.ReadAllLines(pathOfConfigFile))
                {
                    // Takes the text after the first '='; "serverport=8443" gives "8443", which
                    // becomes 8443.
                    var value = line.Substring(line.IndexOf("=") + 1);
                    // Prefix matching picks the key; an empty port value is skipped, so serverport
                    // stays 0.
                    if (line.StartsWith("serverhost")) serverhost = value;
                    else if (line.StartsWith("serverport") && value.Length > 0) serverport = Convert.ToInt32(value);
                    else if (line.StartsWith("profileid")) profileid = value;
                    else if (line.StartsWith("pkey")) pkey = value;
                }
            }
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(TabOf("Home", new HomeForm()));
            tabs.TabPages.Add(TabOf("Settings", new ServerSettingsForm(this)));
            ClientSize = new System.Drawing.Size(295, 135);
            Controls.Add(tabs);
            Text = "WLAN Controller Client";
        }

        #endregion

        #region Methods

        private static TabPage TabOf(string title, Form form)
        {
            // A form must stop being top-level before it can be a child control, and Visible is
            // set because an embedded form starts hidden.
            form.TopLevel = false;
            form.Dock = DockStyle.Fill;
            form.Visible = true;
            var page = new TabPage(title);
            page.Controls.Add(form);
            return page;
        }

        #endregion
    }

    #endregion
}
