// Seeded random sequences: the same seed (the match's start tick) gives the same numbers on both sides of a match.
public class RandomUtil
{
	public static IRandom CreateRNG(int seed)
	{
		return new SeededRandom(seed);
	}

	class SeededRandom : IRandom
	{
		uint _state;

		public SeededRandom(int seed)
		{
			_state = (uint)seed ^ 0x9E3779B9u;
			if (_state == 0)
			{
				_state = 1;
			}
		}

		uint NextUInt()
		{
			_state ^= _state << 13;
			_state ^= _state >> 17;
			_state ^= _state << 5;
			return _state;
		}

		public int Next(int max)
		{
			return max <= 0 ? 0 : (int)(NextUInt() % (uint)max);
		}

		public int Next(int min, int max)
		{
			return max <= min ? min : min + Next(max - min);
		}
	}
}
