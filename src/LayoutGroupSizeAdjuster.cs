/*
 * Temporarily overrides the padding and spacing of a horizontal or vertical layout group, and
 * restores them later. Init takes a snapshot of the group's original values once. DoAdjustment
 * applies each enabled override and puts every unflagged value back to the snapshot, while
 * RevertAdjustment writes the whole snapshot back. Both mark the layout for rebuild so the change
 * appears.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutGroupSizeAdjuster : MonoBehaviour {

	public HorizontalOrVerticalLayoutGroup _group;

	/// <summary>
	/// Immutable snapshot of padding and spacing, filled only by its constructor.
	/// </summary>
	public class LayoutSize {
		public LayoutSize(int top, int btm, int left, int right, float space) { topPadding = top; btmPadding = btm; leftPadding = left; rightPadding = right; spacing = space; }
		public int topPadding { get; private set; }
		public int btmPadding { get; private set; }
		public int leftPadding { get; private set; }
		public int rightPadding { get; private set; }
		public float spacing { get; private set; }
	}

	/// <summary>
	/// Taken on the first Init call that finds a group assigned, and never refreshed afterwards, so
	/// either method overwrites later edits made to the group elsewhere.
	/// </summary>
	private LayoutSize _original;

	public bool adjustTop = false;
	public int adjustedTop = 0;
	public bool adjustBtm = false;
	public int adjustedBtm = 0;
	public bool adjustLeft = false;
	public int adjustedLeft = 0;
	public bool adjustRight = false;
	public int adjustedRight = 0;
	public bool adjustSpacing = false;
	public float adjustedSpacing = 0f;

	public void Init() {
		if(_original == null && _group != null) _original = new LayoutSize(_group.padding.top, _group.padding.bottom, _group.padding.left, _group.padding.right, _group.spacing);
	}

	public void DoAdjustment() {
		Init();
		if(_group != null) {
			_group.padding.top = adjustTop ? adjustedTop : _original.topPadding;
			_group.padding.bottom = adjustBtm ? adjustedBtm : _original.btmPadding;
			_group.padding.left = adjustLeft ? adjustedLeft : _original.leftPadding;
			_group.padding.right = adjustRight ? adjustedRight : _original.rightPadding;
			_group.spacing = adjustSpacing ? adjustedSpacing : _original.spacing;
			LayoutRebuilder.MarkLayoutForRebuild(_group.transform as RectTransform);
		}
	}

	public void RevertAdjustment() {
		Init();
		if(_group != null) {
			_group.padding.top = _original.topPadding;
			_group.padding.bottom = _original.btmPadding;
			_group.padding.left = _original.leftPadding;
			_group.padding.right = _original.rightPadding;
			_group.spacing = _original.spacing;
			LayoutRebuilder.MarkLayoutForRebuild(_group.transform as RectTransform);
		}
	}
}
