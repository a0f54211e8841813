/*
 * Pooled external event that announces a new objective by key and localisation ID. Instances come
 * from GetEvent and return their strings to empty when released.
 */
using Carbon.Core.Events;

namespace Carbon.Simulation {
	public sealed class NewObjectiveEvent : ExternalEvent<NewObjectiveEvent> {
		public string ObjectiveKey { get; private set; }
		public string LocID { get; private set; }

		/// <summary>
		/// The pool is set up once for this type, with 20 instances.
		/// </summary>
		static NewObjectiveEvent() {
			InitializePool(20);
		}

		/// <summary>
		/// Cloning reserves a fresh pooled instance with the same key and ID.
		/// </summary>
		public override NewObjectiveEvent Clone() {
			return GetEvent(ObjectiveKey, LocID);
		}

		public static NewObjectiveEvent GetEvent(string objectiveKey, string locID) {
			NewObjectiveEvent clone = Reserve();
			clone.ObjectiveKey = objectiveKey;
			clone.LocID = locID;
			return clone;
		}

		/// <summary>Parameterless constructor required for pooling; not intended for use from code.</summary>
		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public NewObjectiveEvent() {}
		
		/// <summary>
		/// Strings go back to empty, not null, so a reused instance never holds a stale objective.
		/// </summary>
		protected override void OnEventReleased() {
			ObjectiveKey = string.Empty;
			LocID = string.Empty;
		}
	}
}
