/*
 * Pooled external event that reports which army specification an AI commander uses, given as a
 * string. GetEvent reserves an instance and fills both fields, Clone makes a fresh reserved copy
 * through GetEvent, and OnEventReleased resets the commander to None and the text to empty.
 */
using System;

using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Collections;

namespace Carbon.Simulation
{
#pragma warning disable 0612
    public sealed class AIArmySpecificationInfoEvent : ExternalEvent<AIArmySpecificationInfoEvent>
    {
        public Entity<Sim> AICommanderEntity { get; private set; }
        public String AIArmySpecificationType { get; private set; }

        static AIArmySpecificationInfoEvent()
        {
            InitializePool(960);
        }

        public override AIArmySpecificationInfoEvent Clone()
        {
            return GetEvent(AICommanderEntity, AIArmySpecificationType);
        }

        /// <summary>
        /// Resetting here means a later Reserve never exposes the previous commander or
        /// specification text.
        /// </summary>
        protected override void OnEventReleased()
        {
            AICommanderEntity = Entity<Sim>.None;
            AIArmySpecificationType = string.Empty;
        }

        public static AIArmySpecificationInfoEvent GetEvent(Entity<Sim> aiCommanderEntity, String aiArmySpecificationType)
        {
            AIArmySpecificationInfoEvent newEvent = Reserve();
            newEvent.AICommanderEntity = aiCommanderEntity;
            newEvent.AIArmySpecificationType = aiArmySpecificationType;

            return newEvent;
        }
    }
}
