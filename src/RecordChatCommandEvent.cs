/*
 * Pooled external event that carries one chat message: the sender ID, the text and the chat type.
 * GetEvent reserves from a pool seeded with 10 and sets all three, and Clone reserves another with
 * the same values. On release the sender becomes kInvalidID and the text becomes empty, while
 * ChatType keeps its last value until the next GetEvent overwrites it.
 */
using Carbon.Core.Events;
using Carbon.Network;

namespace Carbon.Simulation
{
    public class RecordChatCommandEvent : ExternalEvent<RecordChatCommandEvent>
    {
        public NetworkPlayerID SendPlayerID { get; private set; }
        public string ChatText { get; private set; }
        public PlayerChatType ChatType { get; private set; }
        
        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public RecordChatCommandEvent() { }

        static RecordChatCommandEvent()
        {
            InitializePool(10);
        }

        public static RecordChatCommandEvent GetEvent(NetworkPlayerID sendPlayerID, string chatText, PlayerChatType chatType)
        {
            RecordChatCommandEvent chatCommandEvent = Reserve();
            chatCommandEvent.ChatText = chatText;
            chatCommandEvent.ChatType = chatType;
            chatCommandEvent.SendPlayerID = sendPlayerID;
            return chatCommandEvent;
        }

        public override RecordChatCommandEvent Clone()
        {
            return GetEvent(SendPlayerID, ChatText, ChatType);
        }

        protected override void OnEventReleased()
        {
            SendPlayerID = NetworkPlayerID.kInvalidID;
            ChatText = string.Empty;
        }
    }
}
