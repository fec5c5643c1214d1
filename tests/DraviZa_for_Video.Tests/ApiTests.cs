/*
 * xUnit tests that drive API's calls against the VoicelogServer fixture, which is started once for
 * the class and pointed at again by Use before every test. They cover sign-in with the saved key,
 * sign-out clearing the settings, and uploads landing as numbered files in the server's data
 * folder. They also check the pause and resume rules and false results when no server answers.
 * Because API and the settings are shared static state, each test signs in for itself.
 */
using CalleVex;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DraviZa_for_Video.Tests
{
    public class ApiTests : IClassFixture<VoicelogServer>
    {
        private readonly VoicelogServer server;

        public ApiTests(VoicelogServer server)
        {
            this.server = server;
            // xUnit builds a new ApiTests for each test, so Use runs every time and undoes the
            // apiurl that UnreachableServerGivesFalse changes.
            server.Use();
        }

        [Fact]
        public void SignInKeepsTheKeyInTheEncryptedSetting()
        {
            Assert.True(API.login("aiko@example.com", "aiko-pass"));
            API.Save();
            API.Load();
            Assert.True(API.check());
            Assert.Equal("Aiko", Properties.Settings.Default.username);
            Assert.False(API.login("aiko@example.com", "ben-pass"));
        }

        [Fact]
        public void SignOutClearsTheSavedCredentials()
        {
            Assert.True(API.login("ben@example.com", "ben-pass"));
            API.Save();
            Assert.True(API.logout());
            Assert.False(API.check());
            Assert.Equal("", Properties.Settings.Default.encryptedApiKey);
            Assert.Equal("", Properties.Settings.Default.username);
            Assert.Equal(-1, Properties.Settings.Default.userId);
            Assert.Equal(-1, Properties.Settings.Default.alertMinutes);
            API.Load();
            // After Load, a new API instance holds an empty key, which shows that the cleared
            // setting was read back.
            Assert.Equal("", new API().apikey);
            Assert.False(API.check());
            Assert.False(API.recordStart(0, 0));
        }

        [Fact]
        public async Task RecordingSessionUploadsEachChunk()
        {
            Assert.True(API.login("aiko@example.com", "aiko-pass"));
            Assert.True(API.recordStart(0, 0));
            string folder = Helpers.NewFolder();
            string first = Path.Combine(folder, "first.m4a"), last = Path.Combine(folder, "last.m4a");
            File.WriteAllBytes(first, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(last, new byte[] { 4, 5 });

            Assert.True((await API.postRecordDataAsync(first, 0, 0, true)).IsSuccessStatusCode);
            Assert.True((await API.postRecordDataAsync(last, 0, 0, false)).IsSuccessStatusCode);
            // The chunk with hasNext false has closed the recording.
            Assert.False((await API.postRecordDataAsync(last, 0, 0, true)).IsSuccessStatusCode);

            // Single holds because the fixture's data folder is fresh for the class and only this
            // test uploads; chunk files are numbered from 1 in upload order.
            string recording = Directory.GetDirectories(server.DataFolder).Single();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(recording, "1")));
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(recording, "2")));
        }

        [Fact]
        public void PauseAndResume()
        {
            Assert.True(API.login("aiko@example.com", "aiko-pass"));
            Assert.True(API.recordStart(0, 0));
            Assert.True(API.Pause(0, 0));
            Assert.True(API.Resume(0, 0));
            Assert.True(API.Pause(0, 0));
            // A second Pause in a row fails, since the server answers a pause on an already paused
            // recording with a conflict.
            Assert.False(API.Pause(0, 0));
        }

        [Fact]
        public void UnreachableServerGivesFalse()
        {
            // Nothing listens on port 1, so each request fails to connect.
            Properties.Settings.Default["apiurl"] = "http://127.0.0.1:1/";
            Assert.False(API.login("aiko@example.com", "aiko-pass"));
            Assert.False(API.recordStart(0, 0));
            Assert.False(API.Pause(0, 0));
            Assert.False(API.Resume(0, 0));
        }
    }
}
