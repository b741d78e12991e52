/*
 * Stores UserDetails rows through BaseData and reports which user is selected. Saves upsert by ID.
 * The single and bulk updates report 1 or -1 rather than a row count. Reads return null or an
 * empty string on failure.
 */
using MelneLin.MVVM.Models;

namespace MelneLin.Services.DataBase
{
    class UserDB : BaseData
    {
        public async Task<int> SaveItemAsync(object item)
        {
            try
            {
                if (item == null)
                    return -1;

                if ((((UserDetails)item).ID) != 0)
                {
                    int rows = await UpdateItemAsync<UserDetails>(item);
                    if (rows <= 0)
                        return await base.SaveItemAsync<UserDetails>(item);
                    else
                    {
                        return rows;
                    }
                }
                else
                    return await base.SaveItemAsync<UserDetails>(item);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public async Task<int> UpdateUserAsync(UserDetails user)
        {
            try
            {
                if (user == null)
                    return -1;

                // The rows-changed count is discarded, so 1 is returned even when no row matched
                // the user's ID.
                await UpdateItemAsync<UserDetails>(user);
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns every stored user, or null if the read throws.
        /// </summary>
        public async Task<List<UserDetails>> GetItemAsync()
        {
            try
            {
                return await base.GetItemsAsync<UserDetails>();

            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<int> UpdateItemAsync(List<UserDetails> userdetails)
        {
            try
            {
                if (userdetails == null)
                    return -1;

                // Updates run one at a time. An exception midway leaves the earlier rows updated
                // and returns -1.
                foreach (var detail in userdetails)
                    await base.UpdateItemAsync<UserDetails>(detail);

                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Scans users in the order the query returns them and gives the first one with IsEnabled
        /// set. With none enabled, or on error, the result is an empty string.
        /// </summary>
        public async Task<string> GetSelectedUser()
        {
            try
            {
                var selectedUser = string.Empty;
                var users = await base.GetItemsAsync<UserDetails>();

                foreach (var user in users)
                {
                    if (user.IsEnabled)
                    {
                        selectedUser = user.UserName;
                        break;
                    }
                }
                return selectedUser;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
