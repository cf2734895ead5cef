/*
 * Lists the character's ships followed by schematics for ships not yet owned, reusing a pool of
 * preview items under listRoot. The player can switch ship, view details or build a ship from
 * schematics. OnEnter wires the buttons, shows any cached schematics and requests them once if
 * none are cached; the response refreshes the list if the panel is still open. Building locks the
 * UI until the server returns the new ship, which is then shown in details and added to the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShipSelectPanel : UIPanel {
	/// <summary>
	/// CompareTo subtracts in reverse, so Array.Sort puts the highest completion first. For
	/// example, 30 of 50 gives 60 and 10 of 40 gives 25, so the first one sorts ahead. The -1 count
	/// used for owned ships gives a negative percentage.
	/// </summary>
	struct SchematicEntry : IComparable<SchematicEntry> {
		public ShipSchematicInfo info;
		public int count;

		int PercentComplete() {
			// Mathf.Max keeps a cost of zero from dividing by zero, and the integer division
			// truncates.
			return 100 * count / Mathf.Max(1, info.cost);
		}

		public int CompareTo(SchematicEntry other) {
			return other.PercentComplete() - PercentComplete();
		}
	}

	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Panel; } }

	public RectTransform listRoot;
	public ShipPreviewItem shipPreview;
	public Button closeBtn;

	public CanvasGroup listGroup;

	public CanvasGroup detailsGroup;
	public Button detailsBack;
	public ShipPreviewItem detailsPreview;

	ShipSchematicInfo[] _schematics;
	/// <summary>
	/// Next pooled item to hand out; items at or past this index are unused in the current pass.
	/// </summary>
	int _previewPoolIndex = 0;
	List<ShipPreviewItem> _previews = new List<ShipPreviewItem>();

	protected override void OnEnter() {
		HideDetails();

		ClearList();
		RefreshList();
		// Listeners are added on each enter and removed in OnExit, so they don't pile up across
		// openings.
		closeBtn.onClick.AddListener(Close);
		detailsBack.onClick.AddListener(HideDetails);

		if (_schematics == null) {
			ShipSchematicMessages.List(HandleSchematicsResponse, ErrorPanel.DoStandardError);
		}
	}

	protected override void OnExit() {
		closeBtn.onClick.RemoveListener(Close);
		detailsBack.onClick.RemoveListener(HideDetails);
		ClearList();
		detailsPreview.CleanUp();
	}

	void ClearList() {
		listRoot.ClearChildren();
		_previews.Clear();
		_previewPoolIndex = 0;
	}

	void HandleSchematicsResponse(NetMsg.Response response) {
		var sresponse = new ShipSchematicsResponse();
		response.DeserializeInto(sresponse);
		_schematics = sresponse.schematics;

		if (Entered) {
			RefreshList();
		}
	}

	ShipPreviewItem GetPreview() {
		ShipPreviewItem item;

		// Reuses the next pooled item or creates a new one under listRoot, then strips old button
		// listeners so the caller can attach fresh ones.
		if (_previewPoolIndex < _previews.Count) {
			item = _previews[_previewPoolIndex];
		} else {
			item = Instantiate(shipPreview);
			item.transform.SetParent(listRoot, false);

			_previews.Add(item);
		}

		_previewPoolIndex++;

		item.selectBtn.onClick.RemoveAllListeners();
		item.infoBtn.onClick.RemoveAllListeners();
		item.selectBtn.onClick.RemoveAllListeners();

		return item;
	}

	void TrimList() {
		// Walks backwards so that RemoveAt doesn't shift entries not yet visited.
		for (int i = _previews.Count - 1; i >= _previewPoolIndex; i--) {
			Destroy(_previews[i].gameObject);
			_previews.RemoveAt(i);
		}
	}

	void AddSchematics() {
		if (_schematics == null) return;

		var entries = new SchematicEntry[_schematics.Length];

		Character character = Account.Instance.character;
		for (int i = 0; i < _schematics.Length; i++) {
			ShipSchematicInfo info = _schematics[i];
			entries[i].info = _schematics[i];
			// Schematics for ships the character already owns get count -1 and are skipped when
			// items are built below.
			if (character.FindShipByArchetypeId(info.ship.archetype_id) != null) {
				entries[i].count = -1;
			} else {
				entries[i].count = character.GetItemCount(info.id);
			}
		}

		Array.Sort(entries);

		for (int i = 0; i < entries.Length; i++) {
			SchematicEntry entry = entries[i];
			var info = entry.info;
			var count = entry.count;
			if (count < 0) continue;

			ShipPreviewItem item = GetPreview();
			item.Set(info, count, false);
			// info and count are locals of this iteration, so each delegate captures its own
			// values.
			item.infoBtn.onClick.AddListener(delegate {
				ShowDetails(info, count);
			});
			item.selectBtn.onClick.AddListener(delegate {
				BuildShip(info);
			});
		}
	}

	void AddShips() {
		Character character = Account.Instance.character;
		var list = character.ships;
		for (int i = 0; i < list.Count; i++) {
			AddShip(list[i]);
		}
	}

	void RefreshList() {
		// Resets the index without clearing the pool, so existing items are reused; ships come
		// first, then schematics.
		_previewPoolIndex = 0;
		AddShips();
		AddSchematics();
	}

	void ShowDetails(Ship ship) {
		detailsPreview.Set(ship);
		detailsPreview.selectBtn.onClick.RemoveAllListeners();
		detailsPreview.selectBtn.onClick.AddListener(delegate {
			DoChangeShips(ship);
		});

		detailsGroup.SetVisible(true);
		listGroup.SetVisible(false);
	}

	void ShowDetails(ShipSchematicInfo info, int count) {
		detailsPreview.selectBtn.onClick.RemoveAllListeners();
		detailsPreview.Set(info, count, true);
		// The build action is attached only when enough schematics are held; otherwise the select
		// button has no listener.
		if (count >= info.cost) {
			detailsPreview.selectBtn.onClick.AddListener(delegate {
				BuildShip(info);
			});
		}

		detailsGroup.SetVisible(true);
		listGroup.SetVisible(false);
	}

	void HideDetails() {
		detailsGroup.SetVisible(false);
		listGroup.SetVisible(true);
	}

	void AddShip(Ship ship) {
		ShipPreviewItem item = GetPreview();
		item.Set(ship);
		item.infoBtn.onClick.AddListener(delegate {
			ShowDetails(ship);
		});
		item.selectBtn.onClick.AddListener(delegate {
			DoChangeShips(ship);
		});
	}

	void BuildShip(ShipSchematicInfo info) {
		Character character = Account.Instance.character;
		// Spends the smallest stack of this schematic and sends no request if none is held. The
		// error handler also unlocks the UI.
		Item item = character.FindSmallestStack(info.id);
		if (item == null) return;

		UIMgr.Instance.IsUILocked = true;
		ShipSchematicMessages.GainShip(item.id, OnBuildShipResponse, ErrorPanel.DoStandardErrorUnlockUI);
	}

	void OnBuildShipResponse(NetMsg.Response response) {
		UIMgr.Instance.IsUILocked = false;

		var msg = new Item.GainShipResponse();
		response.DeserializeInto(msg);
		var ship = msg.GetShip();

		ShowDetails(ship);
		RefreshList();
	}

	void DoChangeShips(Ship ship) {
		// The panel closes right away after sending, and the success handler calls Close again
		// when the server confirms.
		ShipMessages.Switch(
			ship.id,
			delegate (NetMsg.Response response) {
				Close();
			},
			ErrorPanel.DoStandardError
		);
		Close();
	}
}
