/*
 * Uses VentitySingle from start to end: loads the model given as the first argument, runs it,
 * prints every result beside the model, then saves and exports each into the output folder.
 */
using System;
using System.IO;
using VentityAPI;

public static class Program
{
    public static int Main(string[] args)
    {
        VentitySingle api = new VentitySingle();
        int id = api.StartNewSession();
        // LoadModel reports success with 1 and RunModel with 0. Because of the short-circuit,
        // RunModel is called only after a successful load, and either failure exits with code 1.
        if (api.LoadModel(id, args[0]) != 1 || api.RunModel(id, new string[0]) != 0)
        {
            Console.WriteLine("Could not load or run the model: " + api.GetLastError());
            return 1;
        }
        // Each result is saved and exported under its own name in this folder. CreateDirectory
        // does nothing if the folder already exists.
        Directory.CreateDirectory(args[1]);
        // The result names are those of the .result files in the model's folder, without the
        // extension.
        foreach (string result in api.GetResultNames(id))
        {
            Console.WriteLine("Result " + result);
            foreach (string type in api.GetEntityTypeNames(id, result))
            {
                string[] entities = api.GetEntityNamesForEntityType(id, result, type);
                Console.WriteLine("  " + type + ": entities " + string.Join(", ", entities));
                foreach (string variable in api.GetVariableNamesForEntityType(id, result, type))
                {
                    // A null array means the lookup failed, and GetLastError then holds the
                    // reason.
                    double[] one = api.GetResultsOneVariable(id, result, type, entities[0], variable);
                    Console.WriteLine("    " + variable + " of " + entities[0] + ": " + (one == null ? api.GetLastError() : string.Join(" ", one)));
                    // This call gives null for the whole variable if any entity's active span runs
                    // past that variable's values.
                    double[][] all = api.GetResultsForVariableAllEntities(id, result, type, variable);
                    for (int e = 0; e < entities.Length; e++)
                        Console.WriteLine("    " + variable + " of " + entities[e] + " over its active span: " + (all == null ? api.GetLastError() : string.Join(" ", all[e])));
                }
            }
            string target = Path.Combine(args[1], result);
            // The three codes are summed, so a sum of 0 is printed as done when all three calls
            // return 0. Otherwise the last error message is shown.
            int codes = api.SaveResultAs(id, result, target + ".result") + api.ExportResultAs(id, result, target + ".csv", "csv") + api.ExportResultAs(id, result, target + ".xlsx", "xlsx");
            Console.WriteLine("  saved as " + target + ".result, .csv and .xlsx: " + (codes == 0 ? "done" : api.GetLastError()));
        }
        // After the session ends, its id gives null from the result queries.
        api.EndSession(id);
        return 0;
    }
}
