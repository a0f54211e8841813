/*
 * Pooled synchronous event that carries a request against one registry of an owner entity: the
 * registry key, a request mode and a callback that takes an entity. GetEvent fills a pooled
 * instance, and releasing it clears every value.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class RequestRegisteredEntityEvent : SynchronousEvent<RequestRegisteredEntityEvent>
    {
        #region private members
        private Entity<Sim> acl;
        private EntityRegistryKeyAttributes acm;
        private RequestRegisteredMode acn;
        /// <summary>
        /// Backing field for OnRequest, the only delegate the event holds.
        /// </summary>
        private Action<Entity<Sim>> aco;
        #endregion
        #region public properties
        public Entity<Sim> RegisterOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => acl; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => acl = value;
        }
        public EntityRegistryKeyAttributes Registry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => acm; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => acm = value;
        }
        public RequestRegisteredMode RequestMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => acn; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => acn = value;
        }
        /// <summary>
        /// GetEvent stores whatever callback is passed, including null.
        /// </summary>
        public Action<Entity<Sim>> OnRequest 
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aco; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => aco = value;
        }
        #endregion
        #region public static methods
        /// <summary>
        /// All four values are set here, since the setters are private.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RequestRegisteredEntityEvent GetEvent(Entity<Sim> registerOwner, EntityRegistryKeyAttributes registry, RequestRegisteredMode requestMode, Action<Entity<Sim>> onRequest)
        {
            var newEvent = GetFromPool<RequestRegisteredEntityEvent>();

            newEvent.RegisterOwner = registerOwner;
            newEvent.Registry = registry;
            newEvent.RequestMode = requestMode;
            newEvent.OnRequest = onRequest;

            return newEvent;
        }
        #endregion
        #region protected methods
        /// <summary>
        /// Nulling the callback keeps a pooled event from holding the requester's delegate, and the
        /// objects it captures, reachable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            RegisterOwner = Entity<Sim>.Invalid;
            Registry = null;
            RequestMode = default(RequestRegisteredMode);
            OnRequest = null;
        }
        #endregion
    } // End of RequestRegisteredEntityEvent class
}
