/*
 * Pooled external event that carries AI debug data about one commander's stance toward another
 * commander, with a tag, a flag and free text. Instances come from Reserve through the two
 * GetEvent overloads. OnEventReleased blanks every field so a reused instance starts clean. The
 * short overload always sets IsAnti false and DebugInfo empty, and Clone goes through the long
 * overload so all five values carry over to the copy.
 */
using System;

using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
#pragma warning disable 0612

    public sealed class AIAntiDebugInfoEvent : ExternalEvent<AIAntiDebugInfoEvent>
    {
        public Entity<Sim> AICommanderEntity { get; private set; }
        public Entity<Sim> AntiTargetCommanderEntity { get; private set; }

        public String DebugInfo { get; private set; }
        public Tag AntiTag { get; private set; }
        public bool IsAnti { get; private set; }

        static AIAntiDebugInfoEvent()
        {
            // Sets up the pool for this event type with 960 as its size, once per type, before any
            // Reserve.
            InitializePool(960);
        }

        public override AIAntiDebugInfoEvent Clone()
        {
            return GetEvent(AICommanderEntity,AntiTargetCommanderEntity, IsAnti, AntiTag, DebugInfo);
        }

        protected override void OnEventReleased()
        {
            AICommanderEntity = Entity<Sim>.None;
            AntiTargetCommanderEntity = Entity<Sim>.None;
            AntiTag = null;
            IsAnti = false;
            DebugInfo = string.Empty;
        }

        /// <summary>
        /// Unlike the five-argument overload, this one cannot take IsAnti or DebugInfo, so it
        /// writes false and empty explicitly instead of relying on what release left behind.
        /// </summary>
        public static AIAntiDebugInfoEvent GetEvent(Entity<Sim> aiCommanderEntity, Entity<Sim> antiTargetCommanderEntity, Tag antiTag)
        {
            AIAntiDebugInfoEvent newEvent = Reserve();
            newEvent.AICommanderEntity = aiCommanderEntity;
            newEvent.AntiTargetCommanderEntity = antiTargetCommanderEntity;
            newEvent.AntiTag = antiTag;
            newEvent.IsAnti = false;
            newEvent.DebugInfo = string.Empty;
            
            return newEvent;
        }

        public static AIAntiDebugInfoEvent GetEvent(Entity<Sim> aiCommanderEntity, Entity<Sim> antiTargetCommanderEntity, bool isAnti, Tag antiTag, String debugInfo)
        {
            AIAntiDebugInfoEvent newEvent = Reserve();
            newEvent.AICommanderEntity = aiCommanderEntity;
            newEvent.AntiTargetCommanderEntity = antiTargetCommanderEntity;
            newEvent.IsAnti = isAnti;
            newEvent.AntiTag = antiTag;
            newEvent.DebugInfo = debugInfo;
            return newEvent;
        }
    }
}
