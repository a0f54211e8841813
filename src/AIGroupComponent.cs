using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Abilities and DisabledAbilities map each activation map to the members assigned to it.
	/// Release resets every field, so a reused pooled group carries nothing over.
	/// </summary>
	public sealed class AIGroupComponent<TEntity> : PooledComponentBase<TEntity, AIGroupComponent<TEntity>> where TEntity : EntityType
	{
		public readonly Collection<Entity<TEntity>> Members;
		
		public readonly SortedCollection<AIGroupAbilityActivationMap, Collection<Entity<TEntity>>> Abilities;
	
		public readonly SortedCollection<AIGroupAbilityActivationMap, Collection<Entity<TEntity>>> DisabledAbilities;

		public AIGroupType Type;
	
		public Entity<TEntity> Commander;
	
		public Target<TEntity> MoveTarget;
	
		public Target<TEntity> AttackTarget;

		/// <summary>
		/// A team's attack waves and, for each, whether its group is ready to be sent; the kind of
		/// group it was made as; the group a request asked for.
		/// </summary>
		public readonly Collection<AttackWave> AttackWaves = new Collection<AttackWave>();

		public readonly System.Collections.Generic.List<bool> IsGroupReady = new System.Collections.Generic.List<bool>();

		public AICommanderAttributes.AIGroupType SpawnType = AICommanderAttributes.AIGroupType.ArmyGroup;

		public readonly Collection<Entity<TEntity>> RequestedGroup = new Collection<Entity<TEntity>>();

		/// <summary>
		/// The entity joins the team's current attack wave.
		/// </summary>
		public void AddEntity(Entity<TEntity> entity)
		{
			if (this.AttackWaves.Count == 0 || !(entity is Entity<Sim> simEntity))
			{
				return;
			}
			AttackWave wave = this.AttackWaves[this.AttackWaves.Count - 1];
			if (!wave.WaveEntities.Contains(simEntity))
			{
				wave.WaveEntities.Add(simEntity);
				wave.CurrentWavePopulation = wave.WaveEntities.Count;
			}
		}

		/// <summary>
		/// The commander's group joins the attack wave.
		/// </summary>
		public void RegisterEntity(Entity<TEntity> commanderEntity, int attackWaveIndex)
		{
			if (attackWaveIndex < 0 || attackWaveIndex >= this.AttackWaves.Count || !(commanderEntity is Entity<Sim> commander))
			{
				return;
			}
			if (!this.AttackWaves[attackWaveIndex].AssignedCommanders.Contains(commander))
			{
				this.AttackWaves[attackWaveIndex].AssignedCommanders.Add(commander);
			}
		}

		/// <summary>
		/// A team's attack wave takes in its army: the units of the team's AI commanders that can
		/// move join their commander's group (the commander forms a group of its units), and the
		/// wave holds the groups' members. The wave's group is ready once its population has
		/// reached the wave's threshold.
		/// </summary>
		public void UpdateGroup(Entity<TEntity> entity, int attackWaveIndex)
		{
			if (!(entity is Entity<Sim> teamEntity) || attackWaveIndex < 0 || attackWaveIndex >= this.AttackWaves.Count)
			{
				return;
			}

			AITacticalComponent tactical = teamEntity.GetComponent<AITacticalComponent>();
			Team<Sim> team = teamEntity.GetComponent<Team<Sim>>();
			if (tactical?.Wave != null && attackWaveIndex == this.AttackWaves.Count - 1 && this.AttackWaves[attackWaveIndex] != tactical.Wave)
			{
				this.AttackWaves[attackWaveIndex] = tactical.Wave;
			}

			AttackWave wave = this.AttackWaves[attackWaveIndex];
			wave.WaveEntities.Clear();
			if (team != null)
			{
				foreach (Entity<Sim> commander in team.ActiveCommanders)
				{
					AIGroupService groupService = AIGroupService.Of(commander);
					if (groupService == null || !commander.HasComponent<CommanderAIGroupComponent>())
					{
						continue;
					}

					groupService.AddArmyUnits(commander);
					AIGroupComponent<Sim> group = groupService.GetArmyGroup(commander).GetComponent<AIGroupComponent<Sim>>();
					if (group == null)
					{
						continue;
					}
					if (!wave.AssignedCommanders.Contains(commander))
					{
						wave.AssignedCommanders.Add(commander);
					}
					for (int i = 0; i < group.Members.Count; ++i)
					{
						wave.WaveEntities.Add(group.Members[i]);
					}
				}
			}
			wave.CurrentWavePopulation = wave.WaveEntities.Count;

			while (this.IsGroupReady.Count <= attackWaveIndex)
			{
				this.IsGroupReady.Add(false);
			}
			this.IsGroupReady[attackWaveIndex] = wave.CurrentWavePopulation > 0 && wave.CurrentWavePopulation >= wave.LaunchWavePopulationThreshold;
		}

		public AIGroupComponent()
		{
			this.Members = new Collection<Entity<TEntity>>();
			this.Abilities = new SortedCollection<AIGroupAbilityActivationMap, Collection<Entity<TEntity>>>();
			this.DisabledAbilities = new SortedCollection<AIGroupAbilityActivationMap, Collection<Entity<TEntity>>>();
		}

		protected override void OnPoolObjectReleased()
		{
			this.Members.Clear();
			this.Abilities.Clear();
			this.DisabledAbilities.Clear();
			this.Type = AIGroupType.None;
			this.Commander = Entity<TEntity>.Null;
			this.MoveTarget = Target<TEntity>.None;
			this.AttackTarget = Target<TEntity>.None;
			this.AttackWaves.Clear();
			this.IsGroupReady.Clear();
			this.SpawnType = AICommanderAttributes.AIGroupType.ArmyGroup;
			this.RequestedGroup.Clear();
		}
	}
}
