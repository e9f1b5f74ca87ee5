// Stand-in for the sound device: each stream is played at real speed into a new WAV file
// (<directory>/<device id or "default">-<n>.wav), timeline markers fire when the written audio
// reaches them, and StreamComplete is called when the delegate stops giving data.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;

namespace EspeakSpeechEngine
{
    public class WavFileAudioStreamerFactory : ITtsAudioStreamerFactory
    {
        private readonly string _directory;

        public WavFileAudioStreamerFactory(string directory)
        {
            _directory = directory;
        }

        public Task<ITtsAudioStreamer> FactoryStreamer(ITtsAudioOutputDeviceCollection audioDeviceCollection,
            string audioDeviceId, int channels, int sampleRate, int bitsPerSample)
        {
            Directory.CreateDirectory(_directory);
            var prefix = Path.Combine(_directory, string.IsNullOrEmpty(audioDeviceId) ? "default" : audioDeviceId);
            return Task.FromResult<ITtsAudioStreamer>(new WavFileAudioStreamer(prefix, channels, sampleRate, bitsPerSample));
        }
    }

    public class WavFileAudioStreamer : ITtsAudioStreamer
    {
        private readonly string _prefix;
        private readonly short _channels, _bitsPerSample;
        private readonly int _sampleRate;
        private readonly List<Tuple<TimeSpan, Action<object>, object>> _markers = new List<Tuple<TimeSpan, Action<object>, object>>();
        private int _count;

        public WavFileAudioStreamer(string prefix, int channels, int sampleRate, int bitsPerSample)
        {
            _prefix = prefix;
            _channels = (short) channels;
            _sampleRate = sampleRate;
            _bitsPerSample = (short) bitsPerSample;
        }

        public void Stream(ITtsAudioStreamDelegate ddelegate)
        {
            lock (_markers)
            {
                _markers.Clear();
            }
            var file = $"{_prefix}-{Interlocked.Increment(ref _count)}.wav";
            Task.Run(() => Play(ddelegate, file));
        }

        public void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag)
        {
            lock (_markers)
            {
                _markers.Add(Tuple.Create(mark, callback, tag));
            }
        }

        public void Dispose()
        {
        }

        private void Play(ITtsAudioStreamDelegate ddelegate, string file)
        {
            int byteRate = _sampleRate * _channels * _bitsPerSample / 8;
            long written = 0;
            var clock = Stopwatch.StartNew();
            using (var stream = new FileStream(file, FileMode.Create))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(new byte[44]);
                while (ddelegate.TryGetData(out byte[] data) == TtsAudioStreamStatus.Data)
                {
                    if (data == null)
                    {
                        Thread.Sleep(5);
                        continue;
                    }
                    writer.Write(data);
                    written += data.Length;
                    var played = TimeSpan.FromSeconds((double) written / byteRate);
                    FireMarkers(played);
                    // Plays at real speed, as a device does.
                    var ahead = played - clock.Elapsed;
                    if (ahead > TimeSpan.Zero)
                    {
                        Thread.Sleep(ahead);
                    }
                }
                stream.Position = 0;
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write((int) (36 + written));
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short) 1);
                writer.Write(_channels);
                writer.Write(_sampleRate);
                writer.Write(byteRate);
                writer.Write((short) (_channels * _bitsPerSample / 8));
                writer.Write(_bitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write((int) written);
            }
            ddelegate.StreamComplete();
        }

        private void FireMarkers(TimeSpan played)
        {
            List<Tuple<TimeSpan, Action<object>, object>> due;
            lock (_markers)
            {
                due = _markers.Where(m => m.Item1 <= played).OrderBy(m => m.Item1).ToList();
                _markers.RemoveAll(due.Contains);
            }
            foreach (var marker in due)
            {
                marker.Item2(marker.Item3);
            }
        }
    }
}
