/*
 * Plain data holders. InclinometerModel is a sqlite-net table row with an auto-incremented integer
 * key and fields for one inclinometer's direction, units, depth range and interval; the other two
 * classes carry at most a file name.
 */
using SQLite;

namespace MelneLin.MVVM.Models;

public class InclinometerListModel
{
    public InclinometerListModel()
    {
    }
}

public class DuxFileList
{
    #region Member data

    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public string DuxFilename { get; set; } = string.Empty;

    #endregion

    #region Constructor

    public DuxFileList()
    {
    }

    #endregion
}

public class InclinometerModel
{
    #region Member data

    [PrimaryKey]
    [AutoIncrement]
    public int ID { get; set; }
    public string Site { get; set; }
    public string Inclinometer { get; set; }
    public string Description { get; set; }
    public double A0Direction { get; set; }
    public string Unit { get; set; }
    public string DisplayUnit { get; set; }
    public string DepthUnit { get; set; }
    public double Interval { get; set; }
    public double TopDepth { get; set; }
    public double BottomDepth { get; set; }

    #endregion

    #region Constructor

    public InclinometerModel()
    {
    }

    #endregion
}
