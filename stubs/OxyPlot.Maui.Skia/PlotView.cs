// Stand-in for the OxyPlot.Maui.Skia package (an assembly of this name, since the XAML names it),
// which no registry here serves. The plot models are the served OxyPlot.Core; this view holds its
// model and updates it whenever the model asks to be redrawn, as the real view does before it
// renders. There is no screen, so nothing is drawn.
using OxyPlot;

namespace OxyPlot.Maui.Skia
{
    public class PlotView : View, IPlotView
    {
        public static readonly BindableProperty ModelProperty = BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView),
            propertyChanged: (b, o, n) => ((PlotView)b).OnModelChanged(o as PlotModel, n as PlotModel));
        public static readonly BindableProperty IsMouseWheelEnabledProperty = BindableProperty.Create(nameof(IsMouseWheelEnabled), typeof(bool), typeof(PlotView), true);

        readonly IController controller = new PlotController();

        public PlotModel? Model { get => (PlotModel?)GetValue(ModelProperty); set => SetValue(ModelProperty, value); }
        public bool IsMouseWheelEnabled { get => (bool)GetValue(IsMouseWheelEnabledProperty); set => SetValue(IsMouseWheelEnabledProperty, value); }

        public PlotModel? ActualModel => Model;
        Model? IView.ActualModel => Model;
        public IController ActualController => controller;
        public OxyRect ClientArea => new(0, 0, Width > 0 ? Width : 400, Height > 0 ? Height : 600);

        void OnModelChanged(PlotModel? oldModel, PlotModel? newModel)
        {
            ((IPlotModel?)oldModel)?.AttachPlotView(null);
            ((IPlotModel?)newModel)?.AttachPlotView(this);
            InvalidatePlot(true);
        }

        /// <summary>Brings the model's axes and series up to date, as the real view does before drawing.</summary>
        public void InvalidatePlot(bool updateData = true) => ((IPlotModel?)Model)?.Update(updateData);

        public void HideTracker() { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void SetClipboardText(string text) { }
        public void SetCursorType(CursorType cursorType) { }
        public void HideZoomRectangle() { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
    }

    public static class OxyPlotSkiaExtensions
    {
        /// <summary>The real package registers the plot view's handler here; without a screen there is nothing to register.</summary>
        public static MauiAppBuilder UseOxyPlotSkia(this MauiAppBuilder builder) => builder;
    }
}
