/*
 * Reads and writes SurveyModePopupModel rows through BaseData with the shared update-or-insert
 * save. Lookups that cannot run fall back to a fixed record.
 */
using MelneLin.MVVM.Models;
using System.Threading.Tasks;

namespace MelneLin.Services.DataBase
{
    public class SurveyModePopupModelDB : BaseData
    {
        public async Task<int> SaveItemAsync(object item)
        {
            try
            {
                if (item == null)
                {
                    return -1;
                }

                if ((((SurveyModePopupModel)item).ID) != 0)
                {
                    int rows = await base.UpdateItemAsync<SurveyModePopupModel>(item);
                    if (rows <= 0)
                        return await base.SaveItemAsync<SurveyModePopupModel>(item);
                    else
                        return rows;
                }
                else
                    return await base.SaveItemAsync<SurveyModePopupModel>(item);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public async Task<SurveyModePopupModel> GetItemAsync(object item)
        {
            try
            {
                // A null key yields a new, unsaved model with ID 1 and both IsTap and Done set,
                // rather than null.
                if (item == null)
                    return new SurveyModePopupModel { ID = 1, IsTap = true, Done = true };

                // Unlike the null case, an int ID with no matching row still returns null.
                return await base.GetItemAsync<SurveyModePopupModel>(x => x.ID.Equals((int)item));

            }
            catch (Exception)
            {
                // Exceptions produce the same in-memory default record as a null key.
                return new SurveyModePopupModel { ID = 1, IsTap = true, Done = true };
            }
        }
    }
}
