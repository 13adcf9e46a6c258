/*
 * Drives the add-in's login session end to end through a test host: login and logout from the
 * menu, a refused password, a remembered auth key reused at the next load and cleared on logout or
 * rejection, reconnecting after a failed start, and the upgrade prompt for a newer service
 * version. The stored auth key is an application setting shared by all tests and read when the
 * host loads, so each test sets it first. Results are checked on the menu captions from
 * host.Shown(), on the static Session and on the message texts that Dialogs records.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace EvbeDex.Tests
{
    public class SessionTests
    {
        [Fact]
        public void LoginShowsTheUserAndLogoutHidesIt()
        {
            // Cleared so that this host starts without a remembered login.
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                // The session tells the menu of the login asynchronously.
                AddinHost.WaitFor(() => host.Shown().Contains("Logged in as alice"), "the logged-in menu");
                Assert.Contains("Logout", host.Shown());
                Assert.DoesNotContain("Login", host.Shown());

                host.Click("Logout");
                AddinHost.WaitFor(() => host.Shown().Contains("Login"), "the logged-out menu");
                Assert.DoesNotContain("Logout", host.Shown());
                Assert.False(EditGridExcelAddin.Session.isUserLoggedIn());
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndTheFormStaysOpen()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                bool stillOpen = false;
                // The handler runs when the login form is shown and must end by closing it, or
                // host.Click would not return.
                Dialogs.On<LoginForm>(form =>
                {
                    form.fillData("acme/alice", "wrong-pw", false);
                    // Clicked after the handler returns, so the timer can answer the message box.
                    form.BeginInvoke((MethodInvoker)delegate
                    {
                        Dialogs.Field<Button>(form, "okButton").PerformClick();
                        // Read right after the click: a refused password must leave the form
                        // visible.
                        stillOpen = form.Visible;
                        form.Close();
                    });
                });
                host.Click("Login");

                Assert.True(stillOpen);
                Assert.Equal(new[] { "The login or password is incorrect, please try again." }, Dialogs.Messages);
                Assert.False(EditGridExcelAddin.Session.isUserLoggedIn());
                Assert.Contains("Login", host.Shown());
            }
        }

        [Fact]
        public void RememberedKeyLogsInAtTheNextStartAndLogoutClearsIt()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                // The third argument asks for the key to be remembered, so the setting is filled.
                host.Login("acme/alice", "alice-pw", true);
                Assert.NotEmpty(Properties.Settings.Default.EditGridAuthKey);
                // Unload and Load stand for quitting and restarting; the second Load logs in from
                // the stored key without showing the login form.
                host.Unload();

                host.Load();
                Assert.Equal("alice", EditGridExcelAddin.Session.CurrentUser.Login);
                Assert.Contains("Logged in as alice", host.Shown());

                host.Click("Logout");
                Assert.True(string.IsNullOrEmpty(Properties.Settings.Default.EditGridAuthKey));
            }
        }

        /// <summary>
        /// A remembered key the service rejects is cleared at start and the session goes on
        /// anonymously: a spreadsheet unlocked with its password stays unlocked.
        /// </summary>
        [Fact]
        public void RejectedKeyAtStartIsClearedAndTheSessionGoesOnAnonymously()
        {
            // A key the service does not know, so the start-up login with it is rejected.
            Properties.Settings.Default.EditGridAuthKey = "no-such-key";
            using (AddinHost host = new AddinHost())
            {
                // The constructor already loaded the add-in, which cleared the rejected key.
                Assert.True(string.IsNullOrEmpty(Properties.Settings.Default.EditGridAuthKey));
                Assert.Contains("Login", host.Shown());
                global::RenleTec.API.Client.Spreadsheet secret = EditGridExcelAddin.Session.GetSpreadsheetByResourcePath("acme/alice/Secret");
                // An anonymous session can still unlock a protected spreadsheet with its password.
                Assert.Equal(RenleTec.EditGridSession.OPERATION_SUCCESS, EditGridExcelAddin.Session.UnlockWorkbook(secret, "open-sesame"));
                Assert.Single(EditGridExcelAddin.Session.GetWorksheets(secret));
            }
        }

        [Fact]
        public void ConnectAfterAFailedStartTurnsTheMenuConnected()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            // With false the add-in is loaded only by the later Load call, so the server can be
            // stopped before it.
            using (AddinHost host = new AddinHost(false))
            {
                host.StopServer();
                host.Load();
                Assert.StartsWith("Failed to connect to EditGrid Server.", Assert.Single(Dialogs.Messages));
                Assert.Contains("Disconnected", host.Shown());

                host.StartServer();
                // The menu item carries the connection state, and clicking it tries to connect
                // again.
                host.Click("Disconnected");
                Assert.True(EditGridExcelAddin.Session.Connected);
                Assert.Contains("Connected", host.Shown());
                Assert.DoesNotContain("Disconnected", host.Shown());
            }
        }

        [Theory]
        [InlineData("true")]
        [InlineData("false")]
        public void NewerVersionOnTheServiceIsAnnouncedAtStart(string required)
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            string seed = Path.GetTempFileName();
            // Rewrites the seed's version entry. For example, with required "true", the current
            // version followed by "false" becomes "9.9.9" followed by "true". If the seed does not
            // hold that exact text, no upgrade form is shown, and text stays null.
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(AddinHost.Dir, "seed.json"))
                .Replace("\"version\": [\"" + Properties.Settings.Default.versionNumber + "\", \"false\"", "\"version\": [\"9.9.9\", \"" + required + "\""));
            using (AddinHost host = new AddinHost(false, seed))
            {
                string text = null;
                bool offersLater = false;
                Dialogs.On<DownloadNewerVersionForm>(form =>
                {
                    text = Dialogs.Field<Label>(form, "messageLabel").Text;
                    // Checks whether the button is among the form's controls: it is expected only
                    // when the upgrade is not required.
                    offersLater = form.Controls.Contains(Dialogs.Field<Button>(form, "laterButton"));
                    form.Close();
                });
                host.Load();

                Assert.Contains("(9.9.9)", text);
                // A required upgrade says so and can't be put off.
                Assert.Equal(required == "true", text.Contains("must be upgraded"));
                Assert.Equal(required != "true", offersLater);
                // The upgrade prompt does not stop the session from connecting.
                Assert.True(EditGridExcelAddin.Session.Connected);
            }
            File.Delete(seed);
        }
    }
}
