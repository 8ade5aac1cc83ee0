using System;

namespace LorleTec.Sync.Common {
    /// <summary>
    /// <see cref="SyncSessionBase.GetOptionValueEvent"/> arguments
    /// </summary>
    public class OptionEventArgs : EventArgs {
        /// <summary>
        /// Option name
        /// </summary>
        public string OptionName { get; private set; }

        /// <summary>
        /// Option default value
        /// </summary>
        public string DefaultValue { get; private set; }

        /// <summary>
        /// Option value
        /// </summary>
        public string Value{ get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="optionName">Option name <see cref="OptionName"/></param>
        /// <param name="defaultValue">Option default value <see cref="DefaultValue"/></param>
        public OptionEventArgs(string optionName, string defaultValue) {
            OptionName = optionName;
            // Value starts equal to DefaultValue, so a handler that leaves Value untouched yields
            // the default. DefaultValue stays read-only so handlers can compare against it.
            Value = DefaultValue = defaultValue;
        }
    }
}
