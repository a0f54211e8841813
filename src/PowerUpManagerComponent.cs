using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// The power-up manager of a level: its power-up groups, the power-ups standing open on the
	/// map, the game time the draws are weighted by, and the timings in force (the level's
	/// attributes until a request changes them).
	/// </summary>
	public sealed class PowerUpManagerComponent : PowerUpManagerComponentBase<Sim, PowerUpManagerComponent>
	{
		/// <summary>
		/// One draw weight per PowerUpRarity.
		/// </summary>
		public const int kNumRarities = 4;

		public Entity<Sim> Entity;
		public Real DeltaTime;
		public Real GameTime;
		public readonly Collection<PowerUpGroup> Groups = new Collection<PowerUpGroup>();

		/// <summary>
		/// Power-ups spawned on request, outside every group.
		/// </summary>
		public readonly Collection<PowerUpInstance> CustomInstances = new Collection<PowerUpInstance>();

		public Real TimeUntilCountdown;
		public Real CountdownTime;
		public Real MaximumActivationTime;
		public int SimultaneousActivationCount;
		public PowerUpActionAttributes MandatoryPowerUp;

		/// <summary>
		/// How many power-ups have been spawned so far.
		/// </summary>
		public int SpawnedCount { get; private set; }

		private readonly Dictionary<Entity<Sim>, PowerUpInstance> mOpenPowerUps = new Dictionary<Entity<Sim>, PowerUpInstance>();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static PowerUpManagerComponent Reserve(Entity<Sim> entity, PowerUpManagerAttributes attributes)
		{
			PowerUpManagerComponent component = Reserve(attributes);
			component.Entity = entity;
			component.GameTime = Real.Zero;
			component.TimeUntilCountdown = attributes.TimeUntilCountdown;
			component.CountdownTime = attributes.CountdownTime;
			component.MaximumActivationTime = attributes.MaximumActivationTime;
			component.SimultaneousActivationCount = attributes.SimultaneousActivationCount;
			component.MandatoryPowerUp = attributes.MandatoryPowerUp?.Resolved;
			return component;
		}

		/// <summary>
		/// Called as an idle phase starts; the timings in force are kept, so only the spawn count
		/// of the coming activation starts over.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetTimers()
		{
			SpawnedCount = 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void WillSpawnEntity()
		{
			++SpawnedCount;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnPowerUpOpened(Entity<Sim> entity, PowerUpInstance instance)
		{
			mOpenPowerUps[entity] = instance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnPowerUpClosed(Entity<Sim> entity, PowerUpInstance instance)
		{
			mOpenPowerUps.Remove(entity);
		}

		/// <summary>
		/// The instance whose power-up is the entity, while it stands open.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetOpenPowerUp(Entity<Sim> entity, out PowerUpInstance instance)
		{
			return mOpenPowerUps.TryGetValue(entity, out instance);
		}

		/// <summary>
		/// Draws a rarity from the bag, then one of the power-ups that the properties of that
		/// rarity list; null when the bag is empty or the rarity lists none.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static PowerUpActionAttributes GetPowerUpAction(Collection<int> rarityDrawBag, PowerUpManagerAttributes attributes, Random random)
		{
			if (rarityDrawBag.Count == 0 || attributes.PropertiesCollection == null)
			{
				return null;
			}

			var rarity = (PowerUpRarity)rarityDrawBag[random.Next(rarityDrawBag.Count)];
			var candidates = new List<PowerUpActionAttributes>();
			foreach (PowerUpCollectionProperties properties in attributes.PropertiesCollection)
			{
				var powerUps = properties.ActionCollection?.Resolved?.PowerUps;
				if (properties.Rarity != rarity || powerUps == null)
				{
					continue;
				}
				foreach (var powerUp in powerUps)
				{
					if (powerUp?.Resolved != null)
					{
						candidates.Add(powerUp.Resolved);
					}
				}
			}
			return candidates.Count == 0 ? null : candidates[random.Next(candidates.Count)];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnPoolObjectReleased()
		{
			Entity = Entity<Sim>.None;
			Groups.Clear();
			CustomInstances.Clear();
			mOpenPowerUps.Clear();
			MandatoryPowerUp = null;
			SpawnedCount = 0;
			base.OnPoolObjectReleased();
		}
	}
}
