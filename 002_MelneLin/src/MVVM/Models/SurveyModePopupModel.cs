/*
 * Sqlite-net row recording whether tap mode is chosen, plus a done flag.
 */
using SQLite;

namespace MelneLin.MVVM.Models
{
    public class SurveyModePopupModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public bool IsTap { get; set; }
        public bool Done { get; set; }
    }
}
