/*
 * Runs game-mode validation rules over a collection of data: a subclass registers per-item and
 * whole-collection delegates in SetupValidation, Validate runs them in that order, and any
 * delegate marks failure by calling Fail. SetData stores the context those delegates read, so it
 * belongs before Validate. The blueprint variant first narrows the input to the blueprints it
 * lists.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Carbon.Simulation.Data
{
	public abstract class GameModeConstraint : ObjectBase
	{
		protected GameModeDefinitionAttribute mGameMode;
		protected GameModeSetupAttribute mGameModeSetup;
		protected TeamConfigurationAttributes mTeamsSetup;
		/// <summary>
		/// Set only by Fail and cleared by Reset, so it reflects only the latest Validate run.
		/// </summary>
		protected bool DidFail { get; private set; }

		/// <summary>
		/// Created by the generic constructor; Reset and Fail assume it is non-null.
		/// </summary>
		public Collection<string> Errors;

		protected abstract void SetupValidation();

		public void SetData(GameModeDefinitionAttribute gmda, GameModeSetupAttribute gmsa, TeamConfigurationAttributes teamSetup)
		{
			mGameMode = gmda;
			mGameModeSetup = gmsa;
			mTeamsSetup = teamSetup;
		}

		protected void Reset()
		{
			Errors.Clear();
			DidFail = false;
		}

		/// <summary>
		/// A null or empty message still marks failure but adds nothing to Errors.
		/// </summary>
		public void Fail(string errorMessage)
		{
			DidFail = true;

			if (!string.IsNullOrEmpty(errorMessage))
			{
				Errors.Add(errorMessage);
			}
		}
	}

	public abstract class GameModeConstraint<TData> : GameModeConstraint
	{
		private Collection<ItemValidationDelegate> mIndividualValidationLayers;
		private Collection<GroupValidationDelegate> mGroupValidationLayers;

		public bool HasAssignedValidationLayers { get { return mIndividualValidationLayers.Count > 0 || mGroupValidationLayers.Count > 0; } }

		public delegate bool ItemValidationDelegate(TData data);
		public delegate bool GroupValidationDelegate(Collection<TData> dataList);

		public GameModeConstraint()
		{
			mIndividualValidationLayers = new Collection<ItemValidationDelegate>();
			mGroupValidationLayers = new Collection<GroupValidationDelegate>();
			Errors = new Collection<string>();
		}

		public virtual bool Validate(Collection<TData> input)
		{
			// Layers are registered lazily on first use; if SetupValidation registers none, it
			// runs again on every call.
			if (!HasAssignedValidationLayers)
			{
				SetupValidation();
			}

			Reset();

			for (int i = 0; i < input.Count; i++)
			{
				for (int j = 0; j < mIndividualValidationLayers.Count; j++)
				{
					// Return values are discarded; only calls to Fail affect the result.
					mIndividualValidationLayers[j](input[i]);
				}
			}

			for (int i = 0; i < mGroupValidationLayers.Count; i++)
			{
				mGroupValidationLayers[i](input);
			}

			// Entities are named only when every layer passed.
			if (!DidFail)
			{
				NameEntities(input);
			}

			return !DidFail;
		}

		protected void AddValidationLayer(ItemValidationDelegate validationLogic)
		{
			mIndividualValidationLayers.Add(validationLogic);
		}

		protected virtual void NameEntities(Collection<TData> input) { }

		protected void AddGroupValidationLayer(GroupValidationDelegate groupValidationLogic)
		{
			mGroupValidationLayers.Add(groupValidationLogic);
		}
	}

	[AttributeType(AssetBundle = BundleDatabase.Shared, OverridesAreNotAllowed = true)]
	public abstract class GameModeConstraintEntityBlueprint : GameModeConstraint<LevelAttributes.PlaceableEntityDescriptor>
	{
		[PropertyMetadata(true, "Relevant Blueprints", "Admin", "This constraint will look at instances of these blueprints only")]
		public Collection<Reference<EntityBlueprint>> ConstrainedBlueprints { get; set; }

		protected object mCustomData;

	    public GameModeConstraintEntityBlueprint() : base()
		{
			ConstrainedBlueprints = new Collection<Reference<EntityBlueprint>>();
		}

		public void SetCustomData(object data)
		{
			mCustomData = data;
		}

		public override bool Validate(Collection<LevelAttributes.PlaceableEntityDescriptor> input)
		{
			if (ConstrainedBlueprints.Count == 0)
			{
				// Validate everything by default
				return base.Validate(input);
			}

			Collection<LevelAttributes.PlaceableEntityDescriptor> validatedEntities = new Collection<LevelAttributes.PlaceableEntityDescriptor>();

			// Keeps input order and duplicates: with A listed and input blueprints A, B, A, the
			// layers see two A descriptors and never see B.
			validatedEntities.AddRange(input.Where(item => ConstrainedBlueprints.Contains(item.EntityBlueprint)));

			return base.Validate(validatedEntities);
		}
	}
}
