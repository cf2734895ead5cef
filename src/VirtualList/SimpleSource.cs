using System.Collections.Generic;
using UnityEngine;

namespace VirtualList
{
	/// <summary>
	/// A source over a list of items, each row shown by its TView component.
	/// </summary>
	public class SimpleSource<T, TView> : IListSource where TView : Component, IViewFor<T>
	{
		private readonly IList<T> _items;

		public SimpleSource(IList<T> items)
		{
			_items = items;
		}

		public int Count { get { return _items.Count; } }

		public void SetItem(GameObject view, int index)
		{
			view.GetComponent<TView>().Set(_items[index]);
		}
	}
}
