using System;

/// <summary>
/// Names the table a class is exported to for analytics (ETL).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class ETLObjectAttribute : Attribute
{
	public ETLObjectAttribute(string a_name)
	{
		Name = a_name;
	}

	public string Name { get; private set; }
}
