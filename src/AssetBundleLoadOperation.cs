/*
 * Lets a coroutine yield a load operation: MoveNext reports more waiting while IsDone is false,
 * and Current is always null.
 */
using System.Collections;

public abstract class AssetBundleLoadOperation : IEnumerator
{
	public object Current
	{
		get
		{
			return null;
		}
	}

	public bool MoveNext()
	{
		return !this.IsDone();
	}

	public void Reset()
	{
	}

	public abstract bool Update();

	public abstract bool IsDone();

	public abstract string PrintState();

	public abstract string bundleName { get; }
}
