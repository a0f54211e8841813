/*
 * Ties a task to the ability it invokes, through a reference marked as required.
 */
using Carbon.Core;
using LitJson;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    public class TaskAttributes : ObjectBase
    {
        [RequiredReference]
        [PropertyMetadata(true, "Ability", "Task", "The ability invoked when the task is performed.")]
        public Reference<AbilityAttributes> AbilityAttributes { get; set; }
    }
}
