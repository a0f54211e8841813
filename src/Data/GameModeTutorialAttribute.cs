/*
 * Describes a game mode tutorial by its display name and an ordered list of references to tutorial
 * info entries.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeTutorialAttribute : ObjectBase
    {
        [PropertyMetadata(true, "DisplayName", "InfoView", "The name that shows in the tutorial info panel.")]
        public string DisplayName { get; set; }

        [PropertyMetadata(true, "TutorialInfo", "InfoView", "The primary icon for this tutorial.")]
        public Collection<Reference<TutorialInfoAttribute>> TutorialInfo { get; set; }
        
        /// <summary>
        /// Starts with an empty list so TutorialInfo is never null after construction.
        /// </summary>
        public GameModeTutorialAttribute()
        {
            TutorialInfo = new Collection<Reference<TutorialInfoAttribute>>();
        }
    }
}
