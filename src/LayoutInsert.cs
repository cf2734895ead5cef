using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A store layout from the server shown inside a store screen: one StoreContentPrefab per grid of
/// the layout, made from the prefab of the grid's format and set in a row under content, each cell
/// gridSize big (zero keeps the prefab's size) with gutterSize between cells. When the layout can be
/// refreshed, onRefreshable gets the refresh's cost and the time until it is free.
/// </summary>
public class LayoutInsert : MonoBehaviour
{
    [Serializable]
    public class Format
    {
        public string name;
        public StoreContentPrefab prefab;
    }

    public Format[] formats;
    public RectTransform content;

    private string _layoutName;
    private Vector2 _gridSize;
    private int _gutterSize;
    private Action<TalreRia.CurrencyAmount, Timestamp> _onRefreshable;
    private Action _reopen;

    private readonly List<StoreContentPrefab> _items = new List<StoreContentPrefab>();

    public void Set(string layoutName, Vector2 gridSize, int gutterSize, Action<TalreRia.CurrencyAmount, Timestamp> onRefreshable, Action reopen)
    {
        _layoutName = layoutName;
        _gridSize = gridSize;
        _gutterSize = gutterSize;
        _onRefreshable = onRefreshable;
        _reopen = reopen;
    }

    public void Open()
    {
        CommerceMessages.GetStoreLayout(Symbol, OnLayout, ErrorPanel.DoStandardError);
    }

    public void RefreshLayout()
    {
        CommerceMessages.RefreshStoreLayout(Symbol, OnLayout, ErrorPanel.DoStandardError);
    }

    // The layout that the store front of this name shows (ReplaceStorefront changes it); a name that no store
    // front has, such as "standalone_...", is the layout's own symbol.
    private string Symbol
    {
        get
        {
            var front = ConfigFromServer.Instance.platform.commerce.storeFronts?.Find(f => f.name == _layoutName);
            return front != null ? front.symbol : _layoutName;
        }
    }

    public void Close()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            Destroy(_items[i].gameObject);
        }
        _items.Clear();
    }

    private void OnLayout(NetMsg.Response response)
    {
        var layout = new TalreRia.StoreLayout();
        response.DeserializeInto(layout);

        Close();
        for (int i = 0; i < layout.grids.Count; i++)
        {
            var item = Instantiate(PrefabFor(layout.grids[i].format));
            var rect = item.GetComponent<RectTransform>();
            rect.SetParent(content, false);
            Vector2 size = _gridSize == Vector2.zero ? rect.sizeDelta : _gridSize;
            rect.sizeDelta = size;
            rect.anchoredPosition = new Vector2(i * (size.x + _gutterSize), 0f);
            item.Set(layout.grids[i], Symbol, i, _reopen);
            _items.Add(item);
        }

        if (layout.refreshable && layout.refreshGuard != null && _onRefreshable != null)
        {
            _onRefreshable(layout.refreshGuard.cost, layout.refreshGuard.timeSecondsRemain);
        }
    }

    private StoreContentPrefab PrefabFor(string format)
    {
        for (int i = 0; i < formats.Length; i++)
        {
            if (formats[i].name == format)
            {
                return formats[i].prefab;
            }
        }
        return formats[0].prefab;
    }
}
