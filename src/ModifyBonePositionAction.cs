/*
 * Principal action that posts a ModifyBonePositionEvent for the provider's skeleton, placing the
 * bone at the accessory target lifted to the map's height grid.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ModifyBonePositionAction : PrincipalActionBase<ModifyBonePositionActionProvider>
    {
        internal ModifyBonePositionAction(ModifyBonePositionActionProvider actionprovider) : base(actionprovider) { }

        protected override ActionResult OnExecute(Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            Vector2 position2;

            // Without a valid 2D target position the action fails and posts nothing.
            if (!context.Accessory.TryGetValidTargetPosition2(out position2))
                return ActionResult.Failure;
            
            var upperGridLayer = dependencies.GameMap.GetLayer<HeightGridLayer>();
            var gridRect = dependencies.GameMap.GridRect;

            // The height comes from the height grid at the same point; for example, target (10, 4)
            // with grid height 2 gives (10, 4, 2).
            var position3 = new Vector3(position2.X, position2.Y, 
                                           upperGridLayer.GetHeight(gridRect, position2));

            ModifyBonePositionEvent param_modifyBonePos = ModifyBonePositionEvent.GetEvent(principal, mActionProvider.Skeleton, position3);

            dependencies.EntityProcess.Post(param_modifyBonePos);
            
            return ActionResult.Success;
        }

        
    };
     
}
