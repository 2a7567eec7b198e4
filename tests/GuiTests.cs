/*
 * Drives the settings window through its own controls: it writes a config file, opens the form,
 * checks that the saved values fill the Settings tab, then edits, saves and reads the file back.
 * Save clicks the button while a WinForms timer closes any modal box the click opens, which lets
 * the blocking click return. The asserts show that an emptied server field saves a default host,
 * and that an emptied profile ID keeps its earlier value.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using wlcClientGUI;
using Xunit;

namespace WlcClient.Tests
{
    /// <summary>
    /// Needs a display: run under xvfb-run, with MONO_IOMAP=all for the tool's backslashed paths.
    /// </summary>
    public class GuiTests : ConfigTest
    {
        private static T Find<T>(Control root, string name) where T : Control
        {
            // Controls.Find searches the whole tree under root by name, and Single throws when no
            // control or more than one has that name, so a renamed or duplicated control fails the
            // test here.
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>Clicks Save; tells whether it showed a message box, which is closed.</summary>
        private static bool Save(WLCClientGui gui)
        {
            var shown = false;
            // A Forms timer ticks through the UI message loop, which the modal box's own loop
            // keeps pumping, so the tick can close the box while PerformClick is still blocked.
            var closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                // ToList copies the open forms first, because closing one changes
                // Application.OpenForms while it is being enumerated.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    shown = true;
                    box.Close();
                }
            };
            closer.Start();
            Find<Button>(gui, "saveServerInfoButton").PerformClick();
            closer.Stop();
            return shown;
        }

        [Fact]
        public void OpensWithSavedValuesAndSavesKeepingTheStationId()
        {
            // The station ID is only written here and never edited, yet the saved file must still
            // begin with it.
            File.WriteAllText(ConfigFile, "stationid=ST9\nserverhost=old.example\nprofileid=P1\npkey=K1\n");
            using (var gui = new WLCClientGui())
            {
                gui.Show();
                var tabs = gui.Controls.OfType<TabControl>().Single();
                Assert.Equal(new[] { "Home", "Settings" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));
                Assert.Equal(HomeForm.defaultMsg, Find<Label>(tabs.TabPages[0], "informationLabel").Text);
                tabs.SelectedIndex = 1;
                Assert.Equal("old.example", Find<TextBox>(gui, "serverURLTextBox").Text);
                Assert.Equal("P1", Find<TextBox>(gui, "profileIDBox").Text);
                Assert.Equal("K1", Find<TextBox>(gui, "profileKeyBox").Text);

                // Clearing the server field makes Save write a default host, which the asserts
                // expect in both the file and the form's fields.
                Find<TextBox>(gui, "serverURLTextBox").Text = "";
                Find<TextBox>(gui, "profileIDBox").Text = "P2";
                Find<TextBox>(gui, "profileKeyBox").Text = "K2";
                Assert.True(Save(gui));
                // The file keeps its line order: station ID, host, profile ID, key.
                Assert.Equal(new[] { "stationid=ST9", "serverhost=manage.wifihub.example", "profileid=P2", "pkey=K2" }, File.ReadAllLines(ConfigFile));
                Assert.Equal(new[] { "manage.wifihub.example", "P2", "K2" }, new[] { gui.serverhost, gui.profileid, gui.pkey });

                // An empty profile ID still shows a box, but line three keeps P2, so the empty
                // entry does not overwrite the saved one.
                Find<TextBox>(gui, "profileIDBox").Text = "";
                Assert.True(Save(gui));
                Assert.Equal("profileid=P2", File.ReadAllLines(ConfigFile)[2]);
            }
        }
    }
}
