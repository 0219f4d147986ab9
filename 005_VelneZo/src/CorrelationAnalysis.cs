/*
 * Compares two or three frequency-response signals band by band. The public Run aligns each pair
 * onto shared X values with AlignSignals. The private Run then cuts both aligned series into the
 * bands held in the shared static FrequencySettings collection and scores each band with
 * DLTAnalyzer.CalcRxy. Each pair gets one AnalysisTotalResult whose conclusion is the smallest
 * per-band conclusion. FrequencySettings must be filled, for example by DefaultFreqSettings,
 * before Run is called, and the colour helpers map the resulting deformation types to display
 * colours.
 */
using OxyPlot;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace VelneZo
{
    public class CorrelationAnalysis
    {
        // Базовые настройки анализатора
        public static ObservableCollection<FrequencySettings> FrequencySettings = new ObservableCollection<FrequencySettings>();

        // Деформации
        public static List<Deformation> Deformations = new List<Deformation>()
        {
            new Deformation(DeformationType.SevereDeformation, Properties.Resources.SevereDeformation),
            new Deformation(DeformationType.ObviousDeformation, Properties.Resources.ObviousDeformation),
            new Deformation(DeformationType.SlightDeformation, Properties.Resources.SlightDeformation),
            new Deformation(DeformationType.NormalWinding, Properties.Resources.DeformationNotDetected),
            new Deformation(DeformationType.NoData, Properties.Resources.NoData)
        };

        // Настройки анализатора
        public static void DefaultFreqSettings()
        {
            // Clearing first makes the call a reset: the collection ends with exactly the three
            // default bands, whatever it held before.
            FrequencySettings.Clear();
            // LF spans 1000 to 100000, MF 100000 to 600000 and HF 600000 to 1000000, so each upper
            // bound is the next band's lower bound; Run treats bounds as half-open, so no point is
            // counted in two bands.
            FrequencySettings.Add(new FrequencySettings(Properties.Resources.LowFreq, "LF", 1000.0, 100000.0,
                null, 2.0, 2.0, 1.0, 1.0, 0.6, 0.6, null));
            FrequencySettings.Add(new FrequencySettings(Properties.Resources.MediumFreq, "MF", 100000.0, 600000.0,
                null, 1.0, 1.0, 0.6, 0.6, null, null, null));
            FrequencySettings.Add(new FrequencySettings(Properties.Resources.HighFreq, "HF", 600000.0, 1000000.0,
                null, 0.6, null, null, null, null, null, null));
        }

        /// <summary>
        /// Same mapping as DeformationTypeToColor but as a Color; NoData and any unlisted type get
        /// Transparent.
        /// </summary>
        public static Color DeformationTypeToFillColor(DeformationType type)
        {
            switch (type)
            {
                case DeformationType.SevereDeformation:
                    return Colors.Red;
                case DeformationType.ObviousDeformation:
                    return Colors.Orange;
                case DeformationType.SlightDeformation:
                    return Colors.Yellow;
                case DeformationType.NormalWinding:
                    return Colors.Lime;
                default:
                    return Colors.Transparent;
            }
        }

        /// <summary>
        /// Returns object rather than Brush so that unmapped types such as NoData can yield
        /// DependencyProperty.UnsetValue, which a WPF binding treats as no value.
        /// </summary>
        public static object DeformationTypeToColor(DeformationType type)
        {
            switch (type)
            {
                case DeformationType.SevereDeformation:
                    return Brushes.Red;
                case DeformationType.ObviousDeformation:
                    return Brushes.Orange;
                case DeformationType.SlightDeformation:
                    return Brushes.Yellow;
                case DeformationType.NormalWinding:
                    return Brushes.Lime;
                default:
                    return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        

        // Выравнивание сигналов
        private static List<List<DataPoint>> AlignSignals(List<DataPoint> signal1, List<DataPoint> signal2)
        {
            // Both signals are treated as sorted by ascending X. The result holds two lists of
            // equal length whose X values match pairwise: the union of both X sets, limited to
            // where the other signal can be interpolated. Example: X {1,3} and {2,3} give X {2,3},
            // because 1 lies before signal2 starts and is dropped, while signal1 is interpolated
            // at 2.
            List<List<DataPoint>> result = new List<List<DataPoint>>();
            List<DataPoint> newSignal1 = new List<DataPoint>();
            List<DataPoint> newSignal2 = new List<DataPoint>();

            foreach (var point in signal1)
            {
                // Index of the first signal2 point at or right of this X; -1 means the point lies
                // past the end of signal2 and cannot be matched.
                int idx = signal2.FindIndex(p => p.X >= point.X);
                if (idx < 0)
                    continue;
                if (signal2[idx].X == point.X)
                {
                    newSignal1.Add(point);
                    newSignal2.Add(signal2[idx]);
                }
                else
                {
                    // A point before the first signal2 X has no left neighbour to interpolate
                    // from.
                    if (idx == 0)
                        continue;
                    newSignal1.Add(point);
                    // Linear interpolation between signal2[idx-1] and signal2[idx], evaluated at
                    // point.X.
                    var ny = (signal2[idx].Y - signal2[idx - 1].Y) * (point.X - signal2[idx - 1].X) /
                             (signal2[idx].X - signal2[idx - 1].X) + signal2[idx - 1].Y;
                    newSignal2.Add(new DataPoint(point.X, ny));
                }
            }

            // The second pass adds signal2's X values that signal1 lacks; exact matches are
            // skipped here because the first pass already added them.
            foreach (var point in signal2)
            {
                int idx = signal1.FindIndex(p => p.X >= point.X);
                // Index 0 is skipped in both cases: an equal X was already added, and an unequal
                // one has no left neighbour.
                if (idx <= 0)
                    continue;
                if (signal1[idx].X != point.X)
                {
                    var ny = (signal1[idx].Y - signal1[idx - 1].Y) * (point.X - signal1[idx - 1].X) /
                             (signal1[idx].X - signal1[idx - 1].X) + signal1[idx - 1].Y;
                    newSignal1.Add(new DataPoint(point.X, ny));
                    newSignal2.Add(point);
                }
            }

            // The two passes append out of order, so sorting restores X order; every pair was
            // added with one shared X, so sorting both lists keeps each pair at the same index.
            newSignal1 = newSignal1.OrderBy(p => p.X).ToList();
            newSignal2 = newSignal2.OrderBy(p => p.X).ToList();

            result.Add(newSignal1);
            result.Add(newSignal2);

            return result;
        }

        // Запуск анализа с заданными настройками
        private static AnalysisTotalResult Run(string id, string name, List<List<DataPoint>> signals)
        {
            var result = new AnalysisTotalResult()
            {
                Id = id,
                Name = name
            };
            foreach (var set in FrequencySettings)
            {
                var signal1 = new List<double>();
                var signal2 = new List<double>();

                // The band is half-open, with MinFreq inclusive and MaxFreq exclusive, so a point
                // at X = 100000 counts in MF, not LF. After alignment both signals share X values,
                // so the two lists come out the same length.
                signal1.AddRange(signals[0].Where(arg => arg.X >= set.MinFreq && arg.X < set.MaxFreq).Select(arg => arg.Y));
                signal2.AddRange(signals[1].Where(arg => arg.X >= set.MinFreq && arg.X < set.MaxFreq).Select(arg => arg.Y));

                // CalcRxy yields null when the band holds no points or when either signal is
                // constant inside it.
                result.Results.Add(new AnalysisResult(DLTAnalyzer.CalcRxy(signal1, signal2), set));
            }

            // The overall conclusion is the minimum of the per-band conclusions, as ordered by
            // their type.
            result.Conclusion = result.Results.Select(arg => arg.Conclusion).Min();
            return result;
        }

        // Запуск сравнения сигналов
        public static List<AnalysisTotalResult> Run(List<AnalyzedSignal> signals)
        {
            // At least two signals are required, since the list indexer throws for fewer. Each Id
            // names the compared pair by position.
            var result = new List<AnalysisTotalResult>
            {
                Run("1-2", signals[0].Name  + " - " + signals[1].Name, AlignSignals(signals[0].Data, signals[1].Data))
            };

            // With three or more signals all three pairs are compared; signals beyond the third
            // are ignored.
            if (signals.Count > 2)
            {
                result.Add(Run("1-3", signals[0].Name + " - " + signals[2].Name, AlignSignals(signals[0].Data, signals[2].Data)));
                result.Add(Run("2-3", signals[1].Name + " - " + signals[2].Name, AlignSignals(signals[1].Data, signals[2].Data)));
            }

            return result;
        }
    }
}
