using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Time;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class SightChecker : SightCheckerBase<Sim>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EntityCanSeePosition(Entity<Sim> entity, Vector2 position)
        {
            var entityCanSee = new EntityCanSeePositionCheck<Sim>
            {
                Position = position
            };

            return EntityCanSee(entity, entityCanSee);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EntityCanSeeCircle(Entity<Sim> entity, Circle circle)
        {
            var entityCanSeeCircle = new EntityCanSeeCirclePredicate
            {
                Circle = circle
            };

            return EntityCanSee(entity, entityCanSeeCircle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EntityCanDetectStealthAtCircle(Entity<Sim> entity, Circle circle)
        {
            var entityCanDetectStealthAtCircle = new EntityCanDetectStealthAtCirclePredicate
            {
                Circle = circle
            };

            return EntityCanSee(entity, entityCanDetectStealthAtCircle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EntityCanSee<TPredicate>(Entity<Sim> entity, TPredicate predicate)
            where TPredicate : ISightSimPredicate
        {
            if(!entity.HasComponent<VisionProviderComponent>())
            {
                return false;
            }

            var visionProvider = entity.GetComponent<VisionProviderComponent>();

            using(var visionProviderScope = visionProvider.Providers.GetScopedPoolObject())
            {
                var visionProviders = visionProviderScope.Value;

                for(var visionProviderIndex = 0; visionProviderIndex < visionProviders.Count; visionProviderIndex++)
                {
                    var provider = visionProviders[visionProviderIndex];

                    #if DEBUG
                    if(!provider.EconEntity.IsAlive)
                    {
                        continue;
                    }
                    #endif

                    if(predicate.Apply(provider, this))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
