/*
 * Defines a measured frequency point, a derivative holder for it, and a humidity calculation that
 * works on lists of such points. MeasurePoint stores amplitude, frequency, phase and impedance,
 * and in its longer form also Tg and C; it caches base-10 logarithms and sorts by frequency.
 * HmCalculation.GetHumidity drives the calculation. It sorts one channel's points, uses GetMaxFlux
 * and GetLaGrangeDif to choose a band, and takes the points nearest that band's ends through
 * GetPointsNearFreq and GetPointNearFreq. It extrapolates log Tg to -4, turns the crossing's log
 * frequency into a clamped humidity value, then uses GetLSM to estimate Tg and C at 50 Hz.
 * HmInfoPoint and HumidityPoint are serializable holders that keep points in log form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VelneZo
{
    /// <summary>
    /// Every setter is private, so after construction the cached logarithms stay consistent with
    /// the values they come from.
    /// </summary>
    [Serializable]
    public class MeasurePoint : IComparable<MeasurePoint>
    {
        // свойства точки
        public double Ampl { get; private set; }
        public double Freq { get; private set; }
        /// <summary>
        /// Base-10 log of Freq, set only when Freq is not zero and otherwise left at 0; for
        /// example, Freq 100 gives 2, and a negative Freq gives NaN.
        /// </summary>
        public double FreqLog { get; private set; }
        public double Phase { get; private set; }
        public double Imp { get; private set; }
        public double Tg { get; private set; }
        /// <summary>
        /// Set only by the six-argument constructor and only for a non-zero Tg; the four-argument
        /// constructor leaves both Tg and TgLog at 0.
        /// </summary>
        public double TgLog { get; private set; }
        public double C { get; private set; }
        /// <summary>
        /// Base-10 log of C, set the same way as TgLog: only by the longer constructor and only
        /// when C is not zero.
        /// </summary>
        public double CLog { get; private set; }

        /// <summary>
        /// Точка измерений.
        /// </summary>
        /// <param name="ampl">Амплитуда. [дБ] величина [0,..]</param>
        /// <param name="freq">Частота. [Гц]</param>
        /// <param name="phase">Фаза. [град]</param>
        /// <param name="imp">Импеданс. [Ом]</param>
        public MeasurePoint(double ampl, double freq, double phase, double imp)
        {
            Ampl = ampl;
            Freq = freq;
            if(Freq !=0) FreqLog = Math.Log10(Freq);
            Phase = phase;
            Imp = imp;
        }
        /// <summary>
        /// Точка измерений.
        /// </summary>
        /// <param name="ampl">Амплитуда. [дБ] величина [0,..]</param>
        /// <param name="freq">Частота. [Гц]</param>
        /// <param name="phase">Фаза. [град]</param>
        /// <param name="imp">Импеданс. [Ом]</param>
        /// <param name="tg">Тангенс диэлектрических потерь. [%]</param>
        /// <param name="c">Емкость. [нФ]</param>
        public MeasurePoint(double ampl, double freq, double phase, double imp, double tg, double c):this(ampl, freq, phase, imp)
        {
            Tg = tg;
            if(Tg!=0) TgLog = Math.Log10(Tg);
            C = c;
            if(C!=0) CLog = Math.Log10(C);
        }
        /// <summary>
        /// Сравнение по частоте
        /// </summary>
        public int CompareTo(MeasurePoint other)
        {
            //сравнение по частоте (пустую точку считаем 0гц т.е. наименьшей)
            if (this.Freq == 0 && other.Freq == 0) return 0;
            // A zero frequency sorts before every non-zero one, negative ones included, which a
            // plain numeric comparison would place first.
            if (this.Freq == 0) return -1;
            if (other.Freq == 0) return 1;
            return this.Freq.CompareTo(other.Freq);
        }
    }
    /// <summary>
    /// Класс содержит точку измерений и значение производной в данной точке
    /// </summary>
    public class FluxPoint
    {
        /// <summary>
        /// Точка измерений
        /// </summary>
        public MeasurePoint Point { get; private set; }
        /// <summary>
        /// Значение производной для данной точки.
        /// </summary>
        public double Fluxion { get; set; }
        /// <summary>
        /// Fluxion starts at 0 and is filled in by GetMaxFlux when a derivative can be computed for
        /// this point.
        /// </summary>
        public FluxPoint(MeasurePoint point)
        {
            Point = point;
        }
    }
    /// <summary>
    /// Вычисления для определения влагосодержания
    /// </summary>
    public static class HmCalculation
    {
        /// <summary>
        /// Определить количество точек с отсутствующими значениями после 20 Гц
        /// </summary>
        /// <param name="measurePoints">Список эл. точек.</param>
        /// <returns>Количество точек с отсутствующими значениями.</returns>
        static int GetMaxPointNum(List<MeasurePoint> measurePoints)
        {
            // Walks consecutive Tg steps and returns the index just before the first step that is
            // smaller than the largest step seen so far; Tg 1, 2, 4, 5 gives steps 1, 2, 1 and
            // returns 2. It returns 0 for a null, empty or one-point list, when the steps never
            // shrink, or when the first step is negative.
            double deltha = 0;  //разница по оси Y между и предыдущей точками.
            double maxdeltha = 0;//разница по оси Y между последней точкой и текущей
            int maxPointNum = 0;//индекс последней точки
            if (measurePoints != null)
            {
                for (int i = 1; i < measurePoints.Count; i++)
                {
                    deltha = measurePoints[i].Tg - measurePoints[i - 1].Tg;
                    if (deltha - maxdeltha >= 0)
                        maxdeltha = deltha;
                    else
                        return maxPointNum = i - 1;
                }
            }
            return maxPointNum;
        }
        /// <summary>
        /// Вычисления угла напр. и св. члена прямой для 2-х точек
        /// </summary>
        /// <param name="measurePoints">Список точек</param>
        /// <param name="k">угол напр.</param>
        /// <param name="b">св. член</param>
        /// <returns>Возвращает уголов напр. и св. член</returns>
        static bool GetLSM(List<Point> measurePoints, out double k, out double b)
        {
            // Least-squares line y = kx + b: k = (ΣxΣy − nΣxy)/((Σx)² − nΣx²), b = (Σy − kΣx)/n.
            // For (0,1) and (2,5): Σx=2, Σy=6, Σxy=10, Σx²=4, so k = (12−20)/(4−8) = 2 and b =
            // (6−4)/2 = 1.
            k = b = 0;
            int n = measurePoints.Count;
            double SumX = 0;
            double SumY = 0;
            double SumXY = 0;
            double kSum = 0;
            double SumX2 = 0;
            // An empty list returns false, with k and b left at zero.
            if (n == 0)
            {
                return false;
            }
            try
            {
                for (int i = 0; i < n; i++)
                {
                    SumX += measurePoints[i].X;
                    SumY += measurePoints[i].Y;
                    SumXY += measurePoints[i].X * measurePoints[i].Y;
                    SumX2 += Math.Pow(measurePoints[i].X, 2);
                }
                kSum = Math.Pow(SumX, 2);
                // If every X is equal, the denominator is zero; double division does not throw, so
                // k becomes infinite or NaN and true is still returned.
                k = ((SumX * SumY) - (n * SumXY)) / (kSum - (n * SumX2));
                b = (SumY - (k * SumX)) / n;
                return true;
            }
            catch (Exception err)
            {
                // Any exception is shown to the user in an error message box titled with the
                // Attention resource, and false is returned.
                MessageBox.Show(err.Message, VelneZo.Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        /// <summary>
        /// Вычисления ординаты по двум точкам
        /// </summary>
        /// <param name="Point1">первая точка</param>
        /// <param name="Point2">вторая точка</param>
        /// <param name="x">абсцисса</param>
        /// <param name="y">ордината</param>
        static bool GetYbyTwoPoints(Point Point1, Point Point2, double x, out double y)
        {
            // Linear interpolation y = (x − x1)(y2 − y1)/(x2 − x1) + y1; for (1,2), (3,6) and x =
            // 2 it gives 4. When both X values are equal, y stays 0 and true is still returned.
            y = 0;
            try
            {
                double den = (Point2.X - Point1.X);
                if (den != 0) y = (x - Point1.X) * (Point2.Y - Point1.Y) / den + Point1.Y;
                return true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, VelneZo.Properties.Resources.Attention, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        /// <summary>
        /// Вычисление производной в заданной точке по формуле Лагранжа
        /// </summary>
        /// <param name="p0">Предыдущая точка</param>
        /// <param name="p1">Текущая</param>
        /// <param name="p2">Следующая</param>
        /// <param name="dif">Производная в точке</param>
        static bool GetLaGrangeDif(MeasurePoint p0, MeasurePoint p1, MeasurePoint p2, out double dif)
        {
            // Computes the derivative at the middle node of the parabola through the three
            // (FreqLog, TgLog) points; a and d are the outer nodes' terms, and b + c is the middle
            // node's. For x = 0, 1, 2 and y = 0, 1, 4 the terms are 0, 1, −1 and 2, which sum to
            // 2, the slope of x² at 1.
            dif = 0;
            try
            {
                // Any two equal log frequencies would put a zero in a denominator, so that case
                // returns false with dif left at 0; a null point throws inside the try and also
                // yields false.
                if ((p0.FreqLog != p1.FreqLog)&&(p0.FreqLog != p2.FreqLog)&&(p1.FreqLog != p2.FreqLog))
                {
                    double a = (p1.FreqLog - p2.FreqLog) * p0.TgLog / ((p0.FreqLog - p1.FreqLog) * (p0.FreqLog - p2.FreqLog));
                    double b = p1.TgLog / (-p0.FreqLog + p1.FreqLog);
                    double c = p1.TgLog / (p1.FreqLog - p2.FreqLog);
                    double d = (-p0.FreqLog + p1.FreqLog) * p2.TgLog / ((-p0.FreqLog + p2.FreqLog) * (-p1.FreqLog + p2.FreqLog));
                    dif = a + b + c + d;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Возвращает номер ближайщей к заданной частоте точке в списке.
        /// </summary>
        /// <param name="Freq">Заданная частота</param>
        /// <param name="measurePoints">Список измерительных точек</param>
        /// <returns>Номер точки в списке</returns>
        public static int GetPointNearFreq(double Freq, List<MeasurePoint> measurePoints)
        {
            // LowNum ends as the last index whose frequency is at or below the target, and HighNum
            // as the first index above it; in an ascending list these bracket the target. The two
            // can be equal only when both stay -1.
            int LowNum = -1;
            int HighNum = -1;
            double LowFDelta = double.MaxValue;
            double HighFDelta = double.MaxValue;
            if (measurePoints != null)
            {
                if (measurePoints.Count > 0)
                {
                    for (int i = 0; i < measurePoints.Count; i++)
                    {
                        if (measurePoints[i].Freq <= Freq)
                            LowNum = i;
                        if ((measurePoints[i].Freq > Freq) && (HighNum < 0))
                            HighNum = i;
                    }
                    if (LowNum != HighNum)
                    {
                        if (LowNum != -1)
                            LowFDelta = Math.Log10(Freq) - Math.Log10(measurePoints[LowNum].Freq);
                        if (HighNum != -1)
                            HighFDelta = Math.Log10(measurePoints[HighNum].Freq) - Math.Log10(Freq);
                        // A target exactly at the log midpoint of its two neighbours makes both
                        // distances equal and returns -1; an exact match gives a low distance of 0
                        // and returns that point.
                        if (LowFDelta != HighFDelta)
                        {
                            if (LowFDelta <= HighFDelta) return LowNum;
                            else return HighNum;
                        }
                        else
                        {
                            Console.WriteLine(string.Format("DataTree.cs->GetPointNearFreq: Не смогли найти точки вблизи частоты {0}", Freq));
                            return -1;
                        }
                    }
                    else
                        Console.WriteLine(string.Format("DataTree.cs->GetPointNearFreq: не смогли найти 2 точки вблизи частоты {0}", Freq));
                }
                else
                    Console.WriteLine(string.Format("DataTree.cs->GetPointNearFreq: нет точек для поиска вблизи частоты {0}", Freq));
            }
            else
                Console.WriteLine(string.Format("DataTree.cs->GetPointNearFreq: нет точек для поиска вблизи частоты {0}", Freq));
            return -1;
        }
        /// <summary>
        /// Заполняет свойства точек ближайших к заданным частотам. Lim1 &lt; Freq1 &lt; Freq2 &lt; Lim2
        /// </summary>
        /// <param name="measurePoints">Список точек</param>
        /// <param name="freq1">Частота 1</param>
        /// <param name="lim1">Предельыне значения для частоты 1</param>
        /// <param name="freq2">Частота 2</param>
        /// <param name="lim2">Предельыне значения для частоты 2</param>
        /// <param name="point1">Точка 1</param>
        /// <param name="point2">Точка 2</param>
        /// <returns>False в случае проблем</returns>
        public static bool GetPointsNearFreq(List<MeasurePoint> measurePoints, double freq1, double lim1, double freq2, double lim2, out MeasurePoint point1, out MeasurePoint point2)
        {
            // Both output points stay null unless the method returns true.
            int Point1Num, Point2Num;
            point1 = null;
            point2 = null;
            if (measurePoints != null)
            {
                if (measurePoints.Count > 0)
                {
                    // The first point must lie at or below lim1 and the last at or above lim2; in
                    // a sorted list this means the sweep covers both band ends, for example 0.011
                    // and 0.09 Hz for GetHumidity's lower band.
                    if ((measurePoints[0].Freq <= lim1) && (measurePoints[measurePoints.Count - 1].Freq >= lim2))
                    {
                        Point1Num = GetPointNearFreq(freq1, measurePoints);
                        Point2Num = GetPointNearFreq(freq2, measurePoints);
                        if ((Point1Num >= 0) && (Point2Num >= 0))
                        {
                            point1 = measurePoints[Point1Num];
                            point2 = measurePoints[Point2Num];
                            return true;
                        }
                        else
                            Console.WriteLine(string.Format("DataTree.cs->GetPointsNearFreq: не смогли найти 2 точки вблизи частот {0} - {1}", freq1, freq2));
                    }
                    else
                        Console.WriteLine("DataTree.cs->GetPointsNearFreq: недостаточно данных для расчета влагосодержания.");
                }
                else
                    Console.WriteLine(string.Format("DataTree.cs->GetPointsNearFreq: нет списка точек для посика вблизи частот {0} - {1}", freq1, freq2));
            }
            else
                Console.WriteLine(string.Format("DataTree.cs->GetPointsNearFreq: нет списка точек для посика вблизи частот {0} - {1}", freq1, freq2));
            return false;
        }
        /// <summary>
        /// Возвращает максимальную производную в диапазоне точек
        /// minFreq &lt; maxFreq
        /// </summary>
        static bool GetMaxFlux(List<MeasurePoint> measurePoints, double minFreq, double maxFreq, out double maxFlux)
        {
            // maxFlux stays double.MinValue if no derivative can be computed.
            maxFlux = double.MinValue;
            List<FluxPoint> flPoints = new List<FluxPoint>();
            // At least three points overall and a non-empty frequency range are required before
            // any filtering.
            if ((measurePoints != null) && (measurePoints.Count >= 3))
            {
                if (minFreq != maxFreq)
                {
                    foreach (MeasurePoint item in measurePoints)
                    {
                        // Both ends are inclusive; the selected points keep list order, so
                        // neighbours in flPoints are neighbours in frequency only if the input is
                        // sorted.
                        if ((item.Freq >= minFreq) && (item.Freq <= maxFreq))
                        {
                            flPoints.Add(new FluxPoint(item));
                        }
                    }
                    if (flPoints.Count >= 3)
                    {
                        double dif;
                        // Only interior points get a derivative, since each needs a neighbour on
                        // both sides; a point whose three-point derivative fails keeps Fluxion 0
                        // and does not count toward the maximum.
                        for (int i = 1; i < flPoints.Count - 1; i++)
                        {
                            if (GetLaGrangeDif(flPoints[i - 1].Point, flPoints[i].Point, flPoints[i + 1].Point, out dif))
                            {
                                flPoints[i].Fluxion = dif;
                                maxFlux = (dif > maxFlux) ? dif : maxFlux;
                            }
                        }
                        // True is returned whenever three or more points fall in range, even if
                        // every derivative failed and maxFlux is still double.MinValue.
                        return true;
                    }
                    else
                        Console.WriteLine(string.Format("DataTree.cs->GetMaxFlux: недостаточное количество точек для расчета производной по ла-гранжу, точек {0}, необходимо 3.", flPoints.Count));
                }
                else
                    Console.WriteLine(string.Format("DataTree.cs->GetMaxFlux: левая и правая частоты в диапазоне совпадают minFreq={0}, maxFreq={1}.", minFreq, maxFreq));
            }
            else
                Console.WriteLine("DataTree.cs->GetMaxFlux: не корректный диапазон точек, или точек меньше 3.");
            return false;
        }
        /// <summary>
        /// Получить влагосодержание
        /// </summary>
        /// <param name="humidityInfo">Данные влагосодержания</param>
        /// <param name="chNUm">Номер канала</param>
        /// <param name="measurement">Измерение</param>
        public static void GetHumidity(HumidityInfoCs humidityInfo, int chNUm, Measurement measurement)
        {
            double Hm = 0;
            MeasurePoint point1 = null;
            MeasurePoint point2 = null;
            if (humidityInfo != null)
            {
                if (measurement.Type == DataType.VelneZo7)
                {
                    // For any ungrounded channel of a VelneZo7 measurement, Humidity is always
                    // written by the clamp below, even when the channel-number or data-type check
                    // fails; in that case Hm is still 0 and is stored as 0.2.
                    if (!measurement.IsChGrounded(chNUm))
                    {
                        if ((chNUm > 0) && (chNUm < 3))
                        {
                            if (measurement.Data is Velnezo7Measure)
                            {
                                humidityInfo.Tenv = (measurement.Data as Velnezo7Measure).header.Tenv;
                                // The message is reset here so that each failure below appends its
                                // own text to an empty string.
                                humidityInfo.ErrorMessage = string.Empty;
                                {
                                    List<MeasurePoint> mpnts = measurement.GetSignal(chNUm);
                                    // Sorting by frequency (see CompareTo) is needed because the
                                    // band-end checks and the nearest-point search both rely on
                                    // ascending order.
                                    mpnts.Sort();

                                    double TgMaxFlux = Double.MinValue;
                                    // The largest slope of log Tg against log frequency between
                                    // 0.01 and 1 Hz picks the band. A slope of at most 0.1 uses
                                    // the points near 0.01 and 0.1 Hz; a larger slope uses the
                                    // points near 0.1 and 1 Hz.
                                    if (GetMaxFlux(mpnts, 0.01, 1, out TgMaxFlux))
                                    {
                                        double Freq1 = 0;
                                        double FreqLim1 = 0;
                                        double Freq2 = 0;
                                        double FreqLim2 = 0;

                                        if (TgMaxFlux <= 0.1)
                                        {
                                            // Each lim sits just inside its band end, so a sweep
                                            // that reaches close to that end is accepted by
                                            // GetPointsNearFreq.
                                            Freq1 = 0.01;
                                            FreqLim1 = 0.011;
                                            Freq2 = 0.1;
                                            FreqLim2 = 0.09;
                                        }
                                        else
                                        {
                                            Freq1 = 0.1;
                                            FreqLim1 = 0.11;
                                            Freq2 = 1;
                                            FreqLim2 = 0.9;
                                        }
                                        if (GetPointsNearFreq(mpnts, Freq1, FreqLim1, Freq2, FreqLim2, out point1, out point2))
                                        {
                                            // LgTg10 is log10(10^-4) = -4. The line through the
                                            // two points in (FreqLog, TgLog) is solved for the log
                                            // frequency where log Tg equals -4; points (-2, -2)
                                            // and (-1, -3) give (-4+2)/(-3+2)·1 − 2 = 0.
                                            double LgTg10 = Math.Log10(Math.Pow(10, -4));
                                            double TgKrLog = (LgTg10 - point1.TgLog) / (point2.TgLog - point1.TgLog) * (point2.FreqLog - point1.FreqLog) + (point1.FreqLog);
                                            // Freq and Tg of this point hold base-10 logs, namely
                                            // the crossing's log frequency and -4;
                                            // HmInfoPoint.PLine raises ten to them to recover the
                                            // linear values.
                                            MeasurePoint PLog = new MeasurePoint(0, TgKrLog, 0, 0, LgTg10, 0);
                                            humidityInfo.FreqPoint.PLog = PLog;
                                            // When the stored log frequency is exactly zero, the
                                            // formula is skipped, Hm stays 0 and the clamp below
                                            // turns it into 0.2.
                                            if (humidityInfo.FreqPoint.PLog.Freq != 0)
                                            {
                                                // Dividing by log10(e) turns the base-10 log into a
                                                // natural log, so Hm = 0.5109·ln f − 0.3646; a
                                                // crossing at log f = 1 gives 0.5109·2.3026 − 0.3646
                                                // ≈ 0.812.
                                                Hm = ((0.5109 * (humidityInfo.FreqPoint.PLog.Freq)) / Math.Log10(Math.Exp(1))) - 0.3646;
                                                // The temperature correction is (Tenv − 20)/20: it
                                                // is subtracted above 20 degrees and added at or
                                                // below 20.
                                                if (humidityInfo.Tenv > 20)
                                                    Hm = Hm - (humidityInfo.Tenv - 20) / 20;
                                                else
                                                    Hm = Hm + (20 - humidityInfo.Tenv) / 20;
                                                // CalcHumidity keeps the uncorrected-by-clamp value,
                                                // while Humidity is overwritten below with the
                                                // clamped result.
                                                humidityInfo.Humidity = Hm;
                                                humidityInfo.CalcHumidity = Hm;
                                                humidityInfo.ErrorMessage = "Расчет прошел без ошибок.";
                                                humidityInfo.DTg_dFreq = 0;
                                                humidityInfo.B = 0;
                                                humidityInfo.FreqPoint.PLog = PLog;
                                            }
                                            else
                                                humidityInfo.ErrorMessage += " Частота = 0 при экстерполяции прямой Tg=10^-4!";
                                        }
                                        else
                                        {
                                            // Double.Epsilon is the only value the clamp below
                                            // leaves under 0.2, so Humidity holding it marks a
                                            // calculation that could not run.
                                            Hm = Double.Epsilon;
                                            humidityInfo.ErrorMessage += " Не смогли найти максимальную производную в диапазоне частот!";
                                        }
                                    }
                                    else
                                    {
                                        Hm = Double.Epsilon;
                                        humidityInfo.ErrorMessage += " Не достаточно данных для расчета влагосодержания!";
                                    }
                                    // Finds the last point at or below 49 Hz and the first at or
                                    // above 51 Hz, which bracket 50 Hz in the sorted list; points
                                    // between 49 and 51 Hz are passed over. This part runs whether
                                    // or not the humidity step succeeded.
                                    int lFreq50HzNum = -1;
                                    int rFreq50HzNum = -1;

                                    for (int i = 0; i < mpnts.Count; i++)
                                    {
                                        if (mpnts[i].Freq <= 49)
                                            lFreq50HzNum = i;
                                        else if ((mpnts[i].Freq >= 51) && (rFreq50HzNum == -1))
                                        {
                                            rFreq50HzNum = i;
                                            break;
                                        }
                                    }
                                    if (((rFreq50HzNum >= 0) && (lFreq50HzNum >= 0)))
                                    {
                                        double TgK = 0;
                                        double TgB = 0;
                                        double CapK = 0;
                                        double CapB = 0;

                                        List<Point> lPointTg = new List<Point>();
                                        List<Point> lPointCap = new List<Point>();
                                        // A least-squares fit through two points is the line
                                        // through both, which is then evaluated at 50 Hz; Tg50Hz
                                        // becomes -1 only if GetLSM reports failure.
                                        lPointTg.Add(new Point(mpnts[lFreq50HzNum].Freq, mpnts[lFreq50HzNum].Tg));
                                        lPointTg.Add(new Point(mpnts[rFreq50HzNum].Freq, mpnts[rFreq50HzNum].Tg));
                                        lPointCap.Add(new Point(mpnts[lFreq50HzNum].Freq, mpnts[lFreq50HzNum].C));
                                        lPointCap.Add(new Point(mpnts[rFreq50HzNum].Freq, mpnts[rFreq50HzNum].C));
                                        if (GetLSM(lPointTg, out TgK, out TgB))
                                        { humidityInfo.Tg50Hz = TgK * 50 + TgB; }
                                        else humidityInfo.Tg50Hz = -1;

                                        // Between 10 and 70 degrees, Tg50Hz is divided by
                                        // 0.6449·e^(0.0221·Tenv); at 20 degrees the divisor is
                                        // about 1.003. Outside that range the value is copied
                                        // unchanged.
                                        if (humidityInfo.Tenv >= 10 && humidityInfo.Tenv <= 70)
                                            humidityInfo.Tg50Hz20 = humidityInfo.Tg50Hz / (0.6449 * Math.Exp(0.0221 * humidityInfo.Tenv));
                                        else
                                            humidityInfo.Tg50Hz20 = humidityInfo.Tg50Hz;
                                        // CapB is reused to hold C at 50 Hz; a failed fit leaves
                                        // -1, which is copied through as is, and any other value
                                        // is multiplied by 10^12 into Cap50Hz.
                                        if (GetLSM(lPointCap, out CapK, out CapB))
                                            CapB = CapK * 50 + CapB;
                                        else
                                            CapB = -1;
                                        if (CapB != -1)
                                            humidityInfo.Cap50Hz = CapB * Math.Pow(10, 12);
                                        else
                                            humidityInfo.Cap50Hz = CapB;
                                    }
                                }
                            }
                        }
                        // NaN, infinity, zero or below, and anything between Double.Epsilon and
                        // 0.2 become 0.2, and values above 5 become 5, so Humidity ends in [0.2,
                        // 5] apart from the Epsilon failure marker.
                        if (Double.IsNaN(Hm) || Double.IsInfinity(Hm))
                            Hm = 0.2;
                        else
                        {
                            if ((Hm > Double.Epsilon) && (Hm < 0.2))
                                Hm = 0.2;
                            else if (Hm <= 0)
                                Hm = 0.2;
                            else if (Hm > 5)
                                Hm = 5;
                        }
                        humidityInfo.Humidity = Hm;
                        return;
                    }
                }
            }
            else
                humidityInfo = new HumidityInfoCs();
        }
    }

    /// <summary>
    /// Данные точки. Измеренные значения для частот: 0,01 Гц, 0,1 Гц, 1 Гц(при наличии).
    /// </summary>
    [Serializable]
    public class HmInfoPoint
    {
        /// <summary>
        /// Измерительная точка с логарифмированными данными.
        /// </summary>
        public MeasurePoint PLog { get; set; }
        /// <summary>
        /// Измерительная точка с неформатированными данными.
        /// </summary>
        public MeasurePoint PLine
        {
            get
            {
                // Converts PLog back by raising ten to Freq and Tg; for example, a stored log
                // frequency of -1 gives 0.1 Hz. Amplitude, phase, impedance and C are copied
                // unchanged, and PLog must not be null.
                return new MeasurePoint(PLog.Ampl, Math.Pow(10, PLog.Freq), PLog.Phase, PLog.Imp, Math.Pow(10, PLog.Tg), PLog.C);
            }
        }

        public HmInfoPoint()
        {
            // Starts as an all-zero point, for which PLine yields frequency 1 and Tg 1.
            PLog = new MeasurePoint(0, 0, 0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Класс содержит свойства для вылагосодержания по методу. Метод "0.01-0.1-1Hz".
    /// С тремя измеренными точками.
    /// </summary>
    [Serializable]
    public class HumidityPoint
    {
        /// <summary>
        /// Измерительная точка данных ТД трансформатора в сухом состоянии до пропитки. Для частоты 0,01 Гц.
        /// </summary>
        public HmInfoPoint P1 { get; set; }
        /// <summary>
        /// Измерительная точка данных ТД трансформатора в сухом состоянии до пропитки. Для частоты 0,1 Гц.
        /// </summary>
        public HmInfoPoint P2 { get; set; }
        /// <summary>
        /// Измерительная точка данных ТД трансформатора в сухом состоянии до пропитки. Для частоты 1 Гц.
        /// </summary>
        public HmInfoPoint ExtraP { get; set; }

        public HumidityPoint()
        {
            // Each of the three points starts as a zero HmInfoPoint rather than null.
            P1 = new HmInfoPoint();
            P2 = new HmInfoPoint();
            ExtraP = new HmInfoPoint();
        }
    }
}
