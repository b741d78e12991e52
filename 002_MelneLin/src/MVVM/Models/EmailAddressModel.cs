using SQLite;

namespace MelneLin.MVVM.Models;

public class EmailAddressModel
{
    /// <summary>
    /// The ID is assigned by SQLite-net on insert; only the row with ID 1 is used.
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    public int ID { get; set; }
    public string Email1 { get; set; }
    public string Email2 { get; set; }
    public string Email3 { get; set; }
    public string Email4 { get; set; }
    public string Email5 { get; set; }
}
