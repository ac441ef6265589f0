/*
 * Stand-in for the simulation engine's results: a result is saved and read back as JSON, so a
 * result file can also be written by hand, and reported as csv text or as an xlsx worksheet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using ClosedXML.Excel;
using VE_Primitives;

namespace VE_Primitives.Results
{
    public class ScenarioResult
    {
        public PM_ModelData ModelData { get; set; }
    }

    public static class ScenarioResultSerializer
    {
        public static void SaveToFileBinary(ScenarioResult result, string path, bool overwrite)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(result));
        }

        public static ScenarioResult LoadFromFileBinary(string path)
        {
            return JsonSerializer.Deserialize<ScenarioResult>(File.ReadAllText(path));
        }
    }

    public enum ReportingStyle
    {
        Rows
    }

    public static class TabularFileReporter
    {
        /// <summary>
        /// One row per entity type, entity and variable: the three names, then the variable's
        /// values, which run from its offset to the next variable's offset or to the end.
        /// </summary>
        public static void CreateReport(ScenarioResult result, string path, object template, object options, string format, ReportingStyle style, bool overwrite)
        {
            List<List<object>> rows = new List<List<object>>();
            foreach (KeyValuePair<string, PM_EntityTypeData> type in result.ModelData.EntityTypes)
            {
                for (int e = 0; e < type.Value.Entities.Length; e++)
                {
                    PM_EntityData entity = type.Value.Entities[e];
                    for (int v = 0; v < type.Value.VariableNames.Length; v++)
                    {
                        int start = entity.ResultOffsets[v];
                        int end = (v + 1 < entity.ResultOffsets.Length) ? entity.ResultOffsets[v + 1] : entity.ResultValues.Length;
                        List<object> row = new List<object> { type.Key, type.Value.EntityNames[e], type.Value.VariableNames[v] };
                        row.AddRange(entity.ResultValues.Skip(start).Take(end - start).Cast<object>());
                        rows.Add(row);
                    }
                }
            }

            if (format == "csv")
            {
                File.WriteAllLines(path, rows.Select(r => string.Join(",", r.Select(c => Convert.ToString(c, CultureInfo.InvariantCulture)))));
                return;
            }
            using (XLWorkbook workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.AddWorksheet("Result");
                for (int r = 0; r < rows.Count; r++)
                    for (int c = 0; c < rows[r].Count; c++)
                        sheet.Cell(r + 1, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
                workbook.SaveAs(path);
            }
        }
    }
}
