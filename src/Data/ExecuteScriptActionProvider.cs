/*
 * Holds the name of a script module to run, plus a separate Script string that LitJson skips, and
 * builds an ExecuteScriptAction that receives this provider.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Utility;
using Carbon.Simulation.Datum;
using Carbon.Simulation.Validation;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ExecuteScriptActionProvider : ActionProviderBase
    {
        private string mScriptModule;
        private string mScript;

        [RequiredString]
        [PropertyMetadata(true, "Script Module", "Action Config", "The script to run.")]
        public string ScriptModule
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mScriptModule; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mScriptModule = value; }
        }

        /// <summary>
        /// Because of JsonIgnore, LitJson neither writes nor reads Script, so unlike ScriptModule
        /// its value never comes from JSON data and stays null unless it is assigned another way.
        /// </summary>
        [PropertyMetadata(false,"","","")]        
        [JsonIgnore]
        [DirectCopyOnMigration]
        public string Script
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mScript; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mScript = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ExecuteScriptAction(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnLoadComplete(IAttributeDatabase attributeDB)
        {
        }
    }
}
