/*
 * Test helpers: fresh temporary folders, one-second tone WAV files for the audio devices, a
 * process runner, and VoicelogServer, the fixture that runs the server as a child process.
 * UseDevices writes one WAV per device and points NAUDIO_DEVICES at their folder. VoicelogServer
 * picks a free port, finds the newest built server under stubs, starts it and waits for its
 * Listening line before any test runs. Use then points the apiurl setting at it.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The program's state (API, NAudioHandler, the settings) is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraviZa_for_Video.Tests
{
    static class Helpers
    {
        /// <summary>
        /// Amplitude of the microphone tone; the output tone uses 0.5.
        /// </summary>
        public const float MicPeak = 0.8f;

        public static string NewFolder()
        {
            // Each call gets a new GUID-named folder under the temp path, so tests never see one
            // another's files.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "draviza-tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Writes one second of a 400 Hz tone as each device: a 16 kHz mono microphone and a
        /// 48 kHz stereo output, and points the device stand-ins at them.
        /// </summary>
        public static void UseDevices()
        {
            string folder = NewFolder();
            WriteTone(Path.Combine(folder, "capture", "mic.wav"), 16000, 1, MicPeak);
            WriteTone(Path.Combine(folder, "render", "speakers.wav"), 48000, 2, 0.5f);
            Environment.SetEnvironmentVariable("NAUDIO_DEVICES", folder);
        }

        private static void WriteTone(string path, int sampleRate, int channels, float peak)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels)))
            {
                // sampleRate * channels interleaved samples make one second, for example 48000 × 2
                // = 96000 samples for the output file.
                for (int i = 0; i < sampleRate * channels; i++)
                {
                    // i / channels is integer division, so both channels of a frame get the same
                    // value: with 2 channels, i = 0 and i = 1 are both frame 0.
                    writer.WriteSample(peak * (float)Math.Sin(2 * Math.PI * 400 * (i / channels) / sampleRate));
                }
            }
        }

        public static string Run(string fileName, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot stall the
                // child while this thread waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }

    /// <summary>
    /// The server stand-in in stubs/VoicelogServer, started on a free loopback port with its own
    /// data folder; the program's apiurl setting points at it.
    /// </summary>
    public sealed class VoicelogServer : IDisposable
    {
        private readonly Process process;
        private readonly List<string> log = new List<string>();

        public VoicelogServer()
        {
            // Port 0 lets the system choose a free loopback port; the listener is stopped at once
            // so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            DataFolder = Helpers.NewFolder();

            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the folder that holds the solution file.
            while (!File.Exists(Path.Combine(root, "DraviZa_for_Video.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            // If several builds exist, such as Debug and Release, the most recently written DLL is
            // the one started.
            string server = Directory.GetFiles(Path.Combine(root, "stubs", "VoicelogServer", "bin"), "VoicelogServer.dll", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).Last();
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + server + "\" --urls " + Url + " --data \"" + DataFolder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            var started = new ManualResetEventSlim();
            // Every output line is kept for Log, and the event is set by the Listening line that
            // the server prints once it is up.
            process.OutputDataReceived += (s, e) =>
            {
                // A null line marks the end of the output stream.
                if (e.Data == null)
                {
                    return;
                }
                // The handler runs on a thread-pool thread while a test may read Log, so both
                // sides lock the list.
                lock (log)
                {
                    log.Add(e.Data);
                }
                if (e.Data.StartsWith("Listening"))
                {
                    started.Set();
                }
            };
            process.BeginOutputReadLine();
            // Waits up to 60 seconds; if the line never comes, the fixture fails and so does every
            // test that uses it.
            Assert.True(started.Wait(TimeSpan.FromSeconds(60)), "the server stand-in did not start");
        }

        public string Url { get; }

        public string DataFolder { get; }

        public string[] Log
        {
            get { lock (log) { return log.ToArray(); } }
        }

        /// <summary>Points the program at this server.</summary>
        public void Use()
        {
            Properties.Settings.Default["apiurl"] = Url;
        }

        public void Dispose()
        {
            // Kill ends the child server, and WaitForExit returns once it has gone.
            process.Kill();
            process.WaitForExit();
        }
    }
}
