using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Pipeline.Simulation;
using LitJson;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// Action for an entity spawner of some kind to actually spawn an entity
	/// </summary>
	[AttributeType]
	public sealed class ProduceEntityActionProvider : ActionProviderBase
	{
		/// <summary>
		/// The element to produce by the accessory.
		/// </summary>
		[RequiredReference]
		[PropertyMetadata(displayName: "Blueprint To Produce", displayGroupName: "Action Settings",
				tooltip: "The EntityBlueprint to produce")]
		public Reference<EntityBlueprint> BlueprintToProduce {
			get { return _blueprintToProduce; }
			set {
				if (value != _blueprintToProduce) {
					_blueprintToProduce = value;

					OnPropertyChanged("BlueprintToProduce");
				}
			}
		}


		Reference<EntityBlueprint> _blueprintToProduce;

		/// <summary>
		/// The amount of the element to produce by the accessory.
		/// </summary>
		[ValueRange(MinValue = 1)]
		[PropertyMetadata(displayName: "Amount To Produce", displayGroupName: "Action Settings",
				tooltip: "The number of entities spawned when production completes")]
		public int AmountToProduce {
			get { return _amount; }
			set {
				if (value != _amount) {
					_amount = value;

					OnPropertyChanged("AmountToProduce");
				}
			}
		}

		int _amount;

		/// <summary>
		/// The actions that this entity structure has upon construction.
		/// </summary>
		[PropertyMetadata(displayName: "Production actions", displayGroupName: "Action Settings", tooltip: "The actions to be performed during entity construction")]
		public EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> ProductionTriggers {
			get { return _productionTriggers; }
			set {
				if (_productionTriggers != value) {
					_productionTriggers = value;

					OnPropertyChanged("ProductionTriggers");
				}
			}
		}
		EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> _productionTriggers;

		/// <summary>
		/// Required by JSON Mapper.
		/// </summary>
		public ProduceEntityActionProvider() {
		}

		/// <summary>
		/// Override allows us to determine what action set to use(if multiple).
		/// </summary>
		protected override void OnLoadComplete(IAttributeDatabase attributeDB) {
			// Fills each trigger's random action set from its selected group during load. Without
			// null triggers or a null collection, nothing happens.
			if (_productionTriggers != null && _productionTriggers.Collection != null) {

				var iterator = _productionTriggers.Collection.GetEnumerator();

				while (iterator.MoveNext()) {
					var trigger = iterator.Current.Value;
					// A trigger whose SelectedRandomGroupKey has no group in Group.Collection is
					// left unchanged.
					if (ProductionTriggers.Group != null &&
					   ProductionTriggers.Group.Collection != null &&
					   ProductionTriggers.Group.Collection.TryGetValue(trigger.SelectedRandomGroupKey, out EventTriggerCollection<ProductionLoadoutAttributes.ProductionEventID, ProductionLoadoutAttributes.ProductionSimEventTrigger> randomActionCollection)) {

						// A set that already holds entries is skipped, so a second load does not
						// add the group's actions again.
						if (trigger.RandomEventTriggerCollection == null ||
							randomActionCollection == null ||
							trigger.RandomEventTriggerCollection.Count > 0) {
							continue;
						}

						var eventCollection = randomActionCollection.Collection;
						var eventIterator = eventCollection.GetEnumerator();

						// Takes group entries in enumeration order until the count reaches
						// NumberOfAllowedActions. For example, a group of 5 with 2 allowed yields
						// its first 2. An allowance of 0 or less adds none.
						while (eventIterator.MoveNext() &&
							trigger.RandomEventTriggerCollection.Count < randomActionCollection.NumberOfAllowedActions) {

							trigger.RandomEventTriggerCollection
								.Add(eventIterator.Current.Key,
									eventIterator.Current.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the action out of the attribute data.
		/// </summary>
		protected override ActionBase CreateAction() {
			return new ProduceEntityAction(this);
		}
	}
}
