namespace Ixdara.Vim.Api.Configuration
{
    using System.IO;
    using Ixdara.Vim.Api.Common;

    /// <summary>
    /// Contains configuration options for the Vim.
    /// </summary>
    public class VimConfig
    {
        private readonly VimLogLevel logLevel;
        public VimLogLevel LogLevel
        {
            get { return this.logLevel; }
        }

        private readonly string logLocation;
        public string LogLocation
        {
            get { return this.logLocation; }
        }

        private readonly int maxLogHistory;
        /// <summary>
        /// Maximum amount of log history logs retained, default is 7 days.
        /// Keep it to the minimum needed to reduce MPOS application impact.
        /// Always keep it at least three days to preserve debug data.
        /// </summary>
        public int MaxLogHistory
        {
            get { return this.maxLogHistory; }
        }

        private readonly bool logAdditivity;
        public bool LogAdditivity
        {
            get { return this.logAdditivity; }
        }

        private readonly VimConnectMode connectMode;
        /// <summary>
        /// Gets a type of authentication mode that shall be used when itd mode is not used
        /// in payment terminals.
        /// <see cref="VimConnectMode"/>
        /// </summary>
        public VimConnectMode ConnectMode
        {
            get { return this.connectMode; }
        }

        private readonly int maxNumberOfConnectedTerminals;
        public int MaxNumberOfConnectedTerminals
        {
            get { return this.maxNumberOfConnectedTerminals; }
        }

        private readonly int terminalListeningPort;
        public int TerminalListeningPort
        {
            get { return this.terminalListeningPort; }
        }

        private readonly LanguageType defaultEcrLanguage;
        /// <summary>
        /// Gets default EcrLanguage which is used in local language methods
        /// if the EcrLanguage does not match with any supported language.
        /// </summary>
        public LanguageType DefaultEcrLanguage
        {
            get { return this.defaultEcrLanguage; }
        }

        private readonly CurrencyType defaultCurrency;
        /// <summary>
        /// Gets default currency type used in amounts.
        /// </summary>
        public CurrencyType DefaultCurrency
        {
            get { return this.defaultCurrency; }
        }

        private readonly int defaultTransactionId;
        public int DefaultTransactionId
        {
            get { return this.defaultTransactionId; }
        }

        private readonly bool connectionBrokenDetection;
        public bool ConnectionBrokenDetection 
        {
            get { return this.connectionBrokenDetection; } 
        }

        private readonly bool debugMode;
        public bool DebugMode
        {
            get { return this.debugMode; }
        }

        public override string ToString()
        {
            return "VimConfig{" +
                    "logLevel=" + this.logLevel +
                    ", logLocation='" + this.logLocation + '\'' +
                    ", maxLogHistory=" + this.maxLogHistory +
                    ", logAdditivity=" + this.logAdditivity +
                    ", connectMode=" + this.connectMode +
                    ", maxNumberOfConnectedTerminals=" + this.maxNumberOfConnectedTerminals +
                    ", terminalListeningPort=" + this.terminalListeningPort +
                    ", defaultEcrLanguage=" + this.defaultEcrLanguage +
                    ", defaultCurrency=" + this.defaultCurrency +
                    ", defaultTransactionId=" + this.defaultTransactionId +
                    ", connectionBrokenDetection=" + this.connectionBrokenDetection +
                    ", debugMode=" + this.debugMode +
                    '}';
        }

        /// <param name="builder">configuration object
        /// witch is to be created and have set parameters.</param>
        private VimConfig(Builder builder)
        {
            // Safe only after ValidateLogLevel; the builder keeps the level nullable even though
            // the setter never stores null.
            this.logLevel = builder.logLevel.Value;
            this.logLocation = builder.logLocation;
            this.maxLogHistory = builder.maxLogHistory;
            this.logAdditivity = builder.logAdditivity;
            this.connectMode = builder.connectMode;
            this.maxNumberOfConnectedTerminals = builder.maxNumberOfConnectedTerminals;
            this.terminalListeningPort = builder.terminalListeningPort;
            this.defaultEcrLanguage = builder.defaultEcrLanguage;
            this.defaultCurrency = builder.defaultCurrency;
            this.defaultTransactionId = builder.defaultTransactionId;
            this.connectionBrokenDetection = builder.connectionBrokenDetection;
            this.debugMode = builder.debugMode;
        }

        public class Builder
        {
            /// <summary>
            /// Ports below 1024 are the privileged range and are rejected; for example 80 fails
            /// while the default 9600 passes.
            /// </summary>
            private const int MinPortNumber = 1024;
            private const int MaxPortNumber = 65535;
            /// <summary>
            /// Seven is both the default and the lower bound for retained log history.
            /// </summary>
            private const int MinLogHistory = 7;

            /// <summary>
            /// DEBUG is the default, so a builder without an explicit level still validates.
            /// </summary>
            internal VimLogLevel? logLevel = VimLogLevel.DEBUG;
            internal string logLocation;
            internal int maxLogHistory = MinLogHistory;
            internal bool logAdditivity;
            internal VimConnectMode connectMode;
            internal int maxNumberOfConnectedTerminals = 1;
            internal int terminalListeningPort = 9600;
            internal LanguageType defaultEcrLanguage;
            internal CurrencyType defaultCurrency;
            internal int defaultTransactionId = 1;
            internal bool connectionBrokenDetection = true;
            internal bool debugMode;

