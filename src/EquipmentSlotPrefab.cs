/*
 * Drives one equipment slot in a crew screen: SetSlot reads the crew's slot and equipped item at
 * an index, fills the item display through the archetype cache callback, and then calls SetStatus.
 * SetStatus picks the status badge sprite, colour, rarity frame and "add" particle from the slot's
 * EquipState. The private _isLocked flag is shared state between the two. SetSlot resets it, the
 * callback may set it, and SetStatus reads it to keep the lock sprite in place of any other badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentSlotPrefab : MonoBehaviour
{
    [Header("Sprites")]
    public Sprite addSprite;
    public Sprite lockSprite;
    public Sprite getSprite;

    [Header("Item")]
    public ItemDisplay itemDisplay;

    [Header("Buttons")]
    public Button button;
    public CanvasGroup buttonGroup;

    [Header("Items")]
    public CanvasGroup itemGroup;
    public Image statusImg;
    public CanvasGroup statusGroup;

    [Header("Particles")]
    public ParticleSystem addParticle;
    public ParticleSystem equipParticle;
    public UnlockSlotEffect unlockSlotEffect;
    /// <summary>
    /// Set inside the archetype callback before SetStatus runs. Each SetStatus case replaces the
    /// badge sprite only while this is false.
    /// </summary>
    private bool _isLocked;

    /// <summary>
    /// Resets the lock flag, item alpha, button state and status badge first, so a reused slot
    /// shows nothing left over from a previous crew or index.
    /// </summary>
    public void SetSlot(Crew crew, int index)
    {
        _isLocked = false;
        itemGroup.alpha = 1;
        var slot = crew.equipmentSlots[index];
        var item = crew.equipment[index];

        if (button != null)
        {
            button.enabled = true;
            button.interactable = true;
        }

        statusGroup.SetVisible(false);

        // A positive item id means something is equipped in this slot. Otherwise the slot's own
        // archetype is shown as a faded placeholder.
        if (item > 0)
        {
            ItemArchetypeCache.Instance.WithArchetype(item, (archetype) => { 
                itemDisplay.Set(archetype, null);

                if (buttonGroup != null)
                {
                    buttonGroup.SetVisible(true);
                }
                itemGroup.alpha = 1;
                SetStatus(EquipState.EQUIPPED);
            });
        }
        else
        {
            EquipState state = slot.EquipState();
            var id = slot.archetypeId;
            // The placeholder shows the slot's required archetype. Its click listeners are cleared
            // so tapping the faded item does nothing through the display's own button.
            ItemArchetypeCache.Instance.WithArchetype(id, (archetype) => { 
                itemGroup.alpha = 0.3f;
                itemDisplay.Set(archetype, null);
                itemDisplay.btn.onClick.RemoveAllListeners();

                if (buttonGroup != null)
                {
                    buttonGroup.SetVisible(true);
                }

                // Example: slot.level 10 and crew.level 8 lock the slot with the lock sprite and
                // RarityColors[0]. If the state is then EQUIP, the sprite stays the lock, the
                // rarity frame is 5 and the particle is stopped.
                if (slot.level > crew.level)
                {
                    _isLocked = true;
                    statusImg.sprite = lockSprite;
                    statusImg.color = UIConfig.UIColor.RarityColors[0];
                }
                SetStatus(state);
            });
        }
    }

    /// <summary>
    /// Each non-equipped state shows the badge and sets a fixed rarity frame: GET uses 3, EQUIP
    /// uses 5 and BUILD uses 2. The EQUIPPED case and unknown states leave the badge hidden.
    /// </summary>
    private void SetStatus(EquipState state)
    {
        switch (state)
        {
            case EquipState.EQUIPPED:
                // No status
                AddParticle(false);
                break;
            case EquipState.GET: // Need to Get
                if (!_isLocked)
                {
                    statusImg.sprite = getSprite;
                    statusImg.color = UIConfig.UIColor.RarityColors[2];
                }
                statusGroup.SetVisible(true);
                itemDisplay.SetRarity(3, 3);
                AddParticle(false);
                break;
            case EquipState.EQUIP: // Need to Equip
                if (!_isLocked)
                {
                    statusImg.sprite = addSprite;
                    statusImg.color = UIConfig.UIColor.RarityColors[4];
                }
                statusGroup.SetVisible(true);
                itemDisplay.SetRarity(5, 5);
                // This is the only state that can play the add particle, and only when the slot is
                // unlocked.
                AddParticle(!_isLocked);
                break;
            case EquipState.BUILD: // Need to Build
                if (!_isLocked)
                {
                    statusImg.sprite = addSprite;
                    statusImg.color = UIConfig.UIColor.RarityColors[1];
                }
                statusGroup.SetVisible(true);
                itemDisplay.SetRarity(2, 2);
                AddParticle(false);
                break;
            default:
                statusGroup.SetVisible(false);
                AddParticle(false);
                break;
        }
    }
    
    /// <summary>
    /// Does nothing when no particle is assigned. Otherwise true plays the particle and false stops
    /// it.
    /// </summary>
    public void AddParticle(bool test)
    {
        if (addParticle == null)
        {
            return;
        }

        if (test)
        {
            addParticle.Play();
        }
        else
        {
            addParticle.Stop();
        }
    }

    public void PlayUnlock()
    {
        unlockSlotEffect.Play();
    }

    public enum EquipState
    {
        EQUIPPED,
        EQUIP,
        BUILD,
        GET
    }
}
