/// <summary>
/// A callback that gets only the sender of a closed form.
/// </summary>
public delegate void FormClosedHandler(object sender);
