/*
 * Fills DOCX report templates in place, one for SFRA results and one for LF/humidity results,
 * using TemplateEngine.Docx content objects. Both public report methods first build a shared
 * transformer section through FillCmnContent. They then add their own fields, tables and lists,
 * and finally open the template file and write the content into it. The static measurement list is
 * reassigned by each report call and read by the loops that build per-measurement rows.
 */
using VelneZo.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using TemplateEngine.Docx;

namespace VelneZo.Report
{
    public static class FastReport
    {
        /// <summary>
        /// Static state shared by all calls; it keeps the list from the most recent report call, so
        /// two reports built at the same time would overwrite each other's list.
        /// </summary>
        static List<Measurement> localMeausurements = new List<Measurement>();

        /// <summary>
        /// Appends one item to the "##TransList" list with localized labels and the owning
        /// transformer's data, including its scheme image. A null list is created first, which is
        /// why the parameter is passed by ref. A null measurement adds nothing.
        /// </summary>
        static void GetTransTable(Measurement measurement, ref ListContent listContent)
        {
            if (listContent == null)
                listContent = new ListContent();
            // Any failure while reading the owner chain or loading the image is rethrown as a new
            // Exception whose message contains the original message.
            try
            {
                if (measurement != null)
                {
                    // The date text is the name with its prefix removed: "LF-" for VelneZo7 data,
                    // "SFRA-" otherwise, each followed by the localized signal word and a space.
                    // With Signal = "Signal", "SFRA-Signal run1" becomes "run1".
                    string measureDate = (measurement.Type == DataType.VelneZo7) ? measurement.Name.Replace("LF-" + Resources.Signal + " ", string.Empty) :
                        measurement.Name.Replace("SFRA-" + Resources.Signal + " ", string.Empty);
                    listContent.AddItem(new FieldContent("##EquipmentParams", Resources.R_EquipmentParams), //5
                                        new FieldContent("##MeasureDateTime", Resources.R_MeasureDateTime), //6
                                        new FieldContent("##DateTime", measureDate),//7
                                        new FieldContent("##EnterpriseName", Resources.R_EnterpriseName), //8
                                        new FieldContent("##NameEnterprise", measurement.Owner.Owner.Location), //9
                                        new FieldContent("##Division", Resources.R_Division),//10
                                        new FieldContent("##Unit", Resources.R_Unit),//11
                                        new FieldContent("##TechIndex", measurement.Owner.Owner.Name),//12
                                        new FieldContent("##ManufacturerStr", Resources.R_Manufacturer), //13
                                        new FieldContent("##Manufacturer", measurement.Owner.Owner.Manufacturer),//14
                                        new FieldContent("##TransformerGrade", Resources.R_TransformerGrade),//15
                                        new FieldContent("##Serial", Resources.R_Serial), //16
                                        new FieldContent("##SerialNumber", measurement.Owner.Owner.SerialNo), //17
                                        new FieldContent("##YearStr", Resources.R_Year),//18
                                        new FieldContent("##Year", measurement.Owner.Owner.Year),//19
                                        new FieldContent("##Voltage", Resources.R_Voltage),//20
                                        new FieldContent("##Power", Resources.R_Power),//21
                                        new FieldContent("##TapPosition", Resources.R_TapPosition), //22
                                        new FieldContent("##LTCPos",measurement.Owner.TapPosition), //23
                                        new FieldContent("##TopOilTemp",Resources.R_TopOilTemp),//24
                                        new FieldContent("##FullName", Resources.R_FullName),//25
                                        new ImageContent("##TransShema", ReportImgConvertor.ImgToByte(measurement.Owner.Owner.TransType.ImgPath)));//26
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error: Try get Trans paprameters but get exception: " + ex.Message);
            }

        }

        /// <summary>
        /// Builds the Content shared by both report types: a "##TransList" with one transformer
        /// item for each group of consecutive measurements that belong to the same transformer. An
        /// empty list throws.
        /// </summary>
        static Content FillCmnContent(List<Measurement> measurements)
        {
            Content cnt = new Content();
            ListContent transList = new ListContent("##TransList");
            if (measurements.Count > 0)
            {
                try
                {
                    for (int i = 0; i < measurements.Count; i++)
                    {
                        if (measurements[i] != null)
                        {
                            if (i == 0)
                                GetTransTable(measurements[i], ref transList);
                            else
                            {
                                // Only the previous measurement is compared, so for transformer
                                // names A, A, B, A the list gets three items: A, B, A. A
                                // transformer that comes back later in the list appears again.
                                if (measurements[i].Owner.Owner.Name != measurements[i - 1].Owner.Owner.Name)
                                    GetTransTable(measurements[i], ref transList);
                            }
                        }
                    }
                }
                finally
                {
                    // The list is attached even if building it threw, but the exception still
                    // propagates, so the Content is not returned in that case.
                    if (transList != null)
                        cnt.Lists.Add(transList);
                }
            }
            else
                throw new IndexOutOfRangeException("Empty measure list, should be 1 at least");
            return cnt;
        }

        /// <summary>
        /// Создать документ с результами измерений СЧХ
        /// </summary>
        /// <param name="measurements"></param>
        /// <param name="filePath"></param>
        /// <param name="graphList"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        public static bool CreateReportSFRA(List<Measurement> measurements, string filePath, List<GraphInfo> graphList, List<AnalysisTotalResult> results)
        {
            // Returns true after a successful save. Every other path throws, so false is never
            // returned.
            bool result = false;

            if (measurements.Count > 0)
            {
                // The template must already exist; the report is written into this same file, so
                // callers should pass a working copy.
                if (File.Exists(filePath))
                {
                    localMeausurements = measurements;
                    // Assigned before FillCmnContent so that the scheme loop below walks the same
                    // list that was passed in.
                    var docxContent = FillCmnContent(measurements);
                    //
                    // add Units and Params
                    docxContent.Fields.Add(new FieldContent("##ProtocolNum", Resources.R_ProtocolNum)); //2
                    docxContent.Fields.Add(new FieldContent("##MeasType", Resources.R_MeasTypeSFRA)); //3
                    //
                    // add Graph
                    TableContent tblGraph = new TableContent("##GraphTable");
                    // One table row per graph: its name plus the PNG bytes taken from its stream.
                    // An empty graph list leaves the table with no rows.
                    if (graphList.Count > 0)
                    {
                        for (int i = 0; i < graphList.Count; i++)
                        {
                            tblGraph.AddRow(new FieldContent("##GraphName", graphList[i].GraphName), //27
                                new ImageContent("##Graph", graphList[i].PngStream.ToArray()));//28
                        }
                    }
                    docxContent.Tables.Add(tblGraph);
                    //
                    // add table with comparing graphs
                    docxContent.Fields.Add(new FieldContent("##FreqAnalysStr", Resources.R_FreqAnalysStr));//29
                    // add table with analys info
                    TableContent resgraphAnalysis = new TableContent("##AnalysTable").AddRow(new FieldContent("##Index", Resources.R_Index),//30
                        new FieldContent("##Name", Resources.R_Name), //31
                        new FieldContent("##LF", Resources.R_LF),//32
                        new FieldContent("##MF", Resources.R_MF),//33
                        new FieldContent("##HF", Resources.R_HF),//34
                        new FieldContent("##Result", Resources.R_Result));//35
                    // The analysis table already holds a header row of localized labels; each
                    // result adds a row below it.
                    if (results != null)
                    {
                        if (results.Count > 0)
                        {
                            foreach (var cResult in results)
                            {
                                // The Name column removes "SFRA-" plus the signal word, without
                                // the trailing space removed in the date field. LF, MF and HF come
                                // from Results[0], [1] and [2] in one-decimal format, so 0.87
                                // prints as "0.9" (with the current culture's decimal separator).
                                // Each result therefore needs at least three range results. The
                                // Result column takes the first deformation whose Type equals the
                                // conclusion, and First throws if none matches.
                                resgraphAnalysis.AddRow(new FieldContent("##Index", cResult.Id),//30
                        new FieldContent("##Name", cResult.Name.Replace("SFRA-" + Resources.Signal, string.Empty)), //31
                        new FieldContent("##LF", string.Format("{0:f1}", cResult.Results[0].Value)),//32
                        new FieldContent("##MF", string.Format("{0:f1}", cResult.Results[1].Value)),//33
                        new FieldContent("##HF", string.Format("{0:f1}", cResult.Results[2].Value)),//34
                        new FieldContent("##Result", CorrelationAnalysis.Deformations.First(arg => { return arg.Type == cResult.Conclusion; }).Name));//35                                                    
                            }
                        }
                    }
                    docxContent.Tables.Add(resgraphAnalysis);
                    // add table with range parse info
                    docxContent.Fields.Add(new FieldContent("##ParseAnaysStr", Resources.R_ParseAnaysStr));//36
                    // Header row of the range table. Its last column has no number tag but is
                    // filled like the others.
                    TableContent resRangesAnalys = new TableContent("##RangeTable").AddRow(new FieldContent("##Range", Resources.R_Range),//37
                    new FieldContent("##Rxy", Resources.R_Rxy),//38
                    new FieldContent("##Severe", Resources.R_Severe),//39
                    new FieldContent("##Obvious", Resources.R_Obvious),//40
                    new FieldContent("##Slight", Resources.R_Slight),//41
                    new FieldContent("##Normal", Resources.R_Normal));
                    if (results != null)
                    {
                        if (results.Count > 0)
                        {
                            foreach (var cResult in results)
                            {
                                foreach (var cRangeResult in cResult.Results)
                                {
                                    // One row per range of each result, labelled "Id Name (Range)"
                                    // with Rxy in two-decimal format. Three results with three
                                    // ranges each give nine rows after the header.
                                    resRangesAnalys.AddRow(new FieldContent("##Range", cResult.Id + " " + cRangeResult.Name + " (" + cRangeResult.Range + ")"),//37
                                                            new FieldContent("##Rxy", string.Format("{0:f2}", cRangeResult.Value)),//38
                                                            new FieldContent("##Severe", cRangeResult.SevereDeformation),//39
                                                            new FieldContent("##Obvious", cRangeResult.ObviousDeformation),//40
                                                            new FieldContent("##Slight", cRangeResult.SlightDeformation),//41
                                                            new FieldContent("##Normal", cRangeResult.NormalWinding));
                                }
                            }
                        }
                    }
                    docxContent.Tables.Add(resRangesAnalys);
                    //
                    // add measure shema
                    docxContent.Fields.Add(new FieldContent("##MeasShemaStr", Resources.R_MeasShemaStr));//42
                    TableContent resMeasureShemasTbl = new TableContent("##MeasShemaTable");
                    // One scheme row per measurement. It is indexed over the static list and
                    // measurements together, which are the same list here.
                    for (int i = 0; i < localMeausurements.Count; i++)
                    {
                        string testPath = localMeausurements[i].Owner.TestTemplate != null && localMeausurements[i].Owner.TestTemplate.ImgPath != null ? localMeausurements[i].Owner.TestTemplate.ImgPath : string.Empty;
                        byte[] img = new byte[0];
                        // When the test template or its image path is missing, or the file does
                        // not exist, an empty byte array is used, so the row still gets an image
                        // field.
                        if (File.Exists(testPath))
                        {
                            img = ReportImgConvertor.ImgToByte(testPath);
                        }
                        resMeasureShemasTbl.AddRow(new FieldContent("##MeasName", Resources.R_Measure + ": " + measurements[i].Name), //43
                            new ImageContent("##MeasShema", img));//44
                    }
                    docxContent.Tables.Add(resMeasureShemasTbl);
                    //
                    // save and close document
                    try
                    {
                        // Opens the template at filePath, replaces the tagged content controls
                        // with the prepared content, removes the controls themselves and saves
                        // back into the same file.
                        using (TemplateProcessor valuesToFill = new TemplateProcessor(filePath).SetRemoveContentControls(true))
                        {
                            valuesToFill.FillContent(docxContent);
                            valuesToFill.SaveChanges();
                        }
                        result = true;
                    }
                    catch (Exception exc)
                    {
                        throw exc;
                    }
                }
                else
                {
                    throw new NullReferenceException("File not exist");
                }
            }
            else
                throw new IndexOutOfRangeException("Empty measure list, should be 1 at least");
            return result;
        }
        /// <summary>
        /// Создать документ с результами измерений СЧХ
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="filePath"></param>
        /// <param name="graphList"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        public static bool CreateReportSFRA(Measurement measurement, string filePath, List<GraphInfo> graphList, List<AnalysisTotalResult> results)
        {
            // Wraps one measurement in a list so that the single case follows the same checks and
            // output as a list of one.
            var singleMeasurement = new List<Measurement>();
            singleMeasurement.Add(measurement);
            return CreateReportSFRA(singleMeasurement, filePath, graphList, results);
        }

        #region HmCount
        /// <summary>
        /// Создать документ с результаами измерений НЧХ
        /// </summary>
        /// <param name="measurements"></param>
        /// <param name="filePath"></param>
        /// <param name="graphList"></param>
        /// <returns></returns>
        public static bool CreateReportLF(List<Measurement> measurements, string filePath, List<GraphInfo> graphList)
        {
            // Fills the LF template. Only the first element's type is checked, but every
            // measurement must hold Velnezo7Measure data, since each list item reads its header
            // through an unchecked as-cast.
            bool result = false;
            // Checks are made in order: an empty list, then the first measurement's type, then
            // whether the file exists. Each failure throws its own exception type.
            if (measurements.Count > 0)
            {
                if (measurements[0].Type == DataType.VelneZo7)
                {
                    if (File.Exists(filePath))
                    {
                        localMeausurements = measurements;
                        var docxContent = FillCmnContent(measurements);
                        // add Units and Params
                        docxContent.Fields.Add(new FieldContent("##ProtocolNum", Resources.R_ProtocolNum)); //2
                        docxContent.Fields.Add(new FieldContent("##MeasType", Resources.R_MeasTypeLF)); //3
                        // The top-level Tenv and Hm fields come only from the first measurement;
                        // each list item below repeats them for its own measurement.
                        if (measurements[0].Data is Velnezo7Measure)
                        {
                            docxContent.Fields.Add(new FieldContent("##Tenv", (measurements[0].Data as Velnezo7Measure).header.Tenv.ToString()));
                            docxContent.Fields.Add(new FieldContent("##Hm", (measurements[0].Data as Velnezo7Measure).header.Hm.ToString()));
                        }
                        // add graphs
                        TableContent tblGraph = new TableContent("##GraphTable");
                        if (graphList.Count > 0)
                        {
                            for (int i = 0; i < graphList.Count; i++)
                            {
                                tblGraph.AddRow(new FieldContent("##GraphName", graphList[i].GraphName), //27
                                                new ImageContent("##Graph", graphList[i].PngStream.ToArray()));//28
                            }
                        }
                        docxContent.Tables.Add(tblGraph);
                        //
                        ListContent measureList = new ListContent("##MeasureList");
                        // Channels 1 and 2 are read for every measurement; the loop runs cCh from
                        // 1 to maxChannels inclusive.
                        int maxChannels = 2;
                        for (int i = 0; i < localMeausurements.Count; i++)
                        {
                            TableContent hmTable = new TableContent("##HmTable").AddRow(new FieldContent("##ChNum", Resources.R_ChNum), //45
                                new FieldContent("##HmValue", Resources.R_HmValue),//46
                                new FieldContent("##Tg20", Resources.R_Tg20),//47
                                new FieldContent("##C50", Resources.R_C50));//48
                            for (int cCh = 1; cCh < maxChannels + 1; cCh++)
                            {
                                // A new HumidityInfoCs for each channel, handed to
                                // HmCalculation.GetHumidity together with the channel number and
                                // the measurement. Only non-grounded channels get a table row, so
                                // if both channels are grounded the table holds only its header.
                                HumidityInfoCs humidInfo = new HumidityInfoCs();
                                HmCalculation.GetHumidity(humidInfo, cCh, localMeausurements[i]);
                                // check if channel is grounded
                                if (!localMeausurements[i].IsChGrounded(cCh))
                                {
                                    string curHum;

                                    // A Humidity equal to double.Epsilon is shown as "-". Any
                                    // other value is rounded to two decimals, so 1.2345 becomes
                                    // "1.23".
                                    if (humidInfo.Humidity != double.Epsilon)
                                        curHum = (Math.Round(humidInfo.Humidity, 2)).ToString();
                                    else
                                        curHum = "-";

                                    // Tg20 uses four significant digits (0.0123456 becomes
                                    // "0.01235") and C50 uses five (1.23456789E-09 becomes
                                    // "1.2346E-09").
                                    hmTable.AddRow(new FieldContent("##ChNum", cCh.ToString()), //45
                                        new FieldContent("##HmValue", curHum),//46
                                        new FieldContent("##Tg20", string.Format("{0:G4}", humidInfo.Tg50Hz20)), //47
                                        new FieldContent("##C50", string.Format("{0:G5}", humidInfo.Cap50Hz)));//48
                                }
                            }

                            // An empty path fails the File.Exists check below, so the fallback
                            // image is used.
                            string testPath = localMeausurements[i].Owner.TestTemplate != null && localMeausurements[i].Owner.TestTemplate.ImgPath != null ? localMeausurements[i].Owner.TestTemplate.ImgPath : string.Empty;

                            // Each list item is titled with the measurement name and carries its
                            // own Tenv, Hm, labels, scheme image and channel table.
                            var listItem = new ListItemContent("##MeasureName", localMeausurements[i].Name);
                            listItem.AddField("##Tenv", (measurements[i].Data as Velnezo7Measure).header.Tenv.ToString());
                            listItem.AddField("##Hm", (measurements[i].Data as Velnezo7Measure).header.Hm.ToString());
                            listItem.AddField("##Humidity", Resources.R_Humidity);
                            listItem.AddField("##Tenvironment", Resources.R_Tenvironment);
                            if (File.Exists(testPath))
                            {
                                listItem.AddTable(new TableContent("##ImgContainerTable").AddRow(new ImageContent("##TestImg", ReportImgConvertor.ImgToByte(testPath))));
                            }
                            else
                            {
                                // The fallback image is resolved against the process's current
                                // directory, not the executable's folder, so it is found only when
                                // the program runs from its own folder.
                                string imgLcr = Directory.GetCurrentDirectory() + "/Images\\lf_0_2.svg";
                                listItem.AddTable(new TableContent("##ImgContainerTable").AddRow(new ImageContent("##TestImg", ReportImgConvertor.ImgToByte(imgLcr))));
                            }
                            listItem.AddTable(hmTable);
                            measureList.AddItem(listItem);
                        }
                        // The measurement list is attached only after all items are built; the
                        // save below then writes the template in place, as the SFRA report does.
                        docxContent.Lists.Add(measureList);
                        //
                        // save and close document
                        try
                        {
                            using (TemplateProcessor valuesToFill = new TemplateProcessor(filePath).SetRemoveContentControls(true))
                            {
                                valuesToFill.FillContent(docxContent);
                                valuesToFill.SaveChanges();
                            }
                            result = true;
                        }
                        catch (Exception exc)
                        {
                            throw exc;
                        }
                    }
                    else
                    {
                        throw new NullReferenceException("File not exist");
                    }
                }
                else
                    throw new ArgumentException("Wrong measure type: " + Enum.GetName(typeof(DataType), measurements[0].Type) + " , but expected:" + Enum.GetName(typeof(DataType), DataType.VelneZo7));
            }
            else
                throw new IndexOutOfRangeException("Empty measure list, should be 1 at least");
            return result;
        }
        /// <summary>
        /// Создать документ с результаами измерений НЧХ
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="filePath"></param>
        /// <param name="graphList"></param>
        /// <returns></returns>
        public static bool CreateReportLF(Measurement measurement, string filePath, List<GraphInfo> graphList)
        {
            // Wraps a single measurement; it must be of type VelneZo7 like the list form requires.
            var singleMeasurement = new List<Measurement>();
            // The single measurement goes through the list form's checks unchanged, so the same
            // exceptions apply.
            singleMeasurement.Add(measurement);
            return CreateReportLF(singleMeasurement, filePath, graphList);
        }
        #endregion
    }
}
