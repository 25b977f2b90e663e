namespace Ixdara.Vim.Api.TerminalInformation
{
    /// <summary>
    /// Terminal sub device.
    /// Defines a terminal sub device like a gate, self service, etc.
    /// </summary>
    public class TerminalSubDevice
    {
        private readonly TerminalSubDeviceType type;
        private readonly string id;

        /// <summary>
        /// Type of terminal.
        /// </summary>
        public TerminalSubDeviceType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Unique terminal sub device id.
        /// </summary>
        public string Id
        {
            get { return id; }
        }

        public override string ToString()
        {
            return "TerminalSubDevice{" +
                "type=" + type.ToString() +
                ", id='" + id + '\'' +
                '}';
        }

        /// <summary>
        /// The id is not checked, so it may be null or blank.
        /// </summary>
        internal TerminalSubDevice(TerminalSubDeviceType type, string id)
        {
            this.type = type;
            this.id = id;
        }
    }
}
