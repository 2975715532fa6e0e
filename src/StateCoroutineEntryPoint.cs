using System.Collections;

/// <summary>
/// Makes the coroutine that an SMCoroutine state runs on each entry.
/// </summary>
public delegate IEnumerator StateCoroutineEntryPoint();
