/*
 * Fails an entity blueprint that has no element whose runtime type's short name equals
 * Requirement. The name is matched case-sensitively through the base class lookup. On failure, a
 * message naming the blueprint's asset path and the required type is appended to the shared error
 * builder.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using System.Text;

    using Carbon.Attributes;
    using Carbon.Core;

    [AttributeType]
    public class EBPRequiresElementContextValidator : EBPContextValidatorBase
    {
        /// <summary>
        /// The message ends with a space rather than a newline, so consecutive failure messages run
        /// together on one line.
        /// </summary>
        private const string kRequirementNotMetMessage = "Entity blueprint '{0}' should have {1}. ";

        private string mRequirement;
        [RequiredString]
        [PropertyMetadataAttribute(true, "Requirement", "RequiresElement", "The name of the EntityBlueprintElement type that the containing EBP requires (case-sensitive).")]
        [AutocompletedEBPElementProperty]
        public string Requirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRequirement; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mRequirement = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EBPRequiresElementContextValidator()
        {
        }

        /// <summary>
        /// Private, so within this class it is reached only through CreateFromType. Other code sets
        /// Requirement through the property.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private EBPRequiresElementContextValidator(string requirement)
        {
            Requirement = requirement;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(EntityBlueprint obj, StringBuilder errorMsgs)
        {
            object requirement = FindElementByTypeName(obj, Requirement);

            if (requirement == null)
            {
                errorMsgs.AppendFormat(
                  kRequirementNotMetMessage, obj.AssetPath, Requirement
                );
            }

            return requirement != null;
        }

        /// <summary>
        /// Takes the type's short Name, without its namespace, which is what the element lookup
        /// compares against.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EBPRequiresElementContextValidator CreateFromType<TElement>()
        {
            return new EBPRequiresElementContextValidator(
              typeof(TElement).Name
            );
        }
    }
}
