/*
 * Saves and loads EmailAddressModel rows through BaseData. Null input and exceptions become -1 or
 * null instead of being thrown.
 */
using MelneLin.MVVM.Models;

namespace MelneLin.Services.DataBase
{
    class EmailAddressModelDB : BaseData
    {
        public async Task<int> SaveItemAsync(object item)
        {
            try
            {
                if (item == null)
                {
                    return -1;
                }

                // A nonzero ID is tried as an update first, and if no row matched, the item is
                // inserted. This way a record with a preset ID that is not yet stored still gets
                // saved.
                if ((((EmailAddressModel)item).ID) != 0)
                {
                    int rows = await base.UpdateItemAsync<EmailAddressModel>(item);
                    if (rows <= 0)
                        return await base.SaveItemAsync<EmailAddressModel>(item);
                    else
                    {
                        return rows;
                    }
                }
                else
                    return await base.SaveItemAsync<EmailAddressModel>(item);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public async Task<EmailAddressModel> GetItemAsync(object item)
        {
            try
            {
                if (item == null)
                    return null;

                // Item is taken as the ID and unboxed as an int; a non-int value ends in the catch
                // and yields null.
                return await base.GetItemAsync<EmailAddressModel>(x => x.ID.Equals((int)item));

            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
