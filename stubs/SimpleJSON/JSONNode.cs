// Stand-in for the SimpleJSON namespace: imported by the game but none of its types are used.
namespace SimpleJSON
{
	public class JSONNode
	{
	}
}
