/// <summary>
/// An asset or prefab that carries a template ID.
/// </summary>
public interface ITemplate
{
	string name { get; }
	int TID { get; }
}
