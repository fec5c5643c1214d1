/*
 * A Windows Forms window that signs the user in through API, lists capture and render devices from
 * NAudioHandler, and records them in timed chunks. MainForm_Load restores the saved sign-in and
 * fills both device lists. recordButton_Click starts NAudioHandler only after API.recordStart
 * succeeds, then starts chunkTimer. On each tick, chunkTimer passes a fresh name to
 * NAudioHandler.StopRecording and hands the returned name to Upload with hasNext true, while Stop
 * sends the last chunk with hasNext false. Upload chains worker threads through uploadThread so
 * chunks are mixed and posted one after another, and meterTimer moves the peak levels into the two
 * meters.
 */
using CalleVex;
using NAudio.CoreAudioApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace DraviZa_for_Video
{
    public partial class MainForm : Form
    {
        // Each chunk is cut, mixed and uploaded after this many milliseconds of recording.
        private const int chunkInterval = 60000;
        /// <summary>
        /// Chunk names are built under this per-user local folder, and NewRecordingName creates it
        /// on each call, so a deleted folder comes back.
        /// </summary>
        private static readonly string recordingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraviZa_for_Video", "recordings");

        /// <summary>
        /// True only after the server accepted a Pause, and ShowRecording resets it to false
        /// whenever a recording starts or stops.
        /// </summary>
        private bool paused = false;
        // The last chunk's worker; each worker waits for the one before it, so chunks go up in order.
        private Thread uploadThread = null;

        public MainForm()
        {
            InitializeComponent();
            // Only recordButton_Click starts this timer, so the first chunk ends 60 000 ms after
            // Start and each later chunk 60 000 ms after the one before.
            chunkTimer.Interval = chunkInterval;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The saved settings are loaded before check, so a key kept from an earlier session is
            // tried and the buttons are enabled to match the result.
            API.Load();
            ShowAccount(API.check());

            NAudioHandler.Init();
            // Each list preselects the device whose ID equals the default; if none matches, Find
            // gives null and nothing is selected.
            ShowDevices(micComboBox, NAudioHandler.captureDevices, NAudioHandler.defaultCaptureID);
            ShowDevices(outputComboBox, NAudioHandler.renderDevices, NAudioHandler.defaultRenderID);
            meterTimer.Start();
        }

        private static void ShowDevices(ComboBox comboBox, List<MMDevice> devices, string defaultID)
        {
            // DisplayMember is set before DataSource so each MMDevice shows by its FriendlyName
            // from the first binding.
            comboBox.DisplayMember = "FriendlyName";
            comboBox.DataSource = devices;
            comboBox.SelectedItem = devices.Find(d => d.ID == defaultID);
        }

        private void ShowAccount(bool signedIn)
        {
            accountLabel.Text = signedIn ? "Signed in as " + Properties.Settings.Default.username : "Signed out";
            loginButton.Enabled = !signedIn;
            logoutButton.Enabled = signedIn;
            // Recording needs a signed-in account, so Start stays disabled while signed out.
            recordButton.Enabled = signedIn;
        }

        private void loginButton_Click(object sender, EventArgs e)
        {
            if (API.login(emailBox.Text, passwordBox.Text))
            {
                // Only a successful sign-in is saved; a failed one leaves the stored settings and
                // the buttons as they were.
                API.Save();
                ShowAccount(true);
            }
            else
            {
                accountLabel.Text = "Sign-in failed";
            }
        }

        private void logoutButton_Click(object sender, EventArgs e)
        {
            API.logout();
            ShowAccount(false);
        }

        private void micComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted fires only on the user's own choice, so binding the list in
            // ShowDevices does not switch the device.
            NAudioHandler.ChangeCaptureDevice((MMDevice)micComboBox.SelectedItem);
        }

        private void outputComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            NAudioHandler.ChangeLoopDevice((MMDevice)outputComboBox.SelectedItem);
        }

        private void micGainBar_ValueChanged(object sender, EventArgs e)
        {
            // The bar's 0 to 200 range becomes a gain of 0.0 to 2.0, so the default 100 gives 1.0
            // and 150 gives 1.5.
            NAudioHandler.micGain = micGainBar.Value / 100f;
        }

        private void loopGainBar_ValueChanged(object sender, EventArgs e)
        {
            NAudioHandler.loopGain = loopGainBar.Value / 100f;
        }

        private void meterTimer_Tick(object sender, EventArgs e)
        {
            // NAudioHandler only raises the peaks, so each is set back to 0 once it is shown.
            micMeter.Value = Math.Min(micMeter.Maximum, (int)(NAudioHandler.micVolume * 100));
            NAudioHandler.micVolume = 0f;
            // As for the microphone, a peak of 1.3 gives 130, which is clamped to Maximum because
            // a ProgressBar throws on a Value above it.
            loopMeter.Value = Math.Min(loopMeter.Maximum, (int)(NAudioHandler.loopVolume * 100));
            NAudioHandler.loopVolume = 0f;
        }

        private void recordButton_Click(object sender, EventArgs e)
        {
            // The one button both starts and stops, and ShowRecording keeps its text in step.
            if (NAudioHandler.isRecording())
            {
                StopRecording();
            }
            else if (API.recordStart(0, 0))
            {
                // API.recordStart must succeed first, so no local files are written for a
                // recording that could not be started.
                NAudioHandler.StartRecording(NewRecordingName());
                chunkTimer.Start();
                ShowRecording(true);
            }
            else
            {
                MessageBox.Show(this, "The recording could not be started.", Text);
            }
        }

        private void chunkTimer_Tick(object sender, EventArgs e)
        {
            // The finished chunk goes up with hasNext true because recording goes on under the new
            // name.
            Upload(NAudioHandler.StopRecording(NewRecordingName()), true);
        }

        private void pauseButton_Click(object sender, EventArgs e)
        {
            // Pause or Resume is chosen from the current state, and the state flips only when that
            // call returns true, so a failed call leaves the button as it was.
            if (paused ? API.Resume(0, 0) : API.Pause(0, 0))
            {
                paused = !paused;
                pauseButton.Text = paused ? "Resume" : "Pause";
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (NAudioHandler.isRecording())
            {
                // A recording still running at close is finished and its last chunk handed to
                // Upload before NAudioHandler.Cleanup runs.
                StopRecording();
            }
            NAudioHandler.Cleanup();
        }

        private void StopRecording()
        {
            // The timer stops first so no tick can cut another chunk after the final one, and the
            // StopRecording overload without a name is used, with the chunk sent as hasNext false.
            chunkTimer.Stop();
            Upload(NAudioHandler.StopRecording(), false);
            ShowRecording(false);
        }

        private void ShowRecording(bool recording)
        {
            // Every start or stop clears the paused state, so each recording begins unpaused with
            // the button reading Pause.
            paused = false;
            recordButton.Text = recording ? "Stop" : "Start";
            pauseButton.Text = "Pause";
            pauseButton.Enabled = recording;
            logoutButton.Enabled = !recording;
            // The open files keep the old device's format, so the devices change only between recordings.
            micComboBox.Enabled = !recording;
            outputComboBox.Enabled = !recording;
        }

        private static string NewRecordingName()
        {
            // Milliseconds are part of the name so two chunks cut in the same second still differ;
            // the name has no extension, and the uploaded file is this name plus mixFileSuffix.
            Directory.CreateDirectory(recordingsFolder);
            return Path.Combine(recordingsFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
        }

        /// <summary>
        /// Mixes the finished chunk and uploads it on a worker thread. The task is waited for,
        /// since the file must stay in place until it completes.
        /// </summary>
        private void Upload(string recordingName, bool hasNext)
        {
            // The previous worker is captured before uploadThread is replaced, so each new thread
            // joins exactly the one started before it, and chunks are posted in order even when
            // mixing one outlasts a chunk.
            Thread previous = uploadThread;
            uploadThread = new Thread(() =>
            {
                if (previous != null)
                {
                    previous.Join();
                }
                try
                {
                    NAudioHandler._mixingWorker(recordingName);
                    // Result blocks this worker, not the UI thread; any failure, even one wrapped
                    // in an AggregateException, is logged by its base exception's message and the
                    // chain goes on to the next chunk.
                    var response = API.postRecordDataAsync(recordingName + NAudioHandler.mixFileSuffix, 0, 0, hasNext).Result;
                    Program.Log(recordingName + NAudioHandler.mixFileSuffix + ": " + (int)response.StatusCode + " " + response.StatusCode);
                }
                catch (Exception ex)
                {
                    Program.Log(recordingName + NAudioHandler.mixFileSuffix + ": " + ex.GetBaseException().Message);
                }
            });
            // A new Thread is a foreground thread by default, so the process stays alive until the
            // last queued chunk has been posted.
            uploadThread.Start();
        }
    }
}
