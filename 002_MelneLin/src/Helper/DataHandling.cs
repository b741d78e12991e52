using Microsoft.Extensions.DependencyInjection;
using MelneLin.MVVM.Models;
using MelneLin.Resources.String;
using System.Globalization;

namespace MelneLin.Helper;

/// <summary>
/// Reads and writes the inclinometer files, in the .dux format DuxValidator checks, under the
/// public Downloads folder:
///   MelneLin/Inclinometers/Site-Inclinometer.dux  one Installation line, then each survey
///   MelneLin/Bookmarks/Site-Inclinometer.dux      the unfinished survey, if there is one
///   MelneLin/Outbox/Site-Inclinometer_yyyyMMdd_HHmmss.dux  a copy of each saved survey
/// Names are taken with or without ".dux".
/// </summary>
public class DataHandling
{
    #region Members

    private const string AppFolder = "MelneLin";
    private const string DataFolder = "Inclinometers";
    private const string BookmarkFolder = "Bookmarks";
    private const string OutboxFolder = "Outbox";
    private const string Extension = ".dux";
    private const string InstallationTag = "Installation";
    private const string SurveyTag = "Survey";
    private const string LabelFormat = "yyyy-MM-dd HH:mm:ss";

    private readonly IDataManagement _dataManagement;

    #endregion Members

    #region Constructor

    public DataHandling()
    {
        _dataManagement = App.Services.GetService<IDataManagement>();
    }

    #endregion Constructor

    #region Inclinometers

    /// <summary>
    /// Full path of the folder holding the .dux files; it is created when missing.
    /// </summary>
    public string GetInclinometerDataFolder()
    {
        return Folder(DataFolder);
    }

    /// <summary>
    /// Names of the inclinometer files, without ".dux".
    /// </summary>
    public string[] GetDuxFiles()
    {
        return Directory.GetFiles(GetInclinometerDataFolder(), "*" + Extension)
            .Select(Path.GetFileNameWithoutExtension)
            .ToArray();
    }

    /// <summary>
    /// The inclinometer from the file's Installation line; null when there is no such file.
    /// </summary>
    public async Task<InclinometerModel> GetInclinometerAsync(string name)
    {
        string path = DataFile(name);
        if (!File.Exists(path))
            return null;

        string installation = (await File.ReadAllLinesAsync(path)).FirstOrDefault(l => l.StartsWith(InstallationTag));
        return installation == null ? null : ParseInstallation(installation);
    }

    public Task<InclinometerModel> GetInclinometerItemAsync(string duxFileName)
    {
        return GetInclinometerAsync(duxFileName);
    }

