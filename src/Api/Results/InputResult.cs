/*
 * Holds one immutable input reply from a terminal: the ECR and terminal ids, the device type and
 * the input value. Values are gathered on the nested Builder through chained setters and copied
 * into readonly fields by the private constructor when Build is called, so only code that can
 * reach the internal Builder creates instances.
 */
using System;
using Ixdara.Vim.Api.Common;

namespace Ixdara.Vim.Api.Results {
    public class InputResult {

        private readonly String ecrId;
        private readonly String terminalId;
        private readonly DeviceType device;
        private readonly global::Ixdara.Vim.Api.Common.Input input;

        public String EcrId {
            get { return ecrId; }
        }

        public String TerminalId {
            get { return terminalId; }
        }

        public DeviceType Device {
            get { return device; }
        }

        public global::Ixdara.Vim.Api.Common.Input Input {
            get { return input; }
        }

        /// <summary>
        /// Null strings print as empty between the quotes, e.g. a missing terminalId gives
        /// terminalId=''; device and input use their own ToString.
        /// </summary>
        public override String ToString() {
            return "InputResult{" +
                    "ecrId='" + ecrId + "'" +
                    ", terminalId='" + terminalId + "'" +
                    ", device=" + device +
                    ", input=" + input +
                    "}";
        }

        /// <summary>
        /// Copies each builder field once, so later setter calls on the same builder do not change
        /// an instance already built.
        /// </summary>
        private InputResult(Builder builder) {
            ecrId = builder.ecrId;
            terminalId = builder.terminalId;
            device = builder.device;
            input = builder.input;
        }

        internal class Builder {
            internal String ecrId;
            internal String terminalId;
            internal DeviceType device;
            internal global::Ixdara.Vim.Api.Common.Input input;

            public Builder() {
            }

            /// <summary>
            /// ErcId is the only setter on this builder that assigns ecrId.
            /// </summary>
            public Builder ErcId(String val) {
                ecrId = val;
                return this;
            }
            public Builder TerminalId(String val) {
                terminalId = val;
                return this;
            }
            public Builder Device(DeviceType val) {
                device = val;
                return this;
            }
            public Builder Input(global::Ixdara.Vim.Api.Common.Input val) {
                input = val;
                return this;
            }

            public InputResult Build() {
                return new InputResult(this);
            }
        }
    }
}
