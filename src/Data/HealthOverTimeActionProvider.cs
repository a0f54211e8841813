using System;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline.Simulation;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Extracts the configuration data for an <see cref="HealthOverTimeActionProvider"/>.
	/// </summary>
	[AttributeType]
	public class HealthOverTimeActionProvider : ActionProviderBase
	{
		/// <summary>
		/// Duration and interval are kept in seconds here and turned into milliseconds only when
		/// the action is built.
		/// </summary>
		Real _durationInSeconds = 0;
		Real _intervalLengthInSeconds = 0;
		bool _canKill;
		/// <summary>
		/// Defaults to Heal, so a new definition heals. None is hidden from the editor's choices.
		/// </summary>
		VitalsOperator _operation = VitalsOperator.Heal;
		Real _amount;
		private VitalsExclusionAttributes _vitalsExclusionAttributes;

		/// <summary>
		/// Required for JsonMapper use
		/// </summary>
		public HealthOverTimeActionProvider() {
		}

		/// <summary>
		/// How long the health over time action will last.
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(displayName: "Action Duration", displayGroupName: "Action Settings",
				tooltip: "How long in seconds the action stays active.")]
		public Real Duration {
			get { return _durationInSeconds; }
			set {
				// Real values are compared exactly, so only a real change raises the notification.
				if (value != _durationInSeconds) {
					_durationInSeconds = value;

					OnPropertyChanged("Duration");
				}
			}
		}

		/// <summary>
		/// The delay in seconds between each operation.
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(displayName: "Interval Length", displayGroupName: "Action Settings",
				tooltip: "The delay in seconds between each operation.")]
		public Real IntervalLength {
			get { return _intervalLengthInSeconds; }
			set {
				if (value != _intervalLengthInSeconds) {
					_intervalLengthInSeconds = value;

					OnPropertyChanged("IntervalLength");
				}
			}
		}

		/// <summary>
		/// Whether or not the <see cref="HealthOverTimeActionProvider"/> can kill.
		/// </summary>
		[PropertyMetadata(displayName: "Can Kill", displayGroupName: "Action Settings",
				tooltip: "Whether or not this action can kill the principal. This only applies when the Operation is 'Remove'")]
		public bool CanKill {
			// The tooltip says this matters only when Operation is Remove. It is still passed
			// through for Add.
			get { return _canKill; }
			set {
				if (value != _canKill) {
					_canKill = value;

					OnPropertyChanged("CanKill");
				}
			}
		}

		/// <summary>
		/// Add = gives health.<para/>
		/// Remove = damages.
		/// </summary>
		[RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Exclude, typeof(VitalsOperator), VitalsOperator.None)]
		[PropertyMetadata(displayName: "Operation", displayGroupName: "Action Settings",
				tooltip: "The type of operation to perform. ADD gives health to the principal Entity. REMOVE damages the principal Entity.")]
		public VitalsOperator Operation {
			get { return _operation; }
			set {
				if (value != _operation) {
					_operation = value;

					OnPropertyChanged("Operation");
				}
			}
		}

		/// <summary>
		/// The amount of health to give or take away.
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(displayName: "Amount", displayGroupName: "Action Settings",
				tooltip: "The amount of health to add/remove when the operation occurs")]
		public Real Amount {
			// The range is at least zero. Whether health is added or taken comes from Operation,
			// not from the sign.
			get { return _amount; }
			set {
				if (value != _amount) {
					_amount = value;

					OnPropertyChanged("Amount");
				}
			}
		}

		/// <summary>
		/// Attributes that define which vitals are excluded from the heal over time action
		/// </summary>
		[PropertyMetadata(
			displayName: "Vitals to be excluded",
			displayGroupName: "Action Settings",
			tooltip: "The collection of vitals that are not modified by this action"
		)]
		public VitalsExclusionAttributes VitalsExclusionAttributes {
			// May be null. CreateAction then passes null vitals rather than failing.
			get { return _vitalsExclusionAttributes; }
			set {
				if (value != _vitalsExclusionAttributes) {
					_vitalsExclusionAttributes = value;

					OnPropertyChanged("VitalsExclusionAttributes");
				}
			}
		}

		/// <summary>
		/// Creates a new <see cref="IJsonAction">JSON action</see> to send to the <see cref="IAttributeDatabase"/>.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			return new HealthOverTimeAction(this);
		}
	}
}
