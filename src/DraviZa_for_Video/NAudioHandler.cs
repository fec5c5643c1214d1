/*
 * Records the default microphone and the default speaker output (via WASAPI loopback) side by
 * side, and mixes each recording into one mono AAC file. Init lists active devices and starts both
 * captures, which then run continuously. Their DataAvailable handlers apply a gain, update peak
 * meters and, only while recording is on, write float samples to per-recording WAV files.
 * StartRecording opens the two writers and sets the flag; StopRecording closes them, optionally
 * rolling into new files, and returns the finished name, which _mixingWorker merges into name +
 * .m4a. The writer locks are shared between the capture callbacks and StopRecording.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NAudio.CoreAudioApi;
using NAudio.MediaFoundation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DraviZa_for_Video
{
    static class NAudioHandler
    {
        private static WasapiCapture micCapture = null;
        /// <summary>
        /// Open between StartRecording and StopRecording, null otherwise; StopRecording can also
        /// swap it for a new file.
        /// </summary>
        private static WaveFileWriter micWriter = null;
        private static WasapiLoopbackCapture loopCapture = null;
        private static WaveFileWriter loopWriter = null;
        public static List<MMDevice> captureDevices;
        public static List<MMDevice> renderDevices;

        public static string defaultCaptureID;
        public static string defaultRenderID;

        private static WasapiOut silentOut;

        /// <summary>
        /// Multipliers applied to every captured sample before metering and writing; 1 leaves
        /// samples unchanged.
        /// </summary>
        public static float micGain = 1f;
        public static float loopGain = 1f;
        /// <summary>
        /// Peak meters holding the largest sample value seen after gain; the callbacks only raise
        /// them and nothing in this class lowers them.
        /// </summary>
        public static float micVolume = 0f;
        public static float loopVolume = 0f;

        /// <summary>
        /// Each lock guards its writer so StopRecording cannot close or replace it during a
        /// callback write.
        /// </summary>
        private static object micWriterLock = new object();
        private static object loopWriterLock = new object();

        /// <summary>
        /// Read by both capture callbacks on their own threads and set by StartRecording and
        /// StopRecording.
        /// </summary>
        private static bool _isRecording = false;
        private static string recordingName;

        /// <summary>
        /// Only SampleRate is read here: _mixingWorker resamples both tracks to 44100 Hz.
        /// </summary>
        public static WaveFormat outputFormat = new WaveFormat(44100, 16, 1);                                   //mp3に混ぜるwaveファイル作成時に使用。
        public const int finalBitrate = 128000;
        public const string micFileSuffix = "_mic.wav";
        public const string loopFileSuffix = "_loop.wav";
        public const string mixFileSuffix = ".m4a";


        public static void Init()
        {
            // Init must run before StartRecording, since the writers take their formats from the
            // captures started here.
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();

            //まずCaptureデバイスをリストアップ
            captureDevices = new List<MMDevice>(enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active));

            //デフォルトのIDを確保する。
            defaultCaptureID = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia).ID;


            //captureデバイスの初期化(取得開始)
            ChangeCaptureDevice(enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia));



            //Renderデバイスをリストアップ
            renderDevices = new List<MMDevice>(enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active));

            //デフォルトのIDを確保する。
            defaultRenderID = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).ID;


            //renderデバイスの初期化(取得開始)
            ChangeLoopDevice(enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia));
        }
        public static bool isRecording()
        {
            return _isRecording;
        }

        /// <summary>
        /// Stopping the old capture fires its RecordingStopped handler, which disposes it, so the
        /// reference is just dropped. The new capture streams at once, whether or not a recording
        /// is active.
        /// </summary>
        public static void ChangeCaptureDevice(MMDevice device)
        {
            if (micCapture != null)
            {
                micCapture.StopRecording();
                micCapture = null;
            }

            micCapture = new WasapiCapture(device);
            micCapture.DataAvailable += (s, a) =>
            {
                // Copies only the valid bytes of the capture buffer, so the WaveBuffer view covers
                // just this block.
                byte[] bytesArray = new byte[a.BytesRecorded];
                Array.Copy(a.Buffer, bytesArray, a.BytesRecorded);
                var wb = new WaveBuffer(bytesArray);
                // Sample count is bytes divided by bytes per sample, e.g. 3840 bytes of 32-bit
                // data give 960 samples, counting every channel's interleaved samples. Reading
                // FloatBuffer treats the capture format as 32-bit float.
                float[] sArray = new float[a.BytesRecorded/(micCapture.WaveFormat.BitsPerSample / 8)];                          //同じバッファをfloatとして扱う
                for (int j = 0; j < a.BytesRecorded / (micCapture.WaveFormat.BitsPerSample / 8); j++)
                {
                    sArray[j] = wb.FloatBuffer[j] * micGain;                //micGainでGainを指定。
                    // Compares signed values, so only positive peaks are tracked.
                    if (micVolume < sArray[j])                      //最大音量を探す。
                    { micVolume = sArray[j]; }
                }
                // Metering above runs even when idle; this early exit skips the lock when nothing
                // is being written.
                if (!_isRecording)
                {
                    return;
                }
                lock (micWriterLock)
                {
                    // StopRecording may have ended the recording while this callback waited here.
                    if (!_isRecording)
                    { return; }
                    // WriteSamples converts the floats to the writer's format, which
                    // StartRecording set to this capture's format.
                    micWriter.WriteSamples(sArray, 0, a.BytesRecorded / (micCapture.WaveFormat.BitsPerSample / 8));        //Encode(用waveFileに書き込み)
                }
            };
            // Disposes the capture once it reports stopped, after ChangeCaptureDevice or Cleanup
            // requested the stop.
            micCapture.RecordingStopped += (s, a) =>
            {
                ((WasapiCapture)s).Dispose();
            };

            micCapture.StartRecording();
        }

        /// <summary>
        /// Same pipeline as ChangeCaptureDevice, but capturing what the render device plays, plus a
        /// silent player on that same device.
        /// </summary>
        public static void ChangeLoopDevice(MMDevice device)
        {
            if (loopCapture != null)
            {
                loopCapture.StopRecording();
                loopCapture = null;
            }

            loopCapture = new WasapiLoopbackCapture(device);
            loopCapture.DataAvailable += (s, a) =>
            {
                byte[] bytesArray = new byte[a.BytesRecorded];
                Array.Copy(a.Buffer, bytesArray, a.BytesRecorded);
                var wb = new WaveBuffer(bytesArray);
                float[] sArray = new float[a.BytesRecorded / (loopCapture.WaveFormat.BitsPerSample / 8)];                          //同じバッファをfloatとして扱う
                for (int j = 0; j < a.BytesRecorded / (loopCapture.WaveFormat.BitsPerSample / 8); j++)
                {
                    sArray[j] = wb.FloatBuffer[j] * loopGain;                //loopGainでGainを指定。
                    if (loopVolume < sArray[j])                      //最大音量を探す。
                    { loopVolume = sArray[j]; }
                }
                if (!_isRecording)
                {
                    return;
                }
                lock (loopWriterLock)
                {
                    // StopRecording may have ended the recording while this callback waited here.
                    if (!_isRecording)
                    { return; }
                    loopWriter.WriteSamples(sArray, 0, a.BytesRecorded / (loopCapture.WaveFormat.BitsPerSample / 8));                 //Encode(用waveFileに書き込み)
                }
            };
            loopCapture.RecordingStopped += (s, a) =>
            {
                ((WasapiCapture)s).Dispose();
            };

            // Stops the silent stream on the previous render device before opening one on the new
            // device.
            if (silentOut != null)
            {
                silentOut.Stop();
                silentOut.Dispose();
                silentOut = null;
            }

            silentOut = new WasapiOut(device, AudioClientShareMode.Shared, false, 1000);                 //Renderデバイスに無音を出力し続け、loopbackのデータが途切れないようにする。
            SilenceProvider silence = new SilenceProvider(new WaveFormat(16000, 16, 1));             //silenceの出力を規定(すべて0)
            silentOut.Init(silence);
            silentOut.Play();                                                                        //WasapiOut出力から決められた形式(16000 16 1)で0(silence)を流す。




            // Capture starts only after the silent stream is already playing.
            loopCapture.StartRecording();                                        //loopCaptureを収録開始

        }

        /// <summary>
        /// Writers are created before the flag is set, so a callback that sees _isRecording true
        /// finds an open writer. For name "rec" the files are rec_mic.wav and rec_loop.wav, each in
        /// its capture's format.
        /// </summary>
        public static void StartRecording(string recordingName)
        {
            NAudioHandler.recordingName = recordingName;
            micWriter = new WaveFileWriter(recordingName + micFileSuffix, micCapture.WaveFormat);
            loopWriter = new WaveFileWriter(recordingName + loopFileSuffix, loopCapture.WaveFormat);

            _isRecording = true;
        }

        /// <summary>
        /// Takes the mic lock then the loop lock, so no callback can write while the writers are
        /// closed. With nextRecordingName, _isRecording stays true and new writers open inside the
        /// same locks, so capture rolls into the next pair of files without a gap. Expects
        /// StartRecording to have opened the writers. Returns the name whose WAV files were just
        /// closed, ready for _mixingWorker.
        /// </summary>
        public static string StopRecording(string nextRecordingName = null)
        {
            lock (micWriterLock)
            {
                lock (loopWriterLock)
                {
                    // Clearing the flag inside the locks makes callbacks waiting on a lock return
                    // instead of writing to a closed writer.
                    if (nextRecordingName == null)
                    { _isRecording = false; }
                    micWriter.Flush();
                    micWriter.Close();
                    micWriter.Dispose();
                    micWriter = null;

                    loopWriter.Flush();
                    loopWriter.Close();
                    loopWriter.Dispose();
                    loopWriter = null;

                    if (nextRecordingName != null)
                    {
                        micWriter = new WaveFileWriter(nextRecordingName + micFileSuffix, micCapture.WaveFormat);
                        loopWriter = new WaveFileWriter(nextRecordingName + loopFileSuffix, loopCapture.WaveFormat);
                    }
                }
            }

            string finishedRecordingName = recordingName;
            if (nextRecordingName != null) { recordingName = nextRecordingName;}

            return finishedRecordingName;
        }
        /// <summary>
        /// Stopping each capture triggers its RecordingStopped handler, which disposes it; the
        /// fields keep their references.
        /// </summary>
        public static void Cleanup()
        {
            if (silentOut != null)
            {
                silentOut.Stop();
                silentOut.Dispose();
            }
            if (micCapture != null)
            {
                micCapture.StopRecording();
            }
            if (loopCapture != null)
            {
                loopCapture.StopRecording();
            }
        }


        /// <summary>
        /// Blocks until the mix is written, so it suits a background thread. Each wait loop retries
        /// every 100 ms until the WAV file can be opened, and keeps retrying as long as it cannot.
        /// </summary>
        public static void _mixingWorker(string _recordingName, bool _removeWavFiles = true)
        {
            while (true)
            {
                try
                {
                    using (var reader = new AudioFileReader(_recordingName + micFileSuffix)) { reader.Close(); }
                    break;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Thread.Sleep(100);
                }
            }
            while (true)
            {
                try
                {
                    using (var reader = new AudioFileReader(_recordingName + loopFileSuffix)) { reader.Close(); }
                    break;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Thread.Sleep(100);
                }
            }
            //mixedAudio作成
            using (var micReader = new AudioFileReader(_recordingName + micFileSuffix))
            using (var loopReader = new AudioFileReader(_recordingName + loopFileSuffix))
            {
                var micMono = micReader.ToSampleProvider();
                // Stereo is averaged with weight 0.5 per channel, e.g. L 0.4 and R 0.2 become 0.3.
                if (micReader.WaveFormat.Channels == 2)                //stereoだったら、monoに変換。
                { micMono = micReader.ToMono(0.5F, 0.5F); }

                var micWave = micMono.ToWaveProvider();
                // Resampling to 44100 Hz gives both tracks the same format, which
                // MixingSampleProvider requires of its inputs.
                if (micMono.WaveFormat.SampleRate != outputFormat.SampleRate)   //outputFormatのサンプルレートに合わせてリサンプル
                { micWave = new MediaFoundationResampler(micMono.ToWaveProvider(), outputFormat.SampleRate); }

                var loopMono = loopReader.ToSampleProvider();
                if (loopReader.WaveFormat.Channels == 2)
                { loopMono = loopReader.ToMono(0.5F, 0.5F); }
                var loopWave = loopMono.ToWaveProvider();
                if (loopMono.WaveFormat.SampleRate != outputFormat.SampleRate)
                { loopWave = new MediaFoundationResampler(loopMono.ToWaveProvider(), outputFormat.SampleRate); }
                // Sums the two tracks sample by sample and by default ends when both inputs are
                // exhausted, so the longer track sets the length.
                var mixer = new MixingSampleProvider(new[] { micWave.ToSampleProvider(), loopWave.ToSampleProvider() });

                // SelectMediaType picks an AAC media type matching the mixer's rate and channels
                // at 128000 bps.
                using (var encoder = new MediaFoundationEncoder(MediaFoundationEncoder.SelectMediaType(AudioSubtypes.MFAudioFormat_AAC, mixer.WaveFormat, finalBitrate)))
                { encoder.Encode(_recordingName + mixFileSuffix, mixer.ToWaveProvider()); }
            }

            // Deletion happens only after encoding finished; pass false to keep the WAVs.
            if (_removeWavFiles)
            {
                (new FileInfo(_recordingName + micFileSuffix)).Delete();                                //一時ファイルのmicFile, loopFileは消す。
                (new FileInfo(_recordingName + loopFileSuffix)).Delete();
            }
        }

    }

}
