// Stand-in for the SkiaSharp.Views.Maui.Controls package, which no registry here serves. The app
// registers it but uses no SkiaSharp view.
namespace SkiaSharp.Views.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    /// <summary>The real package registers its canvas views' handlers here; without a screen there is nothing to register.</summary>
    public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
}
