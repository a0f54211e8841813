/*
 * Holds the capture settings a blueprint element exposes in the editor. These are three durations
 * in seconds, a capture radius, a height constraint, a requirement reference, an on-capture action
 * reference and a deactivate-on-capture flag. Each property is a plain getter and setter over its
 * own private field, with no logic and no cross-checks between values. Ranges are only declared
 * through attributes. The constructor is empty, so every field starts at its type's default until
 * set.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using System;
using System.Linq;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class CapturableAttributes : EntityBlueprintElement
    {
        /* INITIALIZATION AREA [START]
         * ***********************/
        public CapturableAttributes()
        {
            /* USER FUNCTION [START] */
            /* USER FUNCTION [END] */
        }
        /* 
         * INITIALIZATION AREA [END]
         *************************/

        /* USER PROPERTIES AREA [START]
         * *************************/
        private Real captureTime;
        /// <summary>
        /// The zero lower bound is declared by attribute only, and the setter stores whatever value
        /// it receives.
        /// </summary>
        [PropertyMetadata(true, "Capture Time", "Capturable Settings", "The amount of time it takes, in seconds, to capture an entity from a neutral state.")]
        [ValueRange(MinValue = 0)]
        public Real CaptureTime
        {
            get { return this.captureTime; }
            set { this.captureTime = value; }
        }
        private Real reversalTime;
        /// <summary>
        /// The editor shows this as Decapture Time, the property is named CaptureReversalTime, and
        /// both read and write the reversalTime field.
        /// </summary>
        [PropertyMetadata(true, "Decapture Time", "Capturable Settings", "The amount of time it takes, in seconds, to decapture an entity from a captured state.")]
        [ValueRange(MinValue = 0)]
        public Real CaptureReversalTime
        {
            get { return this.reversalTime; }
            set { this.reversalTime = value; }
        }
        private Real decayTime;
        /// <summary>
        /// Decay progress timing shares the same declared minimum of zero as the two capture
        /// durations.
        /// </summary>
        [PropertyMetadata(true, "Decay Time", "Capturable Settings", "The amount of time, in seconds, it takes for capture progress to disappear from a capture location when no units are present, and the entity hasn't been fully captured.")]
        [ValueRange(MinValue = 0)]
        public Real DecayTime
        {
            get { return this.decayTime; }
            set { this.decayTime = value; }
        }

        //Supply the minimum distance at which a unit needs to be to capture
        private Real radius;
        /// <summary>
        /// Unlike the three durations, Radius has no ValueRange attribute, so no lower bound is
        /// declared for it.
        /// </summary>
        [PropertyMetadata(true, "Radius size", "Capturable Settings", "The radius of the capturable.")]
        public Real Radius
        {
            get
            {
                return this.radius;
            }
            set
            {
                this.radius = value;
            }
        }

        /// <summary>
        /// Its value is stored and returned unchanged; this class does not apply the height
        /// constraint anywhere.
        /// </summary>
        private HeightConstraint heightConstraint;
        [PropertyMetadata(true, "Height Constraint", "Capturable Settings", "Height constraint of the capturable.")]
        public HeightConstraint HeightConstraints
        {
            get
            {
                return this.heightConstraint;
            }
            set
            {
                this.heightConstraint = value;
            }
        }

        /// <summary>
        /// A single requirement reference. The plural property name does not mean a collection is
        /// held here.
        /// </summary>
        private Reference<RequirementBase> requirements;
        [PropertyMetadata(true, "Requirement", "Capturable Settings", "Requirements for an entity to capture the capturable.")]
        public Reference<RequirementBase> CaptureRequirements
        {
            get { return this.requirements; }
            set { this.requirements = value; }
        }

        /// <summary>
        /// Only a reference to an action provider is stored. This class never builds or runs the
        /// action.
        /// </summary>
        private Reference<ActionProviderBase> onCaptureAction;
        [PropertyMetadata(true, "On Capture Action", "Capturable Settings", "The action that is executed when the entity is captured.")]
        public Reference<ActionProviderBase> OnCaptureAction
        {
            get { return this.onCaptureAction; }
            set { this.onCaptureAction = value; }
        }

        private bool deactivateOnCapture;
        /// <summary>
        /// The bool field defaults to false, so this flag is off unless the data sets it.
        /// </summary>
        [PropertyMetadata(true, "Deactivate on Capture", "Capturable Settings", "If true, the Deactivation Requirement will be ignored, and the entity will deactivate itself automatically when the entity is captured.")]
        public bool DeactivateOnCapture
        {
            get
            {
                return this.deactivateOnCapture;
            }
            set
            {
                this.deactivateOnCapture = value;
            }
        }
        /* 
         * USER PROPERTIES AREA [END]
         ***************************/

    }

}
