/*
 * Pairs a creature model name with its lobby GameObject instance.
 */
using UnityEngine;

public class LobbyCreature
{
	public string model;
	public GameObject goCreature;

	public LobbyCreature(string modelName, GameObject go)
	{
		model = modelName;
		goCreature = go;
	}
}
