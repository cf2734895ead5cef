/// <summary>
/// A context whose resume and cancel do nothing.
/// </summary>
public sealed class NullConflictContext : ConflictContext
{
    public void Resume()
    {
    }

    public void OnCancel()
    {
    }
}
