/*
 * Maps string ids to textures through two parallel lists matched by index. SwitchTexture finds an
 * id and makes the matching texture the current Texture.
 */
using Core;
using UnityEngine;
using System.Collections.Generic;
using App2;
namespace App.RaceResults
{
public class TextureSwitcher : ScreenContext {

    public Texture2D Texture;
    public List<string> TextureId = new List<string>();

    public List<Texture2D> TexturePath = new List<Texture2D>();  //load the in unity assigned textures, the order has to match the `TextureId` entries

    public bool SwitchTexture(string id) {
        // Mismatched list lengths fail before any search, leaving Texture unchanged.
        if (TextureId.Count != TexturePath.Count) {
            Logger.LogError("TextureSwitchAndLoad: TextureId.Count != TexturePath.Count", null);
            return false;
        }

        // For duplicate ids, the first match wins.
        for (int i = 0; i < TextureId.Count; ++i) {
            if (TextureId[i] == id) {
                return ApplyTexture(TexturePath[i]);
            }
        }

        Logger.LogError("TextureSwitchAndLoad: TextureId: " + id + " not found.", null);
        return false;
    }

    private bool ApplyTexture(Texture2D path) {
        Texture = path;
        return true;
    }
}
}
