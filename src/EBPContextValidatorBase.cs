namespace Carbon.Simulation
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Text;

    using Carbon.Attributes;
    using Carbon.Core;

    /// <summary>
    /// Base for validators that check a whole entity blueprint and write failures to a shared
    /// StringBuilder.
    /// </summary>
    public abstract class EBPContextValidatorBase : ObjectBase
    {
        public abstract bool Validate(EntityBlueprint obj, StringBuilder errorMsgs);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static object FindElementByTypeName(EntityBlueprint obj, string name)
        {
            Func<Type, bool> IsElementNameMatch =
                t => (t != null) && t.Name.Equals(name, StringComparison.Ordinal);

            foreach (var element in obj.ElementsArray)
            {
                Type elementType = element.Resolved?.GetType();
                if (IsElementNameMatch(elementType))
                {
                    // The first match in element order wins, so two types with the same short
                    // name in different namespaces are ambiguous.
                    return element.Resolved;
                }
            }

            return null;
        }
    }
}
