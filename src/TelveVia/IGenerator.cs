namespace TelveVia
{
	// Marks the randomizers (planets, gas giants) that turn a seed into a feature's look.
	public interface IGenerator
	{
	}
}
