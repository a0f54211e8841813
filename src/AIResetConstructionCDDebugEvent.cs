/*
 * Pooled external event that carries one AI commander entity. GetEvent reserves an instance from
 * the event pool and fills it, Clone copies the entity into a second reserved instance, and
 * OnEventReleased clears the entity when the instance goes back to the pool.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.IO;
using Carbon.Core.IO.Streams;

namespace Carbon.Simulation
{
    public sealed class AIResetConstructionCDDebugEvent : ExternalEvent<AIResetConstructionCDDebugEvent>
    {
        //--------------------------------------PROPERTIES--------------------------------------
        public Entity<Sim> AICommanderEntity  { get; private set; }
        
        //--------------------------------------CONSTANTS----------------------------
        
        static AIResetConstructionCDDebugEvent()
        {
            // This static constructor runs once, before the type is first used, so the pool is set
            // up before any GetEvent call.
            InitializePool(960);
        }
        
        //--------------------------------------PUBLIC METHODS--------------------------------------
        
        public override AIResetConstructionCDDebugEvent Clone()
        {
            return GetEvent(AICommanderEntity);
        }

        protected override void OnEventReleased()
        {
            // Resetting to None keeps a reused instance from pointing at the previous commander.
            AICommanderEntity = Entity<Sim>.None;
        }
        
        public static AIResetConstructionCDDebugEvent GetEvent(Entity<Sim> aiCommanderEntity)
        {
            var instance = Reserve();
            instance.AICommanderEntity = aiCommanderEntity;
            return instance;
        }
    }
}
