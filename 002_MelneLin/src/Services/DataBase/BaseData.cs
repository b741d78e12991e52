/*
 * Provides generic SQLite access for the table-specific DB classes. Each public method first
 * awaits Init<T>, which lazily opens one connection per instance and creates T's table, then runs
 * a single query or write on that connection.
 */
using System.Linq.Expressions;
using SQLite;
using MelneLin.Helper;
using System.Threading.Tasks;

namespace MelneLin.Services.DataBase
{
    public class BaseData
    {
        /// <summary>
        /// Shared connection, null until the first Init call on this instance.
        /// </summary>
        SQLiteAsyncConnection Database;

        /// <summary>
        /// Only the first call opens the connection and creates a table. Later calls return at
        /// once, whatever T they pass, so each instance creates just the table of the first type it
        /// touches.
        /// </summary>
        private async Task Init<T>() where T : class, new()
        {
            //Method for initialize this Table.....

            if (Database != null)
                return;

            Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags);

            await Database.CreateTableAsync<T>();

            return;
        }

        #region Manejo de las tablas
        public async Task<List<T>> GetItemsAsync<T>() where T : class, new()
        {
            await Init<T>();

            return await Database.Table<T>().ToListAsync();
        }

        public async Task<T> GetItemAsync<T>(Expression<Func<T, bool>> predicate) where T : class, new()
        {
            await Init<T>();

            return await Database.Table<T>().Where(predicate).FirstOrDefaultAsync();
        }

        public async Task<int> UpdateItemAsync<T>(object item) where T : class, new()
        {
            await Init<T>();

            // Returns the number of rows changed, and the derived classes treat zero or less as
            // meaning no stored row matched.
            return await Database.UpdateAsync(item);
        }

        public async Task<int> SaveItemAsync<T>(object item) where T : class, new()
        {
            await Init<T>();

            return await Database.InsertAsync(item);
        }

        public async Task<int> DeleteItemAsync<T>(T item) where T : class, new()
        {
            await Init<T>();

            return await Database.DeleteAsync(item);
        }
        #endregion
    }
}
