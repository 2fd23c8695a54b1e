/*
 * Quartz job that polls an order, named by the ProductId and OrderId entries in its job data,
 * until HostBill reports it Active with a Paid invoice. It then gives the current user a Swarm
 * quota sized by the product's first tag, deletes the user's other completed orders, removes
 * itself and schedules CheckBillingCycleJob to run every minute in the same group. When the order
 * is not yet active and paid, or the lookup fails, nothing changes and the job's trigger runs it
 * again.
 */
using Quartz;
using SwarmS3MAUI.HostBill.Handlers;
using SwarmS3MAUI.Swarm.Handlers;

namespace SwarmS3MAUI.User.Handlers
{
    public class CheckOrderStatusJob : IJob
    {
        public async Task Execute(IJobExecutionContext context)
        {
            var productId = context.JobDetail.JobDataMap.GetIntValue("ProductId");
            var orderId = context.JobDetail.JobDataMap.GetIntValue("OrderId");
            var detail = await HostBillHandler.GetOrderDetailAsync(orderId);

            if (detail is not null && detail.Success)
            {
                var orderDetail = detail.OrderDetails;
                if (orderDetail is not null && orderDetail.Status == "Active" && orderDetail.InvStatus == "Paid")
                {
                    var user = await UserHandler.GetCurrentUserAsync();
                    var product = await HostBillHandler.GetProductByIdAsync(productId);

                    // With no tag values on the product the quota falls back to 10240MB.
                    await SwarmHandler.CreateQuotaAsync(user.TenantName, user.DomainName, user.BucketName, product.Tags.Values.FirstOrDefault() ?? "10240MB");

                    // Leaves only the order just confirmed; for example, completed orders 5, 7 and
                    // 9 with orderId 7 delete 5 and 9.
                    var orderIdList = (await HostBillHandler.GetOrdersCompletedAsync(user.Id)).OrderDetails.Select(x => x.Id).ToList();
                    foreach (var id in orderIdList)
                    {
                        if (id != orderId)
                            await HostBillHandler.DeleteOrderAsync(id);
                    }

                    // Deleting this job first stops further order polling before the billing job
                    // takes over.
                    await context.Scheduler.DeleteJob(context.JobDetail.Key);

                    // Fixed key in OrderGroup, the group also used for the order-status job.
                    var jobKey = new JobKey("CheckBillingCycleJob", "OrderGroup");

                    IJobDetail job = JobBuilder.Create<CheckBillingCycleJob>()
                        .WithIdentity(jobKey)
                        .Build();

                    // Trigger the job to run now, and then every minute
                    ITrigger trigger = TriggerBuilder.Create()
                        .ForJob(jobKey)
                        .WithIdentity("CheckBillingCycleTrigger", "OrderGroup")
                        .WithSimpleSchedule(x => x
                            .WithInterval(TimeSpan.FromMinutes(1))
                            .RepeatForever())
                        .Build();

                    await context.Scheduler.ScheduleJob(job, trigger);
                }
            }

        }
    }
}
