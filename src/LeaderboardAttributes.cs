/*
 * Declares three marker attributes that carry no data and may be placed on methods, properties or
 * fields; any effect depends on the code that checks for them.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
public class LeaderboardIDAttribute : Attribute
{
	public LeaderboardIDAttribute() { }
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
public class LeaderboardDefinitionAttribute : Attribute
{
	public LeaderboardDefinitionAttribute() { }
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
public class LeaderboardCategoriesAttribute : Attribute
{
	public LeaderboardCategoriesAttribute() { }
}
