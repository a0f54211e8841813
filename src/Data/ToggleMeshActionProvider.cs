using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Enum-based variant of the mesh toggle; only submeshes listed in ModelViewTypes.SubmeshTypes
    /// can be chosen.
    /// </summary>
    [AttributeType]
    public sealed class ToggleMeshActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public ToggleMeshActionProvider()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        private ModelViewTypes.SubmeshTypes submesh;
        [PropertyMetadata(true, "Mesh", "Mesh", "The mesh to toggle")]
        public ModelViewTypes.SubmeshTypes Submesh
        {
            get
            {
                return this.submesh;
            }
            set
            {
                this.submesh = value;
            }
        }

        /// <summary>
        /// Defaults to false, so an unconfigured action hides the selected submesh.
        /// </summary>
        private bool meshShown;
        [PropertyMetadata(true, "Mesh Shown", "Mesh", "Whether or not the mesh will be enabled")]
        public bool MeshShown
        {
            get
            {
                return this.meshShown;
            }
            set
            {
                this.meshShown = value;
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
            ToggleMeshAction action = new ToggleMeshAction(this);
            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/

    }

}