            /// <param name="logLevel">default debug. <see cref="VimLogLevel"/></param>
            public Builder LogLevel(VimLogLevel logLevel)
            {
                this.logLevel = logLevel;
                return this;
            }

            /// <param name="logLocation">a directory where to create log files.</param>
            public Builder LogLocation(string logLocation)
            {
                this.logLocation = logLocation;
                return this;
            }

            /// <param name="maxLogHistory">keep it to the minimum needed to reduce MPOS application impact.
            /// Default and minimum value is 7.</param>
            /// <see cref="VimConfig.maxLogHistory"/>
            public Builder MaxLogHistory(int maxLogHistory)
            {
                // Values of 7 or less are ignored silently, keeping the earlier value: 3 leaves 7,
                // and 10 becomes 10.
                if (maxLogHistory > MinLogHistory)
                {
                    this.maxLogHistory = maxLogHistory;
                }

                return this;
            }

            /// <param name="logAdditivity">default no.
            /// https://logging.apache.org/log4j/2.x/manual/configuration.html#Additivity.</param>
            public Builder LogAdditivity(bool logAdditivity)
            {
                this.logAdditivity = logAdditivity;
                return this;
            }

            /// <param name="connectMode">a preferable connection mode for payment terminals that are
            /// not in itd mode. <see cref="VimConnectMode"/></param>
            public Builder ConnectMode(VimConnectMode connectMode)
            {
                this.connectMode = connectMode;
                return this;
            }

            /// <param name="maxNumberOfConnectedTerminals">amount of terminals.</param>
            public Builder MaxNumberOfConnectedTerminals(int maxNumberOfConnectedTerminals)
            {
                this.maxNumberOfConnectedTerminals = maxNumberOfConnectedTerminals;
                return this;
            }

            /// <param name="terminalListeningPort">default 9600, Recommended value is 25244.</param>
            public Builder TerminalListeningPort(int terminalListeningPort)
            {
                // No range check happens here; invalid ports are reported only when Build runs.
                this.terminalListeningPort = terminalListeningPort;
                return this;
            }

            /// <param name="defaultEcrLanguage">default EcrLanguage which is used in local language methods
            /// if the EcrLanguage does not match with any supported language.
            ///  </param>
            public Builder DefaultEcrLanguage(LanguageType defaultEcrLanguage)
            {
                this.defaultEcrLanguage = defaultEcrLanguage;
                return this;
            }

            /// <param name="defaultCurrency">a default currency like EUR, SEK used in amounts.
            /// <see cref="CurrencyType"/></param>
            public Builder DefaultCurrency(CurrencyType defaultCurrency)
            {
                this.defaultCurrency = defaultCurrency;
                return this;
            }

            /// <param name="defaultTransactionId">the first transaction id that is
            /// going to be used. If not set it defaults to 1 that is replaced
            /// with correct starting value after first successful request.</param>
            public Builder DefaultTransactionId(int defaultTransactionId)
            {
                this.defaultTransactionId = defaultTransactionId;
                return this;
            }

            /// <param name="enable">True (default) enables connection broken detection and termination,
            /// false disables the detection and termination.</param>
            public Builder ConnectionBrokenDetection(bool enable)
            {
                this.connectionBrokenDetection = enable;
                return this;
            }

            /// <param name="enable">Will add debugging information to trace logs.
            /// True enables debugMode, false (default) disables the debugMode.</param>
            public Builder DebugMode(bool enable)
            {
                this.debugMode = enable;
                return this;
            }

            /// <returns> created <see cref="VimConfig"/> object.</returns>
            /// <exception cref="VimConfigException">on validation error.</exception>
            public VimConfig Build()
            {
                // Checks run in this order, so only the first failing rule is reported.
                ValidateLogLevel();
                ValidateLogLocation();
                ValidateMaxNumberOfConnectedTerminals();
                ValidateTerminalListeningPort();
                ValidateDefaultTransactionId();

                return new VimConfig(this);
            }

            private void ValidateLogLevel()
            {
                if (!this.logLevel.HasValue)
                {
                    throw new VimConfigException("Log level cannot be null");
                }
            }

            private void ValidateLogLocation()
            {
                // There is no default location, so every configuration must set one.
                if (this.logLocation == null)
                {
                    throw new VimConfigException("Log location cannot be null");
                }

                // The directory must already exist; it is not created here, and a path to a file
                // also fails.
                if (!Directory.Exists(this.logLocation))
                {
                    throw new VimConfigException("Log location is not a directory: " + this.logLocation);
                }
            }

            private void ValidateMaxNumberOfConnectedTerminals()
            {
                // Zero or negative counts are rejected; at least one terminal must be allowed.
                if (this.maxNumberOfConnectedTerminals <= 0)
                {
                    throw new VimConfigException("Max connections cannot be " + this.maxNumberOfConnectedTerminals);
                }
            }

            private void ValidateTerminalListeningPort()
            {
                // Both bounds are inclusive: 1024 and 65535 are accepted, 1023 and 65536 are not.
                if (this.terminalListeningPort < MinPortNumber || this.terminalListeningPort > MaxPortNumber)
                {
                    throw new VimConfigException("terminalListeningPort cannot be " +
                            this.terminalListeningPort);
                }
            }

            private void ValidateDefaultTransactionId()
            {
                // Transaction ids start at 1, so zero or negative values are rejected.
                if (this.defaultTransactionId <= 0)
                {
                    throw new VimConfigException("Default transaction id cannot be " +
                            this.defaultTransactionId);
                }
            }
        }
    }
}
