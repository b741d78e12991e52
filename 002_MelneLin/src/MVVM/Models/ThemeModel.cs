/*
 * Sqlite-net row storing whether the light theme is selected.
 */
using SQLite;

namespace MelneLin.MVVM.Models
{
    public class ThemeModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public bool IsLightTheme { get; set; }
    }
}
