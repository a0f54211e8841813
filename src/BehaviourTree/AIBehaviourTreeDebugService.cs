/*
 * Receives node results from AI behaviour trees through the node result consumer interface, and is
 * handed an asynchronous event system through the IUse Bind and Unbind members. It keeps that
 * event system in one field and a reusable collection of behaviour tree debug results in another.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Core;

namespace Carbon.Simulation.BehaviourTree
{
	public sealed class AIBehaviourTreeDebugService : INodeResultConsumer<AIContext>, IUse<IAsynchronousEventSystem>
	{
		private IAsynchronousEventSystem mEventSystem;
		/// <summary>
		/// Readonly, so the collection object is fixed for the service's lifetime and only its
		/// contents can change.
		/// </summary>
		private readonly Collection<BehaviourTreeDebugResult> mDebugResultScratchpad;

		#region INodeResultConsumer Members

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ConsumeNodeResult(AIContext context, BehaviourTree<AIContext> behaviourTree, ID<IBehaviourTreeNodeID> nodeID, BehaviourTreeNodeResult nodeResult)
		{ }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Flush()
		{ }

		#endregion INodeResultConsumer Members

		#region IUse<IAsynchronousEventSystem> interface

		/// <summary>
		/// Implemented explicitly, so Bind and Unbind can be called only through an
		/// IUse&lt;IAsynchronousEventSystem&gt; reference, never on the class type itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IAsynchronousEventSystem>.Bind(IAsynchronousEventSystem service)
		{ }

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IAsynchronousEventSystem>.Unbind(IAsynchronousEventSystem service)
		{ }

		#endregion IUse<IAsynchronousEventSystem> interface
	}
}
