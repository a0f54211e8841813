using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    /// <summary>
    /// A source of influence on an influence map: one source that tells where it is, one that adds
    /// to the cells, both fading by the influence's pattern.
    /// </summary>
    public sealed class InfluenceMapInfluence
    {
        public readonly InfluenceSource TellSource = new InfluenceSource();
        public readonly InfluenceSource IncrementSource = new InfluenceSource();
        public InfluencePattern Pattern;
        public bool Disposed { [MethodImpl(MethodImplOptions.NoInlining)] get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Disposed = true;
        }
    }

    public sealed class InfluenceSource
    {
        public Vector2 Position;
        public Real Strength = Real.One;

        /// <summary>
        /// The source fades by the pattern's decay (a share of its strength each time).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Decay(InfluencePattern pattern)
        {
            Strength -= Strength * pattern.DecayRate;
        }
    }

    public struct InfluencePattern
    {
        public Real DecayRate;
    }

    /// <summary>
    /// How an influence map changes each frame: with its owner's context, then against the maps of
    /// the enemy teams (their influence is taken off this map's).
    /// </summary>
    public sealed class InfluenceMapBehaviour<T> where T : struct, System.IEquatable<T>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(InfluenceMap<T> map, InfluenceMap<T>.BehaviourContext context)
        {
            if (context.Entity.TryGetComponent(out PositionComponent position))
            {
                map.Position = position.Position2;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateWithEnemyInfluence(InfluenceMap<T> map, int teamIndex, Carbon.Core.Collections.Collection<InfluenceMap<T>> enemyMaps)
        {
            if (map?.GridRect == null)
            {
                return;
            }
            for (int i = 0; i < enemyMaps.Count; ++i)
            {
                InfluenceMap<T> enemyMap = enemyMaps[i];
                if (enemyMap?.GridRect == null || enemyMap.Columns != map.Columns || enemyMap.Rows != map.Rows)
                {
                    continue;
                }
                map.ModifyAllValues((self, cell, value) => ((Carbon.Core.Numerics.Number<T>)value - enemyMap.GetValue(cell).Value).Value);
            }
        }
    }
}
