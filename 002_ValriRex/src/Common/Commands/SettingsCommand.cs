using ValriRex.Common.Communication;
using ValriRex.Model;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace ValriRex.Common.Commands
{
    public class SettingsCommand : Command
    {
        /// <summary>
        /// None makes RunAsync return null, so no reply is sent.
        /// </summary>
        public enum SettingsCommandType
        {
            None,
            Load,
            Sync
        }

        /// <summary>
        /// Load is the default, so a bare command asks for the current settings.
        /// </summary>
        public SettingsCommandType CommandType { get; set; } = SettingsCommandType.Load;
        public byte[] Payload { get; set; }

        protected override Task<ValueSet> RunAsync()
        {
            switch (CommandType)
            {
                // Load replies with the serialized settings buffer.
                case SettingsCommandType.Load:
                    return Task.FromResult(Settings.Instance.ToBuffer().Serialize());
                // Sync replaces the settings with Payload and saves them to disk. It sends no
                // reply.
                case SettingsCommandType.Sync:
                    Settings.Instance.LoadBuffer(Payload);
                    Settings.Instance.Save();
                    break;
            }

            return base.RunAsync();
        }
    }
}
