/*
 * Exposes read-only asset lookups to Lua as the "assets" module: finding an object by name in the
 * bound attribute database, and reading an entity's blueprint, one element of that blueprint or
 * its commander's faction. Each entity-taking method first checks IsValid and, for a bad entity,
 * logs and returns null.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Scripting.Lua;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Logging;
using Carbon.Core.Services;

namespace Carbon.Simulation.ScriptModules
{
	public class AssetsModule : Module, IUse<EntityProcess<Sim, SimCreationPayload>>, IUse<IAttributeDatabase>
	{
		private const string kAssetsModuleName = "assets";
		
		private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
		private IAttributeDatabase mAttributeDatabase;

		public override string ModuleName { [MethodImpl(MethodImplOptions.NoInlining)] get { return kAssetsModuleName; } }

		void IUse<EntityProcess<Sim, SimCreationPayload>>.Bind(EntityProcess<Sim, SimCreationPayload> service)
		{
			mEntityProcess = service;
		}

		void IUse<EntityProcess<Sim, SimCreationPayload>>.Unbind(EntityProcess<Sim, SimCreationPayload> service)
		{
			mEntityProcess = null;
		}

		void IUse<IAttributeDatabase>.Bind(IAttributeDatabase service)
		{
			mAttributeDatabase = service;
		}

		void IUse<IAttributeDatabase>.Unbind(IAttributeDatabase service)
		{
			mAttributeDatabase = null;
		}

		/// <summary>
		/// Returns the object only when the database finds it, meaning the result is not None, and
		/// its runtime type is assignable to the requested type. For example, a name found as a
		/// FactionAttributes object requested as an EntityBlueprint gives null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public ObjectBase GetCarbonAssetByName(string name, Type type)
		{
			ObjectBase objectBase = mAttributeDatabase.FindObjectByName(name);

			if (objectBase != ObjectBase.None && type.IsAssignableFrom(objectBase.GetType()))
			{
				return objectBase;
			}

			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public EntityBlueprint GetEntityBlueprint(Entity<Sim> blueprintOwner)
		{
			// Only IsValid is checked here, not membership in an entity system as in the actions
			// module.
			if (!blueprintOwner.IsValid)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Please do not attempt to GetEntityBlueprint on an invalid entity");
				return null;
			}

			// Entities made without a blueprint (the teams, the match) are refused, because only
			// initialized entities carry a blueprint from which they were created.
			if (!blueprintOwner.HasComponent<EntityInitializationComponent<Sim>>())
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Please do not attempt to GetEntityBlueprint on a TEMPLATE");
				return null;
			}
			
			return blueprintOwner.GetComponent<EntityInitializationComponent<Sim>>().Blueprint;
		}

		/// <summary>
		/// Unlike GetEntityBlueprint, an entity without an initialization component yields null
		/// with no log.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public EntityBlueprint GetReferencedEntityBlueprint(Entity<Sim> entity)
		{
			if (!entity.IsValid)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Please do not attempt to GetReferencedEntityBlueprint on an invalid entity");
				return null;
			}

			return entity.GetComponent<EntityInitializationComponent<Sim>>()?.Blueprint;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public ObjectBase GetEntityBlueprintElement(Entity<Sim> blueprintOwner, Type type)
		{
			// Reuses GetEntityBlueprint, so its checks and logs apply, and a missing blueprint
			// gives null.
			EntityBlueprint blueprint = GetEntityBlueprint(blueprintOwner);
			if (blueprint != null)
			{
				return blueprint.GetElementByType(type);
			}

			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public FactionAttributes GetFaction(Entity<Sim> entity)
		{
			if (!entity.IsValid)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Please do not attempt to GetFaction on an invalid entity");
				return null;
			}

			// The entity's own Commander is used first, then that of its owning commander; a
			// missing link anywhere along the chain gives null.
			return (entity.GetComponent<Commander<Sim>>() ?? CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity).GetComponent<Commander<Sim>>())?.Attributes?.Faction?.Resolved;
		}
	}
}
