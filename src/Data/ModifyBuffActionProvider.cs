using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline.Simulation;
using Carbon.Core.Utility;
using LitJson;

namespace Carbon.Simulation.Data
{
	[AttributeType]
	public class ModifyBuffActionProvider : ActionProviderBase
	{
		/// <summary>
		/// The selected buff references. CreateAction sends ResolvedBuffs instead, which is filled
		/// by ResolveBuffs once the provider is loaded.
		/// </summary>
		Reference<BuffAttributes>[] _buffsToApply;

		/// <summary>
		/// The buffs that will get added/removed to/from the principal entity
		/// </summary>
		[PropertyMetadata(displayName: "Buffs To Apply", displayGroupName: "Action Settings", tooltip: "The buffs to be applied")]
		public Reference<BuffAttributes>[] BuffsToApply {
			get { return _buffsToApply; }
			set {
				if (_buffsToApply != value) {
					_buffsToApply = value;

					OnPropertyChanged("BuffsToApply");
				}
			}
		}

		ModificationOperation _buffModification = ModificationOperation.Add;

		/// <summary>
		/// To add or remove the buffs.
		/// </summary>
		[PropertyMetadata(displayName: "Buff Modification", displayGroupName: "Action Settings", tooltip: "Whether to Add or Remove the list of buffs from the principal entity.")]
		public ModificationOperation BuffModification {
			get { return _buffModification; }
			set {
				if (_buffModification != value) {
					_buffModification = value;

					OnPropertyChanged("BuffModification");
				}
			}
		}

		/// <summary>
		/// Required for JsonMapper use
		/// </summary>
		public ModifyBuffActionProvider() {
		}

		/// <summary>
		/// serialized variant of the buffs, resolved from the _buffsToApply
		/// </summary>
		[PropertyMetadata(false, displayName: "", displayGroupName: "", tooltip: "")]
		[DirectCopyOnMigration]
		[JsonIgnore]
		public BuffAttributes[] ResolvedBuffs { get; private set; }

		/// <summary>
		/// Creates a new <see cref="IJsonAction">JSON action</see> to send to the <see cref="IAttributeDatabase"/>.
		/// </summary>
		/// <returns>The initialized action</returns>
		protected override ActionBase CreateAction() {
			return new ModifyBuffAction(this);
		}

		/// <summary>
		/// The buffs are resolved once the database has resolved the references.
		/// </summary>
		protected override void OnLoadComplete(IAttributeDatabase attributeDB) {
			base.OnLoadComplete(attributeDB);
			ResolveBuffs();
		}

		/// <summary>
		/// Resolves the references containing all the buffs that have been selected
		/// </summary>
		public void ResolveBuffs() {
			// With no buffs selected, ResolvedBuffs keeps its previous value instead of being
			// cleared.
			if (_buffsToApply != null) {
				ResolvedBuffs = new BuffAttributes[_buffsToApply.Length];

				for (int i = 0; i < _buffsToApply.Length; i++) {

					// A null reference leaves a null slot at the same index, so the array stays
					// the same length and order as _buffsToApply.
					if (_buffsToApply[i] != null) {
						ResolvedBuffs[i] = _buffsToApply[i].Value;
					}
				}
			}
		}
	}
}
