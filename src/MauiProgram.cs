/*
 * Builds the MAUI app. The builder chain enables SkiaSharp, the App class, the Community Toolkit,
 * two bundled fonts and local notifications. The app's services, pages and view models are then
 * registered in the dependency container before the app is built. The API and notification
 * services, the record page and its view model are singletons shared app-wide. Most other pages
 * and view models are transient, so a fresh instance is created each time one is resolved.
 */
using CommunityToolkit.Maui;
using Torrivan.Services;
using Torrivan.Views;
using Torrivan.ViewModels;
using Microsoft.Extensions.Logging;
using Plugin.LocalNotification;
using SkiaSharp.Views.Maui.Controls.Hosting;

namespace Torrivan
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder().UseSkiaSharp().UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    // The second argument is the alias that XAML uses to refer to this font file.
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                })
                // ローカル通知の有効化
                .UseLocalNotification(config =>
                {
                    // iOS用の構成
                    config.AddiOS(iOS => { });
                });

            // A singleton lives for the whole app, so every page and view model that receives the
            // API service shares one instance.
            builder.Services.AddSingleton<IApiService, ApiService>();
            builder.Services.AddSingleton<ILocalNotificationService, LocalNotificationService>();
            // The record page and its view model are singletons, so the same page object and its
            // state are reused on every visit.
            builder.Services.AddSingleton<RecordPage>();
            builder.Services.AddSingleton<RecordViewModel>();
            builder.Services.AddTransient<BasicSettingPage>();
            builder.Services.AddTransient<BasicSettingViewModel>();
            builder.Services.AddTransient<MeasurementSettingPage>();
            builder.Services.AddTransient<MeasurementSettingViewModel>();
            builder.Services.AddTransient<RewardSettingPage>();
            builder.Services.AddTransient<RewardSettingViewModel>();
            builder.Services.AddTransient<PasswordSettingPage>();
            builder.Services.AddTransient<PasswordSettingViewModel>();
            builder.Services.AddTransient<InitBasicSettingPage>();
            builder.Services.AddTransient<InitBasicSettingViewModel>();
            builder.Services.AddTransient<InitMeasurementSettingPage>();
            builder.Services.AddTransient<InitMeasurementSettingViewModel>();
            builder.Services.AddTransient<InitCardPage>();
            builder.Services.AddTransient<InitCardViewModel>();
            builder.Services.AddTransient<InitRewardSettingPage>();
            builder.Services.AddTransient<InitRewardSettingViewModel>();
            builder.Services.AddTransient<InitPasswordSettingPage>();
            builder.Services.AddTransient<InitPasswordSettingViewModel>();
            builder.Services.AddTransient<CardPage>();
            // The card view model is a singleton while its page is transient, so each new CardPage
            // gets the same view model and the data it holds.
            builder.Services.AddSingleton<CardViewModel>();
            builder.Services.AddTransient<TargetPage>();
            // The target view model follows the same pattern, so its state outlives each
            // TargetPage instance.
            builder.Services.AddSingleton<TargetViewModel>();
            builder.Services.AddTransient<InputWeightStepPage>();
            builder.Services.AddTransient<InputWeightStepViewModel>();
            builder.Services.AddTransient<InputEventPage>();
            builder.Services.AddTransient<InputEventViewModel>();
            builder.Services.AddTransient<InputCalorieCardPage>();
            builder.Services.AddTransient<InputCalorieViewModel>();
            builder.Services.AddTransient<InputCommentPage>();
            builder.Services.AddTransient<InputCommentViewModel>();
            builder.Services.AddTransient<InputEventViewModel>();
            builder.Services.AddTransient<LoginPage>();
            builder.Services.AddTransient<LoginViewModel>();
            // These pages are registered here without a matching view model.
            builder.Services.AddTransient<GoogleFitPage>();
            builder.Services.AddTransient<AppleHealthPage>();
            builder.Services.AddTransient<CalomealPage>();
            builder.Services.AddTransient<EffortSharePage>();
            builder.Services.AddTransient<EffortShareViewModel>();
            builder.Services.AddTransient<LicencePage>();

            // Registrations must be added before this call, because Build creates the service
            // provider from them.
            return builder.Build();
        }
    }
}
