/*
 * Stores SoundPopupModel rows as an upsert by ID over BaseData. Failures are reported as -1 on
 * save and null on lookup.
 */
using MelneLin.MVVM.Models;

namespace MelneLin.Services.DataBase
{
    public class SoundPopupModelDB : BaseData
    {
        public async Task<int> SaveItemAsync(object item)
        {
            try
            {
                if (item == null)
                {
                    return -1;
                }

                // An ID of zero marks a new record, which is inserted directly. Any other ID is
                // updated, with an insert if the update touched no rows.
                if ((((SoundPopupModel)item).ID) != 0)
                {
                    int rows = await base.UpdateItemAsync<SoundPopupModel>(item);
                    if (rows <= 0)
                        return await base.SaveItemAsync<SoundPopupModel>(item);
                    else
                        return rows;
                }
                else
                    return await base.SaveItemAsync<SoundPopupModel>(item);
            }
            catch (Exception)
            {
                // Any exception, including a failed cast of item to SoundPopupModel, ends here.
                return -1;
            }
        }

        public async Task<SoundPopupModel> GetItemAsync(object item)
        {
            try
            {
                if (item == null)
                    return null;

                return await base.GetItemAsync<SoundPopupModel>(x => x.ID.Equals((int)item));

            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
