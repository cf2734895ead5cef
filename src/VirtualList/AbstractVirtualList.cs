using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VirtualList
{
	/// <summary>
	/// A scrolling list that only makes rows for the items in view. Items sit in a grid of columns
	/// under the scroll view's content (anchored at its top left), each cell the prefab's size plus
	/// spacing. Rows leaving the view go back to a pool per prefab and are filled again by the source
	/// when they come back; Clear destroys them all.
	/// </summary>
	public abstract class AbstractVirtualList : MonoBehaviour
	{
		public ScrollRect scrollRect;
		public GameObject prefab;
		public int columns = 1;
		public Vector2 spacing;

		private IListSource _source;
		private readonly Dictionary<int, GameObject> _cells = new Dictionary<int, GameObject>();
		private readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();
		private readonly Dictionary<GameObject, Stack<GameObject>> _pool = new Dictionary<GameObject, Stack<GameObject>>();

		/// <summary>First item index with a row in view.</summary>
		public int StartIndex { get; private set; }

		/// <summary>One past the last item index with a row in view.</summary>
		public int EndIndex { get; private set; }

		public void SetSource(IListSource source)
		{
			_source = source;
			Invalidate();
		}

		/// <summary>
		/// Fills the rows in view again, for a source whose items changed.
		/// </summary>
		public void Invalidate()
		{
			ReleaseAll();
			UpdateCells();
		}

		public void Clear()
		{
			_source = null;
			ReleaseAll();
			foreach (var stack in _pool.Values)
			{
				foreach (var cell in stack)
				{
					Destroy(cell);
				}
			}
			_pool.Clear();
			_prefabOf.Clear();
			StartIndex = EndIndex = 0;
		}

		public GameObject GetCell(int index)
		{
			GameObject cell;
			_cells.TryGetValue(index, out cell);
			return cell;
		}

		private void LateUpdate()
		{
			UpdateCells();
		}

		private void UpdateCells()
		{
			int count = _source != null ? _source.Count : 0;
			Vector2 cellSize = prefab.GetComponent<RectTransform>().sizeDelta + spacing;
			var content = scrollRect.content;
			content.sizeDelta = new Vector2(content.sizeDelta.x, (count + columns - 1) / columns * cellSize.y);

			var view = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
			float top = Mathf.Max(0f, content.anchoredPosition.y);
			int start = Mathf.Clamp(Mathf.FloorToInt(top / cellSize.y) * columns, 0, count);
			int end = Mathf.Clamp(Mathf.CeilToInt((top + view.rect.height) / cellSize.y) * columns, start, count);

			foreach (var index in new List<int>(_cells.Keys))
			{
				if (index < start || index >= end)
				{
					Release(index);
				}
			}
			for (int i = start; i < end; i++)
			{
				if (!_cells.ContainsKey(i))
				{
					Bind(i, cellSize);
				}
			}
			StartIndex = start;
			EndIndex = end;
		}

		private void Bind(int index, Vector2 cellSize)
		{
			var prefabSource = _source as IPrefabSource;
			GameObject cellPrefab = prefabSource != null ? prefabSource.PrefabAt(index) : null;
			if (cellPrefab == null)
			{
				cellPrefab = prefab;
			}

			Stack<GameObject> pooled;
			GameObject cell;
			if (_pool.TryGetValue(cellPrefab, out pooled) && pooled.Count > 0)
			{
				cell = pooled.Pop();
			}
			else
			{
				cell = Instantiate(cellPrefab);
				cell.transform.SetParent(scrollRect.content, false);
				_prefabOf[cell] = cellPrefab;
			}
			cell.SetActive(true);
			cell.GetComponent<RectTransform>().anchoredPosition = new Vector2(index % columns * cellSize.x, -(index / columns) * cellSize.y);
			_cells[index] = cell;
			_source.SetItem(cell, index);
		}

		private void Release(int index)
		{
			var cell = _cells[index];
			_cells.Remove(index);
			cell.SetActive(false);
			var cellPrefab = _prefabOf[cell];
			if (!_pool.ContainsKey(cellPrefab))
			{
				_pool[cellPrefab] = new Stack<GameObject>();
			}
			_pool[cellPrefab].Push(cell);
		}

		private void ReleaseAll()
		{
			foreach (var index in new List<int>(_cells.Keys))
			{
				Release(index);
			}
		}
	}

	/// <summary>
	/// The list as the screens hold it: the grid of AbstractVirtualList, columns and spacing as set.
	/// </summary>
	public class VirtualGridList : AbstractVirtualList
	{
	}
}
