/*
 * A scene component that references track object groups, the game mode and star parts. Its
 * BuildLightmaps loads far and near lightmap textures from two path lists and installs them as
 * paired LightmapData entries in Unity's LightmapSettings.
 */
using System.Collections.Generic;
using UnityEngine;
using App2;
using App.Configuration;
using Core;

public class TrackSetup : ScreenContext {
    private const string AssetsPrefix = "Assets/";

    public GameObject ExtraItems;
    public Magic.Game.Common.User.GameMode GameMode;
    public GameObject Gates;
    public GameObject Interactives;
    public GameObject Obstacles;
    public List<GameObject> StarParts;
    public List<string> LightmapsFar;
    public List<string> LightmapsNear;

    public void BuildLightmaps() {
        List<Texture2D> lFarMaps = LoadTextures(LightmapsFar);
        List<Texture2D> lNearMaps = LoadTextures(LightmapsNear);
        // LoadTextures returns one entry per path, nulls included, so this compares the path list
        // lengths. A mismatch, or empty lists, leaves the current lightmaps untouched.
        if (lFarMaps.Count != lNearMaps.Count) {
            Logger.LogError("Internal integrity check failed.", null);
            return;
        }
        if (lFarMaps.Count == 0) {
            return;
        }
        var lLightmaps = new LightmapData[lFarMaps.Count];
        for (int i = 0; i < lFarMaps.Count; i++) {
            var lData = new LightmapData();
            lData.lightmapFar = lFarMaps[i];
            // Far and near maps at the same index form one lightmap slot.
            lData.lightmapNear = lNearMaps[i];
            lLightmaps[i] = lData;
        }
        LightmapSettings.lightmaps = lLightmaps;
    }

    private List<Texture2D> LoadTextures(List<string> paths) {
        var lTextures = new List<Texture2D>(paths.Count);
        foreach (string lPath in paths) {
            // Empty paths yield a null slot so indices stay aligned between far and near.
            if (string.IsNullOrEmpty(lPath)) {
                lTextures.Add(null);
                continue;
            }
            Texture2D lTexture;
            if (!AssetLoader.UseResourceLoading()) {
                lTexture = AssetLoader.Load(lPath) as Texture2D;
            } else {
                string lResourcePath = lPath;
                // For resource loading, a leading "Assets/" is removed; for example
                // "Assets/Maps/far0.exr" becomes "Maps/far0.exr".
                if (lPath.IndexOf(AssetsPrefix) == 0) {
                    lResourcePath = lPath.Substring(AssetsPrefix.Length);
                }
                lTexture = ResourceLoader.Load(this, lResourcePath) as Texture2D;
            }
            // A failed load still adds null, and is logged, which keeps the slot count intact.
            lTextures.Add(lTexture);
            if (lTexture == null) {
                Logger.LogError("Could not load " + lPath, null);
            }
        }
        return lTextures;
    }
}
