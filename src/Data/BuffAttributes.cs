using System;
using Carbon.Attributes;
using Carbon.Core;
using LitJson;
using Numerics = Carbon.Core.Numerics;
using Utility = Carbon.Core.Utility;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Describes one buff: the attributes type and instance it targets, the property it changes,
    /// how it combines with other buffs, and the value it uses.
    /// </summary>
    [AttributeType]
    public class BuffAttributes : ObjectBase, IAutocompletePathContextProvider, IPostProcessed
    {
        private string typeName;
        private Type targetType;
        private Reference<ObjectBase> targetAttributes;
        private string propertyName;
        private BuffOperation mode;
        private Numerics.Q64.Real value;
        private bool applyToChildren;
        private int intValue;
        private SELRENEXPropertyPath propPath;

        [PropertyMetadata(MustOverride = true, Group = "BuffApplicator", Description = "The custom-formatted assembly qualified name of  the attributes Type the buff should be applied on", Name = "TargetAttributesType")]
        [AutocompletedTypeProperty]
        public string TargetAttributesType { get { return typeName; } set { typeName = value; } }

        /// <summary>
        /// Resolved from TargetAttributesType at load time and not serialized, so it must be
        /// rebuilt after any change to the type name.
        /// </summary>
        [PropertyMetadata(Expose = false)]
        [JsonIgnore(JsonIgnore.Both)]
        [Utility.DirectCopyOnMigration]
        public Type TargetAttributesTypeReference { get { return targetType; } private set { targetType = value; } }

        [PropertyMetadata(MustOverride = true, Group = "BuffApplicator", Description = "The attributes Suid the buff should be applied on", Name = "TargetAttributes")]
        public Reference<ObjectBase> TargetAttributes { get { return targetAttributes; } set { targetAttributes = value; } }

        [PropertyMetadata(MustOverride = true, Group = "Buff", Description = "The name of the attribute property to modify (eg. MovementSpeed)", Name = "Property Name")]
        [AutocompletedPropertyProperty]
        [RequiredString]
        public string PropertyName { get { return propertyName; } set { propertyName = value; } }

        [PropertyMetadata(MustOverride = true, Group = "Buff", Description = "The mechanism for modifying the value on the property. Set assigns the value before other buffs have been applied, Combine adds the values together, Multiply multiplies the values, and Override sets the value after all other buffs have been applied.", Name = "Buff Mode")]
        public BuffOperation Mode { get { return mode; } set { mode = value; } }

        [PropertyMetadata(MustOverride = true, Group = "Buff", Description = "The numeric value associated with the buff.  This value is used in conjunction with the BuffMode to modify a property.  True/False values are represented by 1 for true and 0 for false.", Name = "Value")]
        public Numerics.Q64.Real Value { get { return value; } set { this.value = value; } }

        /// <summary>
        /// Not serialized or exposed; nothing shown here writes it, so it holds its default unless
        /// other code sets it.
        /// </summary>
        [PropertyMetadata(Expose = false)]
        [JsonIgnore(JsonIgnore.Both)]
        [Utility.DirectCopyOnMigration]
        public int IntValue { get { return intValue; } set { intValue = value; } }

        [PropertyMetadata(MustOverride = true, Group = "Buff", Description = "If true, the buff will be applied to all children of the targeted entity.", Name = "Apply To Children")]
        public bool ApplyToChildren { get { return applyToChildren; } set { applyToChildren = value; } }

        [PropertyMetadata(Expose = false)]
        [JsonIgnore(JsonIgnore.Both)]
        [Utility.DirectCopyOnMigration]
        public SELRENEXPropertyPath PropertyPath { get { return propPath; } set { propPath = value; } }

        /// <summary>
        /// Gives the editor's autocomplete a root object for property names, and returns null until
        /// OnLoad has resolved the target type.
        /// </summary>
        public object GetRootContextObject()
        {
            if (null == targetType)
                return null;

            return EntityTypeBlueprintingComponent.ResolveTargetElement(targetType, targetAttributes.Target);
        }

        /// <summary>
        /// The id of the attributes object the buff is applied on; Suid.Zero (no target) stands
        /// for every buffable object of the entity.
        /// </summary>
        [PropertyMetadata(Expose = false)]
        [JsonIgnore(JsonIgnore.Both)]
        public Suid Target { get { return targetAttributes != null ? targetAttributes.EntryId : Suid.Zero; } }

        /// <summary>
        /// Buffs apply in this order, lowest first: Set before the others, then Combine, then
        /// Multiply, and Override after all of them (the order of the BuffOperation values).
        /// </summary>
        [PropertyMetadata(Expose = false)]
        [JsonIgnore(JsonIgnore.Both)]
        public int Precedence { get { return (int)mode; } }

        /// <summary>
        /// The value with the buff applied scalar times (its stacks): Set and Override give the
        /// buff's value, Combine adds it once per stack, Multiply multiplies by it once per stack
        /// (a negative scalar takes the stacks off again).
        /// </summary>
        public Numerics.Q64.Real Apply(Numerics.Q64.Real current, int scalar)
        {
            switch (mode)
            {
                case BuffOperation.Combine:
                    return current + value * scalar;
                case BuffOperation.Multiply:
                    for (int i = 0; i < scalar; ++i)
                        current = current * value;
                    for (int i = 0; i > scalar; --i)
                        current = current / value;
                    return current;
                default:
                    return value;
            }
        }

        public int Apply(int current, int scalar)
        {
            return (int)Apply((Numerics.Q64.Real)current, scalar);
        }

        /// <summary>
        /// True/false values are 1 and 0: Combine makes the value true while the buff is 1,
        /// Multiply keeps it true only while the buff is 1.
        /// </summary>
        public bool Apply(bool current, int scalar)
        {
            bool buffValue = !value.IsZero;
            switch (mode)
            {
                case BuffOperation.Combine:
                    return current || (buffValue && scalar > 0);
                case BuffOperation.Multiply:
                    return current && (buffValue || scalar <= 0);
                default:
                    return buffValue;
            }
        }

        /// <summary>
        /// The object of the given raw attributes whose PropertyName member the buff changes: the
        /// raw object itself when it is the target (or the buff targets every object), else the
        /// object it holds with the target's id; null when there is none or it has no such member.
        /// </summary>
        public ObjectBase ResolveModificationTargetObject(ObjectBase raw)
        {
            ObjectBase target = Target == Suid.Zero ? raw : raw.GetMemberValueByIndex(Target) as ObjectBase;
            if (target == null || propertyName == null || target.GetType().GetProperty(propertyName) == null)
                return null;

            return target;
        }

        /// <summary>
        /// The object of the buffed copy that stands for obj (the one with obj's id); obj itself
        /// when the buffed copy holds no such object.
        /// </summary>
        public object Resolve(ObjectBase buffed, ObjectBase obj)
        {
            return buffed.GetMemberValueByIndex(obj.ID) ?? obj;
        }

        /// <summary>
        /// A buff is shown only on the entity's buffed copy; the raw object is the shared data
        /// entry of every entity built from it, so no buff has a value to write back into it.
        /// </summary>
        public object ResolveModificationWithBuff(object buffed, int scalar, ObjectBase baseObj)
        {
            return null;
        }

        public static SELRENEXPropertyPath ResolvePropertyPath(BuffAttributes buffAttributes, IAttributeDatabase attributeDB)
        {
            SELRENEXPropertyPath result = null;
            // Without a known type or a registered dereference service the result stays null;
            // callers must handle a null path.
            if (attributeDB.TryGetType(buffAttributes.TargetAttributesType, out Type t))
            {
                // Used by the path parser to build a dereference service from a type; each call
                // creates a new instance through the type's parameterless constructor.
                DereferenceConverter dc = (Type type) => { return Activator.CreateInstance(type) as Utility.IDereferenceService; };
                Utility.IDereferenceService dereferenceService = Utility.DereferenceServiceProvider.GetService(t);
                if (dereferenceService != null)
                {
                    SELRENEXContextValue currentContext = new SELRENEXContextValue();
                    currentContext.Value = dereferenceService;
                    currentContext.Type = t;
                    // The property name is parsed from the root context, then bound to the
                    // resolved type and its dereference service, so a dotted name walks nested
                    // properties from that root.
                    result = SELRENEXPropertyPath.Parse(buffAttributes.PropertyName, SELRENEXContext.Root, dc);
                    result.SetContext(currentContext);
                }
            }
            return result;
        }

        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // A type name the database cannot resolve leaves targetType null, so
            // GetRootContextObject returns null and no target element is looked up.
            if (!attributeDB.TryGetType(typeName, out targetType))
                targetType = null;

            // Runs after targetType is set; the path depends on the same type name, and is null
            // when the type or its dereference service cannot be found.
            PropertyPath = ResolvePropertyPath(this, attributeDB);
        }
    }
}
