/*
 * Lists products the user can buy and places an order when one is chosen. On creation it loads the
 * catalogue and the user's completed orders, keeping only priced, tagged products that no
 * completed order already hosts. Choosing a product removes it from the list and submits the
 * order; on success it starts the scheduler and either schedules CheckOrderStatusJob every minute
 * with the product and order IDs or resumes the existing one, then opens the billing portal and
 * asks the user to pay there. On failure the error text is shown, and both paths end by navigating
 * to MainPage.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using UraniumUI.Dialogs;
using Quartz;
using SwarmS3MAUI.User.Handlers;
using SwarmS3MAUI.HostBill.Handlers;
using SwarmS3MAUI.Pages;


namespace SwarmS3MAUI.ViewModels
{
    public class ProductViewModel : BindableObject
    {
        public ObservableCollection<Product> Items { get; } = new();
        private readonly ISchedulerFactory _schedulerFactory;

        /// <summary>
        /// Display shape of a catalogue entry, with Price as ready-made text and Storage as the
        /// first tag value.
        /// </summary>
        public class Product
        {
            public int Id { get; set; }
            public string Name { get; set; } = string.Empty;

            public string Type { get; set; } = string.Empty;

            public string Description { get; set; } = string.Empty;

            public string Price { get; set; } = string.Empty;

            public string Storage { get; set; } = string.Empty;
        }

        public ProductViewModel(IDialogService dialogService, ISchedulerFactory schedulerFactory)
        {
            // Started without awaiting, so Items fills after the constructor returns.
            LoadDataAsync();
            OrderCommand = new Command<Product>(OnOrderClicked);
            DialogService = dialogService;
            _schedulerFactory = schedulerFactory;
        }

        public ICommand OrderCommand { get; set; }

        IDialogService DialogService { get; }

        async Task LoadDataAsync(CancellationToken cancellationToken = default)
        {
            var user = await UserHandler.GetCurrentUserAsync(cancellationToken);
            var products = await HostBillHandler.GetProductsAsync(cancellationToken);
            var orders = (await HostBillHandler.GetOrdersCompletedAsync(user.Id, cancellationToken)).OrderDetails;
            var productOrderedIds = new List<int>();
            foreach (var order in orders)
            {
                var orderCompleteInfo = await HostBillHandler.GetOrderDetailAsync(order.Id, cancellationToken);
                // Only each order's first hosting counts; an order with no hostings adds 0.
                productOrderedIds.Add(orderCompleteInfo.OrderDetails.Hostings.FirstOrDefault()?.ProductId ?? 0);
            }
            foreach (var item in products)
            {
                // A product is skipped when its price is 0, it has no tags, or its Id matches an
                // ordered product's Id.
                if (item.Price != 0 && item.Tags.Values.Count != 0 && !productOrderedIds.Exists(x => x == item.Id))
                {
                    // Price becomes the number followed by Sek, for example 99 gives 99 Sek;
                    // Storage is the first tag or empty.
                    var product = new Product
                    {
                        Id = item.Id,
                        Name = item.Name,
                        Type = item.Code,
                        Description = item.Description,
                        Price = $"{item.Price} Sek",
                        Storage = item.Tags.Values.FirstOrDefault() ?? string.Empty
                    };
                    Items.Add(product);
                }
            }
        }

        /// <summary>
        /// Bound through OrderCommand, so it returns void and nothing awaits it.
        /// </summary>
        async void OnOrderClicked(Product product)
        {
            // The product leaves the list before the order is sent and stays out even when the
            // order fails.
            Items.Remove(product);

            var response = await UserHandler.AddOrderAsync(product.Id);
            
            if (response.Success)
            {  
                var scheduler = await _schedulerFactory.GetScheduler();

                // Started here so the job scheduled below can fire.
                if (!scheduler.IsStarted)
                    await scheduler.Start();

                var checkOrderStatusJobKey = new JobKey("CheckOrderStatusJob", "OrderGroup");

                // The job key is fixed, so one order-status job exists at a time; an existing job
                // is resumed and keeps its earlier ProductId and OrderId data.
                if (await scheduler.GetJobDetail(checkOrderStatusJobKey) is null)
                {
                    IJobDetail job = JobBuilder.Create<CheckOrderStatusJob>()
                        .WithIdentity(checkOrderStatusJobKey)
                        .UsingJobData("ProductId", product.Id)
                        .UsingJobData("OrderId", response.Id)
                        .Build();

                    // Trigger the job to run now, and then every minute
                    ITrigger trigger = TriggerBuilder.Create()
                        .ForJob(checkOrderStatusJobKey)
                        .WithIdentity("CheckOrderStatusTrigger", "OrderGroup")
                        .WithSimpleSchedule(x => x
                            .WithInterval(TimeSpan.FromMinutes(1))
                            .RepeatForever())
                        .Build();

                    await scheduler.ScheduleJob(job, trigger);

                }
                else
                {
                    await scheduler.ResumeJob(checkOrderStatusJobKey);
                }

                // Opening the browser can throw on some platforms; that is ignored because the
                // dialog below still gives the address.
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = "https://billing-portal.example/",
                        UseShellExecute = true
                    });
                }
                catch (Exception)
                {
                }
                await DialogService.ConfirmAsync("Order", "Please visit https://billing-portal.example to make payment.", "OK", string.Empty);
                
            }
            else
            {
                // Handle error
                await DialogService.ConfirmAsync("Order", string.Join("", response.Error), "OK", string.Empty);
            }

            // Reached after both success and failure.
            await Shell.Current.GoToAsync(nameof(MainPage));
        }
    }
}
