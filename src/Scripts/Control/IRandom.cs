// A random sequence of a match (see RandomUtil.CreateRNG).
public interface IRandom
{
	int Next(int max);
	int Next(int min, int max);
}
