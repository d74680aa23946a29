/*
 * Keeps a list of track objects, each expected to carry a TrackSetup, and shows one at a time.
 * Tracks are addressed per game mode: SwitchToTrack maps a mode and a position within that mode to
 * an absolute index. It then activates only that track, builds its lightmaps and applies the
 * ambient colour stored at the same absolute index.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using Magic.Game.Common.User;
using Core;

public class LevelSetup : MonoBehaviour
{
    public List<GameObject> GroundCollision;
    public GameObject FeatureMap;
    public List<GameObject> WorldObstacles;

    public List<GameObject> Tracks;

    /// <summary>
    /// Light Color changes from time to time
    /// </summary>
    public List<Color> SkyLightColor;
    /// <summary>
    /// Light Intensity changes from time to time
    /// </summary>
    public List<float> SkyLightIntensity;
    public List<Color> AmbientLight;

    protected int CurrentTrackIndex = -1; //index of the current track

    public int GetTrackCount()
    {
        return Tracks.Count;
    }
    public TrackSetup GetCurrentTrack()
    {
        if (CurrentTrackIndex > -1)
            return Track(CurrentTrackIndex);
        return null;
    }

    private TrackSetup Track(int index)
    {
        if (index >= 0 && index < Tracks.Count)
        {
            return Tracks[index].GetComponent<TrackSetup>();

        }
        return null;
    }

    /// <summary>
    /// Returns the index of the trackIndex-th track, counted from 0, whose mode matches, or -1 if
    /// there is none. For modes [A, B, A], (A, 1) gives 2 and (B, 1) gives -1. Every track needs a
    /// TrackSetup, since a null from Track(i) throws on GameMode.
    /// </summary>
    public int FindTrackIndex(GameMode gameMode, int trackIndex)
    {
        int count = 0;
        for (int i = 0; i < GetTrackCount(); i++)
        {
            if (Track(i).GameMode == gameMode)
            {
                if (count == trackIndex)
                    return i;
                count++;
            }
        }
        return -1;
    }

    public bool SwitchToTrack(GameMode gameMode, int trackIndex)
    {
        CurrentTrackIndex = FindTrackIndex(gameMode, trackIndex);
        Logger.Log(LogCat.PHYSICS, "switching to track " + trackIndex + " gamemode = " + gameMode + "trackindex = " + CurrentTrackIndex);

        // With no match, CurrentTrackIndex is -1, every track is deactivated and the method
        // returns false.
        for (int i = 0; i < Tracks.Count; i++)
        {
            bool b = i == CurrentTrackIndex;

            Tracks[i].SetActive(b);
            if (b)
            {
                TrackSetup trackSetupScript = Tracks[i].GetComponent<TrackSetup>();
                if (trackSetupScript != null)
                {
                    trackSetupScript.BuildLightmaps();
                }
                else
                {
                    Logger.LogError("TrackSetup script is missing!", null);
                }       

                // AmbientLight is indexed by absolute track index and may be shorter than Tracks;
                // tracks past its end keep the current ambient colour.
                if (AmbientLight.Count > i)
                {
                    RenderSettings.ambientLight = AmbientLight[i];
                }
            }
        }
        return CurrentTrackIndex > -1;
    }
}
