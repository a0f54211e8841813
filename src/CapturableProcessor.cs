/*
 * Runs every capturable entity through a small state machine on each simulation tick, and reacts
 * to influence changes between ticks. Event handlers create components and treat a forced capture
 * or a trigger-volume enter or exit as an added or removed influencer. They make immediate
 * transitions through TransitionStates, which records each one. DoProcess takes a snapshot of all
 * capturables, advances each one by one tick of time while writing checksums, then posts the
 * recorded transitions as one grouped event. The shared scratch set of commanders is refilled by
 * whichever method needs it, so its contents hold only until the next refill.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Diagnostics;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public sealed class CapturableProcessor : SimProcessorBase, IUse< IFrameController >
	{
		private static readonly Name sCapturableChecksumName = new Name( "Capturable" );

		/// <summary>
		/// Seconds per tick, set in Bind; with 30 ticks per second it is 1/30.
		/// </summary>
		private Real mDeltaTime;

		private EntityProcess< Sim, SimCreationPayload > mEntityProcess;

		/// <summary>
		/// Scratch set reused by every decision method. FillInfluencingCommanders clears it and
		/// refills it from one component's InfluencingEntities.
		/// </summary>
		private readonly SELRENEXHashSet< Entity< Sim > > mInfluencingCommanderScratchpad;
		/// <summary>
		/// Transitions made by TransitionStates since the last DoProcess. The grouped event holds
		/// this same list and clears it on release.
		/// </summary>
		private readonly Collection< GroupCapturableStateTransitionEvent.CapturableStateTransition > mStateTransitions;

		/// <summary>
		/// Shared state objects indexed by CaptureState value, built once in OnInitialize.
		/// </summary>
		private Collection< CapturableStateBase > mStates;

		/// <summary>
		/// The control points of the tick, gathered before any of them is processed.
		/// </summary>
		private readonly Collection< Entity< Sim > > mCapturableEntitiesScratchpad = new Collection< Entity< Sim > >();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CapturableProcessor()
		{
			mInfluencingCommanderScratchpad = new SELRENEXHashSet< Entity< Sim > >();
			mStateTransitions = new Collection< GroupCapturableStateTransitionEvent.CapturableStateTransition >();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse< IFrameController >.Bind( IFrameController service )
		{
			mDeltaTime = Real.One / service.TicksPerSecond;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse< IFrameController >.Unbind( IFrameController service )
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CreateCapturableStateMapping()
		{
			// Inactive, Captured and Uninitialized have no state object; the tick loop stops at
			// Captured, and a footnote guards against indexing a null entry.
			// The collection starts empty, so it is filled with nulls before the states are put
			// at their indices.
			mStates = new Collection< CapturableStateBase >( CaptureState.NumberOfStates );
			for ( int i = 0; i < CaptureState.NumberOfStates; ++i )
			{
				mStates.Add( null );
			}
			mStates[ CaptureState.Idle ] = CapturableStateIdle.Instance;
			mStates[ CaptureState.Capturing ] = CapturableStateCapturing.Instance;
			mStates[ CaptureState.Decaying ] = CapturableStateDecaying.Instance;
			mStates[ CaptureState.Reversing ] = CapturableStateReversing.Instance;
			mStates[ CaptureState.Contested ] = CapturableStateContested.Instance;
			// This holds because the list was padded to NumberOfStates and assigning by index does
			// not grow it.
			Release.Ensure( mStates.Count == CaptureState.NumberOfStates );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnInitialize( EntityProcess< Sim, SimCreationPayload > entityProcess )
		{
			mEntityProcess = entityProcess;
			CapturableComponent.InitializePooledComponentID( entityProcess.EntitySystem, entityProcess.ComponentPools );

			CreateCapturableStateMapping();

			entityProcess.AddHandler< AddCapturableEvent >( AddCapturableEventHandler );
			entityProcess.AddHandler< ForceCaptureEvent >( ForceCaptureEventHandler );
			entityProcess.AddHandler< CapturableEntitiesModifiedEvent >( CapturableEntitiesModifiedEventHandler );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void OnShutdown( EntityProcess< Sim, SimCreationPayload > entityProcess )
		{
			entityProcess.RemoveHandler< AddCapturableEvent >( AddCapturableEventHandler );
			entityProcess.RemoveHandler< ForceCaptureEvent >( ForceCaptureEventHandler );
			entityProcess.RemoveHandler< CapturableEntitiesModifiedEvent >( CapturableEntitiesModifiedEventHandler );

			// Entities are gathered first and stripped afterwards, so no component is removed
			// while the query is still being enumerated.
			Collection< Entity< Sim > > entities = new Collection< Entity< Sim > >();
			foreach ( Entity< Sim > entity in entityProcess.EntitySystem.Query().HasAll< CapturableComponent >() )
			{
				entities.Add( entity );
			}
			foreach ( Entity< Sim > entity in entities )
			{
				entity.RemoveComponent< CapturableComponent >();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddCapturableEventHandler( AddCapturableEvent ev )
		{
			Entity< Sim > entity;
			CapturableComponent component;

			Log.Assert( ev.CapturableEntity != null );
			Log.Assert( ev.CapturableEntity.IsValid );

			entity = ev.CapturableEntity;

			// An entity that already has the component keeps it unchanged, so repeated add events
			// are ignored.
			if ( !entity.TryGetComponent( out component ) )
			{
				Log.Assert( ev.CaptureTime >= 0 );
				Log.Assert( ev.CaptureReversalTime >= 0 );
				Log.Assert( ev.DecayTime >= 0 );
				Log.Assert( ev.TriggerVolumeOwner != null );
				Log.Assert( ev.TriggerVolumeOwner.IsValid );
				Log.Assert( ev.TriggerVolumeName != null );

				component = CapturableComponent.Reserve(
					ev.CaptureTime,
					ev.CaptureReversalTime,
					ev.DecayTime,
					ev.DeactivateOnCapture,
					ev.OnCaptured,
					null,
					ev.TriggerVolumeOwner,
					ev.TriggerVolumeName
				);
				// Reserve leaves the state Uninitialized, which has no state object. Switching to
				// Idle before attaching the component lets the first tick index a real state.
				component.CurrentState = CaptureState.Idle;

				entity.AddComponent( component );
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ForceCaptureEventHandler( ForceCaptureEvent ev )
		{
			Entity< Sim > entity;
			CapturableComponent component;

			Log.Assert( ev.CapturableEntity != null );
			Log.Assert( ev.CapturableEntity.IsValid );
			Log.Assert( ev.CapturingCommander != null );
			Log.Assert( ev.CapturingCommander.IsValid );

			entity = ev.CapturableEntity;

			if ( entity.TryGetComponent( out component ) )
			{
				// A forced capture is handled exactly as if the commander had entered the trigger
				// volume.
				OnTriggeringEntitiesChanged( entity, component, ev.CapturingCommander, ModificationOperation.Added );
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CapturableEntitiesModifiedEventHandler( CapturableEntitiesModifiedEvent ev )
		{
			Entity< Sim > triggerVolume = ev.TriggerVolumeOwner;
			Entity< Sim > triggeringEntity = ev.CapturingEntity;
			ModificationOperation operation = ev.Operation;

			{
				Entity< Sim > capturableEntity = ev.CapturableEntity;
				CapturableComponent capturableComponent;

				bool hasCapturableComponent = capturableEntity.TryGetComponent( out capturableComponent );

				if ( hasCapturableComponent )
				{
					// Events from any other trigger volume are ignored. The match is made on the
					// owner entity only, not on the volume name.
					bool affectedByTriggerVolume = capturableComponent.TriggerVolumeOwner == triggerVolume;
					if ( affectedByTriggerVolume )
					{
						OnTriggeringEntitiesChanged( capturableEntity, capturableComponent, triggeringEntity, operation );
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void DoProcess( EntityProcess< Sim, SimCreationPayload > entityProcess, IConsistencyRecord consistencyRecord )
		{
			// The list is a snapshot taken before any entity is processed, so components added or
			// removed during processing do not change this tick's iteration.
			Collection< Entity< Sim > > capturableEntities = mCapturableEntitiesScratchpad;
			capturableEntities.Clear();
			foreach ( Entity< Sim > entity in entityProcess.EntitySystem.Query().HasAll< CapturableComponent >() )
			{
				capturableEntities.Add( entity );
			}
			int capturableEntityCount = capturableEntities.Count;

			for ( int capturableEntityIndex = 0; capturableEntityIndex < capturableEntityCount; ++capturableEntityIndex )
			{
				Entity< Sim > capturableEntity = capturableEntities[ capturableEntityIndex ];
				ProcessCapturableEntity( capturableEntity, consistencyRecord );
			}
			capturableEntities.Clear();

			// Nothing is posted on a tick with no recorded transition. The list is filled only by
			// TransitionStates, which the event handlers reach through
			// OnTriggeringEntitiesChanged.
			if ( mStateTransitions.Count > 0 )
			{
				GroupCapturableStateTransitionEvent ev = GroupCapturableStateTransitionEvent.GetEvent( mStateTransitions );
				entityProcess.Post( ev );
				// Handlers run within Post; releasing the event clears the shared transition list
				// so the next tick starts with an empty one.
				ev.Release();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnTriggeringEntitiesChanged(
			Entity< Sim > capturableEntity,
			CapturableComponent capturableComponent,
			Entity< Sim > triggeringEntity,
			ModificationOperation operation )
		{
			// Once the state is Captured, influence changes no longer move it.
			int currentCapturableState = capturableComponent.CurrentState;
			if ( currentCapturableState != CaptureState.Captured )
			{
				int nextCapturableState = DetermineNextCapturableStateOnTriggeringEntitiesChanged( capturableEntity, capturableComponent, triggeringEntity, operation );
				// A decision equal to the current state counts as no change, so Exit and Enter are
				// not run again.
				if ( nextCapturableState != CaptureState.NoChange && nextCapturableState != currentCapturableState )
				{
					TransitionStates( capturableEntity, capturableComponent, currentCapturableState, nextCapturableState );
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessCapturableEntity(
			Entity< Sim > entity,
			IConsistencyRecord consistencyRecord )
		{
			CapturableComponent capturableComponent;
			entity.TryGetComponent( out capturableComponent );

			int nextState = CaptureState.NoChange;

			int currentState = capturableComponent.CurrentState;

			// Filled here so that the checksum below covers the current influencer set.
			// DetermineNextCapturableState refills it from the same list.
			SELRENEXHashSet< Entity< Sim > > influencingCommanders = mInfluencingCommanderScratchpad;
			FillInfluencingCommanders( entity, capturableComponent, influencingCommanders );

			if ( currentState != CaptureState.Captured )
			{
				// Each pass either performs one transition, which uses no time, or ticks the
				// current state, which uses time and returns whatever is left past the state's
				// duration. Example: CaptureTime 1, elapsed 0.98, delta 1/30. The tick raises
				// elapsed to about 1.013 and returns about 0.013. The next pass sees elapsed >=
				// CaptureTime and moves to Captured, and the loop stops.
				Real remainingTime = mDeltaTime;
				while ( remainingTime > 0
						&& capturableComponent.CurrentState != CaptureState.Captured )
				{
					// One checksum is written per pass, combining the component fields with the
					// influencer set, so every intermediate step is recorded.
					int checksum = capturableComponent.GetChecksum() ^ influencingCommanders.GetChecksum();
					consistencyRecord.AddElement( sCapturableChecksumName, checksum );

					currentState = capturableComponent.CurrentState;
					// The current state must have a state object. Inactive, Captured and
					// Uninitialized have none, and the loop condition already excludes Captured.
					Release.Footnote( (currentState >= 0)
									  && (currentState < mStates.Count)
									  && (mStates[ currentState ] != null) );

					CapturableStateBase capturableState = mStates[ currentState ];

					CapturableStatePayload payload = new CapturableStatePayload( capturableComponent, mEntityProcess );

					// A decision that matched the current state stays in nextState for later
					// passes in this tick; it is reset only after a transition.
					if ( nextState == CaptureState.NoChange )
					{
						nextState = DetermineNextCapturableState( entity, capturableComponent );
					}

					if ( nextState != CaptureState.NoChange && nextState != currentState )
					{
						capturableState.Exit( entity, payload );

						Release.Footnote( (nextState >= 0)
										  && (nextState < mStates.Count) );
						capturableComponent.CurrentState = nextState;

						CapturableStateBase nextCapturableState = mStates[ nextState ];

						// Captured has no state object, so entering it runs no Enter hook, and the
						// loop condition then stops the ticking.
						if ( nextCapturableState != null )
						{
							nextCapturableState.Enter( entity, payload );
						}

						nextState = CaptureState.NoChange;
					}
					else
					{
						// Idle and Contested return 0, which ends this entity's loop for the tick.
						remainingTime = capturableState.TickState( entity, remainingTime, payload );
					}
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TransitionStates( Entity< Sim > entity, CapturableComponent capturableComponent, int fromStateIndex, int toStateIndex )
		{
			// Both indices must map to entries in mStates that are not null, since Exit and Enter
			// are called on them directly.
			CapturableStateBase fromState = mStates[ fromStateIndex ];
			fromState.Exit( entity, new CapturableStatePayload( capturableComponent, mEntityProcess ) );

			capturableComponent.CurrentState = toStateIndex;

			CapturableStateBase toState = mStates[ toStateIndex ];
			toState.Enter( entity, new CapturableStatePayload( capturableComponent, mEntityProcess ) );

			// Recorded for the grouped event that is posted at the end of DoProcess.
			mStateTransitions.Add( new GroupCapturableStateTransitionEvent.CapturableStateTransition( entity, fromStateIndex, toStateIndex ) );
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int DetermineNextCapturableStateOnTriggeringEntitiesChanged(
			Entity< Sim > capturableEntity,
			CapturableComponent capturableComponent,
			Entity< Sim > triggeringEntity,
			ModificationOperation operation )
		{
			int currentState = capturableComponent.CurrentState;
			int nextState = CaptureState.NoChange;
			switch ( operation )
			{
				case ModificationOperation.Added:
				{
					Entity< Sim > newInfluencingCommander = triggeringEntity;
					// The raw list keeps every arrival. The scratch set built next drops repeats
					// and the capturable itself.
					capturableComponent.InfluencingEntities.Add( newInfluencingCommander );

					SELRENEXHashSet< Entity< Sim > > influencingCommanders = mInfluencingCommanderScratchpad;
					FillInfluencingCommanders( capturableEntity, capturableComponent, influencingCommanders );

					// The first commander in the set's internal order serves as the authoritative
					// candidate.
					Entity< Sim > authoritativeCommander = FirstInfluencingCommander( influencingCommanders );

					// && binds tighter than ||, so the last clause means Reversing together with
					// the newcomer being the first commander. Example: Capturing with one
					// commander, and a second arrives. The count is 2 and the state is not Idle,
					// Contested or Reversing, so the result is Contested.
					bool shouldAllowEnter =
						influencingCommanders.Count == 1
						||
						currentState == CaptureState.Idle
						||
						currentState == CaptureState.Contested
						||
						currentState == CaptureState.Reversing && authoritativeCommander == newInfluencingCommander;

					if ( shouldAllowEnter )
					{
						nextState = DetermineNextCapturableStateOnEnter(
							capturableEntity,
							capturableComponent,
							newInfluencingCommander,
							authoritativeCommander,
							influencingCommanders );
					}
					else if ( currentState == CaptureState.Reversing )
					{
						// Reversing carries on when a commander other than the first arrives.
						nextState = CaptureState.NoChange;
					}
					else
					{
						nextState = CaptureState.Contested;
					}

					break;
				}

				case ModificationOperation.Removed:
				{
					Entity< Sim > oldInfluencingCommander = triggeringEntity;
					// The raw list is updated before the set is rebuilt, so the departure shows in
					// the count below.
					capturableComponent.InfluencingEntities.Remove( oldInfluencingCommander );

					SELRENEXHashSet< Entity< Sim > > influencingCommanders = mInfluencingCommanderScratchpad;
					FillInfluencingCommanders( capturableEntity, capturableComponent, influencingCommanders );

					// Read before DetermineNextCapturableStateOnExit overwrites
					// AuthoritativeCommander, so the Reversing case compares against the commander
					// that held control before this exit.
					Entity< Sim > commanderWithControl = capturableComponent.AuthoritativeCommander;
					Entity< Sim > authoritativeCommander = FirstInfluencingCommander( influencingCommanders );

					// The leaving entity is passed both as the triggering entity and as
					// newInfluencingCommander.
					nextState = DetermineNextCapturableStateOnExit(
						capturableEntity,
						capturableComponent,
						oldInfluencingCommander,
						oldInfluencingCommander,
						commanderWithControl,
						authoritativeCommander,
						influencingCommanders );

					break;
				}
			}

			return nextState;
		}

		/// <summary>
		/// Decides the state after an arrival, based on how many distinct commanders now have
		/// influence. It starts from the current state, so states without a case (Capturing,
		/// Decaying) come back unchanged, and the caller treats that as no change. Example: from
		/// Idle, one commander who is the OriginalOwner leads to Decaying; a different single
		/// commander leads to Capturing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private int DetermineNextCapturableStateOnEnter(
			Entity< Sim > capturableEntity,
			CapturableComponent capturableComponent,
			Entity< Sim > triggeringEntity,
			Entity< Sim > authoritativeCommander,
			SELRENEXHashSet< Entity< Sim > > influencingCommanders )
		{
			int currentState = capturableComponent.CurrentState;
			int nextState = currentState;

			int influencingCommanderCount = influencingCommanders.Count;
			switch ( influencingCommanderCount )
			{
				case 0:
				{
					// With no influencer, control is cleared, and Idle, Contested and Reversing
					// each stay as they are.
					capturableComponent.AuthoritativeCommander = Entity< Sim >.sNull;

					switch ( currentState )
					{
						case CaptureState.Idle:
							nextState = CaptureState.Idle;
							break;

						case CaptureState.Contested:
							nextState = CaptureState.Contested;
							break;

						case CaptureState.Reversing:
							nextState = CaptureState.Reversing;
							break;
					}

					break;
				}

				case 1:
				{
					capturableComponent.AuthoritativeCommander = authoritativeCommander;

					Entity< Sim > originalOwner = capturableComponent.OriginalOwner;

					bool isNewCommanderTheOriginalOwner = authoritativeCommander == originalOwner;

					switch ( currentState )
					{
						case CaptureState.Idle:
							nextState = isNewCommanderTheOriginalOwner ? CaptureState.Decaying : CaptureState.Capturing;
							break;

						case CaptureState.Contested:
							nextState = isNewCommanderTheOriginalOwner ? CaptureState.Decaying : CaptureState.Capturing;
							break;

						case CaptureState.Reversing:
							nextState = authoritativeCommander == triggeringEntity ? CaptureState.Capturing : CaptureState.Contested;
							break;
					}

					break;
				}

				// With two or more commanders, AuthoritativeCommander is not updated, so the
				// stored controller stays in place.
				default:
				{
					switch ( currentState )
					{
						case CaptureState.Idle:
						{
							nextState = CaptureState.Contested;
							break;
						}

						case CaptureState.Contested:
						{
							nextState = CaptureState.Contested;
							break;
						}

						case CaptureState.Reversing:
						{
							if ( authoritativeCommander == triggeringEntity )
							{
								nextState = CaptureState.Capturing;
							}
							else if ( capturableComponent.AuthoritativeCommander == authoritativeCommander )
							{
								nextState = CaptureState.Reversing;
							}
							else
							{
								// Reversing continues only if no influencer is hostile toward the
								// stored controller; otherwise the state becomes Contested.
								DiplomacyState diplomacyState = GetDiplomacyStateOfInfluencingCommandersToCommanderWithControl( influencingCommanders, capturableComponent.AuthoritativeCommander );

								if ( diplomacyState == DiplomacyState.Friendly )
								{
									nextState = CaptureState.Reversing;
								}
								else
								{
									nextState = CaptureState.Contested;
								}
							}

							break;
						}
					}

					break;
				}
			}

			return nextState;
		}

		/// <summary>
		/// Mirrors the arrival decision for a departure, again returning the current state for any
		/// state the switches do not name. With one commander left, Decaying always becomes
		/// Capturing. Capturing or Contested becomes Decaying only when the remaining commander is
		/// the recorded OriginalOwner. Example: Contested between owner A and B, and B leaves; the
		/// count is 1, the first commander is A, and A equals OriginalOwner, so the result is
		/// Decaying.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private int DetermineNextCapturableStateOnExit(
			Entity< Sim > capturableEntity,
			CapturableComponent capturableComponent,
			Entity< Sim > triggeringEntity,
			Entity< Sim > newInfluencingCommander,
			Entity< Sim > commanderWithControl,
			Entity< Sim > authoritativeCommander,
			SELRENEXHashSet< Entity< Sim > > influencingCommanders )
		{
			int currentState = capturableComponent.CurrentState;
			int nextState = currentState;

			int influencingCommanderCount = influencingCommanders.Count;
			switch ( influencingCommanderCount )
			{
				case 0:
				{
					capturableComponent.AuthoritativeCommander = Entity< Sim >.sNull;

					switch ( currentState )
					{
						case CaptureState.Capturing:
						case CaptureState.Reversing:
						{
							nextState = CaptureState.Idle;
							break;
						}

						case CaptureState.Contested:
						{
							nextState = CaptureState.Idle;
							break;
						}

						// Decaying with nobody left keeps decaying, and comes to Idle once the
						// decay time has passed with nobody present.
						case CaptureState.Decaying:
						{
							nextState = CaptureState.Decaying;
							break;
						}
					}

					break;
				}

				case 1:
				{
					capturableComponent.AuthoritativeCommander = authoritativeCommander;

					switch ( currentState )
					{
						case CaptureState.Decaying:
						{
							nextState = CaptureState.Capturing;
							break;
						}

						case CaptureState.Contested:
						case CaptureState.Capturing:
						{
							Entity< Sim > originalOwner = capturableComponent.OriginalOwner;

							if ( originalOwner != Entity< Sim >.sNull )
							{
								nextState = authoritativeCommander == originalOwner ? CaptureState.Decaying : CaptureState.Capturing;
							}
							else
							{
								nextState = CaptureState.Capturing;
							}

							break;
						}

						case CaptureState.Reversing:
						{
							// When the stored controller is null, the check falls back to
							// comparing with the triggering entity, which is the one leaving.
							if ( commanderWithControl != Entity< Sim >.sNull )
							{
								nextState = authoritativeCommander == commanderWithControl ? CaptureState.Capturing : CaptureState.Contested;
							}
							else
							{
								nextState = triggeringEntity == authoritativeCommander ? CaptureState.Capturing : CaptureState.Contested;
							}

							break;
						}
					}

					break;
				}

				default:
				{
					switch ( currentState )
					{
						case CaptureState.Idle:
						{
							nextState = CaptureState.Contested;
							break;
						}

						case CaptureState.Contested:
						{
							nextState = CaptureState.Contested;
							break;
						}

						case CaptureState.Reversing:
						{
							// newInfluencingCommander is the leaving entity here, so this compares
							// the first remaining commander with it.
							if ( authoritativeCommander == newInfluencingCommander )
							{
								nextState = CaptureState.Capturing;
							}
							else
							{
								nextState = CaptureState.Contested;
							}

							break;
						}
					}

					break;
				}
			}

			return nextState;
		}

		/// <summary>
		/// Makes decisions driven by time, from the elapsed time in the current state; influence
		/// changes are handled by the event-driven methods above. Idle never changes here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private int DetermineNextCapturableState(
			Entity< Sim > capturableEntity,
			CapturableComponent capturableComponent )
		{
			int nextState = CaptureState.NoChange;
			int currentState = capturableComponent.CurrentState;
			Real elapsedTimeInState = capturableComponent.ElapsedTimeInState;

			SELRENEXHashSet< Entity< Sim > > influencingCommanders = mInfluencingCommanderScratchpad;
			FillInfluencingCommanders( capturableEntity, capturableComponent, influencingCommanders );

			Entity< Sim > firstInfluencingCommander = FirstInfluencingCommander( influencingCommanders );

			switch ( currentState )
			{
				case CaptureState.Idle:
				{
					break;
				}

				case CaptureState.Capturing:
				case CaptureState.Reversing:
				{
					Release.Assert( firstInfluencingCommander != Entity< Sim >.sNull );

					Real captureTime = capturableComponent.CaptureTime;
					Real captureReversalTime = capturableComponent.CaptureReversalTime;

					// Uses >=, so CaptureTime 2 with elapsed exactly 2 completes the capture. The
					// first commander then becomes both OriginalOwner and AuthoritativeCommander.
					if ( ( currentState == CaptureState.Capturing && elapsedTimeInState >= captureTime )
						 || ( currentState == CaptureState.Reversing && elapsedTimeInState >= captureReversalTime ) )
					{
						capturableComponent.OriginalOwner = firstInfluencingCommander;
						capturableComponent.Progress = 0;

						// Posted through the entity process, whereas the state classes broadcast
						// progress on the network domain.
						UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, 0 );
						mEntityProcess.Post( ev );

						capturableComponent.AuthoritativeCommander = firstInfluencingCommander;

						nextState = CaptureState.Captured;
					}

					break;
				}

				case CaptureState.Decaying:
				{
					Real decayTime = capturableComponent.DecayTime;
					// When decay finishes with someone present, control goes back to OriginalOwner
					// and the state becomes Reversing with its elapsed time reset. With nobody
					// present, it becomes Idle.
					if ( elapsedTimeInState >= decayTime )
					{
						Entity< Sim > capturingEntity = capturableComponent.OriginalOwner;

						Log.Assert( capturingEntity != Entity< Sim >.sNull );

						Entity< Sim > influencerWithHighestTeamAlignment = firstInfluencingCommander;

						if ( influencerWithHighestTeamAlignment != Entity< Sim >.sNull )
						{
							capturableComponent.ElapsedTimeInState = 0;

							Entity< Sim > previousOwner = capturingEntity;

							capturableComponent.AuthoritativeCommander = previousOwner;

							capturableComponent.Progress = 0;
							UpdateCaptureProgressEvent ev = UpdateCaptureProgressEvent.GetEvent( capturableEntity, 0 );
							mEntityProcess.Post( ev );

							nextState = CaptureState.Reversing;
						}
						else
						{
							nextState = CaptureState.Idle;
						}
					}

					break;
				}

				case CaptureState.Contested:
				{
					// Any pair that is hostile in either direction keeps the state Contested,
					// which the caller treats as no change. Pairs are checked with i before j, so
					// each pair is tested once.
					int influencingCommanderCount = influencingCommanders.Count;
					Release.Assert( influencingCommanderCount > 0 );

					for ( int iIndex = 0; iIndex < influencingCommanderCount - 1; ++iIndex )
					{
						Entity< Sim > i = influencingCommanders.Elements[ influencingCommanders.Data[ iIndex ] ];
						for ( int jIndex = iIndex + 1; jIndex < influencingCommanderCount; ++jIndex )
						{
							Entity< Sim > j = influencingCommanders.Elements[ influencingCommanders.Data[ jIndex ] ];

							if ( EntityLifetimeProcessor.IsHostile( i, j ) || EntityLifetimeProcessor.IsHostile( j, i ) )
							{
								nextState = CaptureState.Contested;
								break;
							}
						}

						if ( nextState != CaptureState.NoChange )
						{
							break;
						}
					}

					if ( nextState == CaptureState.NoChange )
					{
						Release.Assert( firstInfluencingCommander != Entity< Sim >.sNull );

						// With no hostile pair, being friendly to the stored controller leads to
						// Reversing; otherwise the state becomes Capturing.
						DiplomacyState diplomacyState = GetDiplomacyStateOfInfluencingCommandersToCommanderWithControl( influencingCommanders, capturableComponent.AuthoritativeCommander );

						if ( diplomacyState == DiplomacyState.Friendly )
						{
							nextState = CaptureState.Reversing;
						}
						else
						{
							nextState = CaptureState.Capturing;
						}
					}
					break;
				}
			}

			return nextState;
		}


		/// <summary>
		/// Rebuilds the set from InfluencingEntities, skipping the capturable entity itself, and
		/// TryAdd keeps one copy of any repeat. Example: the list [A, B, A, capturable] gives the
		/// set {A, B}.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FillInfluencingCommanders(
			Entity< Sim > capturableEntity,
			CapturableComponent capturableComponent,
			SELRENEXHashSet< Entity< Sim > > commanderCollection )
		{
			commanderCollection.Clear();

			int influencingCommanderCount = capturableComponent.InfluencingEntities.Count;
			for ( int i = 0; i < influencingCommanderCount; ++i )
			{
				Entity< Sim > commander = capturableComponent.InfluencingEntities[ i ];
				if ( commander != capturableEntity )
				{
					commanderCollection.TryAdd( commander );
				}
			}
		}

		/// <summary>
		/// Walks the set's Data order and returns the first element whose UsedFields slot is set,
		/// or sNull for an empty set. Which commander counts as first therefore follows the set's
		/// internal order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private Entity< Sim > FirstInfluencingCommander( SELRENEXHashSet< Entity< Sim > > influencingCommanders )
		{
			for ( int i = 0; i < influencingCommanders.Data.Count; ++i )
			{
				int index = influencingCommanders.Data[ i ];
				if ( influencingCommanders.UsedFields[ index ] )
				{
					return influencingCommanders.Elements[ index ];
				}
			}

			return Entity< Sim >.sNull;
		}

		/// <summary>
		/// Returns true as soon as any pair, taken in Data order with i before j, has the earlier
		/// commander hostile to the later one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool AreInfluencingCommandersHostile( SELRENEXHashSet< Entity< Sim > > influencingCommanders )
		{
			for ( int i = 0; i < influencingCommanders.Data.Count; ++i )
			{
				int iIndex = influencingCommanders.Data[ i ];
				if ( influencingCommanders.UsedFields[ iIndex ] )
				{
					Entity< Sim > influencingCommanderI = influencingCommanders.Elements[ iIndex ];

					for ( int j = i + 1; j < influencingCommanders.Data.Count; ++j )
					{
						int jIndex = influencingCommanders.Data[ j ];
						if ( influencingCommanders.UsedFields[ jIndex ] )
						{
							Entity< Sim > influencingCommanderJ = influencingCommanders.Elements[ jIndex ];
							if ( EntityLifetimeProcessor.IsHostile(
									influencingCommanderI,
									influencingCommanderJ
								) )
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns Hostile as soon as one influencer is hostile toward the controller; only that
		/// direction is tested. Returns Friendly otherwise, including for an empty set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private DiplomacyState GetDiplomacyStateOfInfluencingCommandersToCommanderWithControl(
			SELRENEXHashSet< Entity< Sim > > influencingCommanders,
			Entity< Sim > commanderWithControl )
		{
			for ( int i = 0; i < influencingCommanders.Data.Count; ++i )
			{
				int index = influencingCommanders.Data[ i ];
				if ( influencingCommanders.UsedFields[ index ] )
				{
					Entity< Sim > influencingCommander = influencingCommanders.Elements[ index ];

					//  All influencingCommanders should get unified diplomacy state with capturableComponent.AuthoritativeCommander
					if ( EntityLifetimeProcessor.IsHostile(
							influencingCommander,
							commanderWithControl
						) )
					{
						return DiplomacyState.Hostile;
					}
				}
			}

			return DiplomacyState.Friendly;
		}
	}
}
