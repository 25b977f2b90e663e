/*
 * Session contract with separate device and service dialogues, each ended and queried on its own,
 * plus listener lookup by type.
 */
namespace Ixdara.Vim.Internal.Protocol {
    internal enum ProtocolMessageType {
        Device,
        Service
    }

    internal interface ISession {

        bool LoggedOut { get; set; }

        void EndServiceDialogue();

        void EndDeviceDialogue();

        void Reset();

        bool IsServiceDialogueInProgress();

        bool IsDeviceDialogueInProgress();

        bool HasListener<T>();

        T GetListener<T>();
    }
}
