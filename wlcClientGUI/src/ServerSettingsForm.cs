/*
 * Loads the server host, profile ID and profile key from the shared WLCClientGui object into text
 * boxes. On Save, it writes the edited values back to that object and to the config file. The save
 * handler requires an ID and a key, falls back to a default host when the host box is empty, and
 * keeps the stationid already in the config file across the rewrite. The designer code places the
 * labels, boxes and button in a four-row table. The button is the AcceptButton, so pressing Enter
 * runs the same save.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace wlcClientGUI
{
    #region

    public class ServerSettingsForm : Form
    {
        #region Fields

        /// <summary>
        /// Shared settings holder; it is read in the constructor and updated on save.
        /// </summary>
        private readonly WLCClientGui mdi;
        public TableLayoutPanel LogintablePanel;
        private TextBox serverURLTextBox;
        private Label serverHostLabel;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private IContainer components = null;

        private Label profileIDLabel;
        private Label profileKeyLabel;
        private TextBox profileKeyBox;
        private TextBox profileIDBox;
        public Button saveServerInfoButton;

        #endregion

        #region Constructors

        public ServerSettingsForm(WLCClientGui mdi)
        {
            this.mdi = mdi;
            InitializeComponent();
            // Each box keeps its empty designer text when the matching value on mdi is null.
            if (mdi.serverhost != null)
                serverURLTextBox.Text = mdi.serverhost;

            if (mdi.profileid != null)
                profileIDBox.Text = mdi.profileid;

            if (mdi.pkey != null)
                profileKeyBox.Text = mdi.pkey;
        }

        #endregion

        #region Methods

        #region Event Handling

        #region Button

        private void saveServerInfoButton_Click(object sender, EventArgs e)
        {
            // An empty ID or key stops the save before the file is read or written. The designer
            // caps their lengths at 6 and 4 characters.
            if (profileIDBox.Text == null || profileKeyBox.Text == null || profileIDBox.Text.Length == 0 || profileKeyBox.Text.Length == 0)
            {
                MessageBox.Show("ProfileID and Key are required.");
                return;
            }
            var serverURL = serverURLTextBox.Text;
                var port = "";
                var profileID = profileIDBox.Text;
                var profileKey = profileKeyBox.Text;
                var stationID = "";

            // An empty host box falls back to a fixed default host, so the serverhost line is
            // never written blank.
            if (serverURL == null || serverURL == "")
            {
                serverURL = "manage.wifihub.example";
            }
            try
            {
                // A missing or unreadable config file lands in the empty catch and leaves
                // stationID as "".
                string[] linesOfConfigFile = System.IO.File.ReadAllLines(WLCClientGui.pathOfConfigFile);
                foreach (var line in linesOfConfigFile)
                {
                    if (line.Length > 0)
                    {
                        if (line.StartsWith("stationid"))
                        {
                            // Takes everything after the first '='; for example, "stationid=42"
                            // gives "42". With no '=', IndexOf gives -1, so the whole line is
                            // kept. Only the first line starting with "stationid" counts, because
                            // of the break.
                            stationID = line.Substring((line.IndexOf("=") + 1));
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            try
            {

                // Makes sure the folder under the common application data folder exists before the
                // config file is opened for writing.
                if (!(System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Pelderix\\WLC Client")))
                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Pelderix\\WLC Client");
                }

                // Opening the StreamWriter truncates the existing file. That is why the stationid
                // was read beforehand and is written first again below.
                System.IO.TextWriter tw = new System.IO.StreamWriter(WLCClientGui.pathOfConfigFile);
                // mdi is updated before any line is written, so it already holds the new values
                // even if a later write throws.
                mdi.serverhost = serverURL; // Setting new Server Host entered by the user
                if (!string.IsNullOrEmpty(port)) mdi.serverport = Convert.ToInt32(port);
                mdi.profileid = profileID;
                mdi.pkey = profileKey;

                    tw.WriteLine("stationid=" + stationID);
                    tw.WriteLine("serverhost=" + serverURL);
                    if (!string.IsNullOrEmpty(port)) tw.WriteLine("serverport=" + port);
                    tw.WriteLine("profileid=" + profileID);
                    tw.WriteLine("pkey=" + profileKey);
                    tw.Close();

                    MessageBox.Show("Configuration information saved.");
                
            }
            catch (Exception excp)
            {
                    // Shows the failure with its stack trace and returns with the form re-enabled,
                    // as on the success path.
                    MessageBox.Show("Sorry! unable to save settings. Plz try later." + excp.StackTrace);
                    Enabled = true;

                return;
            }
            // Re-enables the form after a save that succeeds.
            Enabled = true;
        }

        #endregion

        private void LogintablePanel_Paint(object sender, PaintEventArgs e)
        {
        }

        #endregion

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof (ServerSettingsForm));
            LogintablePanel = new TableLayoutPanel();
            profileIDLabel = new Label();
            serverHostLabel = new Label();
            profileKeyLabel = new Label();
            profileIDBox = new TextBox();
            profileKeyBox = new TextBox();
            saveServerInfoButton = new Button();
            serverURLTextBox = new TextBox();
            LogintablePanel.SuspendLayout();
            SuspendLayout();
            // 
            // LogintablePanel
            // 
            LogintablePanel.ColumnCount = 2;
            LogintablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 37.5F));
            LogintablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 62.5F));
            LogintablePanel.Controls.Add(profileIDLabel, 0, 0);
            LogintablePanel.Controls.Add(serverHostLabel, 0, 2);
            LogintablePanel.Controls.Add(profileKeyLabel, 0, 1);
            LogintablePanel.Controls.Add(profileIDBox, 1, 0);
            LogintablePanel.Controls.Add(profileKeyBox, 1, 1);
            LogintablePanel.Controls.Add(saveServerInfoButton, 0, 3);
            LogintablePanel.Controls.Add(serverURLTextBox, 1, 2);
            LogintablePanel.Location = new Point(31, 2);
            LogintablePanel.Name = "LogintablePanel";
            LogintablePanel.RowCount = 4;
            LogintablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333F));
            LogintablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33334F));
            LogintablePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33334F));
            LogintablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 26F));
            LogintablePanel.Size = new Size(236, 100);
            LogintablePanel.TabIndex = 1;
            LogintablePanel.Paint += new PaintEventHandler(LogintablePanel_Paint);
            // 
            // profileIDLabel
            // 
            profileIDLabel.Anchor = AnchorStyles.Right;
            profileIDLabel.AutoSize = true;
            profileIDLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold,
                GraphicsUnit.Point, ((Byte) (0)));
            profileIDLabel.ForeColor = Color.FromArgb(((Int32) (((Byte) (128)))),
                ((Int32) (((Byte) (128)))), ((Int32) (((Byte) (255)))));
            profileIDLabel.Location = new Point(21, 5);
            profileIDLabel.Name = "profileIDLabel";
            profileIDLabel.Size = new Size(64, 13);
            profileIDLabel.TabIndex = 8;
            profileIDLabel.Text = "Profile ID:";
            // 
            // serverHostLabel
            // 
            serverHostLabel.Anchor = AnchorStyles.Right;
            serverHostLabel.AutoSize = true;
            serverHostLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold,
                GraphicsUnit.Point, ((Byte) (0)));
            serverHostLabel.ForeColor = Color.FromArgb(((Int32) (((Byte) (128)))),
                ((Int32) (((Byte) (128)))), ((Int32) (((Byte) (255)))));
            serverHostLabel.Location = new Point(7, 53);
            serverHostLabel.Name = "serverHostLabel";
            serverHostLabel.Size = new Size(78, 13);
            serverHostLabel.TabIndex = 7;
            serverHostLabel.Text = "Server Host:";
            // 
            // profileKeyLabel
            // 
            profileKeyLabel.Anchor = AnchorStyles.Right;
            profileKeyLabel.AutoSize = true;
            profileKeyLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold,
                GraphicsUnit.Point, ((Byte) (0)));
            profileKeyLabel.ForeColor = Color.FromArgb(((Int32) (((Byte) (128)))),
                ((Int32) (((Byte) (128)))), ((Int32) (((Byte) (255)))));
            profileKeyLabel.Location = new Point(13, 29);
            profileKeyLabel.Name = "profileKeyLabel";
            profileKeyLabel.Size = new Size(72, 13);
            profileKeyLabel.TabIndex = 9;
            profileKeyLabel.Text = "Profile Key:";
            // 
            // profileIDBox
            // 
            profileIDBox.Anchor = AnchorStyles.Left;
            profileIDBox.Location = new Point(91, 3);
            profileIDBox.MaxLength = 6;
            profileIDBox.Name = "profileIDBox";
            profileIDBox.Size = new Size(130, 20);
            profileIDBox.TabIndex = 3;
            // 
            // profileKeyBox
            // 
            profileKeyBox.Anchor = AnchorStyles.Left;
            profileKeyBox.Location = new Point(91, 27);
            profileKeyBox.MaxLength = 4;
            profileKeyBox.Name = "profileKeyBox";
            profileKeyBox.Size = new Size(130, 20);
            profileKeyBox.TabIndex = 5;
            // 
            // saveServerInfoButton
            // 
            saveServerInfoButton.Anchor = AnchorStyles.None;
            LogintablePanel.SetColumnSpan(saveServerInfoButton, 2);
            saveServerInfoButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold,
                GraphicsUnit.Point, ((Byte) (0)));
            saveServerInfoButton.ForeColor = Color.FromArgb(((Int32) (((Byte) (128)))),
                ((Int32) (((Byte) (128)))), ((Int32) (((Byte) (255)))));
            saveServerInfoButton.Location = new Point(73, 75);
            saveServerInfoButton.Name = "saveServerInfoButton";
            saveServerInfoButton.Size = new Size(90, 22);
            saveServerInfoButton.TabIndex = 11;
            saveServerInfoButton.Text = "Save";
            saveServerInfoButton.UseVisualStyleBackColor = true;
            saveServerInfoButton.Click += new EventHandler(saveServerInfoButton_Click);
            // 
            // serverURLTextBox
            // 
            serverURLTextBox.Anchor = AnchorStyles.Left;
            serverURLTextBox.Location = new Point(91, 51);
            serverURLTextBox.MaxLength = 500;
            serverURLTextBox.Name = "serverURLTextBox";
            serverURLTextBox.Size = new Size(130, 20);
            serverURLTextBox.TabIndex = 7;
            // 
            // ServerSettingsForm
            // 
            AcceptButton = saveServerInfoButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Lavender;
            ClientSize = new Size(279, 104);
            Controls.Add(LogintablePanel);
            FormBorderStyle = FormBorderStyle.None;
            Icon = ((Icon) (resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ServerSettingsForm";
            StartPosition = FormStartPosition.Manual;
            Text = "ServerSettings";
            LogintablePanel.ResumeLayout(false);
            LogintablePanel.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        #endregion
    }

    #endregion
}
