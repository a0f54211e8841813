using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Scripting.Lua;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.ScriptModules
{
	/// <summary>
	/// Lua-facing lookups exposed under the name "assets"; each returns null rather than throwing
	/// for a missing entity or a type mismatch.
	/// </summary>
	public class AssetsModule : Module
	{
		private const string kAssetsModuleName = "assets";
		
		private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
		private IAttributeDatabase mAttributeDatabase;

		public override string ModuleName { [MethodImpl(MethodImplOptions.NoInlining)] get { return kAssetsModuleName; } }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public ObjectBase GetCarbonAssetByName(string name, Type type)
		{
			ObjectBase objectBase = Context.Attributes.FindObjectByName(name);

			// Returns the asset only when its type is the requested type or derives from it;
			// otherwise returns null.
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
			if (blueprintOwner == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Please do not attempt to GetEntityBlueprint on an invalid entity");
				return null;
			}

			// Template (master) entities are refused because only instantiated entities carry a
			// blueprint from which they were created.
			if (blueprintOwner is MasterEntity)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Please do not attempt to GetEntityBlueprint on a TEMPLATE");
				return null;
			}
			
			return blueprintOwner.Components.Get<EntityLifetimeComponent>().GetInstantiationBlueprint();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public EntityBlueprint GetReferencedEntityBlueprint(Entity<Sim> entity)
		{
			if (entity == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Please do not attempt to GetReferencedEntityBlueprint on an invalid entity");
				return null;
			}

			return entity.Components.Get<EntityLifetimeComponent>().GetReferencedEntityBlueprint();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public ObjectBase GetEntityBlueprintElement(Entity<Sim> blueprintOwner, Type type)
		{
			EntityBlueprint blueprint = GetEntityBlueprint(blueprintOwner);
			if (blueprint != null)
			{
				// Indexes the blueprint's components by type. GetEntityBlueprint's null result
				// also covers invalid entities and template entities.
				return blueprint.Components[type];
			}

			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public FactionAttributes GetFaction(Entity<Sim> entity)
		{
			if (entity == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Please do not attempt to GetFaction on an invalid entity");
				return null;
			}

			return entity.Components.Get<FactionComponent>().Faction;
		}
	}
}
