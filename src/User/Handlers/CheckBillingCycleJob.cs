/*
 * Quartz job that checks whether the current user has a suspended account and, once one is found,
 * grants a free quota and stops itself.
 */
using Quartz;
using SwarmS3MAUI.HostBill.Handlers;

namespace SwarmS3MAUI.User.Handlers
{
    public class CheckBillingCycleJob : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            var user = await UserHandler.GetCurrentUserAsync();
            if(await HostBillHandler.HasAccountsSuspendedAsync(user.Id))
            {
                await UserHandler.CreateFreeQuotaAsync(user);
                // Removing its own job ends the repeating checks after the first suspension found.
                await context.Scheduler.DeleteJob(context.JobDetail.Key);
            }
        }
    }
}
