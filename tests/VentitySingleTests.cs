/*
 * One test a job of VentitySingle, with its error paths, on a model file and result files
 * written in a temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using VE_Primitives;
using VE_Primitives.Results;
using VentityAPI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for every test, so each test gets its own temporary folder, session
/// and loaded model, and Dispose removes them afterwards.
/// </summary>
public class VentitySingleTests : IDisposable
{
    /// <summary>
    /// The model file and the result files share this folder, because GetResultNames looks for
    /// result files beside the loaded model.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly VentitySingle _api = new VentitySingle();
    private readonly int _id;
    private readonly string _model;

    public VentitySingleTests()
    {
        this._model = Path.Combine(this._dir, "Model.vmod");
        // The text must not be blank, since a model file holding only whitespace makes LoadModel
        // return 0.
        File.WriteAllText(this._model, "model Model");
        // Car A: Speed [1,2,3], Fuel [10,20], Load [7]; Car B: Speed [4,5], Fuel [6], Load [8].
        PM_ModelData data = new PM_ModelData();
        // Each entity's offsets split its values. For A, offsets 0, 3 and 5 over six values give
        // Speed indices 0–2, Fuel 3–4 and Load 5 up to the end.
        data.EntityTypes["Car"] = new PM_EntityTypeData
        {
            EntityNames = new[] { "A", "B" },
            VariableNames = new[] { "Speed", "Fuel", "Load" },
            Entities = new[]
            {
                new PM_EntityData { ResultOffsets = new[] { 0, 3, 5 }, ResultValues = new double[] { 1, 2, 3, 10, 20, 7 }, ActiveStart = 0, ActiveEnd = 2 },
                new PM_EntityData { ResultOffsets = new[] { 0, 2, 3 }, ResultValues = new double[] { 4, 5, 6, 8 }, ActiveStart = 1, ActiveEnd = 2 },
            },
        };
        // ActiveStart and ActiveEnd are left at their default of 0 here.
        data.EntityTypes["Road"] = new PM_EntityTypeData { EntityNames = new[] { "R1" }, VariableNames = new[] { "Length" }, Entities = new[] { new PM_EntityData { ResultOffsets = new[] { 0 }, ResultValues = new double[] { 100 } } } };
        // The file name without its extension, Base, is the result name the tests query.
        ScenarioResultSerializer.SaveToFileBinary(new ScenarioResult { ModelData = data }, Path.Combine(this._dir, "Base.result"), true);
        this._id = this._api.StartNewSession();
        Assert.Equal(1, this._api.LoadModel(this._id, this._model));
    }

    public void Dispose()
    {
        Directory.Delete(this._dir, true);
    }

    [Fact]
    public void SessionsHaveDistinctIdsAndEndedOnesGiveNoResult()
    {
        // The new session has no model loaded, so it can find no result.
        int other = this._api.StartNewSession();
        Assert.NotEqual(this._id, other);
        Assert.Null(this._api.GetEntityTypeNames(other, "Base"));
        // Ending a session makes its id give null, just as an unloaded one does.
        this._api.EndSession(this._id);
        Assert.Null(this._api.GetEntityTypeNames(this._id, "Base"));
    }

    [Fact]
    public void LoadModelKeepsEarlierDocumentOnEmptyFileAndThrowsOnMissing()
    {
        object loaded = this._api.MyModelDocument;
        string empty = Path.Combine(this._dir, "Empty.vmod");
        File.WriteAllText(empty, "");
        // A blank file gives 0 and leaves the earlier document in place. A missing file throws,
        // because the read is not caught.
        Assert.Equal(0, this._api.LoadModel(this._id, empty));
        Assert.Same(loaded, this._api.MyModelDocument);
        Assert.Throws<FileNotFoundException>(() => this._api.LoadModel(this._id, Path.Combine(this._dir, "None.vmod")));
    }

    [Fact]
    public void RunModelNeedsALoadedModel()
    {
        // Running succeeds because the model checker's preparation does nothing. A VentitySingle
        // with no loaded document throws instead of returning a code.
        Assert.Equal(0, this._api.RunModel(this._id, new string[0]));
        Assert.Throws<NullReferenceException>(() => new VentitySingle().RunModel(1, new string[0]));
    }

    [Fact]
    public void NewCodeRegionIsNotImplemented()
    {
        // All of these overloads return -1 and set one shared error message, which is checked
        // after the last call.
        int[] codes =
        {
            this._api.RunModel(this._id, "run"), this._api.RunModel(this._id, "run", "data"), this._api.RunModel(this._id, "run", "data", "series"),
            this._api.SelectRunConfiguration(this._id, "run"), this._api.AddNewRunConfiguration(this._id, "run"), this._api.ModifyRunConfiguration(this._id, "run", "new"),
            this._api.SetCalendar(this._id, DateTime.Today, DateTime.Today, "day", 1), this._api.SetRelativeTime(this._id, 0, 1, "day", 1),
            this._api.SetVariableValue(this._id, "Car", "A", "Speed", 1),
        };
        Assert.All(codes, c => Assert.Equal(-1, c));
        Assert.Equal("Method is not implemented", this._api.GetLastError());
    }

    [Fact]
    public void GetResultNamesListsResultFilesBesideTheModel()
    {
        File.Copy(Path.Combine(this._dir, "Base.result"), Path.Combine(this._dir, "Another.result"));
        // Both result files are listed without the extension, in this order, and the model file is
        // not included.
        Assert.Equal(new[] { "Another", "Base" }, this._api.GetResultNames(this._id));
        // A session with no model has no folder to search, so it gives null.
        Assert.Null(this._api.GetResultNames(this._api.StartNewSession()));
    }

    [Fact]
    public void NameQueriesReadTheResult()
    {
        // The types come back in the order they were added to the dictionary.
        Assert.Equal(new[] { "Car", "Road" }, this._api.GetEntityTypeNames(this._id, "Base"));
        Assert.Equal(new[] { "A", "B" }, this._api.GetEntityNamesForEntityType(this._id, "Base", "Car"));
        Assert.Equal(new[] { "Speed", "Fuel", "Load" }, this._api.GetVariableNamesForEntityType(this._id, "Base", "Car"));
        Assert.Null(this._api.GetEntityNamesForEntityType(this._id, "Base", "Bus"));
        Assert.Equal("Could not get entity type: Bus for session " + this._id, this._api.GetLastError());
        // A ScenarioResult without ModelData is saved with a null model. Looking a type up in it
        // throws, and the exception becomes null plus a generic message.
        ScenarioResultSerializer.SaveToFileBinary(new ScenarioResult(), Path.Combine(this._dir, "Empty.result"), true);
        Assert.Null(this._api.GetEntityNamesForEntityType(this._id, "Empty", "Car"));
        Assert.Equal("Exception during GetEntityNamesForEntityType", this._api.GetLastError());
    }

    [Fact]
    public void GetResultsOneVariableSlicesBetweenOffsets()
    {
        // Fuel runs from offset 3 up to offset 5, giving 10 and 20. Load is the last variable, so
        // it runs from 5 to the end of the six values, giving only 7.
        Assert.Equal(new double[] { 10, 20 }, this._api.GetResultsOneVariable(this._id, "Base", "Car", "A", "Fuel"));
        Assert.Equal(new double[] { 7 }, this._api.GetResultsOneVariable(this._id, "Base", "Car", "A", "Load"));
        Assert.Null(this._api.GetResultsOneVariable(this._id, "Base", "Car", "Z", "Fuel"));
        Assert.StartsWith("Could not get data for entity ID 'Z'", this._api.GetLastError());
        Assert.Null(this._api.GetResultsOneVariable(this._id, "Base", "Car", "A", "Mass"));
        Assert.StartsWith("Could not get variable index for 'Car', var Mass", this._api.GetLastError());
    }

    [Fact]
    public void GetResultsForVariableAllEntitiesUsesActiveSpans()
    {
        // Each entity yields ActiveEnd − ActiveStart + 1 values starting at the variable's offset.
        // A gives 2 − 0 + 1 = 3 values (1, 2, 3) and B gives 2 − 1 + 1 = 2 values (4, 5).
        double[][] speeds = this._api.GetResultsForVariableAllEntities(this._id, "Base", "Car", "Speed");
        Assert.Equal(new double[] { 1, 2, 3 }, speeds[0]);
        Assert.Equal(new double[] { 4, 5 }, speeds[1]);
        // A's Load begins at offset 5 but needs 3 values from a 6-value array. The read fails, and
        // the whole call gives null.
        Assert.Null(this._api.GetResultsForVariableAllEntities(this._id, "Base", "Car", "Load"));
        Assert.Equal("Exception during GetResultsForVariableAllEntities", this._api.GetLastError());
    }

    [Fact]
    public void SaveResultAsWritesAResultThatReadsBack()
    {
        // The copy is written beside the model, so it becomes the result Copy and can be queried
        // at once.
        Assert.Equal(0, this._api.SaveResultAs(this._id, "Base", Path.Combine(this._dir, "Copy.result")));
        Assert.Equal(new double[] { 4, 5 }, this._api.GetResultsOneVariable(this._id, "Copy", "Car", "B", "Speed"));
        Assert.Equal(-1, this._api.SaveResultAs(this._id, "Missing", Path.Combine(this._dir, "X.result")));
    }

    [Fact]
    public void ExportResultAsWritesCsvAndXlsxOnly()
    {
        string csv = Path.Combine(this._dir, "out.csv");
        string xlsx = Path.Combine(this._dir, "out.xlsx");
        Assert.Equal(0, this._api.ExportResultAs(this._id, "Base", csv, "csv"));
        // Each csv row holds the type, the entity, the variable and then its values.
        Assert.Contains("Car,A,Fuel,10,20", File.ReadAllLines(csv));
        Assert.Equal(0, this._api.ExportResultAs(this._id, "Base", xlsx, "xlsx"));
        using (XLWorkbook workbook = new XLWorkbook(xlsx))
        {
            // Row 2 is Car A Fuel, after Car A Speed. Column 5 is its second value, 20.
            Assert.Equal(20.0, workbook.Worksheet(1).Cell(2, 5).GetDouble());
        }
        // The format is matched case-sensitively, so CSV is rejected.
        Assert.Equal(-1, this._api.ExportResultAs(this._id, "Base", csv, "CSV"));
        Assert.Equal("Exported format not supported", this._api.GetLastError());
    }
}
