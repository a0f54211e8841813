/*
 * Pooled per-entity record holding one capturable's settings and its capture state-machine data.
 * Reserve takes an instance from the pool, writes the settings through private setters and leaves
 * the state Uninitialized. The processor then sets the state and changes the public fields on each
 * tick. OnPoolObjectReleased restores defaults when the instance goes back to the pool, and
 * GetChecksum folds the simulation fields into one int for consistency checks.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
	public sealed class CapturableComponent : PooledComponentBase< Sim, CapturableComponent >
	{
		/// <summary>
		/// Starting capacity of InfluencingEntities; the list can still grow past it.
		/// </summary>
		public const int kInfluencingEntitiesEstimate = 50;

		/// <summary>
		/// Entities currently inside the trigger volume. Entries are added without a check, so an
		/// entity can appear more than once; readers remove repeats through a hash set.
		/// </summary>
		public Collection< Entity< Sim > > InfluencingEntities;

		public Entity< Sim > OriginalOwner;
		public Entity< Sim > AuthoritativeCommander;
		public int CurrentState;
		public Real ElapsedTimeInState;
		public Real Progress;

		/// <summary>
		/// These settings are written only by Reserve and reset by OnPoolObjectReleased.
		/// </summary>
		public Real CaptureTime { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public Real CaptureReversalTime { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public Real DecayTime { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public bool DeactiveOnCapture { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public IUnparameterizedActionDelegate OnCaptureAction { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public IUnparameterizedActionDelegate OnShutdown { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public Entity< Sim > TriggerVolumeOwner { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public string TriggerVolumeName { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static CapturableComponent Reserve(
			Real captureTime,
			Real captureReversalTime,
			Real decayTime,
			bool deactivateOnCapture,
			IUnparameterizedActionDelegate onCaptureAction,
			IUnparameterizedActionDelegate onShutdown,
			Entity< Sim > triggerVolumeOwner,
			string triggerVolumeName )
		{
			CapturableComponent item;

			item = Reserve();
			item.CaptureTime = captureTime;
			item.CaptureReversalTime = captureReversalTime;
			item.DecayTime = decayTime;
			item.DeactiveOnCapture = deactivateOnCapture;
			item.OnCaptureAction = onCaptureAction;
			item.OnShutdown = onShutdown;
			item.TriggerVolumeOwner = triggerVolumeOwner;
			item.TriggerVolumeName = triggerVolumeName;
			// ??= allocates the list only the first time a pooled instance is reserved; later
			// reservations reuse the list that release has cleared.
			item.InfluencingEntities ??= new Collection< Entity< Sim > >( kInfluencingEntitiesEstimate );
			item.CurrentState = CaptureState.Uninitialized;

			return item;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnPoolObjectReleased()
		{
			CaptureTime = 1;
			CaptureReversalTime = 1;
			DecayTime = 1;
			DeactiveOnCapture = false;
			OnCaptureAction = null;
			OnShutdown = null;
			TriggerVolumeOwner = null;
			TriggerVolumeName = null;

			// The list is cleared rather than set to null, so its allocation carries over to the
			// next Reserve.
			InfluencingEntities.Clear();

			OriginalOwner = null;
			AuthoritativeCommander = null;
			CurrentState = CaptureState.Uninitialized;
			ElapsedTimeInState = 0;
			Progress = 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetChecksum()
		{
			int hash = 1;

			// Each step multiplies by 31 before adding the next field, so field order matters.
			// With both commanders null and state Idle (1), the hash goes 1, 31, 961, 29792. Int
			// overflow wraps in the default unchecked context.
			hash = (hash * 31) + (OriginalOwner != null ? OriginalOwner.GetChecksum() : 0);
			hash = (hash * 31) + (AuthoritativeCommander != null ? AuthoritativeCommander.GetChecksum() : 0);
			hash = (hash * 31) + CurrentState;
			hash = (hash * 31) + ElapsedTimeInState.GetChecksum();
			hash = (hash * 31) + Progress.GetChecksum();
			hash = (hash * 31) + CaptureTime.GetChecksum();
			hash = (hash * 31) + CaptureReversalTime.GetChecksum();
			hash = (hash * 31) + DecayTime.GetChecksum();
			hash = (hash * 31) + (DeactiveOnCapture ? 1 : 0);

			return hash;
		}
	}
}
