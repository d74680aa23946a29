/*
 * Holds a volume and a cap for each SoundGroup value and pushes them to every ScriptSoundGroup
 * found on activation, giving each one a reference back to this manager. Both arrays are indexed
 * by the enum's integer value, so their size is the number of enum names. Muting sets every group
 * volume to 0 but keeps the stored volumes, and unmuting restores them. Each ScriptSoundGroup
 * compares its own Priority with _priority before playing.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Startup {
public class SoundGroupManager : SceneState {
    #region Constants
    public const string VOLUME = "VOLUME";
    #endregion
    
    public enum SoundGroup {
        MUSIC,
        AMBIENCE,
        PLAYER
    }
    
#region Public variables
    /// <summary>
    /// ResetSubstate returns the current priority threshold without changing it, and
    /// AddChildStateAt sets it.
    /// </summary>
    public int ResetSubstate()
    {
        return _priority;
    }

    public void AddChildStateAt(int value)
    {
        _priority = value;
    }
    #endregion
    
#region Private variables
    private int                   _priority = 1;
    private List<ScriptSoundGroup> SoundGroups;
    private bool                _mute = false;
    private float[]               max = new float[System.Enum.GetNames(typeof(SoundGroup)).Length];
    private float[]             volume = new float[System.Enum.GetNames(typeof(SoundGroup)).Length];

#endregion

    public override void OnActivate() {
        base.OnActivate();
        SoundGroups = new List<ScriptSoundGroup>();
        BindStateListWithCallbacks<ScriptSoundGroup>(SoundGroups, OnFoundSoundGroup, null);
        
        // The caps are reset to 1 before the volumes, so the SetVolume calls below clamp against
        // 1.
        for (int i = 0; i < max.Length; i++) {
            max[i] = 1.0f;
        }

        SetVolume(SoundGroup.AMBIENCE, 1.0f);
        SetVolume(SoundGroup.MUSIC, 1.0f);
        SetVolume(SoundGroup.PLAYER, 1.0f);
    }

    public bool IsMuted() {
        return _mute;
    }

    public void SetMuted(bool mute) {
        _mute = mute;
        if (SoundGroups == null) {
            return;
        }
        if (mute) {
            foreach (var v in SoundGroups) {
                v.GroupVolume = 0.0f;
            }
        } else {
            foreach (var v in SoundGroups) {
                v.GroupVolume = volume[(int)v.SoundGroup];
            }
        }
    }

    public void StopGroup(SoundGroup group) {
        if (SoundGroups == null) {
            return;
        }
        IEnumerable<ScriptSoundGroup> all = SoundGroups.Where(s => s.SoundGroup == group);
        foreach (var v in all) {
            v.AudioSource.Stop();
        }
    }

    /**  set/get group volume **/

    public void SetMaxVolume(SoundGroup group, float value) {
        // Re-applies the stored volume so a lower cap takes effect at once; raising the cap does
        // not bring back an earlier, higher request.
        max[(int)group] = value;
        SetVolume(group, volume[(int)group]);
    }
    
    public void SetVolume(SoundGroup group, float value) {
        // For example, a cap of 0.6 and a request of 0.9 store 0.6. While muted, the value is
        // stored but not pushed to the components.
        value = Mathf.Min(value, max[(int)group]);
        volume[(int)group] = value; 
        
        if (_mute) {
            return;
        }
        IEnumerable<ScriptSoundGroup> OfGroup = SoundGroups.Where(s => s.SoundGroup == group);
        foreach (var v in OfGroup) {
            v.GroupVolume = value;
        }
    }
    
    public float GetVolume(SoundGroup group)
    {
        if (_mute) {
            return 0;
        }
        return volume[(int)group];
    }

    void OnFoundSoundGroup(
        ScriptSoundGroup foundSoundGroup) {
        foundSoundGroup.SetManager(this);
        // A newly found component receives 0 if muted, or otherwise its group's current volume,
        // right away.
        foundSoundGroup.GroupVolume = _mute ? 0 : volume[(int)foundSoundGroup.SoundGroup];
    }
}
}
