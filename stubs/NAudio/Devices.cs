// Stand-ins for NAudio's WASAPI classes (MMDeviceEnumerator, MMDevice, WasapiCapture,
// WasapiLoopbackCapture, WasapiOut), compiled in where Windows audio is not to be had.
// Each .wav file in the folder named by NAUDIO_DEVICES is a device: capture/ holds microphones,
// render/ holds outputs, and the first by name is the default. Without that folder there is one
// silent device of each kind. A capture plays its device's file in real time, then silence.
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace NAudio.CoreAudioApi
{
    public class MMDevice
    {
        public string ID { get; internal set; }
        public string FriendlyName { get; internal set; }
        // The device's .wav file, or null for a silent device.
        internal string File { get; set; }
    }

    public class MMDeviceEnumerator
    {
        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState dwStateMask)
        {
            string devices = Environment.GetEnvironmentVariable("NAUDIO_DEVICES");
            string folder = devices == null ? null : Path.Combine(devices, dataFlow == DataFlow.Capture ? "capture" : "render");
            if (folder == null || !Directory.Exists(folder))
            {
                return new[] { new MMDevice { ID = "silent-" + dataFlow, FriendlyName = "Silent " + dataFlow } };
            }
            return Directory.GetFiles(folder, "*.wav").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new MMDevice { ID = f, FriendlyName = Path.GetFileNameWithoutExtension(f), File = f }).ToList();
        }

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            return EnumerateAudioEndPoints(dataFlow, DeviceState.Active).First();
        }
    }

    public class WasapiCapture : IDisposable
    {
        private readonly AudioFileReader reader;
        private Thread thread;
        private volatile bool stopping;

        public WasapiCapture(MMDevice captureDevice)
        {
            // WASAPI's shared mode delivers 32-bit float at the device's own rate and channels.
            reader = captureDevice.File == null ? null : new AudioFileReader(captureDevice.File);
            WaveFormat = reader == null ? WaveFormat.CreateIeeeFloatWaveFormat(44100, 1) : reader.WaveFormat;
        }

        public WaveFormat WaveFormat { get; set; }

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public void StartRecording()
        {
            thread = new Thread(CaptureThread) { IsBackground = true };
            thread.Start();
        }

        public void StopRecording()
        {
            stopping = true;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        public void Dispose()
        {
            stopping = true;
            if (reader != null)
            {
                reader.Dispose();
            }
        }

        private void CaptureThread()
        {
            // Buffers of 10 ms, each sent when its time has come.
            float[] samples = new float[WaveFormat.SampleRate / 100 * WaveFormat.Channels];
            byte[] buffer = new byte[samples.Length * 4];
            Stopwatch clock = Stopwatch.StartNew();
            for (long sent = 0; !stopping; sent += 10)
            {
                int read = reader == null ? 0 : reader.Read(samples, 0, samples.Length);
                Array.Clear(samples, read, samples.Length - read);
                Buffer.BlockCopy(samples, 0, buffer, 0, buffer.Length);
                DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, buffer.Length));
                int wait = (int)(sent + 10 - clock.ElapsedMilliseconds);
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }
            RecordingStopped?.Invoke(this, new StoppedEventArgs());
        }
    }
}

namespace NAudio.Wave
{
    public class WasapiLoopbackCapture : NAudio.CoreAudioApi.WasapiCapture
    {
        // What an output device plays is its file, so the loopback captures that.
        public WasapiLoopbackCapture(NAudio.CoreAudioApi.MMDevice captureDevice) : base(captureDevice)
        {
        }
    }

    public class WasapiOut
    {
        public WasapiOut(NAudio.CoreAudioApi.MMDevice device, NAudio.CoreAudioApi.AudioClientShareMode shareMode, bool useEventSync, int latency)
        {
        }

        public void Init(IWaveProvider waveProvider)
        {
        }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
