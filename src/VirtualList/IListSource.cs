using UnityEngine;

namespace VirtualList
{
	/// <summary>
	/// The items a list shows: how many, and how to fill the row made for one (index counts from the
	/// first item).
	/// </summary>
	public interface IListSource
	{
		int Count { get; }

		void SetItem(GameObject view, int index);
	}

	/// <summary>
	/// A source whose rows need not all come from the list's prefab: null keeps the list's own.
	/// </summary>
	public interface IPrefabSource
	{
		GameObject PrefabAt(int index);
	}

	/// <summary>
	/// A row component that shows one item of type T.
	/// </summary>
	public interface IViewFor<T>
	{
		void Set(T item);
	}
}
