/*
 * Lets a UI element be dragged between DropTarget slots. Begin drag records where it came from,
 * moves it onto dragLayer so it renders on top, and stops it blocking raycasts so targets beneath
 * receive the drop. Only the pointer that began the drag moves it. A target that accepts the
 * element calls CompleteDrop. Otherwise end drag sends it back to the previous target or its
 * original slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

[DisallowMultipleComponent]
public class DragSource : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
  public Transform dragLayer;
  [HideInInspector]
  public bool canDrag = true;
  [HideInInspector]
  public bool isDragging;

  DropTarget previousTarget;
  DropTarget _currentTarget;
  /// <summary>
  /// Setting records the old target as previous, then makes the new target adopt this source, which
  /// reparents it there; the value must not be null.
  /// </summary>
  public DropTarget currentTarget {
    set {
      previousTarget = _currentTarget;
      _currentTarget = value;
      _currentTarget.content = this;
    }
    get {
      return _currentTarget;
    }
  }
  /// <summary>
  /// -1 marks no active pointer; AutoDrag also begins with -1.
  /// </summary>
  int dragPointer = -1;

  //starting states
  Transform originalParent;
  int originalIndex;
  Vector3 originalPosition;
  Vector3 originalScale;

  //while dragging
  Vector3 dragStartPosition;
  Vector3 dragOffset;

  public delegate void StartDragHandler();
  public StartDragHandler OnDragStarted;

  public delegate void FinishDragHandler();
  public FinishDragHandler OnDragFinished;

  public delegate void DropHandler(DropTarget target);
  public DropHandler OnDropped;

  public void OnBeginDrag(PointerEventData eventData) {
    if (eventData == null) return;

    ProcessBeginDrag(eventData.pointerId, eventData.position);
  }

  void ProcessBeginDrag(int pointerId, Vector2 pointerPosition) {
    if (!canDrag) return;

    // Captured only on the first drag, so the element can always return home later.
    if (originalParent == null) {
      //On the first time we start to drag, record the infomation so they can either move to a target or return to original position
      originalParent = transform.parent;
      originalIndex = transform.GetSiblingIndex();
      originalPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
      originalScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }

    isDragging = true;
    dragPointer = pointerId;

    if (dragLayer != null) {
      //change the parent to the drag layer so it renders on top
      transform.SetParent(dragLayer, false);
    }

    //disable raycastesting so we can detect any drop targets we're over
    var cg = GetComponent<CanvasGroup>();
    if (cg != null) {
      cg.blocksRaycasts = false;
    }

    //record the position info so we can return later 
    dragStartPosition = transform.position;

    //setup the drag offset so it doesn't jump when we start dragging
    dragOffset = transform.position - MouseToWorld(new Vector3(pointerPosition.x, pointerPosition.y, dragStartPosition.z));

    if (OnDragStarted != null) {
      OnDragStarted();
    }
  }

  public void OnDrag(PointerEventData data) {
    // Events from other pointers are ignored.
    if (isDragging && data != null && data.pointerId == dragPointer) {
      var pointerPosition = MouseToWorld(new Vector3(data.position.x, data.position.y, dragStartPosition.z));
      var position = pointerPosition + dragOffset;
      transform.position = position;
    }
  }

  /// <summary>
  /// With no canvas camera, the screen point is returned unchanged as the position.
  /// </summary>
  Vector3 MouseToWorld(Vector3 mousePosition) {
    var canvas = GetComponentInParent<Canvas>();
    if (canvas != null && canvas.worldCamera != null) {
      var result = canvas.worldCamera.ScreenToWorldPoint(mousePosition);
      return result;
    }
    return mousePosition;
  }

  public void OnEndDrag(PointerEventData eventData) {
    // A null event counts as coming from the drag pointer.
    if (eventData != null && isDragging && eventData.pointerId != dragPointer) return;

    // Unity sends OnDrop before OnEndDrag, so after a successful drop isDragging is already false
    // and nothing is returned.
    if (isDragging) ReturnToPreviousTarget();

    if (OnDragFinished != null) {
      OnDragFinished();
    }
  }

  public void OnDragComplete() {
    isDragging = false;
    dragPointer = -1;
    // Restores the world position from drag start, before any reparenting.
    transform.position = dragStartPosition;

    var cg = GetComponent<CanvasGroup>();
    if (cg != null) {
      cg.blocksRaycasts = true;
    }
  }

  //use this if we want to auto drag the character to a target
  public void AutoDrag(DropTarget target, float dragDuration = 1f) {
    // Begins a drag with no pointer, tweens to the target and completes the drop there.
    ProcessBeginDrag(-1, Input.mousePosition);

    transform.DOMove(target.transform.position, dragDuration).OnComplete(() =>
    {
      target.CompleteDrop(this);
    });

  }

  public void ReturnToPreviousTarget() {
    //in the event that we start a drag and don't actually move it, it will still think it's dragging. 
    if (isDragging) OnDragComplete();

    // Both fields end up pointing at the restored target. For example, current B and previous A
    // become current A and previous A.
    if (previousTarget != null) {
      currentTarget = previousTarget;
      previousTarget = _currentTarget;
    } else {
      _currentTarget = null;
      if (originalParent != null) {
        // SetDragSourceParent zeroes the local position; the saved position is restored just
        // after.
        SetDragSourceParent(originalParent);

        transform.SetSiblingIndex(originalIndex);
        transform.localPosition = originalPosition;
      }
    }
  }

  /// <summary>
  /// Centres the element in its new parent and restores the scale recorded at the first drag.
  /// </summary>
  public void SetDragSourceParent(Transform parent) {
    transform.SetParent(parent, false);
    transform.localPosition = new Vector3(0, 0, 0);
    transform.localScale = originalScale;
  }
}
