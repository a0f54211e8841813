using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class PositionComponent : PooledComponentBase<Sim, PositionComponent>
    {
        #region Fields
        
        public Vector3 Position3;
        public Vector3 PreviousPosition3;
        
        #endregion Fields
        
        #region Properties
        
        public Vector2 Position2 
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new Vector2(Position3.X, Position3.Z);
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => Position3 = new Vector3(value.X, Position3.Y, value.Y);
        }

        /// <summary>
        /// The entity's place as the AI reads it: its ground position.
        /// </summary>
        public SpatialValue Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => new SpatialValue(Position2);
        }

        public readonly struct SpatialValue
        {
            public readonly Vector2 LocalPosition;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public SpatialValue(Vector2 localPosition)
            {
                LocalPosition = localPosition;
            }
        }

        /// <summary>
        /// The ground position, as the AI reads it.
        /// </summary>
        public Vector2 Position
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Position2;
        }

        public Vector3 Forward3 
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (Position3 - PreviousPosition3).Normalized;
        }
        
        #endregion Properties

        #region Methods
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PositionComponent Reserve(Vector3 startingPosition)
        {
            PositionComponent component = Reserve();

            component.Position3 = startingPosition;

            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased() { }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 GetPosition2(Entity<Sim> entity)
        {
            PositionComponent positionComponent = entity.GetComponent<PositionComponent>();
            if (positionComponent == null)
            {
                #if DEBUG
                throw new InvalidOperationException(string.Format("Unable to retrieve PositionComponent of {0}", entity));
                #else
                return Vector2.Zero;
                #endif
            }

            return positionComponent.Position2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetPosition3(Entity<Sim> entity)
        {
            PositionComponent positionComponent = entity.GetComponent<PositionComponent>();
            if (positionComponent == null)
            {
                #if DEBUG
                throw new InvalidOperationException(string.Format("Unable to retrieve PositionComponent of {0}", entity));
                #else
                return Vector3.Zero;
                #endif
            }

            return positionComponent.Position3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 GetForward3(Entity<Sim> entity)
        {
            PositionComponent positionComponent = entity.GetComponent<PositionComponent>();
            if (positionComponent == null)
            {
                #if DEBUG
                throw new InvalidOperationException(string.Format("Unable to retrieve PositionComponent of {0}", entity));
                #else
                return Vector3.Zero;
                #endif
            }

            return positionComponent.Forward3;
        }

        #endregion
    }
}
