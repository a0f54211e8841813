using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Pooling;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.Presentation.Audio;
using Carbon.Core.Logging;
using Carbon.Core.Logging.Serialization;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Geometry;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Carbon.Simulation
{
	/// <summary>
	/// Event indicating that there was a group of ability state transitions.
	/// </summary>
	public sealed class GroupAbilityStateTransitionEvent : Carbon.Core.Events.ExternalEvent<GroupAbilityStateTransitionEvent>
	{
		#region Structs/Enums

		/// <summary>
		/// Helper structure for holding information about the ability state transition.
		/// </summary>
		public struct AbilityStateTransition
		{
			#region Member Variables

			/// <summary>
			/// The casting entity.
			/// </summary>
			public Carbon.Core.Entities.Entity<Carbon.Simulation.Sim> CasterEntity;

			/// <summary>
			/// The ability being transitioned.
			/// </summary>
			public Carbon.Simulation.Data.AbilityAttributes Ability;

			/// <summary>
			/// The dynamic type from which the ability is transitioning.
			/// </summary>
			public Type FromState;

			/// <summary>
			/// The dynamic type to which the ability is transitioning.
			/// </summary>
			public Type ToState;

			/// <summary>
			/// The duration, in seconds, of this state
			/// </summary>
			public Real ToStateDuration;
			
			/// <summary>
			/// The current target of the ability.
			/// </summary>
			public Target<Sim> CurrentFirstTarget;

			#endregion // Member Variables

			#region Constructors

			/// <summary>
			/// Creates a new AbilityStateTransition.
			/// </summary>
			/// <param name="casterEntity">The casting entity.</param>
			/// <param name="ability">The current ability data.</param>
			/// <param name="fromState">The dynamic type from which the ability is transitioning.</param>
			/// <param name="toState">The dynamic type to which the ability is transitioning.</param>
			/// <param name="toStateDuration">The duration of the state in seconds</param>
			/// <param name="abilityTarget">The target of this ability</param>
			public AbilityStateTransition([NotNull] Carbon.Core.Entities.Entity<Carbon.Simulation.Sim> casterEntity,
			                              [NotNull] Carbon.Simulation.Data.AbilityAttributes ability,
			                              [CanBeNull] Type fromState,
			                              [CanBeNull] Type toState,
			                              [NotNull] Carbon.Core.Numerics.Q64.Real toStateDuration,
			                              Carbon.Simulation.Target<Sim> abilityTarget)
			{
				#region Argument Validation

				// Entity is a reference type here, so the null check is real even on a struct
				// constructor.
				if (casterEntity == null)
					throw new ArgumentNullException("casterEntity");
				if (ability == null)
					throw new ArgumentNullException("ability");
				// This check has effect only if Real can compare equal to null.
				if (toStateDuration == null)
					throw new ArgumentNullException("toStateDuration");

				#endregion // Argument Validation
				CasterEntity = casterEntity;
				Ability = ability;
				FromState = fromState;
				ToState = toState;
				ToStateDuration = toStateDuration;
				CurrentFirstTarget = abilityTarget;
			}

			#endregion // Constructors
		} // Carbon.Simulation.AbilityStateTransition

		#endregion Structs/Enums

		#region Properties

		/// <summary>
		/// Gets the ability state transitions.
		/// </summary>
		/// <returns>The ability state transitions.</returns>
		public Carbon.Core.Collections.Collection<AbilityStateTransition> AbilityStateTransitions { [MethodImpl(MethodImplOptions.NoInlining)] get { return mAbilityStateTransitions; } }

		#endregion // Properties

		#region Extended Pool Methods

		/// <summary>
		/// Called when the event is released.
		/// </summary>
		protected override void OnEventReleased()
		{
			// The list is cleared rather than reallocated, so the pooled event keeps its storage
			// for the next use.
			mAbilityStateTransitions.Clear();
		}

		/// <summary>
		/// Creates a cloned copy of this pooled object.
		/// </summary>
		/// <returns>A cloned copy of this pooled object.</returns>
		public override GroupAbilityStateTransitionEvent Clone()
		{
			// Clone copies the entries into a new event's own list, so releasing either event
			// leaves the other's transitions intact.
			return GroupAbilityStateTransitionEvent.GetEvent(mAbilityStateTransitions);
		}

		#endregion // Extended Pool Methods

		#region Static Methods

		/// <summary>
		/// Retrieves an event copy with supplied state transition information.
		/// </summary>
		/// <param name="abilityStateTransition">The state transition information.</param>
		/// <returns>An event copy with supplied state transition information.</returns>
		public static GroupAbilityStateTransitionEvent GetEvent(AbilityStateTransition abilityStateTransition)
		{
			GroupAbilityStateTransitionEvent theEvent = GroupAbilityStateTransitionEvent.GetEvent();
			// The pooled list starts empty after release, so this event holds just the one
			// transition.
			theEvent.mAbilityStateTransitions.Add(abilityStateTransition);

			return theEvent;
		}

		/// <summary>
		/// Retrieves an event copy with supplied state transition information.
		/// </summary>
		/// <param name="abilityStateTransitions">The state transitions information.</param>
		/// <returns>An event copy with supplied state transition information.</returns>
		public static GroupAbilityStateTransitionEvent GetEvent(Carbon.Core.Collections.Collection<AbilityStateTransition> abilityStateTransitions)
		{
			GroupAbilityStateTransitionEvent theEvent = GroupAbilityStateTransitionEvent.GetEvent();
			// AddRange copies the entries, so the caller's collection may be reused or cleared
			// afterwards.
			theEvent.mAbilityStateTransitions.AddRange(abilityStateTransitions);

			return theEvent;
		}

		#endregion // Static Methods

		#region Member Variables

		/// <summary>
		/// The state transition information for this event.
		/// </summary>
		private Carbon.Core.Collections.Collection<AbilityStateTransition> mAbilityStateTransitions = new Carbon.Core.Collections.Collection<AbilityStateTransition>();

		#endregion // Member Variables
	} // Carbon.Simulation.GroupAbilityStateTransitionEvent
} // Carbon.Simulation
