using System.Collections.Generic;

namespace UEHandling {
    /// <summary>
    /// Named facts about the running application (examiner, device, recording state...), set from
    /// anywhere in the program and listed in every crash report. Keys keep the order of their first Set.
    /// </summary>
    public class ApplicationRunningInformation {
        public static ApplicationRunningInformation Instance { get; } = new ApplicationRunningInformation();

        private readonly List<KeyValuePair<string, string>> _pairs = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Starts an empty collection; called once when crash handling is set up.
        /// </summary>
        public void Init() {
            lock (_pairs) {
                _pairs.Clear();
            }
        }

        public void Set(string key, string value) {
            lock (_pairs) {
                int i = _pairs.FindIndex(p => p.Key == key);
                if (i < 0)
                    _pairs.Add(new KeyValuePair<string, string>(key, value));
                else
                    _pairs[i] = new KeyValuePair<string, string>(key, value);
            }
        }

        /// <summary>
        /// Returns null for a key never set.
        /// </summary>
        public string Get(string key) {
            lock (_pairs) {
                return _pairs.Find(p => p.Key == key).Value;
            }
        }

        /// <summary>
        /// A copy, so the report can be written while other threads keep setting values.
        /// </summary>
        public List<KeyValuePair<string, string>> GetInfoPairs() {
            lock (_pairs) {
                return new List<KeyValuePair<string, string>>(_pairs);
            }
        }
    }
}
