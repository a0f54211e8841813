using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Header;
using Carbon.Core.Pooling;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The most basic component in the Team/Diplomacy system
    /// Defines the relation between two commanders
    /// Includes other custom component relations for more complicated relations, see <see cref="CommanderRelationCollection{TEntity}"/>
    /// </summary>
    public class CommanderRelation<TEntity>
        where TEntity : EntityType
    {
        public readonly Entity<TEntity> RelatedCommander;

        [Replicate]
        public DiplomacyState CurrentRelation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderRelation(Entity<TEntity> relatedCommander, DiplomacyState currentRelation)
        {
            RelatedCommander = relatedCommander;
            CurrentRelation = currentRelation;
        }

        #region IRecordable

        /// <summary>
        /// Hand off the hash. This is used by the pipeline to compute the consistency record between clients in order to sense and debug desyncs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // XOR of the commander hash and the relation hash; swapping relations between two
            // entries gives the same checksum.
            return RelatedCommander.GetHashCode() ^ CurrentRelation.GetHashCode();
        }

        #endregion IRecordable

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public static void AssertThatCurrentRelationIsValid(DiplomacyState currentRelation)
        {
            // TriggerRelationCheck is a request, never a stored relation; DEBUG builds throw when
            // it is stored.
            if (currentRelation == DiplomacyState.TriggerRelationCheck)
            {
                throw new InvalidOperationException("Invalid Relation: " + currentRelation);
            }
        }
    }

    /// <summary>
    /// Collection of all relations a particular commander entity has. Usually this is a one-to-one mapping between entities,
    /// ie for every commander there exists an equal amount of <see cref="CommanderRelation{TEntity}"/> for all other commanders.
    /// But certain game modes or settings might not call for that, so this collection exists to store one to many relations
    /// </summary>
    public sealed class CommanderRelationCollection<TEntity> : KeyedCollection<Entity<TEntity>, CommanderRelation<TEntity>>
        where TEntity : EntityType
    {
        private const int kAllCommandersCapacity = 10;

        /// <summary>
        /// Shared scratch list reused by every lookup; it is cleared on each use, so callers must
        /// not hold on to its contents.
        /// </summary>
        public static readonly Collection<Entity<TEntity>> AllCommanders = Collection<Entity<TEntity>>.Reserve(kAllCommandersCapacity);

        [Export(Dependecies = new[] { typeof(CommanderRelation<>) })]
        private static ComponentID<TEntity, CommanderRelationCollection<TEntity>> mComponentID;

        public static ComponentID<TEntity, CommanderRelationCollection<TEntity>> ComponentID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mComponentID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeComponentID(EntitySystem<TEntity> entitySystem)
        {
            mComponentID = new ComponentID<TEntity, CommanderRelationCollection<TEntity>>(entitySystem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownComponentID()
        {
            mComponentID = default;
            AllCommanders.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderRelationCollection<TEntity> Create()
        {
            var component = StackPool<CommanderRelationCollection<TEntity>>.Shared.Reserve();
            return component;
        }

        #region IRecordable

        /// <summary>
        /// Hand off the hash. This is used by the pipeline to compute the consistency record between clients in order to sense and debug desyncs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            var itemCount = Count;
            var hashCode = 0;
            for (var itemIndex = 0; itemIndex < itemCount; ++itemIndex)
            {
                // XOR is order independent, so the checksum does not depend on entry order.
                hashCode ^= this[itemIndex].GetChecksum();
            }

            return hashCode;
        }

        #endregion IRecordable

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Entity<TEntity> GetKeyForItem(CommanderRelation<TEntity> item)
        {
            // Entries are keyed by related commander, so a collection holds at most one relation
            // per commander.
            return item.RelatedCommander;
        }
    }
}
