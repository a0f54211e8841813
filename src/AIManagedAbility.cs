using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Wrapper class that's used by the behaviour trees to see if a tree wants an ability
	/// to be managed by AI managing tactical processor, this tells what the tree wants to do with the ability.
	/// </summary>
	public struct AIManagedAbility
	{
		/// <summary>
		/// This is the "no ability" value: a null ability, no targets, no tree, and not AOE.
		/// </summary>
		public static readonly AIManagedAbility None = new AIManagedAbility(null, Target<Sim>.None, Target<Sim>.None, Target<Sim>.None, null, false);

		public AbilityAttributes Ability;
		public Target<Sim> AbilityPrimaryTarget;
		public Target<Sim> AbilitySecondaryTarget;
		public Target<Sim> AbilityExecutionPosition;
		public IBehaviourTree<AIContext> BehaviourTree;
		public bool IsAOE;
			

		/// <param name="executionPosition">The execution position, pass this if       target is grid target, otherwise pass Target&lt;Sim&gt;.None</param>
		/// <param name="behaviourTree">The behaviour tree, pass this to be notified        when the ability is done or interrupted</param>
		public AIManagedAbility(AbilityAttributes ability, Target<Sim> target, Target<Sim> secondaryTarget, Target<Sim> executionPosition, IBehaviourTree<AIContext> behaviourTree, bool isAOE)
		{
			this.Ability = ability;
			AbilityPrimaryTarget = target;
			AbilitySecondaryTarget = secondaryTarget;
			AbilityExecutionPosition = executionPosition;
			this.BehaviourTree = behaviourTree;
			IsAOE = isAOE;
		}

		#region Equality stuff
		/// <summary>
		/// Abilities are compared by ID rather than by reference, and two null abilities count as
		/// equal. The behaviour tree is compared by reference.
		/// </summary>
		public bool Equals(AIManagedAbility other)
		{
			return
				(this.Ability == null && other.Ability == null || this.Ability != null && other.Ability != null && this.Ability.ID == other.Ability.ID) &&
				AbilityPrimaryTarget == other.AbilityPrimaryTarget &&
				AbilitySecondaryTarget == other.AbilitySecondaryTarget &&
				AbilityExecutionPosition == other.AbilityExecutionPosition &&
				BehaviourTree == other.BehaviourTree &&
				IsAOE == other.IsAOE;
		}

		/// <summary>
		/// Only == and != are overloaded; object.Equals and GetHashCode keep their default struct
		/// behaviour.
		/// </summary>
		public static bool operator ==(AIManagedAbility a, AIManagedAbility b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AIManagedAbility a, AIManagedAbility b)
		{
			return !a.Equals(b);
		}
		#endregion
	}
}
