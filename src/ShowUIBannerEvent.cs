/*
 * A pooled external event, generic over the entity type, that carries a banner's data. It holds an
 * owner entity, header and body localization IDs, an animation state, a duration, and SetToFirst
 * and IsHint flags. GetEvent reserves an instance and sets every property. Clone goes through
 * GetEvent to get a separate instance. OnEventReleased clears nothing, so a released instance
 * keeps its last values until GetEvent sets them again.
 */
#region ========================================================================================================================================================================================

using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

#endregion ========================================================================================================================================================================================

namespace Carbon.Simulation
{
    public sealed class ShowUIBannerEvent<TEntity> : ExternalEvent<ShowUIBannerEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> BannerOwner { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public string HeaderLocID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public string BodyLocID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public int AnimationState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public bool SetToFirst { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public float Duration { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public bool IsHint { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Returns a separately reserved instance carrying the same data, so a clone is not
        /// changed when the pool reuses the original.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ShowUIBannerEvent<TEntity> Clone()
        {
            return GetEvent(BannerOwner, HeaderLocID, BodyLocID, AnimationState, Duration, SetToFirst, IsHint);
        }

        /// <summary>
        /// In this signature, duration comes before setToFirst and isHint comes last. Clone passes
        /// them in that same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ShowUIBannerEvent<TEntity> GetEvent(Entity<TEntity> bannerOwner, string headerLocID, string bodyLocID, int animationState, float duration, bool setToFirst, bool isHint)
        {
            // BasePoolManager of a closed generic type is a distinct type for each TEntity, so
            // each entity type draws from its own pool.
            var showUIBannerEvent = BasePoolManager<ShowUIBannerEvent<TEntity>>.Pool.Reserve();
            showUIBannerEvent.BannerOwner = bannerOwner;
            showUIBannerEvent.HeaderLocID = headerLocID;
            showUIBannerEvent.BodyLocID = bodyLocID;
            showUIBannerEvent.AnimationState = animationState;
            showUIBannerEvent.Duration = duration;
            showUIBannerEvent.IsHint = isHint;
            showUIBannerEvent.SetToFirst = setToFirst;

            // Debug.Assert runs only in debug builds and only after the fields are set. In other
            // builds, a null owner is stored as given.
            Debug.Assert(bannerOwner != null);

            return showUIBannerEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
