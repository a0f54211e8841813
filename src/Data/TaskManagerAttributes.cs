/*
 * Groups the task attributes a task manager can use, optionally scoped to one commander type. It
 * also has separate inline entries for a single attack and a single minion spawn.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using LitJson;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class TaskManagerAttributes : ObjectBase
    {
        [PropertyMetadata(true, "Commander Type", "Commander", "The specific commander this set of Task Attributes applies to.  If empty, can be used by any Commander")]
        public Reference<CommanderAttributes> Commander { get; set; } = new Reference<CommanderAttributes>();

        [PropertyMetadata(true, "Task Attributes Collection", "Tasks", "The Attributes for all the tasks this Task Manager can Manage.")]
        public Reference<TaskAttributes>[] TaskAttributesCollection { get; set; } = new Reference<TaskAttributes>[] { };

        /// <summary>
        /// The tasks of the manager's single attack and single spawn of minions.
        /// </summary>
        [PropertyMetadata(true, "Single Attack Task Attributes", "Tasks", "The task of a single attack.")]
        public TaskAttributes SingleAttackTaskAttributes { get; set; }

        /// <summary>
        /// Unlike the collection, these two are held inline rather than through references and have
        /// no default, so they are null until set.
        /// </summary>
        [PropertyMetadata(true, "Single Spawn Minion Task Attributes", "Tasks", "The task of a single spawn of minions.")]
        public TaskAttributes SingleSpawnMinionTaskAttributes { get; set; }
    }

}
