using System;

/// <summary>
/// Names the column a field or property is exported under for analytics (ETL).
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class ETLDataAttribute : Attribute
{
	public string Name { get; set; }
}
