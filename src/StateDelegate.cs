/// <summary>
/// A callback of an SMDelegates state (enter, update or exit).
/// </summary>
public delegate void StateDelegate();
