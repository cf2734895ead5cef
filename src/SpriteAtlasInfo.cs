/*
 * A ScriptableObject asset, creatable from the editor's Assets menu, that pairs a sprite list with
 * its atlas texture and finds sprites by name.
 */
using UnityEngine;

[CreateAssetMenu]
public class SpriteAtlasInfo : ScriptableObject
{
    public Sprite[] sprites;
    public Texture2D atlas;

    public Sprite Find(string name)
    {
        if (sprites == null || atlas == null)
        {
            return null;
        }
        // A linear scan where the first sprite whose name matches wins. It returns null if either
        // field is unassigned or no name matches.
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i].name == name)
            {
                return sprites[i];
            }
        }

        return null;
    }
}
