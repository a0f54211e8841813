/*
 * Holds an entity blueprint's interaction settings: a bit set of interaction flags plus optional
 * sub-attribute objects for actions, binding, equipping and building. Flags is the only exposed,
 * writable view of the bits. Targetable and PlayerControllable each test one bit and are kept out
 * of JSON and the editor.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;
using Carbon.Core.Numerics.Q64;
using Carbon.Scripting;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class InteractionAttributes : EntityBlueprintElement
    {
        public static readonly string Key = nameof(InteractionAttributes);

        /// <summary>
        /// The parts of the interaction a commander's set-up gives components for (none set here).
        /// </summary>
        public CommonInteractionAttributes CommonInteractionAttributes { get; set; }
        public ActionAttributes ActionAttributes { get; set; }
        public BindAttributes BindAttributes { get; set; }
        public EquipAttributes EquipAttributes { get; set; }
        public BuildAttributes BuildAttributes { get; set; }

        public InteractionAttributes()
        {
            // Both bits start set, so an entity is targetable and player-controllable unless
            // loaded data replaces Flags. Assigning Flags overwrites every bit, not just the ones
            // named.
            flags = InteractionFlags.Targetable | InteractionFlags.PlayerControllable;
        }

        [PropertyMetadata(exposed: true, category: "Flags", group: "Interaction Flags", description: "Defines the interactions for the entity")]
        public InteractionFlags Flags
        {
            get { return flags; }
            set
            {
                flags = value;
            }
        }

        [JsonIgnore(JsonIgnore.IgnoreBoth)]
        [PropertyMetadata(exposed: false)]
        public bool Targetable { get { return (flags & InteractionFlags.Targetable) != 0; } }

        [JsonIgnore(JsonIgnore.IgnoreBoth)]
        [PropertyMetadata(exposed: false)]
        public bool PlayerControllable { get { return (flags & InteractionFlags.PlayerControllable) != 0; } }

        private InteractionFlags flags;
    }
}
