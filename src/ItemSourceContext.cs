/// <summary>
/// The screen an item source (quest, mission, dispute) is listed from: Close leaves it,
/// CreateConflictContext makes the context a conflict started from it returns to.
/// </summary>
public interface ItemSourceContext {
	void Close();
	ConflictContext CreateConflictContext();
}
