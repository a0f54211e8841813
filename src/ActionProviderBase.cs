using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.RAM;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;
using LitJson;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Wraps an ActionBase with data-driven settings such as the failure state, principal
    /// retargeting, principal requirement and console logging.
    /// </summary>
    public abstract class ActionProviderBase : ObjectBase, IPostProcessed
    {
        /// <summary>
        /// Format strings whose {0} receives the action text.
        /// </summary>
        private const string kBeginActionConsoleLog = "print('OnActionBegin: {0}')";
        private const string kEndActionConsoleLog = "print('OnActionEnd: {0}')";
        private const string kUpdateActionConsoleLog = "print('OnActionUpdate: {0}')";

        protected abstract ActionBase CreateAction();

        // If this action has a requirement that fails to validate, what state should the Action be in?
        //
        [PropertyMetadata( displayName:   "Action State on Failed Validation",
                            group:        "Action Settings",
                            description:  "The state of the action if the requirement fails. SUCCESS will skip the action quietly, as though it succeeded. FAILURE will report an error and stop executing the action and any potential parent actions. EXECUTING will continue to attempt to satisfy the action requirements on the next frame.")]
        [RestrictedEnumView( RestrictedEnumViewAttribute.RestrictionType.Exclude, typeof( ActionResult ), ActionResult.Ready )]
        public ActionResult ActionStateOnFailedValidation
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mActionStateOnFailedValidation;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                // Action must resolve to success, failure or executing
                if ( value != ActionResult.Success && value != ActionResult.Failure && value != ActionResult.Executing )
                {
                    return;
                }

                mActionStateOnFailedValidation = value;
            }
        }
        /// <summary>
        /// Its default is whatever the zero value of ActionResult is until a valid value is set.
        /// </summary>
        private ActionResult mActionStateOnFailedValidation;

        // This allows retargeting of the principal (subject) during action collection evaluation.
        //
        [PropertyMetadata( displayName:   "Principal Relative Entity",
                           group:         "ActionSettings",
                           description:   "Optional retargeting of the principal entity." )]
        public EntityRelationDescription PrincipalRelativeEntity
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mPrincipalRelativeEntity;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mPrincipalRelativeEntity = value;
            }
        }
        /// <summary>
        /// A null value means no retargeting, and the principal is passed through unchanged.
        /// </summary>
        private EntityRelationDescription mPrincipalRelativeEntity;

        // This attempts to predict if the action should execute.  Check must return useful information about itself
        // because the action needs to communicate with the UI system about this action's requirements.
        //
        [PropertyMetadata( displayName:   "Principal Requirement",
                           group:         "Action Settings",
                           description:   "A requirement that must be satisfied against the principal before running the action. No requirement will always run the action." )]
        public virtual Reference<RequirementBase> PrincipalRequirement
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mPrincipalRequirement;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mPrincipalRequirement = value;
            }
        }
        /// <summary>
        /// A null value means no check, so the action always runs.
        /// </summary>
        private Reference<RequirementBase> mPrincipalRequirement;

        // Allows an action to log to console implicitly
        //
        [PropertyMetadata( displayName:   "LogToConsoleString",
                           group:         "Debug Settings",
                           description:   "Prints this string to the console when this action is run.")]
        public string ConsoleLogString
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mConsoleLogString;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mConsoleLogString = value;
            }
        }
        private string mConsoleLogString;

        /// <summary>
        /// The script properties are excluded from JSON and copied directly during migration.
        /// </summary>
        [PropertyMetadata( false, "", "", "" )]
        [JsonIgnore]
        [DirectCopyOnMigration]
        public string OnBeginLogScript
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mOnBeginLogScript;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mOnBeginLogScript = value;
            }
        }
        private string mOnBeginLogScript;

        [PropertyMetadata( false, "", "", "" )]
        [JsonIgnore]
        [DirectCopyOnMigration]
        public string OnEndLogScript
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mOnEndLogScript;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mOnEndLogScript = value;
            }
        }
        private string mOnEndLogScript;

        [PropertyMetadata( false, "", "", "" )]
        [JsonIgnore]
        [DirectCopyOnMigration]
        public string OnUpdateLogScript
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return mOnUpdateLogScript;
            }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set
            {
                mOnUpdateLogScript = value;
            }
        }
        private string mOnUpdateLogScript;

        // What action to run
        //
        [PropertyMetadata( false, "", "", "" )]
        [JsonIgnore]
        public ActionBase Action
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                // Made on first use, so providers built in code (a weapon's area of effect) get
                // one as well as loaded ones; the getters the action reads are then final.
                return mAction ??= CreateAction();
            }
        }
        private ActionBase mAction;

        /// <summary>
        /// How the action is named where a script's use of it is reported: its data's name, or
        /// its kind for a provider built in code.
        /// </summary>
        public string ActionDescription
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return Name ?? GetType().Name; }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected virtual void OnLoadComplete( IAttributeDatabase attributeDB )
        {
            //Pull out stored references for faster processing.  Validation and binding should have already taken place in ObjectBase OnLoad
            //
            ConsoleLogString  = attributeDB.GetAttribute<string>( "LogToConsoleString" );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IPostProcessed.OnLoad( IAttributeDatabase attributeDB )
        {
            OnLoadComplete( attributeDB );
        }
    }
}
