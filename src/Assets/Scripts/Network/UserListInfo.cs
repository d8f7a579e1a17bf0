/// <summary>
/// An account's serial string and user name, kept together.
/// </summary>
public class UserListInfo
{
	public string accountSN;
	public string userName;
}
