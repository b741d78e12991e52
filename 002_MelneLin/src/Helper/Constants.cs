/*
 * Supplies the SQLite database settings: a file name inside the app data directory, opened
 * read-write with a shared cache and created if it is missing.
 */
using SQLite;
using Microsoft.Maui.Storage;

namespace MelneLin.Helper
{
    public static class Constants
    {
        public const string DatabaseFilename = "digitilt.db3";

        public const SQLiteOpenFlags Flags =
            SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.SharedCache;

        public static string DatabasePath =>
            Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
    }
}
