/*
 * Estimates a humidity value, plus Tg and capacitance at 50, from a VelneZo7 frequency sweep on
 * channel 1 or 2. Results go into a static list of three HumidityInfoCs indexed by channel number.
 * GetHumidity takes the sweep into log10 space and estimates the slope of Tg against frequency at
 * each inner point, using GetLaGrangeDif or a central difference. It takes the most negative slope
 * and extends that tangent to Tg = 10^-3; the crossing frequency feeds an empirical formula with a
 * temperature correction. Finally, GetLSM fits a line through the points on either side of 50, and
 * each call overwrites that channel's shared entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VelneZo
{
    public static class HmCalculation
    {
        public static List<HumidityInfoCs> Humidities { get; private set; }

        /// <summary>
        /// Entry 0 is created but GetHumidity writes only entries 1 and 2, so the list can be
        /// indexed directly by channel number.
        /// </summary>
        static HmCalculation()
        {
            Humidities = new List<HumidityInfoCs>();
            for (int j = 0; j < 3; j++)
            {
                Humidities.Add(new HumidityInfoCs());
            }
        }

        /// <summary>
        /// Метод ищет индекс последней точки, до которой приращение тангенса между соседними точками не уменьшается
        /// </summary>
        /// <param name="measurePoints">Список измеренных точек</param>
        /// <returns>Индекс последней точки, которая будет учтена при расчете</returns>
        private static int GetMaxPointNum(List<MeasurePoint> measurePoints)
        {
            // Returns the index just before the first step whose Tg increase is smaller than the
            // previous one. For Tg 1, 2, 4, 5 the steps are 1, 2, 1, so it returns 2. If the steps
            // never shrink, or the list is null or has fewer than two points, the result is 0.
            var dif = 0.0;
            var id = 0;
            if (measurePoints != null)
            {
                for (int i = 1; i < measurePoints.Count; i++)
                {
                    var count = measurePoints[i].Tg - measurePoints[i - 1].Tg;
                    if ((count - dif) >= 0)
                        dif = count;
                    else
                        return i - 1;
                }
            }

            return id;
        } 
        /// <summary>
        /// Метод, который высчитывает параметры прямой методом наименьших квадратов
        /// </summary>
        /// <param name="measurePoints">Список измеренных точек</param>
        /// <param name="k">K коэффициент прямой Y=Kx+b</param>
        /// <param name="b">B коэффициент прямой Y=Kx+b</param>
        /// <returns>True в случае успешного расчета, false при ошибке во время расчета</returns>
        private static bool GetLSM(List<System.Windows.Point> measurePoints, out double k, out double b)
        {
            // Uses the sums of x, y, xy and x²: k = (Σx·Σy − n·Σxy)/((Σx)² − n·Σx²) and b = (Σy −
            // k·Σx)/n. For (45, 0.3) and (55, 0.5), k = (80 − 82)/(10000 − 10100) = 0.02 and b =
            // −0.6, so x = 50 gives 0.4.
            k = b = 0.0;
            var count = measurePoints.Count;
            var s = 0.0;
            var s1 = 0.0;
            var s2 = 0.0;
            var s3 = 0.0;
            var s13 = 0.0;

            if (count == 0)
                return false;
            try
            {
                for (int i = 0; i < count; i++)
                {
                    s += measurePoints[i].X;
                    s1 += measurePoints[i].Y;
                    s2 += measurePoints[i].X * measurePoints[i].Y;
                    s3 += Math.Pow(measurePoints[i].X, 2);
                }
                s13 = Math.Pow(s, 2);
                k = (s * s1 - count * s2) / (s13 - count * s3);
                b = (s1 - k * s) / count;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Interpolates linearly along the line through both points. When the two points share an
        /// X, y stays 0 and true is still returned.
        /// </summary>
        private static bool GetYbyTwoPoints(System.Windows.Point Point1, System.Windows.Point Point2, double x, out double y)
        {
            y = 0;
            try
            {
                var fi = Point2.X - Point1.X;
                if (fi != 0)
                    y = (x - Point1.X) * (Point2.Y - Point1.Y) / fi + Point1.Y;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns false when any two frequencies are equal, which makes GetHumidity fall back to a
        /// central difference. Otherwise dif is the sum of four terms built from the three Tg
        /// values and their frequency differences.
        /// </summary>
        private static bool GetLaGrangeDif(MeasurePoint p0, MeasurePoint p1, MeasurePoint p2, out double dif)
        {
            dif = 0;
            try
            {
                if (p0.Freq != p1.Freq && p0.Freq != p2.Freq && p1.Freq != p2.Freq)
                {
                    var a = ((p1.Freq - p2.Freq) * p0.Tg) / ((p0.Freq - p1.Freq) * (p0.Freq - p2.Freq));
                    var b = p1.Tg / (-p0.Freq + p1.Freq);
                    var c = p1.Tg / (p1.Freq - p2.Freq);
                    var d = ((-p0.Freq + p1.Freq) * p2.Tg) / ((-p0.Freq + p2.Freq) * (-p1.Freq + p2.Freq));
                    dif = a + b + c + d;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Works only for VelneZo7 data on channel 1 or 2 that is not grounded. In that case the
        /// shared Humidities entry for the channel is updated and returned. In every other case a
        /// new empty object is returned and nothing is stored.
        /// </summary>
        public static HumidityInfoCs GetHumidity(int chNUm, Measurement measurement)
        {
            var hm = 0.0;
            if (measurement.Type == DataType.VelneZo7)
            {
                if (!measurement.IsChGrounded(chNUm))
                {
                    // A channel outside 1–2, or data of another type, skips all calculation. For a
                    // bad channel an empty object is returned further down.
                    if (((chNUm > 0) && (chNUm < 3)) && (measurement.Data is Velnezo7Measure))
                    {
                        var sourcePoints = measurement.GetSignal(chNUm);
                        var measurePoints = new List<MeasurePoint>();
                        sourcePoints.Sort();
                        for (int i = 0; i < sourcePoints.Count; i++)
                        {
                            // From here on Freq, Tg and C hold log10 values, so the slopes below
                            // are log-log slopes. Ampl, Phase and Imp are copied unchanged.
                            measurePoints.Add(new MeasurePoint(sourcePoints[i].Ampl, 
                                                              Math.Log10(sourcePoints[i].Freq),
                                                              sourcePoints[i].Phase,
                                                              sourcePoints[i].Imp, 
                                                              Math.Log10(sourcePoints[i].Tg), 
                                                              Math.Log10(sourcePoints[i].C)));
                        }
                        //определить все производные по лагранжу
                        var prozl = new List<double>();
                        // prozl[i − 1] belongs to measurePoints[i]. A sweep with fewer than three
                        // points leaves prozl empty and skips the humidity step.
                        for (int i = 1; i < sourcePoints.Count - 1; i++)
                        {
                            double prz;
                            if (GetLaGrangeDif(measurePoints[i - 1], measurePoints[i], measurePoints[i + 1], out prz))
                                prozl.Add(prz);
                            else
                            {
                                var dif = measurePoints[i + 1].Tg - measurePoints[i - 1].Tg;
                                var dif1 = measurePoints[i + 1].Freq - measurePoints[i - 1].Freq;
                                if (dif1 != 0)
                                    prozl.Add(dif / dif1);
                            }
                        }
                        if (prozl.Count > 0)
                        {
                            // The comparison is strict, so on equal slopes the first one wins.
                            int indizg = 0;
                            var prmmin = double.MaxValue;
                            for (int i = 0; i < prozl.Count; i++)
                            {
                                if (prozl[i] < prmmin)
                                {
                                    indizg = i;
                                    prmmin = prozl[i];
                                }
                            }
                            var prm = prozl[indizg];
                            // This is the intercept of the tangent at measurePoints[indizg + 1],
                            // the point that prozl[indizg] was computed for.
                            var b = measurePoints[indizg + 1].Tg - measurePoints[indizg + 1].Freq * prm;
                            // dsg is −3, the log10 of 0.001, and point is the log10 frequency
                            // where the tangent reaches it. A slope of −0.5 with b = −2 gives (−3
                            // + 2)/−0.5 = 2, which is 100 in linear terms.
                            var dsg = Math.Log10(Math.Pow(10, -3));
                            var point = (dsg - b) / prm;

                            var p = new MeasurePoint(0, point, 0, 0, dsg, 0);

                            Humidities[chNUm].FreqPoint.PLog = p;
                            if (p.Freq != 0)
                            {
                                // Dividing by log10(e) turns the log10 frequency into a natural
                                // log, so hm = 0.5109·ln f − 0.3646. Both branches of the
                                // temperature step equal hm − (temp − 20)/20: a temp of 30 lowers
                                // hm by 0.5, and a temp of 10 raises it by 0.5.
                                hm = 0.5109 * p.Freq / (Math.Log10(Math.Exp(1))) - 0.3646;
                                var temp = (measurement.Data as Velnezo7Measure).header.Tenv;
                                hm = (temp > 20) ? hm - (temp - 20) / 20 : hm + (20 - temp) / 20;
                                Humidities[chNUm].Humidity = hm;
                                Humidities[chNUm].Tenv = temp;
                                Humidities[chNUm].CalcHumidity = hm;
                                Humidities[chNUm].ErrorMessage = "Расчет прошел без ошибок.";
                                Humidities[chNUm].dTg_dFreq = prm;
                                Humidities[chNUm].b = b;
                                Humidities[chNUm].FreqPoint.PLog = p;
                            }
                            else
                                Humidities[chNUm].ErrorMessage += " Частота = 0 при экстерполяции прямой Tg=10^-3!";
                        }
                        //расчет активной составляющей тангенса
                        int j = -1, k = -1;
                        // j ends as the last point at or below 45.2, and k as the first point at
                        // or above 54.8. Both branches of the inner if leave the loop once k is
                        // found, and points strictly between the two limits are never picked.
                        for (int i = 0; i < sourcePoints.Count; i++)
                        {
                            if (sourcePoints[i].Freq <= 45.2)
                                j = i;
                            else if ((sourcePoints[i].Freq >= 54.8) && (k == -1))
                            {
                                k = i;
                                if (i + 1 >= sourcePoints.Count)
                                    break;
                                else
                                    break;
                            }
                        }

                        if ((k >= 0) && (j >= 0))
                        {
                            var tgPoints = new List<System.Windows.Point>();
                            var capPoints = new List<System.Windows.Point>();
                            tgPoints.Add(new System.Windows.Point(sourcePoints[j].Freq, sourcePoints[j].Tg));
                            tgPoints.Add(new System.Windows.Point(sourcePoints[k].Freq, sourcePoints[k].Tg));
                            capPoints.Add(new System.Windows.Point(sourcePoints[j].Freq, sourcePoints[j].C));
                            capPoints.Add(new System.Windows.Point(sourcePoints[k].Freq, sourcePoints[k].C));

                            double prm = 0;
                            double B = 0;
                            // The fit runs on raw values, not logs. With two points it is the line
                            // through both, evaluated at x = 50; −1 marks a failed fit.
                            Humidities[chNUm].Tg50Hz = (GetLSM(tgPoints, out prm , out B))? prm * 50 + B : -1;
                            // Divides by 0.6449·e^(0.0221·Tenv) only when Tenv is between 10 and
                            // 70. At 20 the divisor is about 1.003, so the value barely changes.
                            // Tenv comes from the stored entry, which the humidity step updates
                            // only when it succeeds.
                            Humidities[chNUm].Tg50Hz20 = (Humidities[chNUm].Tenv >= 10f && Humidities[chNUm].Tenv <= 70f) ? Humidities[chNUm].Tg50Hz / (0.6449 * Math.Exp(0.0221 * Humidities[chNUm].Tenv)) : Humidities[chNUm].Tg50Hz;
                            var cap = (GetLSM(capPoints, out prm, out B)) ? prm * 50 + B : -1;
                            Humidities[chNUm].Cap50Hz = (cap != -1) ? cap * Math.Pow(10, 12) : cap;
                        }
                    }

                    if ((chNUm <= 0) || (chNUm >= 3))
                        return new HumidityInfoCs();

                    // Clamps hm to 0.2–5, and maps NaN or infinity to 0.2. When the humidity step
                    // did not run, hm is still 0 and becomes 0.2. Only the clamped value is
                    // written to Humidity; CalcHumidity keeps the unclamped one.
                    if ((Double.IsNaN(hm)) || (Double.IsInfinity(hm)))
                        hm = 0.2;
                    else if (hm < 0.2)
                        hm = 0.2;
                    else if (hm > 5)
                        hm = 5;

                    Humidities[chNUm].Humidity = hm;

                    return Humidities[chNUm];
                }
                return new HumidityInfoCs();
            }
            return new HumidityInfoCs();
        }
    }
}
