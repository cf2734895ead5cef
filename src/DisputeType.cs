/// <summary>
/// The kind of a dispute, as the server names it (the code reads it but branches on no value).
/// </summary>
public enum DisputeType {
	faction
}
