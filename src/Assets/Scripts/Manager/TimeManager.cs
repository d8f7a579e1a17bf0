using System;

// Server time: the difference between the server's clock and this device's, taken at login.
public class TimeManager
{
	static TimeSpan _offset = TimeSpan.Zero;

	public static void Init(DateTime serverNowUtc)
	{
		_offset = DateTime.UtcNow - serverNowUtc;
	}

	// A time the server gave, on this device's UTC clock (to compare with DateTime.UtcNow).
	public static DateTime ToServerDate(DateTime serverTime)
	{
		return serverTime + _offset;
	}
}
