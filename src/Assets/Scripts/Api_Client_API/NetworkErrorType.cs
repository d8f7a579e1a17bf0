// API "errno" values ResultWinPopup checks; NET_CHEAT answers a stage finish the server rejects.
public enum NetworkErrorType
{
	NET_OK = ReturnCode.OK,
	NET_CHEAT = -4001,
}
