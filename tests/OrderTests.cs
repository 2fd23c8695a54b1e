/*
 * Checks ordering a plan and the two Quartz jobs that follow it. The status job waits for payment
 * and then raises the quota, and the billing job falls back to the free quota once the account is
 * suspended. The jobs run on the default scheduler. A job listener records each finished run with
 * its fire time, and _start lets a test ignore runs that fired before it began. RunNow triggers a
 * job at once instead of waiting for its schedule.
 */
using Quartz;
using Quartz.Impl;
using SwarmS3MAUI.Pages;
using SwarmS3MAUI.User.Handlers;
using SwarmS3MAUI.ViewModels;
using User = SwarmS3MAUI.User.Models.User;

namespace Tests;

public class OrderTests : AppTest
{
    private static readonly JobKey StatusJob = new("CheckOrderStatusJob", "OrderGroup");
    private static readonly JobKey BillingJob = new("CheckBillingCycleJob", "OrderGroup");
    /// <summary>
    /// Static and shared, and the constructor adds it only if it is not already registered, so the
    /// scheduler never holds it twice across test instances.
    /// </summary>
    private static readonly Runs JobRuns = new();
    private readonly IScheduler _scheduler = Wait(() => new StdSchedulerFactory().GetScheduler());
    private readonly DateTimeOffset _start;

    public OrderTests()
    {
        if (!_scheduler.ListenerManager.GetJobListeners().Contains(JobRuns))
            _scheduler.ListenerManager.AddJobListener(JobRuns);
        // Taken after the listener is in place, so Ran with _start counts only this test's runs.
        _start = DateTimeOffset.UtcNow;
    }

    private static string Quota(User user) => Store.Items[$"{user.TenantName}/{user.DomainName}/{user.BucketName}"];

    /// <summary>A registered user who has bought Basic, ordering Pro on OrderPage.</summary>
    private (User User, int Bought, int Ordered, string Output) OrderPro()
    {
        var user = Register();
        // Product 2 is ordered and paid first, so the page lists only plans not yet bought.
        var bought = Wait(() => UserHandler.AddOrderAsync(2)).Id;
        Billing.MarkPaid(bought);
        var host = StartHost();
        host.Run("click Upgrade");
        // Products load asynchronously, and "show" prints the page's rows before the Order click.
        host.RunUntil(() => ((ProductViewModel)host.Page.BindingContext).Items.Count > 0);
        var output = host.Run("show") + host.Run("click Order");
        Assert.IsType<MainPage>(host.Page);
        // The app schedules the status job on ordering, and this waits for its first run in this
        // test.
        Assert.True(SpinWait.SpinUntil(() => JobRuns.Ran(StatusJob, _start), 20000));
        // The ordered id is this client's last billing order, the one the click just created.
        return (user, bought, Billing.Orders.Last(order => order.ClientId == user.Id).Id, output);
    }

    /// <summary>Once the job's first run in this test is over, runs it again now, as its minute would, and waits for it.</summary>
    private void RunNow(JobKey job)
    {
        // Waits for the first run, then notes the time and triggers again; Ran uses a >=
        // comparison, so only a run fired at or after now counts.
        Assert.True(SpinWait.SpinUntil(() => JobRuns.Ran(job, _start), 20000));
        var now = DateTimeOffset.UtcNow;
        Wait(async () => { await _scheduler.TriggerJob(job); return 0; });
        Assert.True(SpinWait.SpinUntil(() => JobRuns.Ran(job, now), 20000));
    }

    [Fact]
    public void OrderPageListsUnboughtPaidPlansAndOrderingOneSchedulesTheStatusJob()
    {
        var (user, _, ordered, output) = OrderPro();

        Assert.Contains("row: Pro | pro | 199 Sek | 1048576MB | 1 TB of storage | [Order]", output);
        Assert.DoesNotContain("Basic", output);
        Assert.DoesNotContain("Free", output);
        Assert.Contains("Order: Please visit https://billing-portal.example to make payment.", output);
        Assert.Equal("3", Billing.Orders.Single(order => order.Id == ordered).ProductId);
        var job = Wait(() => _scheduler.GetJobDetail(StatusJob))!;
        // The job's data carries product 3 and the new order's id.
        Assert.Equal((3, ordered), (job.JobDataMap.GetIntValue("ProductId"), job.JobDataMap.GetIntValue("OrderId")));
        Assert.Equal(user.Id, Billing.Orders.Single(order => order.Id == ordered).ClientId);
    }

    [Fact]
    public void StatusJobWaitsForPaymentThenRaisesTheQuotaDropsOtherOrdersAndWatchesBilling()
    {
        var (user, bought, ordered, _) = OrderPro();
        RunNow(StatusJob);
        Assert.True(Wait(() => _scheduler.CheckExists(StatusJob)));
        // While the order is unpaid, the job stays scheduled, the quota is unchanged and the
        // earlier order remains.
        Assert.Equal("10240MB", Quota(user));
        Assert.Contains(Billing.Orders, order => order.Id == bought);

        Billing.MarkPaid(ordered);
        RunNow(StatusJob);
        // Once the order is paid, the quota rises, the earlier order is dropped, the status job
        // removes itself and the billing job is scheduled.
        Assert.Equal("1048576MB", Quota(user));
        Assert.DoesNotContain(Billing.Orders, order => order.Id == bought);
        Assert.Contains(Billing.Orders, order => order.Id == ordered);
        Assert.False(Wait(() => _scheduler.CheckExists(StatusJob)));
        Assert.True(Wait(() => _scheduler.CheckExists(BillingJob)));
    }

    [Fact]
    public void BillingJobFallsBackToTheFreeQuotaOnceTheAccountIsSuspended()
    {
        var (user, _, ordered, _) = OrderPro();
        Billing.MarkPaid(ordered);
        RunNow(StatusJob);
        RunNow(BillingJob);
        Assert.Equal("1048576MB", Quota(user));
        Assert.True(Wait(() => _scheduler.CheckExists(BillingJob)));

        Billing.Suspend(ordered);
        RunNow(BillingJob);
        // After suspension the billing job restores 10240MB and removes itself.
        Assert.Equal("10240MB", Quota(user));
        Assert.False(Wait(() => _scheduler.CheckExists(BillingJob)));
    }

    /// <summary>Keeps each finished run's job and fire time.</summary>
    private sealed class Runs : IJobListener
    {
        /// <summary>
        /// Locked because callbacks come from scheduler threads while the test thread reads.
        /// </summary>
        private readonly List<(JobKey Job, DateTimeOffset Fired)> _runs = [];

        public string Name => "runs";

        public bool Ran(JobKey job, DateTimeOffset since)
        {
            lock (_runs) return _runs.Any(run => run.Job.Equals(job) && run.Fired >= since);
        }

        public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
        {
            // FireTimeUtc is what Ran compares against its since value.
            lock (_runs) _runs.Add((context.JobDetail.Key, context.FireTimeUtc));
            return Task.CompletedTask;
        }
    }
}
