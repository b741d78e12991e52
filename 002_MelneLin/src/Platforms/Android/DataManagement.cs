/*
 * On Android, gives the absolute path of the shared public Downloads folder and deletes files by
 * path, returning false only when an exception is thrown.
 */
using System;
using Android.OS;

namespace MelneLin.Platforms.Android
{
    public class DataManagement : MelneLin.Helper.IDataManagement
    {
        public string DownloadPath()
        {
            return (System.IO.Path.GetFullPath(global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).Path));
        }

        public bool DeleteFile(string path)
        {
            try
            {
                Java.IO.File file = new Java.IO.File(path);

                if (file.Exists())
                {
                    file.Delete();
                }

                // Also returns true when the file did not exist, and whatever Delete itself
                // returned is not checked.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
