/*
 * UserDetails is a sqlite-net row with an auto-incremented key, a user name and an enabled flag;
 * UserModel holds nothing.
 */
using SQLite;

namespace MelneLin.MVVM.Models;

internal class UserModel
{
    public UserModel()
    {
    }
}

public class UserDetails 
{
    public UserDetails()
    {

    }

    #region Member data

    [PrimaryKey]
    [AutoIncrement]
    public int ID { get; set; }
    public string UserName { get; set; }
    public bool IsEnabled { get; set; }

    #endregion
}
