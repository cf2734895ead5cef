/*
 * One row in the list of an item's sources. SetSource sends shuttle tokens to SetUpTokenSource and
 * every other type to ReplayQuest. ReplayQuest looks up the place, then checks a dispute history,
 * a main-story mission fetched asynchronously, or neither, and picks a launcher that the action
 * button later calls with the source id and mastery. Launchers either close the panels through the
 * context and open a dispute, or lock the UI, fetch a replayable quest, show its popup, travel if
 * needed and open it. Token rows either redeem a held token or point to the faction store or its
 * home place.
 */
using static Quest;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EquipQuestListItem : MonoBehaviour {
    public Image questIconImg;
    public TextMeshProUGUI questInfoTxt;
    public TextMeshProUGUI questNameTxt;
    public TextMeshProUGUI questDescriptionTxt;
    public Button actionBtn;
    public TextMeshProUGUI actionTxt;
    public TextMeshProUGUI lockedTxt;
    /// <summary>
    /// All launch paths call Close or CreateConflictContext on this, so SetSource must run before
    /// any button is clicked.
    /// </summary>
    private ItemSourceContext _context;
    private NavMap.Place _questPlace;
    /// <summary>
    /// These two are filled by ReplayQuest and read later by the launchers and the locked popup.
    /// </summary>
    private Dispute _sourceDispute;
    private Mission _mainStoryMission;

    public void SetSource(ItemSource source, ItemSourceContext context) {
        _context = context;
        // "Locked" is the default action text; most branches overwrite it.
        actionTxt.text = LanguageManager.Get("Locked");
        switch (source.type) {
            case ItemSource.Type.ShuttleToken:
                SetUpTokenSource(source);
                break;
            default:
                ReplayQuest(source);
                break;
        }
    }

    private void SetUpTokenSource(ItemSource source) {
        questInfoTxt.text = LanguageManager.Get("ShuttleToken");
        questNameTxt.text = source.name;
        // Both branches show the same action text and differ only in the locked text and the
        // handler. Holding at least one token redeems it; otherwise the button shows where to get
        // one.
        if (Account.Instance.character.GetItemCount(source.id) > 0) {
            actionTxt.text = LanguageManager.Get("AnswerFactionTransmission");
            lockedTxt.text = string.Empty;
            actionBtn.onClick.AddListener(delegate {
                RedeemToken(source.id);
            });
        } else {
            actionTxt.text = LanguageManager.Get("AnswerFactionTransmission");
            lockedTxt.text = LanguageManager.Get("NoFactionTransmission");
            actionBtn.onClick.AddListener(delegate {
                ShowTokenSource(source.id);
            });
        }
    }

    private void ReplayQuest(ItemSource source) {
        Character character = Account.Instance.character;
        questNameTxt.text = source.name;
        questInfoTxt.text = LanguageManager.Get(source.type.ToString());
        _questPlace = character.navMap.FindPlace(source.place);

        // An unknown place, or one with an empty display name, disables the button and returns
        // before any click listener is added.
        if (_questPlace == null || string.IsNullOrEmpty(_questPlace.displayName)) {
            lockedTxt.text = LanguageManager.Get("UndiscoveredMission");
            actionBtn.interactable = false;
            return;
        }

        // Only Conflict and ShipBattle set a launcher here. The dispute and mission branches may
        // replace it.
        System.Action<int, MasteryLevel> questLauncher = null;
        switch (source.type) {
            case ItemSource.Type.Conflict:
                questLauncher = ReplayConflict;
                break;
            case ItemSource.Type.ShipBattle:
                questLauncher = ReplayShipBattle;
                break;
        }

        // A dispute id other than -1 ties the source to a dispute history looked up by that id.
        if (source.dispute != -1) {
            Dispute.History history = character.disputeHistories.Find(delegate (Dispute.History h) {
                return h.id == source.dispute;
            });

            if (history == null) {
                lockedTxt.text = LanguageManager.Get("DisputeUndiscovered");
                actionBtn.interactable = false;
            } else {
                questNameTxt.text = source.name + " (" + LanguageManager.Get("EpisodeN", history.episode) + ")";
                // A completed dispute keeps the type-based launcher, so clicking replays the
                // conflict or ship battle directly.
                if (history.completed) {
                    actionTxt.text = LanguageManager.Get("Play");
                    lockedTxt.text = string.Empty;
                } else {
                    _sourceDispute = Account.Instance.character.FindDisputeByDescId(source.dispute);

                    if (_sourceDispute != null) {
                        questLauncher = ShowQuestInDispute;
                        if (!history.completed) {
                            _sourceDispute.FirstMission(delegate (Mission firstMission) {
                                // When the first mission returns -1 for this source, the
                                // resolution mission, if there is one, is asked instead. The
                                // result then picks the labels.
                                int completed = firstMission.QuestCompleted(source.id);
                                if (completed == -1) {
                                    Mission resolutionMission = _sourceDispute.GetResolutionMission();
                                    if (resolutionMission != null) {
                                        completed = resolutionMission.QuestCompleted(source.id);
                                    }
                                }
                                SetLabelsForMissionCompletion(completed);
                            });
                        }
                    }
                }
            }

        } else if (source.mission != -1) {
            // The mission arrives through a callback. The launcher it assigns still takes effect,
            // because the click listener below captures the questLauncher variable rather than its
            // current value.
            character.FindOrFetchMission(source.mission, delegate (Mission mission) {
                questNameTxt.text = source.name;
                _mainStoryMission = mission;
                if (mission.state == Mission.State.Unknown) {
                    lockedTxt.text = LanguageManager.Get("UndiscoveredMission");
                    actionBtn.interactable = false;
                } else {
                    questLauncher = ShowMainStoryMissionInDispute;
                    SetLabelsForMissionCompletion(mission.QuestCompleted(source.id));
                }
            });
        }

        // The listener reads questLauncher at click time, which picks up assignments made by the
        // asynchronous callbacks above.
        actionBtn.onClick.AddListener(delegate {
            questLauncher(source.id, source.mastery);
        });
    }

    /// <summary>
    /// Only a value of 1 shows Play with no lock text; any other value shows ShowMe with the
    /// undiscovered text.
    /// </summary>
    private void SetLabelsForMissionCompletion(int completed) {
        if (completed == 1) {
            actionTxt.text = LanguageManager.Get("Play");
            lockedTxt.text = string.Empty;
        } else {
            actionTxt.text = LanguageManager.Get("ShowMe");
            lockedTxt.text = LanguageManager.Get("UndiscoveredMission");
        }
    }

    /// <summary>
    /// Without a source dispute the popup is a plain acknowledgement. With one, confirming closes
    /// the panels and opens that dispute.
    /// </summary>
    private void ShowQuestLockedPopup() {
        ConfirmationPopupPanel.Builder build = ConfirmationPopupPanel.Build().TTitle("Locked");
        if (_sourceDispute == null) {
            build.Message(LanguageManager.Get("LockedQuest")).UseBigConfirm(true).ConfirmText(LanguageManager.Get("Okay"));
        } else {
            build.TMessage("LockedQuestWithDispute", _sourceDispute.name).ConfirmText(LanguageManager.Get("TakeMeThere")).CancelText(LanguageManager.Get("NoThanks")).OnConfirm(delegate {
                _context.Close();
                _sourceDispute.OpenUI();
            });
        }

        build.Show();
    }

    private void ShowQuestInDispute(int questId, MasteryLevel mastery) {
        _context.Close();
        _sourceDispute.OpenUI(questId, mastery);
    }

    private void ShowMainStoryMissionInDispute(int questId, MasteryLevel mastery) {
        _context.Close();
        DisputePanel.Open(_mainStoryMission, questId, mastery);
    }

    private void ReplayShipBattle(int shipBattleId, MasteryLevel mastery) {
        // The UI stays locked until the response arrives, and the error handler used here also
        // unlocks it.
        UIMgr.Instance.IsUILocked = true;
        ShipBattleMessages.ReplayDescription(shipBattleId, delegate (NetMsg.Response response) {
            UIMgr.Instance.IsUILocked = false;
            Timeline.ReplayableQuest quest = new Timeline.ReplayableQuest();
            response.DeserializeInto(quest);
            ShowQuestPopup(quest, mastery);
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void ReplayConflict(int conflictId, MasteryLevel mastery) {
        UIMgr.Instance.IsUILocked = true;
        MissionMessages.ConflictInfo(conflictId, delegate (NetMsg.Response response) {
            UIMgr.Instance.IsUILocked = false;
            Timeline.ReplayableQuest quest = new Timeline.ReplayableQuest();
            response.DeserializeInto(quest);
            ShowQuestPopup(quest, mastery);
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void ShowQuestPopup(Timeline.ReplayableQuest quest, MasteryLevel mastery) {
        // A locked quest shows the locked popup instead. Otherwise the popup presents the quest as
        // complete, and selecting it closes the panels and continues to TravelToAndReplayQuest.
        if (quest.locked) {
            ShowQuestLockedPopup();
        } else {
            QuestPopup.Build()
                .CurrentQuest(quest)
                .State(TimelineQuestItem.QuestState.complete)
                .MasteryLevel(mastery)
                .OnSelected(delegate (Quest fullQuest) {
                    _context.Close();
                    TravelToAndReplayQuest(fullQuest, mastery);
                })
                .Show();
        }
    }

    private void TravelToAndReplayQuest(Quest fullQuest, MasteryLevel masteryLevel) {
        // The quest opens at once if it can open anywhere or the character is already at its
        // place. Otherwise a navigation request is sent, and on success the replay is handed to
        // HUD.SetActionPendingTravel.
        if (fullQuest.AllowOpenAnywhere() || Account.Instance.character.location.place == fullQuest.placeSymbol) {
            ReplayQuest(fullQuest, masteryLevel);
        } else {
            MissionMessages.NavigateToPlace(fullQuest.placeSymbol, delegate (NetMsg.Response resposne) {
                HUD.SetActionPendingTravel(delegate {
                    ReplayQuest(fullQuest, masteryLevel);
                });
            }, ErrorPanel.DoStandardError);
        }
    }

    /// <summary>
    /// Conflict quests receive a conflict context from the row's context, and ship battle quests
    /// open their start panel. Other quest types do nothing.
    /// </summary>
    private void ReplayQuest(Quest fullQuest, MasteryLevel masteryLevel) {
        switch (fullQuest.type) {
            case Quest.QuestType.ConflictQuest:
                ((Conflict.ConflictQuest)fullQuest).OpenUI(_context.CreateConflictContext(), masteryLevel);
                break;
            case Quest.QuestType.ShipBattleQuest:
                ShipBattleStartPanel.OpenForQuest((ShipBattleQuest)fullQuest, mastery: masteryLevel);
                break;
        }
    }

    private void ShowTokenSource(int tokenArchetypeId) {
        Token token = ConfigFromServer.Instance.GetTokenInfo(tokenArchetypeId);
        // Unknown token info does nothing.
        if (token != null) {
            Faction faction = Account.Instance.character.FindFactionById(token.factionId);
            Faction factionForCurrentLocation = Account.Instance.character.GetFactionForCurrentLocation();
            // If the current location's faction matches the token's faction and has a shop layout,
            // the faction storefront is replaced and its store opened. Otherwise a travel prompt
            // to the faction's home place is shown.
            if (factionForCurrentLocation != null && factionForCurrentLocation.id == faction.id && factionForCurrentLocation.shop_layout != null) {
                UIMgr.Instance.FindPanel<CrewDetailsPanel>().Close();
                ConfigFromServer.Instance.platform.commerce.ReplaceStorefront("faction", factionForCurrentLocation.shop_layout);
                UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
            } else {
                string message = LanguageManager.Get("FactionCenterTravelWarning");
                TravelConfirmationPopup.Build()
                    .Text(message)
                    .Destination(faction.FindHomePlace())
                    .OnComplete(delegate (bool success) {
                        // Only a successful travel queues the shop highlight and closes the crew
                        // panel.
                        if (success) {
                            HUD.SetActionPendingTravel(delegate {
                                HUD hud = UIMgr.Instance.FindPanel<HUD>();
                                hud.locationInfoPanel.EnableFactionShopHighlight(true);
                                });
                            UIMgr.Instance.FindPanel<CrewDetailsPanel>().Close();
                        }
                    })
                    .Show();
            }
        }
    }

    private void RedeemToken(int tokenArchetypeId) {
        Item stack = Account.Instance.character.FindSmallestStack(tokenArchetypeId);
        // With no stack, the method returns before the UI is locked, so nothing is left locked.
        if (stack == null) {
            return;
        }

        UIMgr.Instance.IsUILocked = true;
        ShuttleMessages.RedeemToken(stack.id, delegate {
            UIMgr.Instance.IsUILocked = false;

            ShuttleAdventure adventure = Account.Instance.character.FindShuttleAdventureForToken(tokenArchetypeId);
            if (adventure != null) {
                // The last shuttle in the adventure's list is the one shown. If no adventure is
                // found, the UI is unlocked and the current panels stay open.
                Shuttle activeShuttle = adventure.shuttles[adventure.shuttles.Count - 1];
                _context.Close();
                ShuttlePanel panel = UIMgr.Instance.FindPanel<ShuttlePanel>();
                panel.SetShuttle(activeShuttle);
                UIMgr.Instance.GotoPanel(typeof(ShuttlePanel));
            }
        }, ErrorPanel.DoStandardErrorUnlockUI);
    }
}
