/*
 * Slot that takes a DragSource being dragged onto it while acceptDrops is true. CompleteDrop ends
 * the drag, makes the source its content, which reparents and centres it, and then raises
 * OnDropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class DropTarget : MonoBehaviour, IDropHandler
{

  [HideInInspector]
  public bool acceptDrops = true;

  public DragSource _content;
  public DragSource content {
    get {
      return _content;
    }
    set {
      _content = value;
      _content.SetDragSourceParent(this.transform);
    }
  }

  public virtual bool CanDrop(DragSource source) {
    return content == null;
  }

  public void OnDrop(PointerEventData data) {
    if (data.pointerDrag != null && acceptDrops) {
      var source = data.pointerDrag.GetComponent<DragSource>();

      if (source != null && source.isDragging) {
        CompleteDrop(source);
      }
    }
  }

  public void CompleteDrop(DragSource source) {
    // Runs first so raycasts and position are restored before reparenting sets the local position.
    source.OnDragComplete();

    source.currentTarget = this;

    if (source.OnDropped != null) {
      source.OnDropped(this);
    }
  }
}
