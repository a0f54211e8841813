/*
 * Attribute-type data object, not an entity type, pairing an action to run when a weapon or
 * projectile hits with a list of tech references that the metadata describes as required for that
 * action.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	[AttributeType( isEntityType: false )]
	public class WeaponControllableHitAttributes : ObjectBase
	{
		public WeaponControllableHitAttributes()
		{
			OnHitAction = new Reference<ActionProviderBase>();
			// Starts as a shared empty array rather than null, so by default no tech is listed and
			// code can loop over it without a null check.
			RequiredTech = EmptyArray<Reference<TechAttributes>>.Empty;
		}
		
		[PropertyMetadata( true, "On Hit Action", "Actions", "The action for the weapon or projectile to perform when the weapon hits." )]
		public Reference<ActionProviderBase> OnHitAction { get; set; }
		
		[PropertyMetadata( true, "Required Tech", "Requirements - Availability - Tech", "Tech that is required to trigger the hit action" )]
		public Reference<TechAttributes>[] RequiredTech { get; set; }
	}
}