    /// <summary>
    /// A new inclinometer gets the file Site-Inclinometer.dux holding its Installation line, and
    /// an existing file is never replaced. An edit rewrites the Installation line of oldName, keeps
    /// its surveys, and renames the file to newName when they differ. False on failure.
    /// </summary>
    public async Task<bool> SaveInclinometerAsync(InclinometerModel model, bool isEdit, string oldName, string newName)
    {
        try
        {
            string installation = InstallationLine(model);

            if (!isEdit)
            {
                string path = DataFile(model.Site + "-" + model.Inclinometer);
                if (File.Exists(path))
                    return false;

                await File.WriteAllLinesAsync(path, new[] { installation });
                return true;
            }

            string oldPath = DataFile(oldName);
            string newPath = DataFile(newName);
            if (oldPath != newPath && File.Exists(newPath))
                return false;

            var lines = (await File.ReadAllLinesAsync(oldPath)).Where(l => !l.StartsWith(InstallationTag)).ToList();
            lines.Insert(0, installation);
            await File.WriteAllLinesAsync(newPath, lines);

            if (oldPath != newPath)
                _dataManagement.DeleteFile(oldPath);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    #endregion Inclinometers

    #region Surveys

    /// <summary>
    /// One survey as its Survey line followed by its rows, joined by '\n': 0 the latest, 1 the
    /// initial and 2 the previous survey. The initial and the previous need a second survey. Null
    /// when there is no such survey.
    /// </summary>
    public async Task<string> GetInclinometerFileDataAsync(string fileName, int surveyIndex = 0)
    {
        string path = DataFile(fileName);
        if (!File.Exists(path))
            return null;

        List<List<string>> surveys = ReadSurveys(await File.ReadAllLinesAsync(path));
        List<string> survey = surveyIndex switch
        {
            0 => surveys.LastOrDefault(),
            1 => surveys.Count > 1 ? surveys[0] : null,
            2 => surveys.Count > 1 ? surveys[^2] : null,
            _ => null
        };

        return survey == null ? null : string.Join('\n', survey);
    }

    /// <summary>
    /// Appends the finished survey to the file and puts a copy in the outbox.
    /// </summary>
    public async Task SaveInclinometerDataAsync(Dictionary<double, SurveyData> data, string duxFileName, int passCount, int noOfRecords, string serialNumber, string username)
    {
        string path = DataFile(duxFileName);
        string installation = await ReadInstallationAsync(path);

        List<string> survey = SurveyBlock(DateTime.Now.ToString(LabelFormat, CultureInfo.InvariantCulture), data, ParseInstallation(installation),
            passCount, noOfRecords, serialNumber, username, false, false);

        await File.AppendAllLinesAsync(path, survey);
        await SaveOutboxCopyAsync(duxFileName, installation, survey);
    }

    /// <summary>
    /// Rewrites the last survey with the corrected readings; it keeps its label and is marked
    /// corrected. The outbox copy is replaced too.
    /// </summary>
    public async Task UpdateLastItemAsync(Dictionary<double, SurveyData> data, string duxFileName, int passCount, int noOfRecords, string serialNumber, string username)
    {
        string path = DataFile(duxFileName);
        string[] lines = await File.ReadAllLinesAsync(path);
        string installation = lines.First(l => l.StartsWith(InstallationTag));

        int lastSurvey = Array.FindLastIndex(lines, l => l.StartsWith(SurveyTag));
        string label = lines[lastSurvey].Split(',')[1];
        List<string> survey = SurveyBlock(label, data, ParseInstallation(installation),
            passCount, noOfRecords, serialNumber, username, true, false);

        await File.WriteAllLinesAsync(path, lines.Take(lastSurvey).Concat(survey));
        await SaveOutboxCopyAsync(duxFileName, installation, survey);
    }

    #endregion Surveys

    #region Bookmarks

    /// <summary>
    /// Writes the unfinished survey: the Installation line, the Survey line and every row, with
    /// readings not yet taken left blank.
    /// </summary>
    public async Task SaveBookmarkDataAsync(Dictionary<double, SurveyData> data, string duxFileName, int passCount, int noOfRecords, string serialNumber, string username)
    {
        string installation = await ReadInstallationAsync(DataFile(duxFileName));

        var lines = new List<string> { installation };
        lines.AddRange(SurveyBlock(DateTime.Now.ToString(LabelFormat, CultureInfo.InvariantCulture), data, ParseInstallation(installation),
            passCount, noOfRecords, serialNumber, username, false, true));

        await File.WriteAllLinesAsync(BookmarkFile(duxFileName), lines);
    }

    /// <summary>
    /// Lines of the bookmark: [0] Installation, [1] Survey line, [2..] rows. Null when there is
    /// none.
    /// </summary>
    public async Task<string[]> GetBookmarkDataAsync(string duxFileName)
    {
        string path = BookmarkFile(duxFileName);
        if (!File.Exists(path))
            return null;

        return await File.ReadAllLinesAsync(path);
    }

    public Task DeleteBookmarkAsync(string fileName)
    {
        _dataManagement.DeleteFile(BookmarkFile(fileName));
        return Task.CompletedTask;
    }

    public bool IsFileBookmarked(string name)
    {
        return File.Exists(BookmarkFile(name));
    }

    #endregion Bookmarks

    #region Outbox

    /// <summary>
    /// Full paths of the files in the outbox.
    /// </summary>
    public Task<string[]> GetOutboxFilesAsync()
    {
        return Task.FromResult(Directory.GetFiles(Folder(OutboxFolder)));
    }

    /// <summary>
    /// True when every outbox file was deleted.
    /// </summary>
    public Task<bool> DeleteAllOutBoxFilesAsync()
    {
        bool deleted = true;
        foreach (string file in Directory.GetFiles(Folder(OutboxFolder)))
            deleted &= _dataManagement.DeleteFile(file);

        return Task.FromResult(deleted);
    }

    #endregion Outbox

    #region Private Function

    /// <summary>
    /// A folder under MelneLin in Downloads, created when missing.
    /// </summary>
    private string Folder(string name)
    {
        string path = Path.Combine(_dataManagement.DownloadPath(), AppFolder, name);
        Directory.CreateDirectory(path);
        return path;
    }

    private static string BaseName(string name)
    {
        return name.EndsWith(Extension, StringComparison.OrdinalIgnoreCase) ? name[..^Extension.Length] : name;
    }

    private string DataFile(string name)
    {
        return Path.Combine(GetInclinometerDataFolder(), BaseName(name) + Extension);
    }

    private string BookmarkFile(string name)
    {
        return Path.Combine(Folder(BookmarkFolder), BaseName(name) + Extension);
    }

    private static async Task<string> ReadInstallationAsync(string path)
    {
        return (await File.ReadAllLinesAsync(path)).First(l => l.StartsWith(InstallationTag));
    }

    /// <summary>
    /// The outbox copy is a .dux of its own: the Installation line and the one survey. Its name
    /// carries the survey's label, so a corrected survey replaces its copy.
    /// </summary>
    private async Task SaveOutboxCopyAsync(string name, string installation, List<string> survey)
    {
        string stamp = survey[0].Split(',')[1].Replace("-", "").Replace(":", "").Replace(" ", "_");
        string path = Path.Combine(Folder(OutboxFolder), BaseName(name) + "_" + stamp + Extension);

        await File.WriteAllLinesAsync(path, new[] { installation }.Concat(survey));
    }

    /// <summary>
    /// Installation,Site,Inclinometer,Description,A0,Top,Bottom,Interval,,,,,,,DepthUnit,DisplayUnit
    /// (16 fields; fields 9 to 14 are left blank). Numbers use '.'.
    /// </summary>
    private static string InstallationLine(InclinometerModel model)
    {
        return string.Join(",", InstallationTag, model.Site, model.Inclinometer, model.Description,
            Number(model.A0Direction), Number(model.TopDepth), Number(model.BottomDepth), Number(model.Interval),
            "", "", "", "", "", "", model.DepthUnit, model.DisplayUnit);
    }

    private static InclinometerModel ParseInstallation(string line)
    {
        string[] fields = line.Split(',').Select(f => f.Trim()).ToArray();
        var model = new InclinometerModel
        {
            Site = fields[1],
            Inclinometer = fields[2],
            Description = fields[3],
            A0Direction = double.Parse(fields[4], CultureInfo.InvariantCulture),
            TopDepth = double.Parse(fields[5], CultureInfo.InvariantCulture),
            BottomDepth = double.Parse(fields[6], CultureInfo.InvariantCulture),
            Interval = double.Parse(fields[7], CultureInfo.InvariantCulture),
            DepthUnit = fields[14],
            DisplayUnit = fields[15]
        };
        // The file holds no metric/english field, so it follows from the units.
        model.Unit = model.DisplayUnit == AppResources.inch || model.DepthUnit == AppResources.feet
            ? AppResources.english
            : AppResources.metric;
        return model;
    }

    /// <summary>
    /// The Survey line (15 fields)
    ///   Survey,Label,Pass,Records,Serial,A0,Top,Bottom,Interval,DepthUnit,DisplayUnit,Rows,User,SavedAt,Corrected
    /// where Label is the date and time the survey was saved, Serial and User may be blank and
    /// Corrected is 1 once the survey was corrected; then one row per depth, shallowest first:
    /// depth,A0,A180,B0,B180 in native digits.
    /// </summary>
    private static List<string> SurveyBlock(string label, Dictionary<double, SurveyData> data, InclinometerModel model,
        int passCount, int noOfRecords, string serialNumber, string username, bool corrected, bool blankUnmeasured)
    {
        var lines = new List<string>
        {
            string.Join(",", SurveyTag, label, passCount, noOfRecords, serialNumber,
                Number(model.A0Direction), Number(model.TopDepth), Number(model.BottomDepth), Number(model.Interval),
                model.DepthUnit, model.DisplayUnit, data.Count, username,
                DateTime.Now.ToString(LabelFormat, CultureInfo.InvariantCulture), corrected ? 1 : 0)
        };

        foreach (var row in data.OrderBy(d => d.Key))
        {
            SurveyData s = row.Value;
            lines.Add(string.Join(",", Number(row.Key),
                Reading(s._a0NativeData, blankUnmeasured), Reading(s._a180NativeData, blankUnmeasured),
                Reading(s._b0NativeData, blankUnmeasured), Reading(s._b180NativeData, blankUnmeasured)));
        }

        return lines;
    }

    /// <summary>
    /// The probe never reports 0, so in a bookmark a 0 is a reading not yet taken.
    /// </summary>
    private static string Reading(int value, bool blankUnmeasured)
    {
        return blankUnmeasured && value == 0 ? string.Empty : value.ToString(CultureInfo.InvariantCulture);
    }

    private static string Number(double value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The survey blocks of a file in order, each its Survey line followed by its rows.
    /// </summary>
    private static List<List<string>> ReadSurveys(string[] lines)
    {
        var surveys = new List<List<string>>();
        foreach (string line in lines)
        {
            if (line.StartsWith(SurveyTag))
                surveys.Add(new List<string> { line });
            else if (surveys.Count > 0 && line.Length > 0 && !line.StartsWith(InstallationTag))
                surveys[^1].Add(line);
        }

        return surveys;
    }

    #endregion Private Function
}
