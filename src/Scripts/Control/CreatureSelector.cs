// The match scene's creature selector; PlayStage reloads it (SceneSingleton.Reload) as the match loads.
public class CreatureSelector : SceneSingleton<CreatureSelector>
{
}
