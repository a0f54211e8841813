/*
 * Holds a blueprint's element references, validator, building state and extra references, and
 * after load indexes its resolved elements by their exact runtime type. OnLoad builds the
 * dictionary that GetElement, FindElement, ContainsType and GetElementByType read, so those
 * lookups need OnLoad to have run first. GetBuffableReferences collects into the caller's set the
 * following: every element, whatever each element reports itself, the validator's references, the
 * first name provider's label type and format, and the extra references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carbon;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.DataSerialization;
using Carbon.Core.Entities;
using Carbon.Core.Utility;
using LitJson;
using Carbon.Audio;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class EntityBlueprint : ObjectBase, IPostProcessed, IBuffableReferencesProvider
    {
        [PropertyMetadata(true, "Validator", "Blueprint", "EBP Validator")]
        public Reference<EBPContextValidatorBase> Validator { get; set; }

        [PropertyMetadata(true, "Elements", "Blueprint", "Entity Blueprint Elements")]
        public Reference<EntityBlueprintElement>[] ElementsArray
        {
            get { return mElementsArray; }
            set { mElementsArray = value; }
        }

        [PropertyMetadata(true, "Building State", "Blueprint", "The state a building of this blueprint is in when it is placed")]
        public BuildingState BuildingState { get; set; }

        [PropertyMetadata(false, "", "", ""), JsonIgnore(JsonIgnore.Read), DirectCopyOnMigration]
        public ObjectBase[] BuffableReferences
        {
            get { return mBuffableReferences; }
            set { mBuffableReferences = value; }
        }

        [PropertyMetadata(false, "", "", ""), JsonIgnore(JsonIgnore.Read), DirectCopyOnMigration]
        public Collection<AudioTag> ParsedUnitInfo
        {
            get { return mParsedUnitInfo; }
            set { mParsedUnitInfo = value; }
        }

        /// <summary>
        /// Behaves exactly like FindElement, returning null rather than throwing when the blueprint
        /// has no element of type T.
        /// </summary>
        public T GetElement<T>() where T : EntityBlueprintElement, new()
        {
            return FindElement<T>();
        }

        public T FindElement<T>() where T : EntityBlueprintElement, new()
        {
            EntityBlueprintElement element;
            // Lookup is by exact type, so an element whose runtime type derives from T is not
            // found under T.
            return mElementsDictionary.TryGetValue(typeof(T), out element) ? (T)element : null;
        }
        
        /// <summary>
        /// True when the blueprint has an element of exactly type T. Throws if called before OnLoad.
        /// </summary>
        public bool ContainsType<T>() where T : EntityBlueprintElement
        {
            return mElementsDictionary.ContainsKey(typeof(T));
        }

        /// <summary>
        /// The element of exactly the given type, or null. Throws if called before OnLoad.
        /// </summary>
        public EntityBlueprintElement GetElementByType(Type type)
        {
            EntityBlueprintElement element;
            return mElementsDictionary.TryGetValue(type, out element) ? element : null;
        }

        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // A new dictionary is built on each load, so entries from an earlier load do not
            // linger.
            mElementsDictionary = new Dictionary<Type, EntityBlueprintElement>();
            foreach (var element in ElementsArray)
            {
                var blueprintElement = element.Resolved;
                // Dictionary.Add throws on a duplicate key, so two elements resolving to the same
                // runtime type fail the load; a null ElementsArray also throws in the foreach.
                mElementsDictionary.Add(blueprintElement.GetType(), blueprintElement);
            }
        }
        void IBuffableReferencesProvider.GetBuffableReferences(BBIHashSet<ObjectBase> scratchpad)
        {
            foreach (var bpElement in ElementsArray)
            {
                var blueprintElement = bpElement.Resolved;
                // Each element is asked for its own references first, and then the element itself
                // is added.
                var buffable = blueprintElement as IBuffableReferencesProvider;
                if (buffable != null)
                {
                    buffable.GetBuffableReferences(scratchpad);
                }
                scratchpad.Add(blueprintElement);
            }
            (Validator?.Resolved as IBuffableReferencesProvider)?.GetBuffableReferences(scratchpad);
            // Only the first name provider in element order contributes its label type and format;
            // any later ones are ignored.
            EntityNameProviderBase nameProvider = (from bpElement in ElementsArray where (bpElement.Resolved as EntityNameProviderBase) != null select (bpElement.Resolved as EntityNameProviderBase)).FirstOrDefault();
            if (nameProvider != null)
            {
                scratchpad.Add(nameProvider.LabelType);
                scratchpad.Add(nameProvider.LabelFormat);
            }
            // BuffableReferences stays null unless something assigns it, so the check skips the
            // loop in that case.
            if (BuffableReferences != null)
            {
                foreach (var bpElement in BuffableReferences)
                {
                    scratchpad.Add(bpElement);
                }
            }
        }

        private Reference<EntityBlueprintElement>[] mElementsArray;
        private ObjectBase[] mBuffableReferences;
        private Collection<AudioTag> mParsedUnitInfo;
        /// <summary>
        /// This is null until OnLoad runs, so any lookup before then throws a
        /// NullReferenceException.
        /// </summary>
        private Dictionary<Type, EntityBlueprintElement> mElementsDictionary;
    }
}
