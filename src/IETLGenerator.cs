using System.Collections.Generic;

/// <summary>
/// Supplies the objects it exports for analytics (ETL).
/// </summary>
public interface IETLGenerator
{
	List<object> GetETLObjects();
}
