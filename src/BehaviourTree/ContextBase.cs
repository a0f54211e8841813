/*
 * State that a behaviour tree ticks against. It maps each node instance to its runtime object, so
 * the running state lives in the context rather than in the node. Nodes store, look up and drop
 * their runtime with AddRuntime, GetRuntime and RemoveRuntime. ClearRuntimes releases every
 * runtime at once, and subclasses supply requirement checks through Validate.
 */
using Carbon.Core.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.BehaviourTree
{
	public abstract class ContextBase : IEquatable<ContextBase>
	{
		private const int kDefaultRuntimeSize = 10;
		/// <summary>
		/// Keyed by node instance, using the node type's equality and hash code as the dictionary's
		/// default comparer.
		/// </summary>
		private readonly Dictionary<BehaviourTreeNodeBase, NodeRuntimeBase> mRuntimes;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected ContextBase()
		{
			// The capacity of 10 only presizes the dictionary; it grows past 10 entries as needed.
			mRuntimes = new Dictionary<BehaviourTreeNodeBase, NodeRuntimeBase>(kDefaultRuntimeSize);
		}

		#region Implementation

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddRuntime(BehaviourTreeNodeBase node, NodeRuntimeBase runtime)
		{
			// Assigns through the indexer, so a second runtime for the same node replaces the
			// first instead of throwing as Add would.
			mRuntimes[node] = runtime;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveRuntime(BehaviourTreeNodeBase node)
		{
			// Removing a node with no entry returns false and changes nothing.
			mRuntimes.Remove(node);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NodeRuntimeBase GetRuntime(BehaviourTreeNodeBase node)
		{
			// Gives null instead of throwing when the node has no runtime, for example after
			// ClearRuntimes.
			return mRuntimes.TryGetValue(node, out NodeRuntimeBase runtime) ? runtime : null;
		}

		/// <summary>
		/// Lets every node runtime go, so each node is entered anew when it next ticks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearRuntimes()
		{
			// Each runtime is released first and the map is emptied afterwards, because changing
			// the dictionary while enumerating its values would throw.
			foreach (NodeRuntimeBase runtime in mRuntimes.Values)
			{
				runtime.Release();
			}
			mRuntimes.Clear();
		}

		#endregion // Implementation

		#region IValidator

		/// <summary>
		/// Each concrete context decides whether it meets the given requirement.
		/// </summary>
		public abstract bool Validate(RequirementBase requirement);

		#endregion // IValidator

		#region IEquatable

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(ContextBase other)
		{
			return false;
		}

		#endregion // IEquatable
	}
}
