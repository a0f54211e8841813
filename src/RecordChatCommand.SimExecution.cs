/*
 * Serializable simulation command that carries one chat message, its type and the sending player,
 * and on Execute posts a RecordChatCommandEvent with those three values. Setup fills the fields
 * before sending. Both validators accept any command, and OnGetChecksum contributes the constant
 * 0, so the chat contents do not enter that value.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Network;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
#pragma warning disable 0612
    public sealed class RecordChatCommand : SimCommandBase<RecordChatCommand>
    {
        public string ChatText { get; private set; }
        public PlayerChatType ChatType { get; private set; }
        public NetworkPlayerID SendPlayerID { get; private set; }
        
        /// <summary>
        /// Must Only Be Used By Serialization!
        /// </summary>
        [System.Obsolete("Must Only Be Used By Serialization!")]
        public RecordChatCommand()
        {
            // Defaults to empty text and an invalid sender until Setup or OnRead fills them.
            ChatText = string.Empty;
            SendPlayerID = NetworkPlayerID.kInvalidID;
        }
        
        public void Setup(NetworkPlayerID sendPlayerID, string chatText, PlayerChatType chatType)
        {
            SendPlayerID = sendPlayerID;
            ChatText = chatText;
            ChatType = chatType;
        }

        public override void Execute(SimulationBase sim)
        {
            sim.Post(RecordChatCommandEvent.GetEvent(SendPlayerID, ChatText, ChatType));
        }

        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            return true;
        }

        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return true;
        }

        protected override int OnGetChecksum()
        {
            return 0;
        }

        protected override void OnRead(BinaryStreamReader reader)
        {
            SendPlayerID = reader.ReadPlayerID();
            // Read order must mirror OnWrite: player ID, then chat type as a 16-bit integer, then
            // text; because the chat type is cast through short, its values must fit that range.
            ChatType = (PlayerChatType)reader.ReadInt16();
            ChatText = reader.ReadString();
        }

        protected override void OnWrite(BinaryStreamWriter writer)
        {
            writer.WritePlayerID(SendPlayerID);
            writer.WriteInt16((short)ChatType);
            writer.WriteString(ChatText);
        }
    }
}
