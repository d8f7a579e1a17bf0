// Stand-in for Unity's UnityEngine.U2D: a placeholder so that `using UnityEngine.U2D;` compiles; the game uses nothing from it.
namespace UnityEngine.U2D
{
	public sealed class SpriteAtlas : Object
	{
	}
}
