namespace Conflict {
	/// <summary>
	/// The state of a conflict in progress, as the server reports it.
	/// </summary>
	public enum ConflictStatus {
		Locked,
		Started,
		Succeeded,
		Failed,
		Completed
	}
}
