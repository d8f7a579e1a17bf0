using UnityEngine;

// Measures the frame rate every half second; CurrentFPS goes into the analytics events.
public class FpsCounter : MonoBehaviour
{
	public static float CurrentFPS;

	float _startTime;
	int _frames;

	void Update()
	{
		_frames++;
		float elapsed = Time.realtimeSinceStartup - _startTime;
		if (elapsed >= 0.5f)
		{
			CurrentFPS = _frames / elapsed;
			_frames = 0;
			_startTime = Time.realtimeSinceStartup;
		}
	}
}
