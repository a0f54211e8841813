/*
 * Describes one power-up location: where it stands, which commander owns its crates, its name,
 * whether it may take the mandatory power-up, and a Version holding the current crate, action,
 * pick-up count and per-location state. Setup fills the placement data, Reset and Release clear
 * the version and allow the mandatory again, and SetupSpawnedPowerUp binds a freshly built crate
 * to the location. The checksum sums the placement data, version, flag and name.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Pooling;
using Carbon.Core.Utils;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    [PooledType]
    public sealed class PowerUpInstance : IReleasable
    {
        /// <summary>
        /// Defaults to true; Setup sets it, and Reset restores it to true.
        /// </summary>
        public bool CanSpawnMandatory = true;
        public PowerUpInstanceVersion Version;

        private Vector3 mPosition;
        /// <summary>
        /// This and the placement properties below are written only by Setup.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return mPosition;
            }

            private set
            {
                mPosition = value;
            }
        }

        private Orientation2 mOrientation;
        public Orientation2 Orientation
        {
            get
            {
                return mOrientation;
            }

            private set
            {
                mOrientation = value;
            }
        }

        private Entity<Sim> mCommander;
        public Entity<Sim> Commander
        {
            get
            {
                return mCommander;
            }

            private set
            {
                mCommander = value;
            }
        }

        private string mLocationName;
        public string LocationName
        {
            get
            {
                return mLocationName;
            }

            private set
            {
                mLocationName = value;
            }
        }

        public bool HasCustomAction { get; }

        #region IReleasable

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Vector3 position, Orientation2 orientation, Entity<Sim> commander, String locationName, bool canSpawnMandatory)
        {
            // Also zeroes the pick-up count, so a reused instance does not carry old pick-ups.
            Version.PickedUpCount = 0;
            Position = position;
            Orientation = orientation;
            Commander = commander;
            LocationName = locationName;
            CanSpawnMandatory = canSpawnMandatory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            ResetVersion();
            CanSpawnMandatory = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetVersion()
        {
            Version.Reset();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Position, orientation, commander and name are kept; only the version and the
            // mandatory flag are reset.
            Reset();
        }

        #endregion

        /// <summary>
        /// The entity is the power-up the instance now stands for; the processor opens it on its
        /// next pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetupSpawnedPowerUp(Entity<Sim> entity, PowerUpInstance instance, PowerUpManagerComponent powerUpManagerComponent)
        {
            // The state is left null rather than entered, so no state hook runs here.
            instance.Version.PowerUpEntity = entity;
            instance.Version.CurrentState = null;
            instance.Version.TimeSpentInState = Real.Zero;
        }

        #region IChecksumable
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // A null location name adds 0.
            return Position.GetChecksum()
                + Orientation.GetChecksum()
                + Commander.GetChecksum()
                + Version.GetChecksum()
                + (CanSpawnMandatory ? 1 : 0)
                + (LocationName?.GetHashCode() ?? 0)
                + GetType().Name.GetHashCode()
                ;
        }
        #endregion
    }
}
