// Stand-ins for NAudio's Media Foundation classes (MediaFoundationResampler,
// MediaFoundationEncoder, MediaType), compiled in where Media Foundation is not to be had.
// The resampler hands on to NAudio's managed WdlResamplingSampleProvider; the encoder hands on
// to ffmpeg, which writes AAC at the chosen bitrate.
using NAudio.MediaFoundation;
using NAudio.Wave.SampleProviders;
using System;
using System.Diagnostics;

namespace NAudio.MediaFoundation
{
    public class MediaType
    {
        internal int BitRate { get; set; }
    }
}

namespace NAudio.Wave
{
    public class MediaFoundationResampler : IWaveProvider
    {
        private readonly IWaveProvider output;

        public MediaFoundationResampler(IWaveProvider sourceProvider, int outputSampleRate)
        {
            // Output is always IEEE float here, whereas NAudio's resampler keeps PCM input as PCM.
            output = new WdlResamplingSampleProvider(sourceProvider.ToSampleProvider(), outputSampleRate).ToWaveProvider();
        }

        public WaveFormat WaveFormat
        {
            get { return output.WaveFormat; }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return output.Read(buffer, offset, count);
        }
    }

    public class MediaFoundationEncoder : IDisposable
    {
        private readonly MediaType outputMediaType;

        public MediaFoundationEncoder(MediaType outputMediaType)
        {
            this.outputMediaType = outputMediaType;
        }

        public static MediaType SelectMediaType(Guid audioSubtype, WaveFormat inputFormat, int desiredBitRate)
        {
            // Subtype and input format are ignored and the exact bitrate always comes back;
            // NAudio's picks the nearest available type or gives null.
            return new MediaType { BitRate = desiredBitRate };
        }

        public void Encode(string outputFile, IWaveProvider inputProvider)
        {
            WaveFormat format = inputProvider.WaveFormat;
            string sampleFormat = format.Encoding == WaveFormatEncoding.IeeeFloat ? "f32le" : "s" + format.BitsPerSample + "le";
            var startInfo = new ProcessStartInfo("ffmpeg", string.Format("-y -v error -f {0} -ar {1} -ac {2} -i - -c:a aac -b:a {3} \"{4}\"",
                sampleFormat, format.SampleRate, format.Channels, outputMediaType.BitRate, outputFile)) { UseShellExecute = false, RedirectStandardInput = true };
            using (Process ffmpeg = Process.Start(startInfo))
            {
                byte[] buffer = new byte[format.AverageBytesPerSecond];
                int read;
                while ((read = inputProvider.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ffmpeg.StandardInput.BaseStream.Write(buffer, 0, read);
                }
                ffmpeg.StandardInput.Close();
                ffmpeg.WaitForExit();
                if (ffmpeg.ExitCode != 0)
                {
                    throw new InvalidOperationException("ffmpeg could not encode " + outputFile + " (exit code " + ffmpeg.ExitCode + ")");
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
