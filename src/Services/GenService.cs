/*
 * Generates a requested number of unique random keys in four character styles, using a parallel
 * loop over a very large index range that ends once enough distinct keys exist or a cancel is
 * requested. Each iteration builds one candidate from cryptographic random bytes, inserts
 * delimiters every DelimiterCount characters, adds prefix and suffix, and stores it in a shared
 * dictionary under a lock. While a run is in progress a timer raises OnGenerate about once a
 * second with the count so far, and when the loop ends OnFinished hands over the dictionary. The
 * Generate methods block until done, and each call replaces the previous run's dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using KeyGen.Objects;
using Timer = System.Timers.Timer;

namespace KeyGen.Services
{
    public class GenService
    {
        #region Delegates

        public delegate void GenHandler(object myObject, GenArgs myArgs);

        public delegate void FinishedHandler(object myObject, KeyArgs myArgs);

        #endregion

        #region Events
         
        /// <summary>
        /// Raised from the timer's pool thread, not the caller's thread, so handlers that touch UI
        /// must marshal to it.
        /// </summary>
        public event GenHandler OnGenerate;

        /// <summary>
        /// Raised on the thread that called a Generate method, after the parallel loop has fully
        /// ended.
        /// </summary>
        public event FinishedHandler OnFinished;

        #endregion

        private readonly Settings _settings;
        /// <summary>
        /// Results of the current run; keys are the generated strings and values stay null.
        /// Recreated at the start of each Generate call.
        /// </summary>
        private ConcurrentDictionary<string, string> _keys;
        private readonly int _logInterval = 1000;
        private Timer _logger;
        /// <summary>
        /// Shared by all loop iterations; every use goes through NextRandom inside lock (_rand).
        /// </summary>
        private readonly RandomNumberGenerator _rand = RandomNumberGenerator.Create();

        private readonly string _finishedMessage = "Keys generated successfully.";
        private readonly string _abortMessage = "Key generation aborted.";
        private readonly string _progressMessage = "{0} keys generated...";
        /// <summary>
        /// Set by CancelGenerate and polled at the start of each loop iteration.
        /// </summary>
        private bool _shouldCancel;
        /// <summary>
        /// Priority of the constructing thread, put back by each Generate method after its loop.
        /// </summary>
        private readonly ThreadPriority _priority;

        public GenService(Settings settings)
        {
            _shouldCancel = false;
            _settings = settings;
            // This lowers the priority of whichever thread constructs the service, which is
            // usually the caller's thread, not a worker. The Generate methods restore it when done.
            _priority = Thread.CurrentThread.Priority;
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
        }

        public void CancelGenerate()
        {
            // Takes effect only when later iterations start; a key already being built is finished
            // first.
            _shouldCancel = true;
        }

        public void GenerateNumeric()
        {
            _keys = new ConcurrentDictionary<string, string>();
            _logger = new Timer {Interval = _logInterval};
            _logger.Elapsed += OnLogEvent;
            _logger.Start();
            // The upper bound is only a ceiling: the loop ends through Break once KeysToGenerate
            // distinct keys exist, or through Stop after a cancel. With KeysToGenerate 0 nothing
            // is added and the first iterations break at once.
            Parallel.For(0, 999999999, GenNumericKey);
            _logger.Stop();
            Thread.CurrentThread.Priority = _priority;
            // OnFinished is raised with the same dictionary instance that was filled, and it is
            // raised after a cancel as well, then with the abort message.
            OnFinished(this, new KeyArgs(_shouldCancel ? _abortMessage : _finishedMessage, _keys));
        }

        private void OnLogEvent(object source, ElapsedEventArgs e)
        {
            // The count is shown with group separators, for example 12345 becomes "12,345"; this
            // custom pattern prints nothing for zero.
            lock (OnGenerate) OnGenerate(this, new GenArgs(string.Format(_progressMessage, _keys.Count.ToString("#,###"))));
        }

        public void GenerateAlphabetic()
        {
            _keys = new ConcurrentDictionary<string, string>();
            _logger = new Timer {Interval = _logInterval};
            _logger.Elapsed += OnLogEvent;
            _logger.Start();
            // Same sequence as GenerateNumeric, with characters drawn from Settings.ALPHABET.
            Parallel.For(0, 999999999, GenAlphabeticKey);
            _logger.Stop();
            Thread.CurrentThread.Priority = _priority;
            OnFinished(this, new KeyArgs(_shouldCancel ? _abortMessage : _finishedMessage, _keys));
        }

        public void GenerateAlphaNumeric()
        {
            _keys = new ConcurrentDictionary<string, string>();
            _logger = new Timer {Interval = _logInterval};
            _logger.Elapsed += OnLogEvent;
            _logger.Start();
            // Same sequence as GenerateNumeric, with each character taken from either letters or
            // digits.
            Parallel.For(0, 999999999, GenAlphaNumericKey);
            _logger.Stop();
            Thread.CurrentThread.Priority = _priority;
            OnFinished(this, new KeyArgs(_shouldCancel ? _abortMessage : _finishedMessage, _keys));
        }

        public void GenerateMixedCaseAlphaNumeric()
        {
            _keys = new ConcurrentDictionary<string, string>();
            _logger = new Timer {Interval = _logInterval};
            _logger.Elapsed += OnLogEvent;
            _logger.Start();
            // Same sequence as GenerateNumeric, with each character taken from either mixed-case
            // letters or digits; SaltForm uses this for salts.
            Parallel.For(0, 999999999, GenMixedCaseAlphaNumericKey);
            _logger.Stop();
            Thread.CurrentThread.Priority = _priority;
            OnFinished(this, new KeyArgs(_shouldCancel ? _abortMessage : _finishedMessage, _keys));
        }

        /// <summary>
        /// Returns a value in [minValue, maxValue) by taking a random unsigned 32-bit number modulo
        /// the range width; for (0, 10) a draw of 4000000007 gives 7. An empty or inverted range
        /// returns minValue. Callers hold lock (_rand) around it.
        /// </summary>
        private int NextRandom(int minValue, int maxValue)
        {
            if (maxValue <= minValue) return minValue;
            var bytes = new byte[4];
            _rand.GetBytes(bytes);
            return minValue + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(maxValue - minValue));
        }

        private void GenNumericKey(int index, ParallelLoopState parallelLoopState)
        {
            if (_shouldCancel)
            {
                parallelLoopState.Stop();
                return;
            }
            // Each pool thread that runs an iteration is set to lowest priority.
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            var str = new StringBuilder();
            // count tracks characters since the last delimiter. With KeyLength 8, DelimiterCount 4
            // and a hyphen, the result is "1234-5678"; the check on i keeps a delimiter from
            // following the last character.
            int count = 1;
            for (int i = 0; i < _settings.KeyLength; i++)
            {
                lock (_rand) str.Append(Settings.NUMBERS[NextRandom(0, Settings.NUMBERS.Length)]);
                if (count == _settings.DelimiterCount)
                {
                    if (i < _settings.KeyLength - 1)
                    {
                        // A delimiter type not listed here adds nothing while count still resets.
                        switch (_settings.TypeOfDelimiter)
                        {
                            case Settings.DelimiterType.Comma:
                                str.Append(",");
                                break;
                            case Settings.DelimiterType.Hyphen:
                                str.Append("-");
                                break;
                            case Settings.DelimiterType.Other:
                                str.Append(_settings.OtherDelimiter);
                                break;
                        }
                    }
                    count = 1;
                }
                else
                    count++;
            }
            // Prefix and suffix are added after delimiting, so no delimiter is placed inside or
            // next to them by the loop.
            if (_settings.Prefix.Length > 0) str.Insert(0, _settings.Prefix);
            if (_settings.Suffix.Length > 0) str.Append(_settings.Suffix);
            // Under the lock a candidate is added only if it is new and the target is not yet
            // reached, so duplicates are dropped and the count never exceeds KeysToGenerate
            // however many iterations run at once.
            lock (_keys) if (!_keys.ContainsKey(str.ToString())) if (_keys.Count < _settings.KeysToGenerate) _keys[str.ToString()] = null;
            // Pauses one millisecond per candidate; the two alphanumeric variants have no such
            // pause.
            Thread.Sleep(1);
            // Break still lets lower-index iterations that have not run yet execute, and they add
            // nothing because the locked check refuses keys past the target.
            if (_keys.Count >= _settings.KeysToGenerate)
                parallelLoopState.Break();
        }

        private void GenAlphabeticKey(int index, ParallelLoopState parallelLoopState)
        {
            if (_shouldCancel)
            {
                parallelLoopState.Stop();
                return;
            }
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            var str = new StringBuilder();
            int count = 1;
            for (int i = 0; i < _settings.KeyLength; i++)
            {
                // Each character is drawn uniformly from Settings.ALPHABET.
                lock (_rand) str.Append(Settings.ALPHABET[NextRandom(0, Settings.ALPHABET.Length)]);
                if (count == _settings.DelimiterCount)
                {
                    if (i < _settings.KeyLength - 1)
                    {
                        switch (_settings.TypeOfDelimiter)
                        {
                            case Settings.DelimiterType.Comma:
                                str.Append(",");
                                break;
                            case Settings.DelimiterType.Hyphen:
                                str.Append("-");
                                break;
                            case Settings.DelimiterType.Other:
                                str.Append(_settings.OtherDelimiter);
                                break;
                        }
                    }
                    count = 1;
                }
                else
                    count++;
            }
            if (_settings.Prefix.Length > 0) str.Insert(0, _settings.Prefix);
            if (_settings.Suffix.Length > 0) str.Append(_settings.Suffix);
            lock (_keys) if (!_keys.ContainsKey(str.ToString())) if (_keys.Count < _settings.KeysToGenerate) _keys[str.ToString()] = null;
            Thread.Sleep(1);
            if (_keys.Count >= _settings.KeysToGenerate)
                parallelLoopState.Break();
        }

        private void GenAlphaNumericKey(int index, ParallelLoopState parallelLoopState)
        {
            if (_shouldCancel)
            {
                parallelLoopState.Stop();
                return;
            }
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            var str = new StringBuilder();
            int count = 1;
            for (int i = 0; i < _settings.KeyLength; i++)
            {
                lock (_rand)
                {
                    // Picks letters or digits with even odds for each position, then a uniform
                    // character from the chosen set, so a position is equally likely to be a
                    // letter or a digit regardless of how large each set is.
                    if (NextRandom(0, 5000) < 2500)
                        str.Append(Settings.ALPHABET[NextRandom(0, Settings.ALPHABET.Length)]);
                    else
                        str.Append(Settings.NUMBERS[NextRandom(0, Settings.NUMBERS.Length)]);
                }
                if (count == _settings.DelimiterCount)
                {
                    if (i < _settings.KeyLength - 1)
                    {
                        switch (_settings.TypeOfDelimiter)
                        {
                            case Settings.DelimiterType.Comma:
                                str.Append(",");
                                break;
                            case Settings.DelimiterType.Hyphen:
                                str.Append("-");
                                break;
                            case Settings.DelimiterType.Other:
                                str.Append(_settings.OtherDelimiter);
                                break;
                        }
                    }
                    count = 1;
                }
                else
                    count++;
            }
            if (_settings.Prefix.Length > 0) str.Insert(0, _settings.Prefix);
            if (_settings.Suffix.Length > 0) str.Append(_settings.Suffix);
            // Same locked add as the numeric variant: only new keys, and only while below the
            // target.
            lock (_keys) if (!_keys.ContainsKey(str.ToString())) if (_keys.Count < _settings.KeysToGenerate) _keys[str.ToString()] = null;
            if (_keys.Count >= _settings.KeysToGenerate)
                parallelLoopState.Break();
        }

        private void GenMixedCaseAlphaNumericKey(int index, ParallelLoopState parallelLoopState)
        {
            if (_shouldCancel)
            {
                parallelLoopState.Stop();
                return;
            }
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
            var str = new StringBuilder();
            int count = 1;
            for (int i = 0; i < _settings.KeyLength; i++)
            {
                lock (_rand)
                {
                    // Same even split as the alphanumeric variant, but letters come from the
                    // mixed-case set.
                    if (NextRandom(0, 5000) < 2500)
                        str.Append(Settings.MIXED_CASE_ALPHABET[NextRandom(0, Settings.MIXED_CASE_ALPHABET.Length)]);
                    else
                        str.Append(Settings.NUMBERS[NextRandom(0, Settings.NUMBERS.Length)]);
                }
                if (count == _settings.DelimiterCount)
                {
                    if (i < _settings.KeyLength - 1)
                    {
                        switch (_settings.TypeOfDelimiter)
                        {
                            case Settings.DelimiterType.Comma:
                                str.Append(",");
                                break;
                            case Settings.DelimiterType.Hyphen:
                                str.Append("-");
                                break;
                            case Settings.DelimiterType.Other:
                                str.Append(_settings.OtherDelimiter);
                                break;
                        }
                    }
                    count = 1;
                }
                else
                    count++;
            }
            if (_settings.Prefix.Length > 0) str.Insert(0, _settings.Prefix);
            if (_settings.Suffix.Length > 0) str.Append(_settings.Suffix);
            lock (_keys) if (!_keys.ContainsKey(str.ToString())) if (_keys.Count < _settings.KeysToGenerate) _keys[str.ToString()] = null;
            if (_keys.Count >= _settings.KeysToGenerate)
                parallelLoopState.Break();
        }
    }
}
