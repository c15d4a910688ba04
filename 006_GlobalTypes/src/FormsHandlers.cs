public delegate void CoreDisposedHandler();
public delegate void FormClosedHandler(object sender);
/// <summary>
/// Returns an int position in the queue for the called number and caller.
/// </summary>
public delegate int GetInQueueNumberHandler(string forCalledNumber, string caller);
