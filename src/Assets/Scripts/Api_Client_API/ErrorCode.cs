// API "errno" values UIQuestItem checks: success, and the network failure ApiSender reports.
public enum ErrorCode
{
	None = ReturnCode.OK,
	Unknown = ReturnCode.ERR_NETWORK,
}
