/*
 * Tests the static audio handler's chunked recording, track mixing and mic level meter against the
 * test devices. Because the handler's state is static and shared across tests, each test gets
 * fresh chunk paths and a new Init, and Dispose cleans up and restores the mic gain. StopRecording
 * with a path returns the finished chunk's base path and keeps recording into the new one. Called
 * without a path, it returns the last chunk and stops.
 */
using NAudio.Wave;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DraviZa_for_Video.Tests
{
    public class NAudioHandlerTests : IDisposable
    {
        private readonly string first;
        private readonly string second;

        public NAudioHandlerTests()
        {
            string folder = Helpers.NewFolder();
            first = Path.Combine(folder, "first");
            second = Path.Combine(folder, "second");
            Helpers.UseDevices();
            NAudioHandler.Init();
        }

        public void Dispose()
        {
            NAudioHandler.Cleanup();
            NAudioHandler.micGain = 1f;
        }

        /// <summary>Records about a second into the first chunk and half a second into the second.</summary>
        private void RecordTwoChunks()
        {
            NAudioHandler.StartRecording(first);
            Thread.Sleep(1000);
            Assert.Equal(first, NAudioHandler.StopRecording(second));
            Thread.Sleep(500);
            Assert.True(NAudioHandler.isRecording());
            Assert.Equal(second, NAudioHandler.StopRecording());
            Assert.False(NAudioHandler.isRecording());
        }

        [Fact]
        public void RecordingIsCutIntoChunks()
        {
            Assert.Equal("mic", NAudioHandler.captureDevices.Single().FriendlyName);
            Assert.Equal("speakers", NAudioHandler.renderDevices.Single().FriendlyName);
            Assert.Equal(NAudioHandler.captureDevices[0].ID, NAudioHandler.defaultCaptureID);
            Assert.Equal(NAudioHandler.renderDevices[0].ID, NAudioHandler.defaultRenderID);

            RecordTwoChunks();

            using (var mic = new WaveFileReader(first + NAudioHandler.micFileSuffix))
            using (var loop = new WaveFileReader(second + NAudioHandler.loopFileSuffix))
            {
                Assert.Equal(16000, mic.WaveFormat.SampleRate);
                // The duration ranges allow for timing slack around the sleeps.
                Assert.InRange(mic.TotalTime.TotalSeconds, 0.8, 1.3);
                Assert.Equal(2, loop.WaveFormat.Channels);
                Assert.InRange(loop.TotalTime.TotalSeconds, 0.3, 0.8);
            }
        }

        [Fact]
        public void MixingEncodesBothTracksIntoOneAacFile()
        {
            RecordTwoChunks();
            double seconds;
            using (var mic = new WaveFileReader(first + NAudioHandler.micFileSuffix))
            {
                seconds = mic.TotalTime.TotalSeconds;
            }

            // The first call deletes the chunk's mic and loopback files after mixing, and the call
            // with false keeps them, as the asserts below check.
            NAudioHandler._mixingWorker(first);
            NAudioHandler._mixingWorker(second, false);

            // With nw=1, ffprobe prints plain key=value lines without section wrappers, which the
            // Contains checks and the regex match.
            string probe = Helpers.Run("ffprobe", "-v error -show_entries stream=codec_name,channels,sample_rate:format=duration -of default=nw=1 \"" + first + NAudioHandler.mixFileSuffix + "\"");
            Assert.Contains("codec_name=aac", probe);
            Assert.Contains("sample_rate=44100", probe);
            Assert.Contains("channels=1", probe);
            // The mix should last as long as the mic track, within 0.1 s. The invariant culture
            // keeps the decimal point parsing independent of locale.
            Assert.InRange(double.Parse(Regex.Match(probe, "duration=([0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture), seconds - 0.1, seconds + 0.1);
            Assert.False(File.Exists(first + NAudioHandler.micFileSuffix) || File.Exists(first + NAudioHandler.loopFileSuffix));
            Assert.True(File.Exists(second + NAudioHandler.micFileSuffix) && File.Exists(second + NAudioHandler.loopFileSuffix));
        }

        [Fact]
        public void MicVolumeIsThePeakTimesTheGain()
        {
            NAudioHandler.micGain = 0.5f;
            // The gain is set before the device is selected again, and micVolume is zeroed so that
            // only readings taken afterwards count. For example, a peak of 0.8 should give 0.4,
            // compared to five decimal places.
            NAudioHandler.ChangeCaptureDevice(NAudioHandler.captureDevices[0]);
            NAudioHandler.micVolume = 0f;
            Thread.Sleep(1200);
            Assert.Equal(Helpers.MicPeak * 0.5f, NAudioHandler.micVolume, 5);
        }
    }
}
