/*
 * Pooled component holding an entity's sight attributes and a sight rectangle that other code may
 * set. The rectangle is Rect.Zero after Reserve and is reset to Rect.Zero on release, and
 * GetChecksum folds both values into one integer.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class SightComponent : PooledComponentBase<Sim, SightComponent>
    {
        #region States
        private SightAttributes mAttributes;
        private Rect mSightRect;
        #endregion // States

        public SightAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mAttributes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mAttributes = value; }
        }

        public Rect SightRect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mSightRect; }
            // Unlike Attributes, the setter is public, so the rectangle can be changed after
            // Reserve.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.mSightRect = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SightComponent Reserve(SightAttributes attributes)
        {
            SightComponent component = Reserve();
            component.Attributes = attributes;
            component.SightRect = Rect.Zero;
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            this.SightRect = Rect.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // Combined by XOR: a rectangle checksum of 6 and an attributes checksum of 3 give 6 ^
            // 3 = 5.
            return this.SightRect.GetChecksum() ^ this.Attributes.GetChecksum();
        }
    }
}
