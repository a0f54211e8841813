/*
 * Defines the base type for simulation commands. Each command carries an ID and an owning Sim
 * entity, and subclasses supply execution, validation, checksum and payload serialization.
 * Initialize sets the owner and points the ID back at the command. Write and Read handle the ID
 * first and then call the subclass hooks, so a reader must consume fields in the same order the
 * writer emitted them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;

namespace Carbon.Simulation.Commands {
    public abstract partial class SimCommandBase : IHasID, IBinaryStreamSerializable, IEquatable<SimCommandBase> {
        public ID<SimCommandBase> CommandID;

        private static int mCommandCounter;

        private Entity<Sim> mOwner;

        /// <summary>
        /// Two commands are equal when both ID and owner match. The argument is dereferenced
        /// directly, so passing null throws a NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public bool Equals(SimCommandBase command) => command.CommandID == CommandID && command.Owner == Owner;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum() {
            // A command whose owner is not valid reports 0, and its subclass checksum is not
            // folded in.
            if (!Owner.IsValid)
                return 0;
            // XOR combines the three parts regardless of order, and equal parts cancel: an ID
            // checksum of 5 and a subclass checksum of 5 contribute 0 together.
            return CommandID.GetChecksum() ^ mOwner.GetChecksum() ^ OnGetChecksum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() => $"[|{CommandID}|][|{mOwner}|][|{CommandType.ToString()}.GetChecksum:{GetChecksum()}|]";

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResetCommandCounter() {
            // The counter is static, so resetting it affects every command instance.
            mCommandCounter = 0;
        }

        public abstract Type CommandType {
            get;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(Entity<Sim> owner) {
            Owner = owner;
            // Stores this command inside its ID so that the ID refers back to the command.
            CommandID.mObject = this;
        }

        public Entity<Sim> Owner {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mOwner;

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set => mOwner = value;
        }

        public abstract void Execute(SimulationBase sim);

        public abstract bool ValidateSim(EntitySystem<Sim> againstEntities);

        public abstract bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap) where TPresEntity : EntityType;

        protected abstract int OnGetChecksum();

        protected abstract void OnWrite(BinaryStreamWriter writer);

        protected abstract void OnRead(BinaryStreamReader reader);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(BinaryStreamWriter writer) {
            // The ID is written before the subclass data, matching the order Read consumes.
            writer.Write(CommandID);
            OnWrite(writer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(BinaryStreamReader reader) {
            reader.Read(ref CommandID);
            OnRead(reader);
        }
    }
}
