/*
 * Holds the limit tables that grade dissipation factor, moisture and liquid dissipation factor,
 * and grades a value against them. Each DFRCriteria pairs a Deformation looked up in
 * CorrelationAnalysis.Deformations with an optional lower and upper bound and builds its display
 * text from them. The three criteria collections each hold four bands, from SevereDeformation down
 * to NormalWinding. DFRAnalysisParameters groups these collections under titles, and
 * MoistureAnalysisResult checks a value against them in list order to pick a colour.
 * DFRAnalysis.Run builds results for three fixed values, and GetModelledSignal computes a model
 * curve over given frequencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace VelneZo
{
    public class DFRCriteria
    {
        public double? MinValue { get; private set; }
        public double? MaxValue { get; private set; }
        public Deformation Deformation    { get; private set; }

        public string Text { get { return m_Text; } }
        private string m_Text = "";

        public DFRCriteria(DeformationType type, double? min, double? max, string units, string desc)
        {
            MinValue = min;
            MaxValue = max;

            // First throws when no Deformation has the given type; the empty catch absorbs that,
            // and Deformation stays null.
            try
            {
                Deformation = CorrelationAnalysis.Deformations.First(arg => arg.Type == type);
            }
            catch
            {
            }

            TextFormatter(units, desc);
        }

        /// <summary>
        /// Writes a range line ending in a newline, then the description. Min 0.5, max 1, units "%"
        /// and desc "Deteriorated" give "0.5 - 1 %" then "Deteriorated". Min 1 alone gives "&gt; 1
        /// %", and max 0.3 alone gives "&lt; 0.3 %". With no bounds, only the description is
        /// written.
        /// </summary>
        private void TextFormatter(string units, string desc)
        {
            m_Text = "";

            if (MinValue.HasValue && MaxValue.HasValue)
                m_Text += string.Format("{0} - {1} {2}\n", MinValue, MaxValue, units);
            else if (MinValue.HasValue || MaxValue.HasValue)
            {
                if (MinValue.HasValue)
                    m_Text += string.Format("> {0} {1}\n", MinValue, units);
                else if (MaxValue.HasValue)
                    m_Text += string.Format("< {0} {1}\n", MaxValue, units);
            }
            m_Text += desc;
        }
    }

    /// <summary>
    /// Bands go from highest to lowest. Because GetConclusion takes the first band that matches, a
    /// boundary value such as 0.5 lands in the band whose minimum it equals (ObviousDeformation).
    /// </summary>
    public class DFRCriterias_DF : ObservableCollection<DFRCriteria>
    {
        public DFRCriterias_DF()
        {
            Add(new DFRCriteria(DeformationType.SevereDeformation, 1, null, "%", "Investigate"));
            Add(new DFRCriteria(DeformationType.ObviousDeformation, 0.5, 1, "%", "Deteriorated"));
            Add(new DFRCriteria(DeformationType.SlightDeformation, 0.3, 0.5, "%", "Good"));
            Add(new DFRCriteria(DeformationType.NormalWinding, null, 0.3, "%", "As new"));
        }
    }

    public class DFRCriterias_Moisture : ObservableCollection<DFRCriteria>
    {
        public DFRCriterias_Moisture()
        {
            Add(new DFRCriteria(DeformationType.SevereDeformation, 3, null, "%", "Wet"));
            Add(new DFRCriteria(DeformationType.ObviousDeformation, 2, 3, "%", "Moderately wet"));
            Add(new DFRCriteria(DeformationType.SlightDeformation, 1, 2, "%", "Dry"));
            Add(new DFRCriteria(DeformationType.NormalWinding, null, 1, "%", "As new"));
        }
    }

    public class DFRCriterias_LiquidDF : ObservableCollection<DFRCriteria>
    {
        public DFRCriterias_LiquidDF()
        {
            Add(new DFRCriteria(DeformationType.SevereDeformation, 0.6, null, "%", "Deteriorated"));           
            Add(new DFRCriteria(DeformationType.ObviousDeformation, 0.06, 0.6, "%", "Service aged"));
            Add(new DFRCriteria(DeformationType.SlightDeformation, 0.006, 0.06, "%", "Good"));
            Add(new DFRCriteria(DeformationType.NormalWinding, null, 0.006, "%", "As new"));
        }
    }

    public class DFRAnalysisParameter
    {
        public string Title;
        public ObservableCollection<DFRCriteria> Criterias;
    }
    
    /// <summary>
    /// DFRAnalysis.Run reads entries 0, 1 and 2 by position, so this adding order must stay DF,
    /// moisture, liquid DF.
    /// </summary>
    public class DFRAnalysisParameters : ObservableCollection<DFRAnalysisParameter>
    {
        public DFRAnalysisParameters()
        {
            Add(new DFRAnalysisParameter() { Title = "% DF\n(50 Hz & 20C)", Criterias = new DFRCriterias_DF() });
            Add(new DFRAnalysisParameter() { Title = "Moisture\n%", Criterias = new DFRCriterias_Moisture() });
            Add(new DFRAnalysisParameter() { Title = "% Liquid DF\n(50 Hz & 25C)", Criterias = new DFRCriterias_LiquidDF() });
        }
    }

    public class MoistureAnalysisResult
    {
        public string ParamName { get; set; }
        public double? Value        { get; set; }
        public object ValueClr      { get; set; }

        public string GCriteria { get; set; }
        public string YCriteria { get; set; }
        public string OCriteria { get; set; }
        public string RCriteria { get; set; }
        
        /// <summary>
        /// The four texts are looked up by band type. Every criteria list passed in must therefore
        /// hold one entry of each of the four types with a non-null Deformation, or First throws.
        /// </summary>
        public MoistureAnalysisResult(DFRAnalysisParameter param, double? value)
        {
            ParamName = param.Title;
            
            Value = value;
            ValueClr = CorrelationAnalysis.DeformationTypeToColor(GetConclusion(value, param.Criterias));

            GCriteria = param.Criterias.First(arg => arg.Deformation.Type          == DeformationType.NormalWinding).Text;
            YCriteria = param.Criterias.First(arg => arg.Deformation.Type == DeformationType.SlightDeformation).Text;
            OCriteria = param.Criterias.First(arg => arg.Deformation.Type == DeformationType.ObviousDeformation).Text;
            RCriteria = param.Criterias.First(arg => arg.Deformation.Type == DeformationType.SevereDeformation).Text;
        }

        /// <summary>
        /// A value must be at least MinValue and below MaxValue, so the lower bound is inclusive
        /// and the upper bound exclusive. With the DF table, 0.283 fails the minimums 1, 0.5 and
        /// 0.3 and matches NormalWinding, which only needs a value below 0.3. A null value, or one
        /// that no band matches, gives NoData.
        /// </summary>
        private DeformationType GetConclusion(double? value, ObservableCollection<DFRCriteria> criterias)
        {
            if (value.HasValue == false)
                return DeformationType.NoData;

            foreach(var item in criterias)
            {
                if (item.MinValue.HasValue && value < item.MinValue)
                    continue;
                if (item.MaxValue.HasValue && value >= item.MaxValue)
                    continue;
                return item.Deformation.Type;
            }

            return DeformationType.NoData;
        }
    }

    public static class DFRAnalysis
    {
        private static DFRAnalysisParameters Parameters = new DFRAnalysisParameters();

        /// <summary>
        /// The subtracted term 1e-13/(2π·freq·8.854e-12) shrinks as freq grows; at 1 it is about
        /// 0.0018, so the result is about 2.198.
        /// </summary>
        private static double Eoil(double freq)
        {
            var p = Math.Pow(10, -13);
            var eps0 = 8.854 * Math.Pow(10, -12);
            var w = 2 * Math.PI * freq;
            return 2.2 - p / (w * eps0);
        }

        private static double w(double t, double freq)
        {
            var t0 = 20;
            var energia = 0.9;
            var k = 8.617 * Math.Pow(10, -5);
            return 2 * Math.PI * freq * Math.Exp(-(energia / k) * ((1 / (t + 273)) - (1 / (t0 + 273))));
        }

        private static double Epb(double freq)
        {
            return 1;
        }

        /// <summary>
        /// Produces one value per input frequency, in input order, from kcp·Epb +
        /// (1−kcp)/((1−kw)/Eoil + kw/Epb) with Epb fixed at 1. At 1 this gives 0.15 + 0.85/(0.364 +
        /// 0.2), about 1.657. An empty input gives an empty list.
        /// </summary>
        public static List<double> GetModelledSignal(List<double> freqs)
        {
            List<double> res = new List<double>();
            double kcp = 0.15;
            double kw = 0.2;
            foreach (double freq in freqs)
            {
                res.Add(kcp * Epb(freq) + (1 - kcp) / ((1 - kw) / Eoil(freq) + kw / Epb(freq)));
            }
            return res;
        }

        /// <summary>
        /// The values are fixed. With the tables above, 1.1 moisture grades as SlightDeformation (1
        /// to 2). 0.058 liquid DF also grades as SlightDeformation, because it is just under the
        /// 0.06 minimum of the next band.
        /// </summary>
        public static ObservableCollection<MoistureAnalysisResult> Run()
        {
            return new ObservableCollection<MoistureAnalysisResult>()
            {
                new MoistureAnalysisResult(Parameters[0], 0.283),
                new MoistureAnalysisResult(Parameters[1], 1.1),
                new MoistureAnalysisResult(Parameters[2], 0.058),
            };
        }
    }
}
