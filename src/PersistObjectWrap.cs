/// <summary>
/// Carries a stored object with its context ID, object ID, version and local-only flag, plus an
/// update time and a dirty flag that the constructor leaves unset; ToString lists every field
/// except Dirty.
/// </summary>
public class PersistObjectWrap
{
	public PersistObjectWrap()
	{
	}
	
	public PersistObjectWrap(string a_contextID, string a_objectID, int a_version, object a_object, bool a_localOnly)
	{
		ContextID = a_contextID;
		ObjectID = a_objectID;
		Version = a_version;
		Object = a_object;
		LocalOnly = a_localOnly;
	}

	public string ContextID {get; set;}
	public string ObjectID {get; set;}
	public int Version {get; set;}
	public object Object {get; set;}
	public string UpdateTimeString {get; set;}
	public bool Dirty {get; set;}
	public bool LocalOnly {get; set;}
	
	public override string ToString()
	{
		return string.Format("PersistObjectWrap[ContextID: {0}, ObjectID: {1}, Version: {2}, UpdateTimeString: {3}, LocalOnly: {4}, Object: {5}]",
							 ContextID, ObjectID, Version, UpdateTimeString, LocalOnly, Object);
	}
}
