/*
 * Holds editor-set data for an action that pairs an entity filter requirement with a nested action
 * to run. Both properties are plain accessors over private fields with no validation or defaults.
 * CreateAction is the only logic: it builds an AllEntitiesAction and passes it this provider
 * instance.
 */
using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class AllEntitiesActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public AllEntitiesActionProvider()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        private Reference<RequirementBase> filterRequirement;
        /// <summary>
        /// Unlike ActionToExecute, this reference carries no required-reference attribute, so the
        /// editor metadata does not demand it.
        /// </summary>
        [PropertyMetadata(true, "Filter Requirement", "Filter", "The requirement used to filter out entities")]
        public Reference<RequirementBase> FilterRequirement
        {
            get
            {
                return this.filterRequirement;
            }
            set
            {
                this.filterRequirement = value;
            }
        }

        private Reference<ActionProviderBase> actionToExecute;
        /// <summary>
        /// Marks the nested action reference as required, while the filter above is not marked this
        /// way.
        /// </summary>
        [RequiredReferenceAttribute]
        [PropertyMetadata(true, "Action", "Action", "Action performed on the set of entities that pass the targeting filter.")]
        public Reference<ActionProviderBase> ActionToExecute
        {
            get
            {
                return this.actionToExecute;
            }
            set
            {
                this.actionToExecute = value;
            }
        }


        /* 
         * USER PROPERTIES AREA [END]
         ***************************/

        /* USER FUNCTIONS AREA [START]
         * ***********************/
        protected override ActionBase CreateAction()
        {
            /* USER FUNCTION [START] */
            AllEntitiesAction action = new AllEntitiesAction(this);
            // Each call returns a new AllEntitiesAction bound to this provider, because nothing is
            // cached between calls.
            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/

    }

}
