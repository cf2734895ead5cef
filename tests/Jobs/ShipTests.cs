/*
 * Walks the ship select screen from the HUD menu, checking each preview's schematic count and
 * select button, then builds a ship whose schematics suffice and switches to another owned ship.
 * Each game.Do clicks a path and waits for the given text; game.Until polls account state the
 * server updates.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Ship select, and building a ship from its schematics.
public class ShipTests
{
    [Fact]
    public void AShipIsBuiltFromEnoughSchematicsAndAnotherOneSelected()
    {
        using var game = Game.AtTheHud();
        game.Do("click btnMenu", "panel MenuPanel");
        // The third preview's "5/4" means five schematics held of four needed, enough to build.
        var screen = game.Do("click ShipSelectPanel/button", "shipPreview(Clone)#3/schematicGroup/countTxt = \"5/4\"");
        Assert.Contains("shipPreview(Clone)#4/schematicGroup/countTxt = \"2/10\"", screen);
        Assert.Contains("shipPreview(Clone)#4/selectBtn (disabled)", screen);   // too few Aegis schematics
        Assert.DoesNotContain("shipPreview(Clone)#1/schematicGroup", screen);   // a ship owned shows no schematics
        game.Do("click shipPreview(Clone)#1/infoBtn", "detailsPreview/selectBtn (disabled)");   // the current ship's details
        game.Do("click detailsBack", "shipPreview(Clone)#4/infoBtn");
        screen = game.Do("click shipPreview(Clone)#4/infoBtn", "detailsPreview/schematicGroup/countTxt = \"2/10\"");
        Assert.Contains("detailsPreview/selectBtn\n", screen);   // Get Schematics works
        game.Do("click detailsBack", "shipPreview(Clone)#3/selectBtn");

        game.Do("click shipPreview(Clone)#3/infoBtn", "detailsPreview/selectText = \"Build Ship\"");   // after Aegis's details
        game.Do("click detailsPreview/selectBtn", "detailsPreview/nameTxt = \"Corsair\"");
        // Waits for the account to list Corsair before reading the details screen.
        game.Until(() => Account.Instance.character.ships.Any(s => s.name == "Corsair"));
        Assert.DoesNotMatch("detailsPreview/.*countTxt", game.Shows("detailsPreview/nameTxt = \"Corsair\""));   // built: no other ship's count
        // Building spent four of the five schematics, leaving 5 − 4 = 1.
        Assert.Equal(1, Account.Instance.character.items.Single(i => i.symbol == "schematic_corsair").Quantity);

        game.Do("click detailsBack", "shipPreview(Clone)#2/nameTxt = \"Halcyon\"");
        game.Do("click shipPreview(Clone)#2/selectBtn", "panel HUD");
        // Waits until the account's current ship id equals Halcyon's id.
        game.Until(() => Account.Instance.character.currentShipId == Account.Instance.character.ships.Single(s => s.name == "Halcyon").id);
        Assert.Contains("POST ship/switch", game.ServerLog);
        game.Until(() => game.ServerLog.Contains("/ship_cruiser\n"));   // the space world loads Halcyon's model
    }
}
