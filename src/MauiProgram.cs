/*
 * Builds the app's service container. The dialog service, the Quartz scheduler factory, the
 * sync-status view model and the user handler are each one shared instance. The product view model
 * and the five pages are made anew each time they are resolved, with their dependencies filled in
 * from this container.
 */
using Quartz;
using Quartz.Impl;
using SwarmS3MAUI.Pages;
using SwarmS3MAUI.User.Handlers;
using SwarmS3MAUI.ViewModels;
using UraniumUI.Dialogs;

namespace SwarmS3MAUI;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        builder.Services.AddSingleton<IDialogService, ConsoleDialogService>();
        builder.Services.AddSingleton<ISchedulerFactory, StdSchedulerFactory>();
        builder.Services.AddSingleton<SyncStatusViewModel>();
        builder.Services.AddSingleton<UserHandler>();
        builder.Services.AddTransient<ProductViewModel>();

        builder.Services.AddTransient<LoadingPage>();
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<RegisterPage>();
        builder.Services.AddTransient<OrderPage>();
        builder.Services.AddTransient<MainPage>();

        return builder.Build();
    }
}
