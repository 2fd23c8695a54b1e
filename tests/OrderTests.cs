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
    private static readonly Runs JobRuns = new();
    private readonly IScheduler _scheduler = Wait(() => new StdSchedulerFactory().GetScheduler());

    public OrderTests()
    {
        if (!_scheduler.ListenerManager.GetJobListeners().Contains(JobRuns))
            _scheduler.ListenerManager.AddJobListener(JobRuns);
    }

    private static string Quota(User user) => Store.Items[$"{user.TenantName}/{user.DomainName}/{user.BucketName}"];

    /// <summary>A registered user who has bought Basic, ordering Pro on OrderPage.</summary>
    private (User User, int Bought, int Ordered, string Output) OrderPro()
    {
        var user = Register();
        var bought = Wait(() => UserHandler.AddOrderAsync(2)).Id;
        Billing.MarkPaid(bought);
        var host = StartHost();
        host.Run("click Upgrade");
        host.RunUntil(() => ((ProductViewModel)host.Page.BindingContext).Items.Count > 0);
        var output = host.Run("show") + host.Run("click Order");
        Assert.IsType<MainPage>(host.Page);
        return (user, bought, Billing.Orders.Last(order => order.ClientId == user.Id).Id, output);
    }

    /// <summary>Runs the job now, as its minute would, and waits for it to end.</summary>
    private void RunNow(JobKey job)
    {
        Assert.True(SpinWait.SpinUntil(() => JobRuns.Count(job) > 0, 20000));
        var runs = JobRuns.Count(job);
        Wait(async () => { await _scheduler.TriggerJob(job); return 0; });
        Assert.True(SpinWait.SpinUntil(() => JobRuns.Count(job) > runs, 20000));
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
        Assert.Equal((3, ordered), (job.JobDataMap.GetIntValue("ProductId"), job.JobDataMap.GetIntValue("OrderId")));
        Assert.Equal(user.Id, Billing.Orders.Single(order => order.Id == ordered).ClientId);
    }

    [Fact]
    public void StatusJobWaitsForPaymentThenRaisesTheQuotaDropsOtherOrdersAndWatchesBilling()
    {
        var (user, bought, ordered, _) = OrderPro();
        RunNow(StatusJob);
        Assert.True(Wait(() => _scheduler.CheckExists(StatusJob)));
        Assert.Equal("10240MB", Quota(user));
        Assert.Contains(Billing.Orders, order => order.Id == bought);

        Billing.MarkPaid(ordered);
        RunNow(StatusJob);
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
        Assert.Equal("10240MB", Quota(user));
        Assert.False(Wait(() => _scheduler.CheckExists(BillingJob)));
    }

    /// <summary>Counts each job's finished runs.</summary>
    private sealed class Runs : IJobListener
    {
        private readonly Dictionary<JobKey, int> _runs = new();

        public string Name => "runs";

        public int Count(JobKey job)
        {
            lock (_runs) return _runs.GetValueOrDefault(job);
        }

        public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
        {
            lock (_runs) _runs[context.JobDetail.Key] = Count(context.JobDetail.Key) + 1;
            return Task.CompletedTask;
        }
    }
}
