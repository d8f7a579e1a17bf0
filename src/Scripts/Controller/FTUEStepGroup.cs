// The groups of tutorial steps. NONE is 0: FTUEPart skips the steps left without a group.
public enum FTUEStepGroup
{
	NONE = 0,
	Arena,
	Lobby,
	Gacha,
	Upgrade,
	Intro,
	Start,
	Match,
	AbilityDrop,
	AttackCycle,
	POWERUP_READY,
}
