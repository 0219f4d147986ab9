// Signals, results and criteria of the correlation analysis (CorrelationAnalysis.Run, FrequencySettings).
using OxyPlot;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VelneZo
{
    public class Deformation
    {
        public DeformationType Type { get; private set; }
        public string Name { get; private set; }

        public Deformation(DeformationType type, string name)
        {
            Type = type;
            Name = name;
        }
    }

    public class AnalyzedSignal
    {
        public string Name { get; set; }
        public List<DataPoint> Data { get; set; }
        public OxyColor Color { get; set; }
    }

    public class AnalysisResult
    {
        public string Name { get; private set; }
        public string Range { get; private set; }
        public double? Value { get; private set; }
        public DeformationType Conclusion { get; private set; }
        public string SevereDeformation { get; private set; }
        public string ObviousDeformation { get; private set; }
        public string SlightDeformation { get; private set; }
        public string NormalWinding { get; private set; }

        public AnalysisResult(double? value, FrequencySettings band)
        {
            Name = band.Abbreviation;
            Range = band.FreqRange;
            Value = value;
            Conclusion = band.GetConclusion(value);
            SevereDeformation = band.SevereDeformation.Text;
            ObviousDeformation = band.ObviousDeformation.Text;
            SlightDeformation = band.SlightDeformation.Text;
            NormalWinding = band.NormalWinding.Text;
        }
    }

    public class AnalysisTotalResult
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<AnalysisResult> Results { get; } = new List<AnalysisResult>();
        public DeformationType Conclusion { get; set; }
    }

    public class InterpretationCriterias : ObservableCollection<InterpretationCriteria>
    {
        public InterpretationCriterias() : this(null, null, null, null, null, null, null, null) { }

        public InterpretationCriterias(double? normMax, double? normMin, double? lightMax, double? lightMin,
            double? obvMax, double? obvMin, double? sevMax, double? sevMin)
        {
            Add(new InterpretationCriteria(DeformationType.SevereDeformation) { MinValue = sevMin, MaxValue = sevMax });
            Add(new InterpretationCriteria(DeformationType.ObviousDeformation) { MinValue = obvMin, MaxValue = obvMax });
            Add(new InterpretationCriteria(DeformationType.SlightDeformation) { MinValue = lightMin, MaxValue = lightMax });
            Add(new InterpretationCriteria(DeformationType.NormalWinding) { MinValue = normMin, MaxValue = normMax });
        }
    }
}
