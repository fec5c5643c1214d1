/*
 * Drives the main window through sign-in, recording, pause and resume, upload, and sign-out, and
 * checks labels, button states, the server's request log and the uploaded audio bytes. xUnit
 * builds a new instance for every test, so the constructor points the client at the shared server,
 * installs the test devices and signs out each time. Buttons are clicked with PerformClick, and
 * WaitFor pumps the message loop so that background work can post its results to the window.
 */
using CalleVex;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DraviZa_for_Video.Tests
{
    /// <summary>Drives the real window, under Xvfb here, against the server stand-in and test devices.</summary>
    public class MainFormTests : IClassFixture<VoicelogServer>
    {
        private readonly VoicelogServer server;

        public MainFormTests(VoicelogServer server)
        {
            this.server = server;
            server.Use();
            Helpers.UseDevices();
            // Start signed out.
            API.logout();
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches child controls at every depth, and Single throws if no control or more than
            // one control has the name, so a renamed control fails the test at once.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void SignIn(Form form, string email, string password)
        {
            Find<TextBox>(form, "emailBox").Text = email;
            Find<TextBox>(form, "passwordBox").Text = password;
            // The assertions after this call read the account label immediately, with no waiting.
            Find<Button>(form, "loginButton").PerformClick();
        }

        /// <summary>Runs the window's message loop until the condition holds.</summary>
        private static void WaitFor(Func<bool> condition, int seconds)
        {
            var clock = Stopwatch.StartNew();
            // The condition is checked before each pump. On timeout the method returns quietly and
            // leaves failure to the caller's assertions. For example, with a condition that is
            // always false and one second, it loops about fifty times at 20 ms each.
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void RecordsPausesAndUploadsThroughTheWindow()
        {
            using (var form = new MainForm())
            {
                form.Show();
                SignIn(form, "ben@example.com", "ben-pass");
                Assert.Equal("Signed in as Ben", Find<Label>(form, "accountLabel").Text);

                Button record = Find<Button>(form, "recordButton"), pause = Find<Button>(form, "pauseButton");
                record.PerformClick();
                // Used as a one-second pause that still processes window messages, which
                // Thread.Sleep alone would not.
                WaitFor(() => false, 1);
                pause.PerformClick();
                Assert.Equal("Resume", pause.Text);
                // The same button toggles: its text reads Resume while paused, and this second
                // click resumes.
                pause.PerformClick();
                WaitFor(() => false, 1);
                record.PerformClick();
                Assert.False(pause.Enabled);

                // Allows up to a minute for the final chunk, which the server logs with
                // hasNext=false.
                WaitFor(() => server.Log.Any(line => line.EndsWith("hasNext=false")), 60);
                Assert.Contains("POST /api/recognize/pause -> 200", server.Log);
                Assert.Contains("POST /api/recognize/resume -> 200", server.Log);
                Assert.Contains(server.Log, line => line.StartsWith("POST /api/recognize/async/") && line.EndsWith("-> 200 hasNext=false"));
                string recordings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraviZa_for_Video", "recordings");
                // Takes the mix file whose name sorts last and compares it byte for byte with the
                // file the server stored as "1" in its only data subfolder.
                string mix = Directory.GetFiles(recordings, "*" + NAudioHandler.mixFileSuffix).Max();
                Assert.Equal(File.ReadAllBytes(mix), File.ReadAllBytes(Path.Combine(Directory.GetDirectories(server.DataFolder).Single(), "1")));

                Find<Button>(form, "logoutButton").PerformClick();
                // Signing out empties the stored encrypted key and disables recording.
                Assert.Equal("", Properties.Settings.Default.encryptedApiKey);
                Assert.False(record.Enabled);
                form.Close();
            }
        }

        [Fact]
        public void WrongPasswordShowsTheFailure()
        {
            using (var form = new MainForm())
            {
                form.Show();
                SignIn(form, "ben@example.com", "aiko-pass");
                Assert.Equal("Sign-in failed", Find<Label>(form, "accountLabel").Text);
                Assert.False(Find<Button>(form, "recordButton").Enabled);
                Assert.False(Find<Button>(form, "pauseButton").Enabled);
                form.Close();
            }
        }
    }
}
