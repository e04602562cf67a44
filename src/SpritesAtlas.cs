/*
 * A lazily created singleton that finds a sprite by name among the assets under a Resources path,
 * loading them again on every call.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpritesAtlas
{
    private static SpritesAtlas instance;

    public static SpritesAtlas GetInstance()
    {
        if (instance == null)
        {
            instance = new SpritesAtlas();
        }
        return instance;
    }

    public Sprite GetSprite(string resourcesPath, string spriteName)
    {
        // no cache: the host may register the atlas assets again after EngineHost.Reset
        Object[] assets = Resources.LoadAll(resourcesPath);
        if (assets == null || spriteName == null)
        {
            return null;
        }
        // The asset loaded directly at the path is added to the scanned list, so a single sprite
        // stored there is matched too; the first name match wins.
        foreach (Object asset in new List<Object>(assets) { Resources.Load(resourcesPath) })
        {
            Sprite sprite = asset as Sprite;
            if (sprite != null && sprite.name == spriteName)
            {
                return sprite;
            }
        }
        return null;
    }
}
