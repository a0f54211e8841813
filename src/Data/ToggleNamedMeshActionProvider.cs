using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Shows or hides a submesh picked by its string name rather than by the fixed SubmeshTypes
    /// enum used by ToggleMeshActionProvider.
    /// </summary>
    [AttributeType]
    public sealed class ToggleNamedMeshActionProvider : ActionProviderBase
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public ToggleNamedMeshActionProvider()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        private string submesh;
        /// <summary>
        /// Required string, so the editor flags an empty name; the name is passed through unchecked
        /// against the model here.
        /// </summary>
        [PropertyMetadata(true, "Mesh", "Mesh", "The mesh to toggle")]
        [RequiredString]
        public string Submesh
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
        /// True enables the mesh and false hides it; the default false means a freshly added action
        /// hides the mesh.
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
            ToggleNamedMeshAction action = new ToggleNamedMeshAction(this);
            return action;
            /* USER FUNCTION [END] */
        }
        /* 
         *USER FUNCTIONS AREA [END] 
         **************************/
    }

}
