/*
 * Task type whose validation accepts every context unconditionally.
 */
using System.Threading.Tasks;


namespace Carbon.Simulation
{
	public class WorkerProtectionTask : Task<WorkerProtectionTask>
	{
		public override bool Validate(TaskValidationContext context)
		{
			return true;
		}
	}
}
