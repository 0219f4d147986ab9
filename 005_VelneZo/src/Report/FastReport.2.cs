/*
 * Fills Word (.docx) report templates through TemplateEngine.Docx for SFRA and LF measurements.
 * CreateReportSFRA and CreateReportLF check the measurement list and the template path, then call
 * FillCmnContent. FillCmnContent calls GetTransTable once for each run of consecutive measurements
 * that share a transformer name, building the transformer parameter blocks. The report methods
 * then add graph images, analysis or humidity tables and test-scheme images, and write everything
 * back into the template file. The static list localMeausurements is set by each public method
 * before it is read. Image bytes come from ReportImgConvertor.ImgToByte.
 */
using VelneZo.DataTree;
using VelneZo.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using TemplateEngine.Docx;

namespace VelneZo.Report
{
    /// <summary>
    /// Class for creaing report
    /// </summary>
    public static class FastReport
    {
        /// <summary>
        /// List of local measurement
        /// </summary>
        static List<Measurement> localMeausurements = new List<Measurement>();
        /// <summary>
        /// Get content for transformer table
        /// </summary>
        /// <param name="measurement"> Measurement </param>
        /// <param name="listContent"> Content </param>
        private static void GetTransTable(Measurement measurement, ref ListContent listContent)
        {
            // The parameter is passed by ref so that a null list can be replaced here and the
            // caller sees the new instance.
            if (listContent == null)
            {
                listContent = new ListContent();
            }

            try
            {
                // A null measurement adds nothing and leaves the list as it was.
                if (measurement != null)
                {
                    // The date/time text is the measurement name with its type prefix removed.
                    // With resource text S, the name "LF-S 12:00" becomes "12:00". A name without
                    // the prefix is kept whole.
                    string _dateTime = string.Empty;
                    if (measurement.Type == DataType.VelneZo7)
                    {
                        _dateTime = measurement.Name.Replace("LF-" + Properties.Resources.Signal + " ", string.Empty);
                    }
                    else
                    {
                        _dateTime = measurement.Name.Replace("SFRA-" + Properties.Resources.Signal + " ", string.Empty);
                    }

                    // Each call adds one list item, pairing the localized captions with values.
                    // The transformer values (location, name, manufacturer, serial, year, scheme
                    // image) come from measurement.Owner.Owner, and the tap position comes from
                    // measurement.Owner.
                    listContent.AddItem(
                        new FieldContent("##EquipmentParams", Properties.Resources.R_EquipmentParams),
                        new FieldContent("##MeasureDateTime", Properties.Resources.R_MeasureDateTime),
                        new FieldContent("##DateTime", _dateTime),
                        new FieldContent("##EnterpriseName", Properties.Resources.R_EnterpriseName),
                        new FieldContent("##NameEnterprise", measurement.Owner.Owner.Location),
                        new FieldContent("##Division", Properties.Resources.R_Division),
                        new FieldContent("##Unit", Properties.Resources.R_Unit),
                        new FieldContent("##TechIndex", measurement.Owner.Owner.Name),
                        new FieldContent("##ManufacturerStr", Properties.Resources.R_Manufacturer),
                        new FieldContent("##Manufacturer", measurement.Owner.Owner.Manufacturer),
                        new FieldContent("##TransformerGrade", Properties.Resources.R_TransformerGrade),
                        new FieldContent("##Serial", Properties.Resources.R_Serial),
                        new FieldContent("##SerialNumber", measurement.Owner.Owner.SerialNo),
                        new FieldContent("##YearStr", Properties.Resources.R_Year),
                        new FieldContent("##Year", measurement.Owner.Owner.Year),
                        new FieldContent("##Voltage", Properties.Resources.R_Voltage),
                        new FieldContent("##Power", Properties.Resources.R_Power),
                        new FieldContent("##TapPosition", Properties.Resources.R_TapPosition),
                        new FieldContent("##LTCPos", measurement.Owner.TapPosition),
                        new FieldContent("##TopOilTemp", Properties.Resources.R_TopOilTemp),
                        new FieldContent("##FullName", Properties.Resources.R_FullName),
                        new ImageContent("##TransShema", ReportImgConvertor.ImgToByte(measurement.Owner.Owner.TransType.ImgPath)));
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception. Only the inner message is kept,
                // behind a fixed prefix, so callers cannot catch by the original exception type.
                throw new Exception("Error: Try get Trans paprameters but get exception: "+ex.Message);
            }
        }

        /// <summary>
        /// Fill common content
        /// </summary>
        /// <param name="measurements"> Measurements </param>
        /// <returns> GUI-SFRA Content </returns>
        private static Content FillCmnContent(List<Measurement> measurements)
        {
            // The list tag "##TransList" must match a list content control in the template, or its
            // items are not placed.
            Content result = new Content();
            ListContent listTransContent = new ListContent("##TransList");
            // An empty list throws instead of producing a report with no transformer section.
            if (measurements.Count > 0)
            {
                try
                {
                    for (int i = 0; i < measurements.Count; i++)
                    {
                        if (measurements[i] != null)
                        {
                            // The first measurement always gets a block.
                            if (i == 0)
                            {
                                GetTransTable(measurements[i], ref listTransContent);
                            }
                            else
                            {
                                // Later measurements only get a block when their transformer name
                                // differs from the one just before. Names A, A, B, A give three
                                // blocks, because only neighbours are compared.
                                if (measurements[i].Owner.Owner.Name != measurements[i - 1].Owner.Owner.Name)
                                {
                                    GetTransTable(measurements[i], ref listTransContent);
                                }
                            }
                        }
                    }

                    // Even on this early return the finally block adds the list to the content.
                    return result;
                }
                finally
                {
                    // listTransContent is never null at this point, because it is created above
                    // and GetTransTable only replaces it when it is null.
                    if (listTransContent != null)
                    {
                        result.Lists.Add(listTransContent);
                    }
                }

                return result;
            }
            else
            {
                throw new IndexOutOfRangeException("Empty measure list, should be 1 at least");
            }
        }

        /// <summary>
        /// Create report on current transformer SFRA
        /// </summary>
        /// <param name="measurements"> Measurement list </param>
        /// <param name="filePath"> File path </param>
        /// <param name="graphList"> List of graph </param>
        /// <param name="results"> Analysis results </param>
        public static bool CreateReportSFRA(List<Measurement> measurements, string filePath, List<GraphInfo> graphList, List<AnalysisTotalResult> results)
        {
            // Every failure path throws, so this value only reaches the caller as true.
            bool result = false;
            if (measurements.Count > 0)
            {
                // filePath is the template itself. It is opened and changed in place, so it must
                // already exist.
                if (File.Exists(filePath))
                {
                    // This stores the caller's list, not a copy. The single-measurement overloads
                    // replace this static list with a new one, so concurrent report calls would
                    // interfere with each other.
                    localMeausurements = measurements;

                    // FillCmnContent throws on an empty list as well, but the count was already
                    // checked above.
                    Content analysisContent = FillCmnContent(measurements);

                    analysisContent.Fields.Add(new FieldContent("##ProtocolNum", Resources.R_ProtocolNum));
                    analysisContent.Fields.Add(new FieldContent("##MeasType", Resources.R_MeasTypeSFRA));

                    TableContent graphTable = new TableContent("##GraphTable");
                    // graphList must not be null, because Count is read. An empty list leaves the
                    // graph table with no rows.
                    if (graphList.Count > 0)
                    {
                        for (int i = 0; i < graphList.Count; i++)
                        {
                            // Each graph gives one row with its name and its PNG bytes.
                            graphTable.AddRow(
                                new FieldContent("##GraphName", graphList[i].GraphName),
                                new ImageContent("##Graph", graphList[i].PngStream.ToArray()));
                        }
                    }
                    analysisContent.Tables.Add(graphTable);

                    analysisContent.Fields.Add(new FieldContent("##FreqAnalysStr", Resources.R_FreqAnalysStr));

                    // The first row holds the column captions. Result rows are added after it.
                    TableContent analysTable = new TableContent("##AnalysTable")
                        .AddRow(
                        new FieldContent("##Index", Resources.R_Index),
                        new FieldContent("##Name", Resources.R_Name),
                        new FieldContent("##LF", Resources.R_LF),
                        new FieldContent("##MF", Resources.R_MF),
                        new FieldContent("##HF", Resources.R_HF),
                        new FieldContent("##Result", Resources.R_Result));

                    if (results != null && results.Count > 0)
                    {
                        foreach (AnalysisTotalResult cResult in results)
                        {
                            // Each total result must hold at least three entries, read as LF, MF
                            // and HF. The values are shown with one decimal, so 0.9634 becomes
                            // "1.0". First throws if no deformation type matches the conclusion.
                            analysTable.AddRow(
                                new FieldContent("##Index", cResult.Id),
                                new FieldContent("##Name", cResult.Name.Replace("SFRA-" + Properties.Resources.Signal, string.Empty)),
                                new FieldContent("##LF", $"{cResult.Results[0].Value:f1}"),
                                new FieldContent("##MF", $"{cResult.Results[1].Value:f1}"),
                                new FieldContent("##HF", $"{cResult.Results[2].Value:f1}"),
                                new FieldContent("##Result", CorrelationAnalysis.Deformations.First(arg => arg.Type == cResult.Conclusion).Name));
                        }
                    }
                    analysisContent.Tables.Add(analysTable);

                    analysisContent.Fields.Add(new FieldContent("##ParseAnaysStr", Resources.R_ParseAnaysStr));

                    TableContent rangeContent = new TableContent("##RangeTable").AddRow(
                        new FieldContent("##Range", Resources.R_Range),
                        new FieldContent("##Rxy", Resources.R_Rxy),
                        new FieldContent("##Severe", Resources.R_Severe),
                        new FieldContent("##Obvious", Resources.R_Obvious),
                        new FieldContent("##Slight", Resources.R_Slight),
                        new FieldContent("##Normal", Resources.R_Normal));

                    if (results != null && results.Count > 0)
                    {
                        foreach (AnalysisTotalResult cResults in results)
                        {
                            // This adds one row per band of each total result. Two totals with
                            // three bands each give six rows after the caption row.
                            foreach (AnalysisResult cResult in cResults.Results)
                            {
                                rangeContent.AddRow(
                                new FieldContent("##Range", cResults.Id + " " + cResult.Name + " (" + cResult.Range + ")"),
                                new FieldContent("##Rxy", $"{cResult.Value:f2}"),
                                new FieldContent("##Severe", cResult.SevereDeformation),
                                new FieldContent("##Obvious", cResult.ObviousDeformation),
                                new FieldContent("##Slight", cResult.SlightDeformation),
                                new FieldContent("##Normal", cResult.NormalWinding));
                            }
                        }
                    }
                    analysisContent.Tables.Add(rangeContent);

                    analysisContent.Fields.Add(new FieldContent("##MeasShemaStr", Resources.R_MeasShemaStr));

                    TableContent shemaContent = new TableContent("##MeasShemaTable");

                    // localMeausurements is the same list object as measurements at this point,
                    // since it was assigned just above.
                    for (int i = 0; i < localMeausurements.Count; i++)
                    {
                        // A missing template or image path gives an empty path. File.Exists then
                        // returns false, and the row gets an empty image.
                        string ImgPath = (localMeausurements[i].Owner.TestTemplate != null
                            && localMeausurements[i].Owner.TestTemplate.ImgPath != null) ? localMeausurements[i].Owner.TestTemplate.ImgPath : string.Empty;
                        byte[] imgBytes = new byte[0];

                        if (File.Exists(ImgPath))
                        {
                            imgBytes = ReportImgConvertor.ImgToByte(ImgPath);
                        }

                        shemaContent.AddRow(
                            new FieldContent("##MeasName", Resources.R_Measure + ": " + localMeausurements[i].Name),
                            new ImageContent("##MeasShema", imgBytes));
                    }

                    analysisContent.Tables.Add(shemaContent);

                    try
                    {
                        // TemplateProcessor opens the file at filePath. FillContent replaces the
                        // tagged controls, and SetRemoveContentControls(true) removes the content
                        // controls after filling. SaveChanges writes the result back over the
                        // template.
                        using (TemplateProcessor processor = new TemplateProcessor(filePath).SetRemoveContentControls(true))
                        {
                            processor.FillContent(analysisContent);
                            processor.SaveChanges();
                        }
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else
                {
                    // A missing template is reported as NullReferenceException, so callers
                    // catching that type also catch this case.
                    throw new NullReferenceException("File not exist");
                }
            }
            else
            {
                throw new IndexOutOfRangeException("Empty measure list, should be 1 at least");
            }

            return result;
        }
        /// <summary>
        /// Create report on current transformer SFRA
        /// </summary>
        /// <param name="measurement"> Measurement </param>
        /// <param name="filePath"> File path </param>
        /// <param name="graphList"> List of graph </param>
        /// <param name="results"> Analysis results </param>
        public static bool CreateReportSFRA(Measurement measurement, string filePath, List<GraphInfo> graphList, List<AnalysisTotalResult> results)
        {
            // The single measurement is wrapped in a new list held by the shared static field, and
            // that list is passed as the list argument.
            localMeausurements = new List<Measurement>();
            localMeausurements.Add(measurement);

            return CreateReportSFRA(localMeausurements, filePath, graphList, results);
        }
        /// <summary>
        /// Create LF report
        /// </summary>
        /// <param name="measurements"> Measurements </param>
        /// <param name="filePath"> File path </param>
        /// <param name="graphList"> List of graph </param>
        public static bool CreateReportLF(List<Measurement> measurements, string filePath, List<GraphInfo> graphList)
        {
            bool result = false;
            if (measurements.Count > 0)
            {
                // Only the first measurement's type is checked. The rest are assumed to be VelneZo7
                // as well.
                if (measurements[0].Type == DataType.VelneZo7)
                {
                    // As in the SFRA report, the template at filePath is filled and saved in
                    // place.
                    if (File.Exists(filePath))
                    {
                        localMeausurements = measurements;

                        Content lfContent = FillCmnContent(measurements);

                        lfContent.Fields.Add(new FieldContent("##ProtocolNum", Resources.R_ProtocolNum));
                        lfContent.Fields.Add(new FieldContent("##MeasType", Resources.R_MeasTypeLF));

                        // The header temperature and humidity come from the first measurement
                        // only. They are added only when its Data is a Velnezo7Measure; otherwise
                        // these template fields stay unfilled.
                        if (measurements[0].Data is Velnezo7Measure)
                        {
                            lfContent.Fields.Add(new FieldContent("##Tenv", (measurements[0].Data as Velnezo7Measure).header.Tenv.ToString()));
                            lfContent.Fields.Add(new FieldContent("##Hm", (measurements[0].Data as Velnezo7Measure).header.Hm.ToString()));
                        }

                        TableContent graphTable = new TableContent("##GraphTable");
                        if (graphList.Count > 0)
                        {
                            for (int i = 0; i < graphList.Count; i++)
                            {
                                graphTable.AddRow(
                                    new FieldContent("##GraphName", graphList[i].GraphName),
                                    new ImageContent("##Graph", graphList[i].PngStream.ToArray()));
                            }
                        }
                        lfContent.Tables.Add(graphTable);

                        // Each measurement becomes one item of "##MeasureList", holding its name,
                        // environment values, a scheme image and its own humidity table.
                        ListContent lfList = new ListContent("##MeasureList");
                        for (int i = 0; i < localMeausurements.Count; i++)
                        {
                            TableContent humidityTable = new TableContent("##HmTable")
                                .AddRow(
                                new FieldContent("##ChNum", Resources.R_ChNum),
                                new FieldContent("##HmValue", Resources.R_HmValue),
                                new FieldContent("##Tg20", Resources.R_Tg20),
                                new FieldContent("##C50", Resources.R_C50));

                            // Channels 1 and 2 are processed (j runs from 1 while below 3).
                            for (int j = 1; j < 3; j++)
                            {
                                // GetHumidity fills HmCalculation.Humidities[j], which the row
                                // below reads. It runs before the grounded check, so a grounded
                                // channel is still calculated but gets no row.
                                HmCalculation.GetHumidity(j, localMeausurements[i]);
                                if (!localMeausurements[i].IsChGrounded(j))
                                {
                                    // Humidity is rounded to two places, so 3.14159 becomes
                                    // "3.14". tan δ uses four significant digits (0.0123456
                                    // becomes "0.01235"), and capacitance uses five.
                                    humidityTable.AddRow(
                                    new FieldContent("##ChNum", j.ToString()),
                                    new FieldContent("##HmValue", Math.Round(HmCalculation.Humidities[j].Humidity, 2).ToString()),
                                    new FieldContent("##Tg20", $"{HmCalculation.Humidities[j].Tg50Hz20:G4}"),
                                    new FieldContent("##C50", $"{HmCalculation.Humidities[j].Cap50Hz:G5}"));
                                }
                            }

                            string ImgPath = (localMeausurements[i].Owner.TestTemplate != null
                            && localMeausurements[i].Owner.TestTemplate.ImgPath != null) ? localMeausurements[i].Owner.TestTemplate.ImgPath : string.Empty;

                            // The item takes its name from localMeausurements but reads Data from
                            // measurements. Both are the same list in this method.
                            ListItemContent listItemContent = new ListItemContent("##MeasureName", localMeausurements[i].Name);
                            // Unlike the header fields, this assumes every measurement's Data is a
                            // Velnezo7Measure. Any other type throws here.
                            listItemContent.AddField("##Tenv", (measurements[i].Data as Velnezo7Measure).header.Tenv.ToString());
                            listItemContent.AddField("##Hm", (measurements[i].Data as Velnezo7Measure).header.Hm.ToString());
                            listItemContent.AddField("##Humidity", Resources.R_Humidity);
                            listItemContent.AddField("##Tenvironment", Resources.R_Tenvironment);

                            // When the measurement has no usable scheme image, a fixed SVG is used
                            // instead.
                            if (File.Exists(ImgPath))
                            {
                                listItemContent.AddTable(new TableContent("##ImgContainerTable").AddRow(
                                    new ImageContent("##TestImg", ReportImgConvertor.ImgToByte(ImgPath))));
                            }
                            else
                            {
                                // The fallback path is built from the process's current working
                                // directory, not the executable folder. If the working directory
                                // changes, ImgToByte finds no file and returns an empty image.
                                string transImg = Directory.GetCurrentDirectory() + "/Images\\lf_0_2.svg";
                                listItemContent.AddTable(new TableContent("##ImgContainerTable").AddRow(
                                    new ImageContent("##TestImg", ReportImgConvertor.ImgToByte(transImg))));
                            }

                            listItemContent.AddTable(humidityTable);
                            lfList.AddItem(listItemContent);
                        }
                        // The humidity list is added after the common transformer list from
                        // FillCmnContent.
                        lfContent.Lists.Add(lfList);

                        try
                        {
                            using (TemplateProcessor processor = new TemplateProcessor(filePath).SetRemoveContentControls(true))
                            {
                                processor.FillContent(lfContent);
                                processor.SaveChanges();
                            }
                            result = true;
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                    else
                    {
                        throw new NullReferenceException("File not exist");
                    }
                }
                else
                {
                    // The message names the actual and expected DataType members using
                    // Enum.GetName.
                    throw new ArgumentException("Wrong measure type: " + Enum.GetName(typeof(DataType), measurements[0].Type) + " , but expected:" + Enum.GetName(typeof(DataType), DataType.VelneZo7));
                }
            }
            else
            {
                throw new IndexOutOfRangeException("Empty measure list, should be 1 at least");
            }

            return result;
        }

        /// <summary>
        /// Create LF report
        /// </summary>
        /// <param name="measurement"> Measurement </param>
        /// <param name="filePath"> File path </param>
        /// <param name="graphList"> List of graph </param>
        public static bool CreateReportLF(Measurement measurement, string filePath, List<GraphInfo> graphList)
        {
            // The single measurement is put in a new list held by the shared static field, which is
            // then passed as the list argument.
            localMeausurements = new List<Measurement>();
            // The same shared-field pattern as the SFRA overload, so the list argument and
            // localMeausurements are one object.
            localMeausurements.Add(measurement);

            return CreateReportLF(localMeausurements, filePath, graphList);
        }
    }
}
