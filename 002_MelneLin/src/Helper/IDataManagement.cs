/*
 * Declares how callers get a download path and delete a file by path.
 */
namespace MelneLin.Helper;

public interface IDataManagement
{
    string DownloadPath();
    bool DeleteFile(string path);
}
