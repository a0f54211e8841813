/*
 * Chooses the AI attribute set once, at construction, and exposes it read-only.
 */
using Carbon.Simulation.Data;
using Carbon.Attributes;
using System.Linq;
using System;
using Carbon.Attributes.Overrides;
using Carbon.Core.Logging;

namespace Carbon.Simulation
{
    public class AIAttributesService
    {
        public DolphinAIAttributes AIAttributes { get; }

        public AIAttributesService(LevelAttributes level, IAttributeDatabase attributeDB, String aiSelectDifficulty)
        {
            // With no difficulty name, the level's own AI attributes win unless they are empty,
            // and then the single GameAttributes record supplies them; Single throws unless
            // exactly one exists, and the cast throws if the object is not DolphinAIAttributes.
            if(String.IsNullOrEmpty(aiSelectDifficulty))
            {
                AIAttributes = (DolphinAIAttributes)(level.AIAttributes.IsEmpty() ? attributeDB.GetAll<GameAttributes>().Single().AIAttributes : level.AIAttributes);
            }
            else{
                AIAttributes = attributeDB.GetObject<DolphinAIAttributes>(aiSelectDifficulty);
            }
        }
    }
}
