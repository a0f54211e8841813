using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation
{
    /// <summary>
    ///     A requirement that runs a script to test whether it passes.
    /// </summary>
    [AttributeType]
    public sealed class ScriptRequirement : RequirementBase
    {
        /// <summary>
        /// This field is serialized and required, while the script text in mScript is not written
        /// to disk.
        /// </summary>
        private string mScriptModule;

        /// <summary>
        ///     Access the script module this attribute script uses.
        /// </summary>
        [RequiredString]
        [PropertyMetadata(true, "Script Module", "Action Config", "The script to run.")] // associates the metadata to be used when in the scene editor
        public string ScriptModule
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mScriptModule;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mScriptModule = value;
        }

        /// <summary>
        ///     Access the script this attribute uses.
        /// </summary>
        [DirectCopyOnMigration]
        [PropertyMetadata(false)]
        [JsonIgnore] // don't write this to prototype/disk
        public string Script
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.mScript;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.mScript = value;
        }

        // Backing variables
        private string mScript;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScriptRequirement()
        {
        }
    }
}
