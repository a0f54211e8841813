/*
 * Pooled event asking for a bone of a bindable skeleton on a target entity to move to a
 * fixed-point 3D position. GetEvent fills a reserved instance from its three arguments, Clone
 * builds a new one from the same values, and OnEventReleased clears the entity and skeleton before
 * reuse.
 */
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Core.Data;
using Carbon.Core.Numerics.Q64;

using System;

namespace Carbon.Simulation
{
	public sealed class ModifyBonePositionEvent : ExternalEvent<ModifyBonePositionEvent>
	{
		public Entity<Sim>       TargetEntity { get; private set; }
		public BindableSkeletons Skeleton     { get; private set; }
		public Vector3	         ToPosition	  { get; private set; }

		[Obsolete( "Parameterless constructor required for pooling; not intended for use from code." )]
		public ModifyBonePositionEvent() { }

		static ModifyBonePositionEvent()
		{
			// The pool is set up once with a count of 960, far more than the other events here,
			// matching how many of these can be pending at once.
			AsynchronousEvent<ModifyBonePositionEvent>.InitializePool( 960 );
		}

		public override ModifyBonePositionEvent Clone()
		{
			return GetEvent( TargetEntity, Skeleton, ToPosition );
		}

		public static ModifyBonePositionEvent GetEvent( Entity<Sim> targetEntity, BindableSkeletons skeleton, Vector3 toPosition )
		{
			ModifyBonePositionEvent newEvent = Reserve();
			newEvent.TargetEntity = targetEntity;
			newEvent.Skeleton     = skeleton;
			newEvent.ToPosition   = toPosition;
			return newEvent;
		}

		/// <summary>
		/// ToPosition is not reset here; GetEvent assigns all three properties on every
		/// reservation, so a reused event never exposes a value it did not get.
		/// </summary>
		protected override void OnEventReleased()
		{
			TargetEntity = Entity<Sim>.None;
			Skeleton     = default( BindableSkeletons );
		}
	}
}
