/*
 * Formats date-time axis labels as the current culture's short date and long time, on two lines.
 */
using OxyPlot;
using OxyPlot.Axes;
using System;

namespace VelneZo
{
    public class CustomDateTimeAxis : DateTimeAxis
    {
        protected override string FormatValueOverride(double x)
        {
            var d = ToDateTime(x);
            return $"{d.ToShortDateString()}{Environment.NewLine}{d.ToLongTimeString()}";
        }
    }
}
