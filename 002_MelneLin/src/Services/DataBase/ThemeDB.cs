/*
 * Persists the ThemeModel row over BaseData and supplies a light-theme default when the row cannot
 * be read.
 */
using MelneLin.MVVM.Models;

namespace MelneLin.Services.DataBase
{
    public class ThemeDB : BaseData
    {
        public async Task<int> SaveItemAsync(object item)
        {
            try
            {
                if (item == null)
                {
                    return -1;
                }

                // ID 0 means not yet stored and goes straight to insert. Otherwise the row is
                // updated, and inserted when no row was updated.
                if ((((ThemeModel)item).ID) != 0)
                {
                    int rows = await UpdateItemAsync<ThemeModel>(item);
                    if (rows <= 0)
                        return await base.SaveItemAsync<ThemeModel>(item);
                    else
                        return rows;
                }
                else
                    return await base.SaveItemAsync<ThemeModel>(item);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public async Task<ThemeModel> GetItemAsync(object item)
        {
            try
            {
                // The default is built in memory with ID 1 and IsLightTheme true, and is not
                // saved. A valid ID with no stored row returns null instead.
                if (item == null)
                    return new ThemeModel { ID = 1, IsLightTheme = true };

                return await base.GetItemAsync<ThemeModel>(x => x.ID.Equals((int)item));
            }
            catch (Exception)
            {
                return new ThemeModel { ID = 1, IsLightTheme = true }; //No cambiar este valor
            }
        }
    }
}
