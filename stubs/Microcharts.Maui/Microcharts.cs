// Stand-in for the Microcharts.Maui package, which no registry here serves. The app registers it
// and imports its namespace but draws no Microcharts chart.
namespace Microcharts
{
    /// <summary>The app imports this namespace without using a type from it; a namespace is only visible with a public type.</summary>
    public static class MicrochartsNamespace { }
}

namespace Microcharts.Maui
{
    public static class MicrochartsExtensions
    {
        /// <summary>The real package registers its chart view's handler here; without a screen there is nothing to register.</summary>
        public static MauiAppBuilder UseMicrocharts(this MauiAppBuilder builder) => builder;
    }
}
