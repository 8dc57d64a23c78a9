using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading.Tasks;

namespace Prinonia.TTS
{
    /// <summary>
    /// Wraps a SpeechSynthesizer and turns its started, progress and completed callbacks into its
    /// own events, plus an awaitable SpeakAsync that finishes when the synthesizer reports
    /// completion.
    /// </summary>
    public class TTSRenderer : IDisposable
    {
        #region Private Vars
        private readonly SpeechSynthesizer synth;
        private List<string> installedVoices;
        private List<string> _currentWords;
        private int _currentWordIndex;
        private bool _lastWordSpokenFired;
        private string voice;
        private TaskCompletionSource<bool> speakCompletionSource;
        private Prompt currentPrompt;
        private readonly EventHandler<SpeakStartedEventArgs> speakStartedHandler;
        private readonly EventHandler<SpeakCompletedEventArgs> speakCompletedHandler;
        private readonly EventHandler<SpeakProgressEventArgs> speakProgressHandler;
        #endregion

        #region Events
        // Publicly exposed events
        public event EventHandler SpeechStarted;
        public event EventHandler SpeechCompleted;
        public event EventHandler<(string text, int charPos)> WordSpoken;
        public event EventHandler LastWordSpoken;
        #endregion

        #region Public Vars
        public int SpeechRate
        {
            get => this.synth.Rate;
            // The synthesizer accepts rates only from -10 to 10, so out-of-range values are
            // clamped instead of throwing; 15 becomes 10.
            set => this.synth.Rate = Math.Max(-10, Math.Min(10, value));
        }

        public int SpeechVolume
        {
            get => this.synth.Volume;
            // Volume is clamped to 0 to 100 for the same reason; -5 becomes 0.
            set => this.synth.Volume = Math.Max(0, Math.Min(100, value));
        }

        public string Voice
        {
            get => this.voice;
            set
            {
                // Only names found by the last RefreshAvailableVoices are selected; any other
                // name, including null, keeps the current synthesizer voice and reports that name.
                if (this.installedVoices.Contains(value))
                {
                    this.synth.SelectVoice(value);
                    this.voice = value;
                }
                else
                {
                    this.synth.SelectVoice(this.synth.Voice.Name);
                    this.voice = this.synth.Voice.Name;  // Fallback to default
                }
            }
        }

        public bool IsSpeaking { get; private set; }
        #endregion

        public TTSRenderer()
        {
            this.synth = new SpeechSynthesizer();

            // Initialize event handlers to allow unsubscription
            this.speakStartedHandler = (s, e) =>
            {
                // Set here and cleared in the completed handler or early, when the last word's
                // progress arrives.
                IsSpeaking = true;
                SpeechStarted?.Invoke(this, EventArgs.Empty);
            };

            this.speakCompletedHandler = (s, e) =>
            {
                lock (speakLock)
                {
                    // A replaced utterance's completion must not touch the current one
                    if (e.Prompt != currentPrompt) return;

                    // Fire LastWordSpoken if not already fired (for short messages)
                    if (_currentWords != null && !_lastWordSpokenFired && _currentWords.Count > 0)
                    {
                        LastWordSpoken?.Invoke(this, EventArgs.Empty);
                        _lastWordSpokenFired = true;
                    }

                    IsSpeaking = false;
                    SpeechCompleted?.Invoke(this, EventArgs.Empty);
                }
                lock (speakLock)
                {
                    // Completing the task after the events lets awaiting callers see IsSpeaking
                    // already false.
                    speakCompletionSource?.TrySetResult(true);
                }
            };

            this.speakProgressHandler = (s, e) =>
            {
                lock (speakLock)
                {
                    WordSpoken?.Invoke(this, (e.Text, e.CharacterPosition));

                    // Counts progress events against the space-split word count; when the
                    // synthesizer reports a different number of words, LastWordSpoken falls back
                    // to the completed handler.
                    if (_currentWords != null && _currentWordIndex < _currentWords.Count)
                    {
                        _currentWordIndex++;
                        // Fire LastWordSpoken when the last word is spoken
                        if (_currentWordIndex == _currentWords.Count && !_lastWordSpokenFired)
                        {
                            LastWordSpoken?.Invoke(this, EventArgs.Empty);
                            _lastWordSpokenFired = true;
                            IsSpeaking = false; // for IsSpeaking to be more accurate near end of message
                        }
                    }
                }
            };

            // Subscribe to events
            this.synth.SpeakStarted += speakStartedHandler;
            this.synth.SpeakCompleted += speakCompletedHandler;
            this.synth.SpeakProgress += speakProgressHandler;

            // The voice list must be filled before Voice is assigned, because the setter checks
            // the name against it.
            RefreshAvailableVoices();
            this.Voice = synth.Voice.Name;
        }

        /// <summary>
        /// Speaks the given text and waits until speech is complete
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public async Task SpeakAsync(string text)
        {
            lock (speakLock)  // Ensure thread-safety
            {
                // Initialize completion tracking for this speak session
                var previousCompletionSource = speakCompletionSource;
                speakCompletionSource = new TaskCompletionSource<bool>();

                // Cancelling the previous utterance makes its completed event fire; that event is
                // ignored for the new utterance, so the old awaiter is completed here.
                synth.SpeakAsyncCancelAll();  // Clear any existing speech
                previousCompletionSource?.TrySetResult(true);

                // Initialize word tracking
                _currentWords = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                _currentWordIndex = 0;
                _lastWordSpokenFired = false; // Reset flag

                currentPrompt = synth.SpeakAsync(text);  // Start asynchronous speech
            }
            Task completion;
            lock (speakLock)
            {
                completion = speakCompletionSource.Task;
            }
            await completion; // Wait for completion without blocking
        }

        private object speakLock = new object();

        // Stops any ongoing speech
        public void Stop()
        {
            // Cancelling still raises SpeakCompleted, which completes any pending SpeakAsync task.
            synth.SpeakAsyncCancelAll();
        }

        /// <summary>
        /// Returns a list of installed voices on the system
        /// </summary>
        /// <returns></returns>
        public List<string> GetInstalledVoices()
        {
            RefreshAvailableVoices();
            // A copy is returned so callers cannot change the list the Voice setter validates
            // against.
            return new List<string>(this.installedVoices);
        }

        /// <summary>
        /// Refresh the list of installed voices on the system
        /// </summary>
        public void RefreshAvailableVoices()
        {
            this.installedVoices = new List<string>();
            foreach (var voice in this.synth.GetInstalledVoices())
            {
                this.installedVoices.Add(voice.VoiceInfo.Name);
            }
        }

        #region IDisposable Support
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (this.synth != null)
                    {
                        // unsubscribe from all events
                        this.synth.SpeakStarted -= speakStartedHandler;
                        this.synth.SpeakCompleted -= speakCompletedHandler;
                        this.synth.SpeakProgress -= speakProgressHandler;

                        this.synth.Dispose();
                    }
                }
                disposed = true;
            }
        }

        ~TTSRenderer()
        {
            // The finalizer path skips the synthesizer, since it may already have been finalized.
            Dispose(false);
        }
        #endregion
    }
}
