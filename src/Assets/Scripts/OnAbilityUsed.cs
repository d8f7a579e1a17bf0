// The end of a gem's ability.
public delegate void OnAbilityUsed();
