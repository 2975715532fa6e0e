/// <summary>
/// The kinds of spell, one tab of the spell book each.
/// </summary>
public enum SpellTab
{
	Boost,
	Quest,
	Relic,
	Upgrade,
	War,
	Pet
}
