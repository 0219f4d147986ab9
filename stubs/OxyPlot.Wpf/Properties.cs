// Stands in for OxyPlot.Wpf's XAML namespace mapping: http://oxyplot.org/wpf names OxyPlot.Wpf.
[assembly: System.Windows.Markup.XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
