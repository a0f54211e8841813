using System.Runtime.CompilerServices;
using Carbon.Core.Actions;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.ExpressionTrees;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64.Fixed;
using Carbon.Core.Pipeline;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Debugging;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class Weapon : WeaponComponentBase<Sim, Weapon>
    {
        public const bool kDefaultEnabled = true;
        const int kDefaultEnabledCount = 1;

        public WeaponStateBase CurrentState;

        public WeaponTargetDirtyStatus TargetDirtyStatus;

        public Real ProcessorTimeRemainingForTick;
        public bool BreakProcessingForTick;

        public bool TrackCycles;
        public int CurrentCycleCount;
        public int TargetCycleCount;

        public int CurrentTurret;
        public int CurrentMuzzle;

        public int EnabledCount;

        /// <summary>
        /// Enable and disable requests act as a counter. The weapon fires only while the count is
        /// at least 1 and starts at 1.
        /// </summary>
        public bool Enabled => EnabledCount >= 1;
        public ActionBase OnShotFiredAction { get; private set; }
        public ActionBase OnShotHitAction { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsEnabled()
        {
            return Enabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Weapon Reserve(WeaponAttributes attributes)
        {
            var wsm = Create();

            wsm.Attributes = attributes;
            wsm.EnabledCount = kDefaultEnabledCount;

            // One basic attack provider is shared by both the shot-fired and shot-hit actions.
            var basicAttackAction = CreateBasicAttackAction(attributes);

            InitializeOnShotFiredAction(wsm, attributes, basicAttackAction);
            InitializeOnShotHitAction(wsm, attributes, basicAttackAction);

            return wsm;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // The built actions are released before the base reset, and they are not nulled,
            // because Reserve rebuilds them.
            OnShotFiredAction.Release();
            OnShotHitAction.Release();

            // Reset the state of the component

            base.OnPoolObjectReleased();

            CurrentState = default;

            TargetDirtyStatus = default;

            ProcessorTimeRemainingForTick = default;
            BreakProcessingForTick = default;

            TrackCycles = default;
            CurrentCycleCount = default;
            TargetCycleCount = default;

            CurrentTurret = default;
            CurrentMuzzle = default;

            EnabledCount = default;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeaponModifyVitalsActionProvider CreateBasicAttackAction(WeaponAttributes attributes)
        {
            var components = new[] { AttackCategoryComponentType.AttackCategoryComponentIndex };

            var intent = (int)attributes.AttackIntent;
            var type = (int)attributes.AttackType;

            // Intent and type are combined with a bitwise OR, so their enum values are expected to
            // occupy separate bits.
            var intentType = intent | type;

            // Damage applies only to the target or vertexed targets that carry the attack category
            // with this intent and type. Afterwards the intent is added, the category assigned,
            // the intent reset to None, and the target status refreshed.
            var modifyExpressions = new ExpressionProviderBase[] { new IfExpressionProvider(
                new RestrictToExpressionProvider(ExecutionAttribute.Restrict(ExecutionAttribute.TargetEntity, ExecutionAttribute.TargetEntitiesVertexed),
                                                 new ConditionalDenotationProvider(components, ConditionalDenotation.HasAll, new IntentAndTypeProvider(DenotationOperation.None, intentType))),

                new BlockExpressionProvider(new ExpressionProviderBase[]
                                            {
                                                new BlockExpressionProvider(attributes.DamageExpressions),

                                                new BlockExpressionProvider(new IntentAndTypeProvider(DenotationOperation.Additive, intentType),
                                                                            new AttackCategoryComponentAccessorProvider(DenotationOperation.Assignment, ComponentOperation.Assignment, attributes.AttackCategory),
                                                                            new IntentAndTypeProvider(DenotationOperation.Assignment, (int)IntentType.None),

                                                                            new VoidFunctionProvider(TargetingFunctions.RefreshTargetStatus))
                })) };

            var action = new WeaponModifyVitalsActionProvider(ExecutionAttribute.EmptyAttributes, modifyExpressions);

            return action;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitializeOnShotFiredAction(Weapon weapon, WeaponAttributes attributes, WeaponModifyVitalsActionProvider basicAttackAction)
        {
            // The basic attack runs on fire only when there is no PrimaryOnShotHitAction.
            // Otherwise the damage is applied on hit.
            var onShotFiredActionProvider = Provider(basicAttackAction).IfNot(attributes.PrimaryOnShotHitAction);

            onShotFiredActionProvider = attributes.OnShotFiredPrefireAction.Perform(onShotFiredActionProvider);

            // Each continuous indirect damage expression adds one area-of-effect action on fire.
            foreach (var weaponIndirectDamageActionProvider in attributes.ContinuousIndirectDamageExpressions)
            {
                var continuousActionWrapper = attributes.AreaOfEffectAction.Some(Provider(weaponIndirectDamageActionProvider));
                var continuousAreaProvider = attributes.AreaOfEffectSelector.Select(continuousActionWrapper);

                onShotFiredActionProvider += continuousAreaProvider;
            }

            weapon.OnShotFiredAction = onShotFiredActionProvider.ToAction();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitializeOnShotHitAction(Weapon weapon, WeaponAttributes attributes, WeaponModifyVitalsActionProvider basicAttackAction)
        {
            var onShotHitActionProvider = attributes.PrimaryOnShotHitAction;
            // The area damage is appended after the primary hit action, and the postfire action
            // comes last.
            var areaActionProvider = CreateWeaponAreaOfEffectAction(attributes, onShotHitActionProvider, basicAttackAction);

            onShotHitActionProvider += areaActionProvider;
            onShotHitActionProvider += attributes.OnShotHitPostfireAction;

            weapon.OnShotHitAction = onShotHitActionProvider.ToAction();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ActionProviderBase CreateWeaponAreaOfEffectAction(WeaponAttributes attributes, ActionProviderBase originalActionExecutedByAOE, WeaponModifyVitalsActionProvider basicAttackAction)
        {
            var actionProvider = originalActionExecutedByAOE;

            foreach (var weaponIndirectDamageActionProvider in attributes.DiscreteIndirectDamageExpressions)
            {
                var indirectDamageActionProvider = attributes.AreaOfEffectAction.Some(Provider(weaponIndirectDamageActionProvider));

                indirectDamageActionProvider = attributes.AreaOfEffectSelector.Select(indirectDamageActionProvider);

                // Discrete area damage is filtered, and it is skipped when a primary on-hit action
                // exists.
                indirectDamageActionProvider = attributes.AreaOfEffectFilter.Filter(indirectDamageActionProvider).IfNot(attributes.PrimaryOnShotHitAction);

                actionProvider += indirectDamageActionProvider;
            }

            if (attributes.DamageExpressions.Length > 0)
            {
                // Add the AreaOfEffectAction
                var areaOfEffectAction = attributes.AreaOfEffectAction;
                var directDamageActionProvider = areaOfEffectAction.Some(basicAttackAction);

                // First select the targets as usual:
                var selectedActionProvider = attributes.AreaOfEffectSelector.Select(directDamageActionProvider ?? attributes.AreaOfEffectAction.Some(Provider(attributes.PrimaryOnShotHitAction)));

                // Then filter them:
                var filteredActionProvider = attributes.AreaOfEffectFilter.Filter(selectedActionProvider);

                actionProvider += filteredActionProvider;
            }

            return actionProvider;
        }
    }
}
