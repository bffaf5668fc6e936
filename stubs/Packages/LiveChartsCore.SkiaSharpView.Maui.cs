// Stand-in for LiveChartsCore.SkiaSharpView.Maui, which the registry does not serve: a chart view
// holding the series, axes and sections it is bound to, and drawing nothing (no renderer here).
using System.Collections;
using Microsoft.Maui.Controls;

namespace LiveChartsCore.SkiaSharpView.Maui
{
    public class CartesianChart : ContentView
    {
        public static readonly BindableProperty SeriesProperty = BindableProperty.Create(nameof(Series), typeof(IEnumerable), typeof(CartesianChart));
        public static readonly BindableProperty XAxesProperty = BindableProperty.Create(nameof(XAxes), typeof(IEnumerable), typeof(CartesianChart));
        public static readonly BindableProperty YAxesProperty = BindableProperty.Create(nameof(YAxes), typeof(IEnumerable), typeof(CartesianChart));
        public static readonly BindableProperty SectionsProperty = BindableProperty.Create(nameof(Sections), typeof(IEnumerable), typeof(CartesianChart));

        public IEnumerable? Series { get => (IEnumerable?)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        public IEnumerable? XAxes { get => (IEnumerable?)GetValue(XAxesProperty); set => SetValue(XAxesProperty, value); }
        public IEnumerable? YAxes { get => (IEnumerable?)GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
        public IEnumerable? Sections { get => (IEnumerable?)GetValue(SectionsProperty); set => SetValue(SectionsProperty, value); }
    }
}
