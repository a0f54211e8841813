/*
 * Owns one stat updater per stat object collected from the game attributes and calls UpdateStat on
 * each of them in the PreGameplay update phase. Binding the update registry registers the service,
 * and binding GameAttributes stores the source of stats. SetUp builds a child service context with
 * IStatUpdaterUseServices substituted, then creates the updaters through the StatUpdaterFactory
 * found there. The GameAttributes binding must therefore happen before SetUp. TearDown disposes
 * the updaters.
 */
namespace Carbon.Simulation
{
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Core.Auxiliary;
	using Carbon.Core.Datastructure;
	using Carbon.Core.Entities;
	using Carbon.Core.Maths;
	using Carbon.Core.Services;
	using Carbon.Core.Worlds;
	using Carbon.Core.Entities.StatUpdaters;

	public sealed partial class GameStatsUpdaterService :
		IDependentSubsystem,
		ISetUp, IUpdate,
		IUse<IUpdateRegistry>, IUse<GameAttributes>
	{
		/// <summary>
		/// Initial capacity for both dictionaries; having more stats than this only makes them
		/// grow.
		/// </summary>
		public const int kExpectedStatCount = 50;

		private readonly Dictionary<Suid, StatUpdaterBase> mStatUpdaters = new Dictionary<Suid, StatUpdaterBase>( kExpectedStatCount );
		/// <summary>
		/// Filled by the stats' FillStatsToInit, keyed by Suid so that each stat appears once
		/// before updaters are built.
		/// </summary>
		private readonly Dictionary<Suid, StatAttributesBase> mStatsToInitScratchpad = new Dictionary<Suid, StatAttributesBase>( kExpectedStatCount );

		private ServiceContext mStatUpdaterServices;
		private GameAttributes mGameAttributes;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IUpdateRegistry>.Bind(IUpdateRegistry service)
		{
			service.RegisterForUpdates((IUpdate)this , UpdatePhase.PreGameplay);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IUpdateRegistry>.Unbind(IUpdateRegistry service)
		{
			service.UnregisterForUpdates((IUpdate)this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<GameAttributes>.Bind(GameAttributes service)
		{
			mGameAttributes = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<GameAttributes>.Unbind(GameAttributes service)
		{
			// Clears the field only when the instance being unbound is the one stored, so
			// unbinding a different instance leaves the current binding in place.
			if(mGameAttributes == service)
			{
				mGameAttributes = null;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IDependentSubsystem.AddSubsystemDependents(ServiceContext context)
		{
			context.AddService<IStatUpdaterUseServices , StatUpdaterUseServicesProvider>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ISetUp.SetUp()
		{
			mStatUpdaterServices = this.Context.CreateChildContext();
			ServiceContext.UseServicesFrom(
				mStatUpdaterServices , this , MakeUseParameters(
					new SubstituteUseParameters(
						typeof( IStatUpdaterUseServices ) , typeof( IStatUpdaterUseServices )
					)
				)
			);

			CreateStatUpdaters();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void ISetUp.TearDown()
		{
			TypeUtility.TearDownAndDispose( mStatUpdaters );

			mStatUpdaterServices = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CreateStatUpdaters()
		{
			// Stats come from GameAttributes, so this assert fails unless that service was bound
			// before SetUp.
			Assert.That(mGameAttributes != null);

			// Gather up all the instances objects so they get assigned their suids
			mGameAttributes.Stats.FillStatsToInit(mStatsToInitScratchpad);

			List<Suid> suids = SuidHelper.RetrieveSuids( mStatsToInitScratchpad );
			
			DataHelper.Populate<
				StatUpdaterBase, StatUpdaterFactory, StatAttributesBase>(mStatUpdaters, mStatUpdaterServices.Get<StatUpdaterFactory>(),
				suids, mGameAttributes.GetObjects<StatAttributesBase>(suids));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUpdate.Update()
		{
			MultiResultIndexer<StatUpdaterBase> indexer = mStatUpdaters.GetMultiResultIndexer();
			while(indexer.MoveNext())
			{
				indexer.Current.UpdateStat();
			}
			indexer.Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetStatUpdater(Suid statID, out StatUpdaterBase statUpdater)
		{
			// Returns false, with a null updater, for a Suid that had no stat when the updaters
			// were created.
			return mStatUpdaters.TryGetValue(statID, out statUpdater);
		}
	}
}
