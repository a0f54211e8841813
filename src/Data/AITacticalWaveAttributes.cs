using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using LitJson;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Attributes to describe the criteria to launch AI Attacks
    /// </summary>
    public class AITacticalWaveAttributes : ObjectBase
    {
        /// <summary>
        /// The requirement gates launching in addition to the population threshold.
        /// </summary>
        [PropertyMetadata(true, "Wave Requirement", "", 
            "The requirement that specifies if this wave can be launched or not")]
        public Reference<RequirementBase> WaveRequirement
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set;
        }

        /// <summary>
        /// This is the base value that Initialize scales by the number of waves already sent.
        /// </summary>
        [PropertyMetadata(true, "Wave Launch Threshold", "", 
            "The base population threshold that will launch this attack wave, per AI commander.")]
        public int WaveLaunchBaseThreshold
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set;
        } = 0;

        [PropertyMetadata(true, "Wave Launch Threshold Increase", "",
            "Amount to increase launch threshold amount each time this attack wave is sent")]
        public int WaveLaunchModifier
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set;
        } = 0;

        /// <summary>
        /// Zero or less leaves the scaled threshold uncapped.
        /// </summary>
        [PropertyMetadata(true, "Maximum Wave Launch Threshold", "",
            "Maximum population to use as a threshold to launch this level of attack wave")]
        public int WaveLaunchMaximum
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get;
            [MethodImpl( MethodImplOptions.NoInlining )]
            set;
        } = 0;
    }

    /// <summary>
    /// Tracks an attack wave and the data used to decide if it should be launched.
    /// </summary>
    public class AttackWave : IEquatable<AttackWave>, Core.Pooling.IReleasable
    {
        public AITacticalWaveAttributes WaveAttributes;

        public RequirementBase WaveRequirement;
        public readonly Collection<Entity<Sim>> WaveEntities = new Collection<Entity<Sim>>(10);

        public int CurrentWavePopulation;
        public int LaunchWavePopulationThreshold;

        public Target<Sim> Target;

        /// <summary>
        /// How many entities the wave holds, the commanders whose groups it sends and the one that
        /// defends while it is out.
        /// </summary>
        public int Size => WaveEntities.Count;

        public readonly Collection<Entity<Sim>> AssignedCommanders = new Collection<Entity<Sim>>();

        public Entity<Sim> AssignedDefenseCommander;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void Initialize(AITacticalWaveAttributes attackWaveAttributes, int attackWaveCount)
        {
            WaveAttributes = attackWaveAttributes;
            // Resolved once here so later checks use the requirement object directly rather than
            // going through the reference each time.
            WaveRequirement = WaveAttributes.WaveRequirement.Get<RequirementBase>();
            
            // The threshold grows linearly with the number of waves already sent. For example,
            // base 20, modifier 5 and a count of 3 give 20 + 15 = 35.
            LaunchWavePopulationThreshold = WaveAttributes.WaveLaunchBaseThreshold + (WaveAttributes.WaveLaunchModifier * attackWaveCount);

            // A maximum of zero or less means no cap, so the linear growth stays unclamped.
            if (WaveAttributes.WaveLaunchMaximum > 0)
            {
                // With a cap of 30 the 35 from the example above becomes 30, and every later wave
                // also launches at 30.
                LaunchWavePopulationThreshold = System.Math.Min( LaunchWavePopulationThreshold, WaveAttributes.WaveLaunchMaximum );
            }
        }

        /// <summary>Compares this instance to another instance of its type.</summary>
        /// <returns>True if the objects are equal otherwise false.</returns>
        /// <param name="a">The first object instance of this type to compare.</param>
        /// <param name="b">The second object instance of this type to compare.</param>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool operator ==(AttackWave a, AttackWave b)
        {
            // The null check comes first so that comparing two null waves does not dereference
            // either of them.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }

            return a.Equals(b);
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool operator !=(AttackWave a, AttackWave b )
        {
            return !(a == b);
        }

        /// <summary>Compares this instance to another instance of its type, testing for equality.</summary>
        /// <returns>True if the objects are equal otherwise false.</returns>
        /// <param name="otherWave">The specified object to compare.</param>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool Equals(AttackWave otherWave)
        {
            if (ReferenceEquals(otherWave, null))
            {
                return false;
            }

            // Equality covers the mutable population and target as well as the attributes, so two
            // waves built from the same attributes stop being equal once their state diverges.
            return
                otherWave.WaveAttributes == WaveAttributes &&
                otherWave.WaveRequirement == WaveRequirement &&
                otherWave.CurrentWavePopulation == CurrentWavePopulation &&
                otherWave.LaunchWavePopulationThreshold == LaunchWavePopulationThreshold &&
                otherWave.Target.Equals( Target ) &&
                otherWave.WaveEntities == WaveEntities;
        }

        /// <summary>
        /// Only the entity list is cleared when the wave goes back to its pool. The attributes,
        /// requirement, counters and target keep their old values until Initialize is called again.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public void Release()
        {
            WaveEntities.Clear();
        }
    }

}
