using Xunit;

public class StartTests
{
	[Fact]
	public void HostStartsAndQuits()
	{
		string output = HostRun.Run("quit\n");
		Assert.Contains("quit", output);
	}
}
