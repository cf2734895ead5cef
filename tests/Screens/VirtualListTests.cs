/*
 * Builds a scrollable list by hand, with a ScrollRect, a content child and a row prefab, and
 * checks that the virtual list sizes the content for every item but makes rows only for the
 * visible range, moving them on scroll and removing them on Clear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class VirtualListTests
{
    /// <summary>
    /// The base class is abstract, so this empty subclass is enough to use it.
    /// </summary>
    class RowList : VirtualList.AbstractVirtualList { }

    class Row : MonoBehaviour, VirtualList.IViewFor<string>
    {
        /// <summary>
        /// Row records the item it was bound to, so the test can read which item each cell shows.
        /// </summary>
        public string item;
        public void Set(string item) { this.item = item; }
    }

    [Fact]
    public void MakesRowsOnlyForItemsInViewAndReusesThemWhenScrolled()
    {
        EngineLoop.Reset();
        var prefab = new GameObject("row");
        prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(100f, 50f);
        prefab.AddComponent<Row>();
        var go = new GameObject("list");
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(100f, 120f);
        var scroll = go.AddComponent<ScrollRect>();
        var content = new GameObject("content").AddComponent<RectTransform>();
        content.SetParent(go.transform, false);
        scroll.content = content;
        var list = go.AddComponent<RowList>();
        list.scrollRect = scroll;
        list.prefab = prefab;

        var items = new List<string>();
        for (int i = 0; i < 10; i++) items.Add("item" + i);
        list.SetSource(new VirtualList.SimpleSource<string, Row>(items));

        // 120 high shows rows 0..2 of 50 each
        Assert.Equal(0, list.StartIndex);
        // EndIndex is exclusive, so rows 0 to 2 exist and cell 3 does not.
        Assert.Equal(3, list.EndIndex);
        Assert.Equal("item2", list.GetCell(2).GetComponent<Row>().item);
        Assert.Null(list.GetCell(3));
        // The content is 10 items times 50, which is 500 high.
        Assert.Equal(500f, content.sizeDelta.y);

        var first = list.GetCell(0);
        // Scrolling by 260 shows the range 260 to 380, which covers rows 5 (250 to 300), 6 and 7,
        // while row 8 starts at 400, so the range is 5 up to 8.
        content.anchoredPosition = new Vector2(0f, 260f);
        EngineLoop.RunFrame();
        Assert.Equal(5, list.StartIndex);
        Assert.Equal(8, list.EndIndex);
        Assert.Null(list.GetCell(0));
        Assert.Equal("item5", list.GetCell(5).GetComponent<Row>().item);
        // Row 5 sits 5 × 50 = 250 below the content's top.
        Assert.Equal(-250f, list.GetCell(5).GetComponent<RectTransform>().anchoredPosition.y);
        // The row that showed item 0 is moved to a new item rather than replaced, so the content
        // keeps three children.
        Assert.Contains(first, new[] { list.GetCell(5), list.GetCell(6), list.GetCell(7) });
        Assert.Equal(3, content.childCount);

        list.Clear();
        EngineLoop.RunFrame();
        Assert.Equal(0, list.EndIndex);
        Assert.Equal(0, content.childCount);
    }
}
