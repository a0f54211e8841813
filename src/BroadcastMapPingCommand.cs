/*
 * Serializable simulation command by which a commander broadcasts a map ping of some type at a
 * world position. Setup fills the command after the factory takes it from its pool; OnWrite and
 * OnRead carry the two fields through the stream, and Execute turns them into a
 * MapPingRequestEvent posted under the owning commander.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using Carbon.Core.Log;
using Carbon.Simulation.Commands;
using Carbon.Core.Math;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class BroadcastMapPingCommand : SimCommandBase<BroadcastMapPingCommand>
    {
        public MapPingType Type { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Vector3  AtPosition { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Lets serialization create the command, which then fills its fields through OnRead.
        /// </summary>
        [Obsolete("MUST ONLY BE USED BY SERIALIZATION!")]
        public BroadcastMapPingCommand() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(MapPingType type, Vector3 atPosition)
        {
            Type = type;
            AtPosition = atPosition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            // Every peer runs the command, so the ping is posted for the owning commander's side
            // to show; no forward to the other peers is needed.
            sim.Post(MapPingRequestEvent.GetEvent(Owner, Type, AtPosition));
        }

        /// <summary>
        /// The presentation side accepts the command only when the owner maps to a valid
        /// presentation entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, 
                                                       ICommanderInteractionProvider<TPresEntity> allowedInteractions,
                                                       EntityMap<Sim, TPresEntity> entityMap)
        {
            return entityMap[Owner].IsValid;
        }

        /// <summary>
        /// The simulation side only requires the owner entity to be valid; type and position are
        /// not checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return Owner.IsValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRead(BinaryStreamReader reader)
        {
            // Reads in the order OnWrite writes, enum then vector; changing one side alone would
            // misread the stream.
            Type = reader.ReadEnum<MapPingType>();
            AtPosition = reader.ReadVector3();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(BinaryStreamWriter writer)
        {
            writer.WriteEnum(Type);
            writer.Write(AtPosition);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            return 0;
        }
    }
}
