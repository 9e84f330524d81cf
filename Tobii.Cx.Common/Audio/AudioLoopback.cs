/*
 * Plays the microphone back live: WaveInEvent fills a BufferedWaveProvider that WaveOutEvent
 * reads, and the pair lives from Start until Stop. A non-null _input is the only running flag, so
 * every member takes _lock, and repeated Start or Stop calls return early.
 */
using NAudio.Wave;

namespace Tobii.Cx.Common.Audio
{
    /// <summary>Plays the default recording device (the microphone) on the default playback device.</summary>
    public class AudioLoopback
    {
        private readonly object _lock = new object();
        private WaveInEvent _input;
        private WaveOutEvent _output;

        public bool IsActive
        {
            get
            {
                lock (_lock)
                {
                    return _input != null;
                }
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_input != null)
                {
                    return;
                }
                var input = new WaveInEvent();
                var output = new WaveOutEvent();
                try
                {
                    // DiscardOnBufferOverflow drops samples instead of throwing when recording
                    // runs ahead of playback.
                    var buffer = new BufferedWaveProvider(input.WaveFormat) { DiscardOnBufferOverflow = true };
                    input.DataAvailable += (sender, e) => buffer.AddSamples(e.Buffer, 0, e.BytesRecorded);
                    output.Init(buffer);
                    input.StartRecording();
                    output.Play();
                }
                catch
                {
                    // Both devices are disposed and the error rethrown, leaving the fields null,
                    // so a later Start tries afresh.
                    input.Dispose();
                    output.Dispose();
                    throw;
                }
                // The fields are set only after both devices are running, so IsActive never
                // reports a half-started loop.
                _input = input;
                _output = output;
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_input == null)
                {
                    return;
                }
                // Recording stops first, so no more samples are added to the buffer once the
                // output is stopped.
                _input.StopRecording();
                _output.Stop();
                _input.Dispose();
                _output.Dispose();
                _input = null;
                _output = null;
            }
        }
    }
}
