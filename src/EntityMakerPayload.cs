/*
 * Describes an entity to make: its label, blueprint, starting lifetime stage, and a caller-defined
 * struct payload.
 */
namespace Carbon.Simulation
{
    public struct EntityMakerPayload<TCreationPayload> where TCreationPayload : struct
    {
        public string Label;
        public EntityBlueprint Blueprint;
        public EntityLifetimeStage LifetimeStage;
        public TCreationPayload CreationPayload;
    }
}
