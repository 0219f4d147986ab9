/*
 * Writes one Measurement as a text file of "key: value" header lines followed by a tab-separated
 * table, and reads such a file back into a ResultXFRA. Export takes its header values from the
 * measurement's owning TransTest, that test's own owner and its test template, then writes one row
 * per point from GetSignal. Import first buffers every line. It then scans header rows until it
 * meets the column-header row, and parses each later row that holds three numbers as a point. The
 * two methods share no state, only the line layout. Date, hour-and-minute time, identifier,
 * manufacturer, serial number and comments are the header fields Import looks for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace VelneZo
{
    public class ConverterXFRA
    {
        /// <summary>
        /// File-name extension for this format, including the leading dot.
        /// </summary>
        public const string Extension = ".xfra";
    #region --------------------------------------------------------TemplateSettings---------------------------------------------------------------
        /// <summary>
        /// Labeling style passed to every template call in Export; it is read from the application
        /// settings on each access and cast to TestNameTypeIndex.
        /// </summary>
        static TestNameTypeIndex DefaultLabeling => (TestNameTypeIndex)VelneZo.Properties.Settings.Default.DefaultLabeling;
    #endregion
        #region --------------------------------------------------------Methods----------------------------------------------------------------
        /// <summary>
        /// Экспорт *.xfra файла.
        /// </summary>
        /// <param name="fileName">Полный путь к файлу по которому необходимо сохранить данные.</param>
        /// <param name="measurement">Объект Measurement, который необходимо сохранить.</param>
        public static void Export(string fileName, Measurement measurement)
        {
            // Owner may be null, and every later use goes through null-conditional access; string
            // concatenation turns a null into an empty string, so a missing owner, owner's owner
            // or template leaves an empty value after its key instead of throwing.
            TransTest Owner = measurement.Owner;
            FileInfo f = new FileInfo(fileName);
            // CreateText creates the file or overwrites an existing one; the using block closes
            // the writer even if writing a row throws.
            using (StreamWriter writer = f.CreateText())
            {
                // With a template, the identifier is the template's measurement label in the
                // default labeling; without one, the test's name is used.
                if (Owner?.TestTemplate!=null)
                    writer.WriteLine("identifier: " + Owner.TestTemplate.MeasureToString(DefaultLabeling));
                else
                    writer.WriteLine("identifier: " + Owner?.Name);
                // The dash-separated year-month-day form is the first one Import tries when it
                // reads the date back.
                writer.WriteLine("date: " + measurement.CreationTime.ToString("yyyy-MM-dd"));
                // Time is written as two-digit hours, the letter h, then minutes, for example
                // 14h05; seconds are not written, so Import's split on 'h' restores only hour and
                // minute and leaves seconds at zero.
                writer.WriteLine("time: " + measurement.CreationTime.ToString("HH") + "h" + measurement.CreationTime.ToString("mm"));
                writer.WriteLine("transformer manufacturer: " + Owner?.Owner?.Manufacturer);
                writer.WriteLine("transformer serial number: " + Owner?.Owner?.SerialNo);
                writer.WriteLine("test instrument: VelneZo6");
                writer.WriteLine("reference terminal (input): " + Owner?.TestTemplate?.InputToString(DefaultLabeling));
                writer.WriteLine("response terminal (output): " + Owner?.TestTemplate?.OutputToString(DefaultLabeling));
                writer.WriteLine("shorted terminals: " + Owner?.TestTemplate?.GetShortedTerminals(DefaultLabeling));
                writer.WriteLine("grounded terminals: " + Owner?.TestTemplate?.GetGroundedTerminals(DefaultLabeling));
                writer.WriteLine("tap position: " + Owner?.TapPosition);
                writer.WriteLine("comments: " + Owner?.Description);
                writer.WriteLine(" ");
                // Import finds the table by this row: any row that contains the words frequency,
                // amplitude and phase ends the header scan.
                writer.WriteLine("frequency (Hz)\tamplitude (dB)\tphase(degree)");
                foreach (MeasurePoint point in measurement.GetSignal())
                {
                    // Format "R" keeps enough digits to round-trip each double; it follows the
                    // current culture, so the decimal separator can be a comma, which Import turns
                    // into a point before parsing.
                    writer.WriteLine(point.Freq.ToString("R") + "\t" + point.Ampl.ToString("R") + "\t" + point.Phase.ToString("R"));
                }
            }
        }
        /// <summary>
        /// Получить объект класса ResultXFRA из *.xfra файла.
        /// </summary>
        /// <param name="fileName">Путь к файлу, полный путь.</param>
        /// <returns>Возвращает объект класса ResultXFRA.</returns>
        public static ResultXFRA Import(string fileName)
        {
            // The source path is stored in the result before any parsing.
            ResultXFRA mtResults = new ResultXFRA() {FileName = fileName};
            // All lines are read into memory first, so the header scan and the data pass can both
            // index the same list.
            StreamReader reader = new StreamReader(fileName);
            string inString = "";
            ArrayList rowString = new ArrayList();
            while ((inString = reader.ReadLine()) != null)
            {
                rowString.Add(inString);
            }
            reader.Close();
        
            // The date and time parts start at zero; if no date row is matched, the DateTime
            // constructor at the end receives year, month and day zero and throws
            // ArgumentOutOfRangeException.
            int year = 0;
            int month = 0;
            int day = 0;
            int hour = 0;
            int min = 0;
            int sec = 0;

            // Starts past the last row, so a file without a column-header row yields an empty
            // point list.
            int dataStartRow = rowString.Count;
            
            for (int i = 0; i < rowString.Count; i++)
            {
                // считываем данные о трансформаторе и измерении
                string identifierKey = "identifier:";
                // The key may appear anywhere in the row; it is removed at the position found and
                // the rest is trimmed, so "identifier: T1" gives "T1".
                int identifierPos = ((string)rowString[i]).IndexOf(identifierKey);
                if (identifierPos >= 0)
                {
                    mtResults.Identifier = (((string)rowString[i]).Remove(identifierPos, identifierKey.Length)).Trim();
                }
                string manufacturerKey = "transformer manufacturer:";
                int manufacturerPos = ((string)rowString[i]).IndexOf(manufacturerKey);
                if (manufacturerPos >= 0)
                {
                    mtResults.TransManufacturer = (((string)rowString[i]).Remove(manufacturerPos, manufacturerKey.Length)).Trim();
                }
                string serialKey = "transformer serial number:";
                int serialPos = ((string)rowString[i]).IndexOf(serialKey);
                if (serialPos >= 0)
                {
                    mtResults.TransSerialNo = (((string)rowString[i]).Remove(serialPos, serialKey.Length)).Trim();
                }
                // A row containing "date" is cut after its first six characters, the length of
                // "date: ". Three dash-separated parts are year, month, day. Otherwise three
                // dot-separated parts are read as year, month, day when the first part has four
                // characters, else as day, month, year. Convert.ToInt32 throws FormatException on
                // a non-numeric part.
                if (((string)rowString[i]).IndexOf("date") >= 0)
                {
                    string DateStr = ((string)rowString[i]).Substring(6);
                    string[] dateS = DateStr.Split(new char[] { '-' });
                    if (dateS.Length == 3)
                    {
                        year = Convert.ToInt32(dateS[0]);
                        month = Convert.ToInt32(dateS[1]);
                        day = Convert.ToInt32(dateS[2]);
                    }
                    else
                    {
                        dateS = DateStr.Split(new char[] { '.' });
                        if (dateS.Length == 3)
                        {
                            if (dateS[0].Length == 4)
                            {
                                year = Convert.ToInt32(dateS[0]);
                                month = Convert.ToInt32(dateS[1]);
                                day = Convert.ToInt32(dateS[2]);
                            }
                            else
                            {
                                day = Convert.ToInt32(dateS[0]);
                                month = Convert.ToInt32(dateS[1]);
                                year = Convert.ToInt32(dateS[2]);
                            }
                        }
                    }
                }
                // After the six characters of "time: ", a value such as 14h05 splits on 'h' into
                // hour 14 and minute 5; failing that, a value with two colons gives hour, minute
                // and second.
                if (((string)rowString[i]).IndexOf("time") >= 0)
                {
                    string timeStr = ((string)rowString[i]).Substring(6);
                    string[] timeS = timeStr.Split(new char[] { 'h' });
                    if (timeS.Length == 2)
                    {
                        hour = Convert.ToInt32(timeS[0]);
                        min = Convert.ToInt32(timeS[1]);
                    }
                    else
                    {
                        timeS = timeStr.Split(new char[] { ':' });
                        if (timeS.Length == 3)
                        {
                            hour = Convert.ToInt32(timeS[0]);
                            min = Convert.ToInt32(timeS[1]);
                            sec = Convert.ToInt32(timeS[2]);
                        }
                    }
                }
                // Only the text after the first "comments:" row's key is kept here; the rows that
                // follow it are appended in the else branch below.
                string commentsKey = "comments:";
                int commentsPos = ((string)rowString[i]).IndexOf(commentsKey);
                if (commentsPos >= 0)
                {
                    mtResults.TestComment = (((string)rowString[i]).Remove(commentsPos, commentsKey.Length)).Trim();
                }

                // A row containing all three column words is the table header: data starts on the
                // next row and the header scan stops, so nothing after it is taken as a comment.
                if((((string)rowString[i]).IndexOf("frequency") >= 0)&&
                    (((string)rowString[i]).IndexOf("amplitude") >= 0)&&
                    (((string)rowString[i]).IndexOf("phase") >= 0))
                {
                    dataStartRow = i + 1;
                    break;
                }
                else if(commentsPos < 0 && !string.IsNullOrEmpty(mtResults.TestComment))
                {
                    // Once a comment has been found, every later row before the column header is
                    // appended as another comment line.
                    mtResults.TestComment = mtResults.TestComment + "\n" + ((string)rowString[i]).Trim();
                }
            }
            if (!string.IsNullOrEmpty(mtResults.TestComment))
            {
                // The spacer row Export writes, a single space, trims to empty and leaves a
                // trailing newline when appended to the comment; this removes such trailing
                // newlines.
                mtResults.TestComment = mtResults.TestComment.TrimEnd(new char[] { '\n' });
            }

            // считываем измеренные данные

            List<MeasurePoint> mpnts = new List<MeasurePoint>();
            for (int i = dataStartRow; i < rowString.Count; i++)
            {
                // Commas become points so both decimal separators parse under the invariant
                // culture; the row is then split on tabs and spaces with empty pieces dropped,
                // e.g. "100\t-3,5\t12.25" gives 100, -3.5 and 12.25.
                string[] val = ((string)rowString[i]).Replace(',', '.').Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double a = 0;
                double f = 0;
                double p = 0;

                // Rows without exactly three values are skipped. The file order is frequency,
                // amplitude, phase, while the MeasurePoint constructor takes amplitude first;
                // impedance is set to zero.
                if (val.Length == 3)
                {
                    f = Convert.ToDouble(val[0], System.Globalization.CultureInfo.InvariantCulture);
                    a = Convert.ToDouble(val[1], System.Globalization.CultureInfo.InvariantCulture);
                    p = Convert.ToDouble(val[2], System.Globalization.CultureInfo.InvariantCulture);
                    mpnts.Add(new MeasurePoint(a, f, p, 0));
                }
            }
            // TestTime and the new Measurement get the same date and time parts, and the
            // measurement is tagged DataType.Import.
            mtResults.TestTime = new DateTime(year, month, day, hour, min, sec);
            mtResults.Measurement = new Measurement(new DateTime(year, month, day, hour, min, sec), DataType.Import, mpnts);

            return mtResults;
        }
        #endregion
    }
}
