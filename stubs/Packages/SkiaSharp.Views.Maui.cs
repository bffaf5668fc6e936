// Stand-in for SkiaSharp.Views.Maui.Controls, which the registry does not serve: the builder hook
// only. There is no renderer here, so no Skia view handlers are registered.
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
