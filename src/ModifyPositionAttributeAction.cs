/*
 * Principal action that sets the CheckOrNot flag on the provider's referenced position attribute
 * and always succeeds.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ModifyPositionAttributeAction : PrincipalActionBase<ModifyPositionAttributeActionProvider>
    {
        internal ModifyPositionAttributeAction(ModifyPositionAttributeActionProvider actionprovider) : base(actionprovider) { }

        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            // The flag is true for any operation other than None; for example, None writes false.
            bool check = false;
            if (mActionProvider.ModifyAction == PositionModificationOperation.None)
                check = false;
            else
                check = true;

            var posAttr = (PositionAttribute)mActionProvider.PosAttributeToModify.ReferenceObject;
            // This writes to the attribute object behind the reference, not to the principal,
            // which the method never reads.
            posAttr.CheckOrNot = check;

            return ActionResult.Success;
        }
    };
     
}
