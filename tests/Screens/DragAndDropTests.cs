using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// A card dragged between slots (DragSource, DropTarget, as a conflict's crew cards): each drop is recorded, so a drag let
// go over no slot sends the card back to the slot it was dropped on before, as DragSource says.
public class DragAndDropTests
{
    public DragAndDropTests()
    {
        EngineLoop.Reset();
    }

    [Fact]
    public void ADragLetGoOverNoSlotGoesBackToThePreviousSlot()
    {
        var home = new GameObject("crewCards").transform;
        var card = new GameObject("card");
        card.transform.SetParent(home, false);
        var source = card.AddComponent<DragSource>();
        var first = new GameObject("crewCardSlot1").AddComponent<DropTarget>();
        var second = new GameObject("crewCardSlot2").AddComponent<DropTarget>();
        var pointer = new PointerEventData(null) { pointerId = 1 };

        source.OnBeginDrag(pointer);
        first.CompleteDrop(source);
        source.OnBeginDrag(pointer);
        second.CompleteDrop(source);
        Assert.Same(second.transform, card.transform.parent);

        source.OnBeginDrag(pointer);
        source.OnEndDrag(pointer);
        Assert.Same(first.transform, card.transform.parent);
        Assert.Same(first, source.currentTarget);
    }
}
