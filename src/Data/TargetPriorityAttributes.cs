/*
 * Gives an entity a single attack target priority stored as a byte, so values run from
 * kMinPriority (0) up to 255.
 */
using System.Runtime.CompilerServices;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Datum;
using Carbon.Simulation.Validation;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class TargetPriorityAttributes : EntityBlueprintElement
    {
        #region Constants
        public const byte kMinPriority = 0;
        #endregion // Constants

        #region Fields
        /// <summary>
        /// Starts at kMinPriority, 0, the lowest value a byte can hold, so an entity that was never
        /// configured sits at the bottom of the priority range.
        /// </summary>
        private byte mAttackTargetPriority = kMinPriority;
        #endregion // Fields

        [PropertyMetadata(true, "Attack Target Priority", "Priority", "The priority for this entity when it is an attack target. An entity with a higher priority will be attacked first.")]
        public byte AttackTargetPriority
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mAttackTargetPriority; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mAttackTargetPriority = value; }
        }
    }
}
