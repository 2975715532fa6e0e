/// <summary>
/// Holds a settable conflict choice, starting at WAITING: wait, keep the server copy or keep the
/// local copy.
/// </summary>
public class PersistObjectConflictHandler
{
	public enum Status
	{
		WAITING    = 0,
		USE_SERVER = 1,
		USE_LOCAL  = 2
	}

	public PersistObjectConflictHandler()
	{
	}
	
	public Status CurrentStatus {get; set;}
}
