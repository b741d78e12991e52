/*
 * Sqlite-net row holding the chosen sound, whether sound is on, and a done flag.
 */
using SQLite;

namespace MelneLin.MVVM.Models;

public class SoundPopupModel
{
    [PrimaryKey]
    [AutoIncrement]
    public int ID { get; set; }
    public string SelectedSound { get; set; }
    public bool IsSoundOn { get; set; }
    public bool Done { get; set; }
}
