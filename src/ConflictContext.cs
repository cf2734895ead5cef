/// <summary>
/// Where a conflict was started from: Resume returns there once the conflict is over,
/// OnCancel is called when the crew selection is backed out of.
/// </summary>
public interface ConflictContext {
	void Resume();
	void OnCancel();
}
