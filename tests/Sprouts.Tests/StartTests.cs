using Xunit;

public class StartTests
{
	[Fact]
	public void HostStartsAndQuits()
	{
		string output = HostRun.Run("quit\n");
		Assert.Contains("Scene loaded: 1.Login", output);
		Assert.Contains("> quit", output);
		Assert.Equal(0, HostRun.LastExitCode);
	}
}
