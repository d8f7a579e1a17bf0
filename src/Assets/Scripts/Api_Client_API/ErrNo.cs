// API "errno" values AccountManager checks (the same numbers as ReturnCode.OK / ERR_NETWORK).
public enum ErrNo
{
	E_OK = ReturnCode.OK,
	ERR_NETWORK = ReturnCode.ERR_NETWORK,
}
