/*
 * Keeps a per-crew count of alert reasons (fusion available, all slots full, or an empty slot that
 * could be equipped or crafted) and a running NumCrewAlerts total to which each crew adds at most
 * one. The static entry points pass the work to NetMsg.AfterDeserialize callbacks and return early
 * during initial hydration, after which every crew is registered in bulk. Per-crew Demands are
 * keyed by crew id, and a watchlist maps item archetype ids to interested (crew, slot) pairs, so
 * an inventory change re-evaluates only those slots. Each update subtracts the crew's old clamped
 * contribution, recomputes, adds the new one and raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TalreRia;
using UnityEngine;

public class CrewNotificationManager {
    /// <summary>
    /// Created lazily by the instance getter and shared by all static entry points.
    /// </summary>
    private static CrewNotificationManager _instance;
    /// <summary>
    /// While true, the static Register/Deregister methods drop their calls and
    /// DispatchNotificationsChanged raises nothing.
    /// </summary>
    private bool _performingInitialHydration;

    /// <summary>
    /// Identifies one equipment slot of one crew as interested in an item archetype; ordering by
    /// crew id, then slot, lets the watchlist lists be kept sorted.
    /// </summary>
    private struct Subscription : IComparable<Subscription> {
        public readonly Crew crew;
        public readonly int slot;

        internal Subscription(Crew crew, int slot) {
            this.crew = crew;
            this.slot = slot;
        }

        public int CompareTo(Subscription other) {
            var compareCrew = crew.id.CompareTo(other.crew.id);
            return compareCrew != 0 ? compareCrew : slot.CompareTo(other.slot);
        }

        public string DebugInfo() {
            return $"{crew.name} ({crew.id}) slot {slot}";
        }
    }

    /// <summary>
    /// Snapshot of one crew's equipment and alert state; fusion is 0 or 1 and is set by
    /// UpdateLikeArchetypeCrewFusability, the slot states by EvaluateCrewSlot.
    /// </summary>
    private class Demands {
        public int fusion = 0;

        // The equipment in the crew's slots.
        public int[] equipment = new int[4];

        // The state of the equip/craft possibilities of the slot.
        public ItemUse[] couldEquipOrCraft = new ItemUse[4];

        // A mirror of the archetype IDs of the equipment slots.
        public int[] slots = new int[4];

        // Encodes the item archetype IDs the crew manager should track to assess equipping availability.
        public List<int>[] watches = new List<int>[4];

        /// <summary>
        /// Copies the crew's equipment at construction, so later equipment changes are only seen
        /// after RegisterCrewDemands builds a new record.
        /// </summary>
        public Demands(Crew crew, int fusion = 0) {
            crew.equipment.CopyTo(equipment, 0);
            for (var i = 0; i < 4; i++) {
                this.slots[i] = crew.equipmentSlots[i].archetypeId;
                this.watches[i] = new List<int>();
            }
            this.fusion = fusion;
        }

        public bool SlotsFull {
            // True when no slot holds 0, that is, all four slots are filled.
            get => Array.IndexOf(equipment, 0) < 0;
        }

        /// <summary>
        /// Sums the alert reasons: fusion, one for full slots, one per slot marked Equip or Craft;
        /// e.g. fusion 1 plus two Craft slots gives 3. Callers clamp this to 0..1 for the global
        /// total.
        /// </summary>
        public int NotificationCount {
            get {
                var count = fusion + (SlotsFull ? 1 : 0);
                for (var i = 0; i < equipment.Length; i++) {
                    count += couldEquipOrCraft[i] != ItemUse.None ? 1 : 0;
                }
                return count;
            }
        }
    }

    /// <summary>
    /// Keyed by crew id; entries appear lazily through GetDemands and are removed by
    /// DeregisterCrewDemands.
    /// </summary>
    private Dictionary<int, Demands> _crewDemands = new Dictionary<int, Demands>();
    /// <summary>
    /// Maps an item archetype id to the subscriptions watching it; a key is removed once its list
    /// empties.
    /// </summary>
    private Dictionary<int, List<Subscription>> itemWatchlist = new Dictionary<int, List<Subscription>>();
    /// <summary>
    /// Number of crew with at least one alert, kept up to date only through
    /// TrackNotificationChange.
    /// </summary>
    public int NumCrewAlerts;

    public static CrewNotificationManager instance {
        get {
            if (_instance == null) {
                _instance = new CrewNotificationManager();
            }
            return _instance;
        }
    }

    public bool PerformingInitialHydration {
        get => _performingInitialHydration;
        // Setting true queues a callback that clears the flag again; clearing it registers every
        // crew at once, so notifications are built in one pass rather than per incoming message.
        set {
            if (_performingInitialHydration == value) { return; }
            _performingInitialHydration = value;
            if (_performingInitialHydration) {
                NetMsg.AfterDeserialize(response => {
                    PerformingInitialHydration = false;
                });
            }
            else {
                BulkRegisterCrew();
            }
        }
    }

    public event Action Changed;

    public static string DebugInfo() {
        return instance.DebugInfoInner();
    }

    private string DebugInfoInner() {
        var builder = new StringBuilder();
        builder.AppendLine("Crew Notification Manager:");
        builder.AppendLine($"Number of Notifications: {NumCrewAlerts}");
        builder.AppendLine("Subscriptions Map:");
        // Lists each watched archetype, falling back to the bare id when the cache returns no
        // archetype.
        foreach (var entry in itemWatchlist) {
            ItemArchetypeCache.Instance.WithArchetype(entry.Key, archetype => {
                if (archetype != null) {
                    builder.AppendLine($"{archetype.name} ({archetype.id}) Subscriptions:");
                }
                else {
                    builder.AppendLine($" ({entry.Key}) Subscriptions:");
                }
                foreach (var subscription in entry.Value) {
                    builder.AppendLine("  - " + subscription.DebugInfo());
                }
            });
        }
        return builder.ToString();
    }

    public enum ItemUse {
        None,
        Craft,
        Equip
    }

    public static void RegisterCrew(Crew crew) {
        // Calls during hydration are dropped because BulkRegisterCrew rebuilds all crew state when
        // hydration ends.
        if (instance._performingInitialHydration) { return; }
        NetMsg.AfterDeserialize(response => instance.RegisterCrewInner(crew));
    }

    public static void DeregisterCrew(Crew crew) {
        if (instance._performingInitialHydration) { return; }
        NetMsg.AfterDeserialize(response => instance.DeregisterCrewInner(crew));
    }

    public static void RegisterCrewDemands(Crew crew) {
        if (instance._performingInitialHydration) { return; }
        NetMsg.AfterDeserialize(response => instance.RegisterCrewDemandsInner(crew));
    }

    /// <summary>
    /// Adding and removing items are handled the same way, by re-evaluating the slots watching that
    /// item's archetype.
    /// </summary>
    public static void RegisterInventory(Item item) {
        if (instance._performingInitialHydration) { return; }
        NetMsg.AfterDeserialize(response => instance.InventoryChange(item));
    }

    public static void DeregisterInventory(Item item) {
        if (instance._performingInitialHydration) { return; }
        NetMsg.AfterDeserialize(response => instance.InventoryChange(item));
    }

    /// <summary>
    /// Never returns null: a crew with no record gets a fresh Demands that is stored for later
    /// calls.
    /// </summary>
    private Demands GetDemands(Crew crew) {
        Demands crewDemand;
        if (!_crewDemands.TryGetValue(crew.id, out crewDemand)) {
            crewDemand = new Demands(crew);
            _crewDemands[crew.id] = crewDemand;
        }

        return crewDemand;
    }

    // Returns the notification state change for all crew of the character
    // with the same symbol.
    private int UpdateLikeArchetypeCrewFusability(Crew inCrew) {
        int notificationChange = 0;
        var allLike = Account.Instance.character.FindAllCrewWithSymbol(inCrew.symbol);
        foreach (var crew in allLike) {
            var demands = GetDemands(crew);
            notificationChange -= Mathf.Clamp(demands.NotificationCount, 0, 1);
            var unleveledAlikes = 0;
            foreach (var other in allLike) {
                // Reference comparison skips only this exact crew object, so other copies with the
                // same symbol still count.
                if ((object)crew == (object)other) { continue; }
                if (other.rarity != other.maxRarity) { unleveledAlikes++; }
            }

            demands.fusion = crew.rarity != crew.maxRarity && unleveledAlikes > 0 ? 1 : 0;
            notificationChange += Mathf.Clamp(demands.NotificationCount, 0, 1);
        }
        return notificationChange;
    }

    private void RegisterCrewInner(Crew crew) {
        var notificationChange = UpdateLikeArchetypeCrewFusability(crew);

        TrackNotificationChange(notificationChange, crew);
    }

    private void DeregisterCrewInner(Crew crew) {
        var notificationChange = UpdateLikeArchetypeCrewFusability(crew);

        notificationChange += DeregisterCrewDemands(crew);

        TrackNotificationChange(notificationChange, crew);
    }

    public int CrewNotificationCount(Crew crew) {
        return GetDemands(crew).NotificationCount;
    }

    public bool CrewHasNotifications(Crew crew) {
        return CrewNotificationCount(crew) > 0;
    }

    /// <summary>
    /// Rebuilds one slot's watch list and ItemUse; callers must already have removed the slot's old
    /// watchlist entries, because this only adds.
    /// </summary>
    private void EvaluateCrewSlot(Demands demands, Crew crew, int slot) {
        demands.watches[slot].Clear();
        demands.couldEquipOrCraft[slot] = ItemUse.None;

        var character = Account.Instance.character;
        var recipeTree = ConfigFromServer.Instance.craftConfig.recipeTree;
        var equipmentSlot = crew.equipmentSlots[slot];
        // Only an empty slot the crew's level has unlocked can raise an alert; otherwise the slot
        // ends up with no watches.
        if (crew.equipment[slot] == 0 && crew.level >= equipmentSlot.level) {
            if (equipmentSlot.CanBeFilled(character)) {
                // A slot that can be filled now is marked Equip and watches its own archetype, so
                // losing that item triggers a re-evaluation.
                demands.watches[slot].Add(equipmentSlot.archetypeId);
                demands.couldEquipOrCraft[slot] = ItemUse.Equip;
            }
            else {
                HashSet<int> ids;
                // Otherwise the ids from CanFillViaCraft are watched, so gaining one can turn the
                // slot into Equip or Craft.
                if (crew.equipmentSlots[slot].CanFillViaCraft(recipeTree, out ids)) {
                    demands.couldEquipOrCraft[slot] = ItemUse.Craft;
                }
                demands.watches[slot].AddRange(ids);
            }
        }

        for (var j = 0; j < demands.watches[slot].Count; j++) {
            AddToWatchlist(demands.watches[slot][j], crew, slot);
        }
    }

    private void RegisterCrewDemandsInner(Crew crew) {
        // Capture the fusion state from any prior state.
        var prior = GetDemands(crew);
        // Fusion is computed separately from slot state, so it is carried into the rebuilt record
        // instead of being reset to 0.
        var fusion = prior.fusion;

        // Clear the prior state.
        var notificationChange = DeregisterCrewDemands(crew);

        // Set up the new state.
        var demands = new Demands(crew, fusion);

        // Then reconstruct it.
        _crewDemands[crew.id] = demands;
        // All four slots are evaluated on the fresh record, whose watches start empty.
        for (var i = 0; i < 4; i++) {
            EvaluateCrewSlot(demands, crew, i);
        }

        notificationChange += Mathf.Clamp(demands.NotificationCount, 0, 1);

        TrackNotificationChange(notificationChange, crew);
    }

    private int DeregisterCrewDemands(Crew crew) {
        // Clear the prior state.
        var demands = GetDemands(crew);
        _crewDemands.Remove(crew.id);
        // The old contribution is clamped to 0..1 to match how the crew was counted into
        // NumCrewAlerts.
        var notificationChange = -Mathf.Clamp(demands.NotificationCount, 0, 1);

        // Remove the stale concern from the subscription watchlist.
        for (var i = 0; i < 4; i++) {
            for (var j = 0; j < demands.watches[i].Count; j++) {
                var archetypeId = demands.watches[i][j];
                RemoveFromWatchlist(archetypeId, crew, i);
            }
        }

        return notificationChange;
    }

    private void InventoryChange(Item item) {
        // Only items accepted as craft inputs can affect a slot's state; anything else is ignored.
        if (!item.CraftInputType()) { return; }
        List<Subscription> subs;
        if (!itemWatchlist.TryGetValue(item.ArchetypeId, out subs)) { return; }

        // Ultimately, any mutation of the subs data value will invalidate `subs` here. Copy to be safe.
        var focuses = new List<Subscription>(subs);

        for (var j = 0; j < focuses.Count; j++) {
            ReevaluateCrew(focuses[j].crew, focuses[j].slot);
        }
    }

    /// <summary>
    /// Rebuilds a single slot: old watches are removed first so EvaluateCrewSlot can add the new
    /// ones without duplicates.
    /// </summary>
    private void ReevaluateCrew(Crew crew, int slot) {
        var demands = GetDemands(crew);
        var notificationChange = -Mathf.Clamp(demands.NotificationCount, 0, 1);
        for (var i = 0; i < demands.watches[slot].Count; i++) {
            var archetypeId = demands.watches[slot][i];
            RemoveFromWatchlist(archetypeId, crew, slot);
        }
        EvaluateCrewSlot(demands, crew, slot);
        notificationChange += Mathf.Clamp(demands.NotificationCount, 0, 1);
        TrackNotificationChange(notificationChange, crew);
    }

    private void DispatchNotificationsChanged(Crew crew) {
        if (_performingInitialHydration) { return; }
        // The crew's own notification is raised only inside this check, so it runs only when
        // Changed has at least one listener.
        if (Changed != null) {
            Changed();
            if(crew != null){
                crew.DispatchNotificationsChanged();
            }
        }
    }

    private void AddToWatchlist(int archetypeId, Crew crew, int slot) {
        var subscription = new Subscription(crew, slot);
        List<Subscription> subs;
        if (!itemWatchlist.TryGetValue(archetypeId, out subs)) {
            itemWatchlist[archetypeId] = subs = new List<Subscription>();
        }
        // AddSorted keeps each list in crew-id-then-slot order as defined by
        // Subscription.CompareTo.
        subs.AddSorted(subscription);
    }

    private void RemoveFromWatchlist(int archetypeId, Crew crew, int slot) {
        List<Subscription> subs;
        if (!itemWatchlist.TryGetValue(archetypeId, out subs)) {
            UnityEngine.Debug.Log($"[CNM] Archetype={archetypeId} has no subscriptions from which to remove crew={crew.id} slot={slot}");
            return;
        }
        var subscription = new Subscription(crew, slot);
        // The key is dropped only when a removal succeeded and left the list empty, so empty lists
        // never stay in the map.
        if (subs.RemoveSorted(subscription) && subs.Count == 0) {
            itemWatchlist.Remove(archetypeId);
        }
    }

    private void BulkRegisterCrew() {
        var character = Account.Instance.character;
        foreach (var crew in character.crew) {
            // Fusion is computed before demands because RegisterCrewDemandsInner carries the prior
            // fusion value into the new record.
            RegisterCrewInner(crew);
            RegisterCrewDemandsInner(crew);
        }
    }

    private void TrackNotificationChange(int notificationChange, Crew crew) {
        // Skip if there's no change.
        if (notificationChange == 0) { return; }
        NumCrewAlerts += notificationChange;
        DispatchNotificationsChanged(crew);
    }

    // Evalutes whether an item with the given archetypeId would be
    // useful to a crew in the roster. Useful to pre-evaluate how the
    // crew roster will react to an item before it's crafted or
    // acquired.
    public ItemUse ItemUsefulness(int archetypeId, bool ifAcquired) {
        var consumable = ItemUse.None;

        List<Subscription> subs;
        if (itemWatchlist.TryGetValue(archetypeId, out subs)) {
            var recipeTree = ConfigFromServer.Instance.craftConfig.recipeTree;
            foreach (var subscription in subs) {
                var demands = GetDemands(subscription.crew);

                if (ifAcquired) {
                    // If the prior assessment already found the slot consumable, skip.
                    if (demands.couldEquipOrCraft[subscription.slot] != ItemUse.None) {
                        continue;
                    }
                    // If the item is exactly equippable, return that.
                    if (demands.slots[subscription.slot] == archetypeId) {
                        return ItemUse.Equip;
                    }
                    // If the item is useful but not exactly equippable, mark as craftable.
                    if (recipeTree.CanUse(archetypeId, demands.slots[subscription.slot])) {
                        consumable = ItemUse.Craft;
                    }
                }
                else {
                    // If the prior assessment found the equip empty and equipable and the item is maximal for that equip, return now.
                    if (demands.couldEquipOrCraft[subscription.slot] == ItemUse.None) {
                        continue;
                    }
                    if (demands.slots[subscription.slot] == archetypeId) {
                        return ItemUse.Equip;
                    }
                    // If the item is useful but not exactly equippable, mark as craftable.
                    consumable = ItemUse.Craft;
                }
            }
        }
        return consumable;
    }
}
