/*
 * Wraps the object's AudioSource with a two-factor volume: its own Volume times a GroupVolume set
 * by SoundGroupManager. Playback is gated by comparing Priority with the manager's current value,
 * and the component also supports timed fades and an optional stop time. SoundGroupManager links
 * itself through SetManager; until it does, Play and PlayAt return silently outside the editor.
 * Update runs the stop-time check and advances any fade by counting mFadeTimeElapsed down each
 * frame. On mobile, a zero effective volume stops the source instead of letting it play silently,
 * and raising the volume again restarts a looping sound that is still marked as playing.
 */
using UnityEngine;
using Startup;

public class ScriptSoundGroup : App2.ScreenContext
{
#region Public Properities
    public AudioSource AudioSource
    {
        get {
            return GetComponent<AudioSource>();
        }
    }
    
    public float GroupVolume
    {
        get {
            return _groupVolume;
        }
        // Writing the group factor re-runs the Volume setter, so the new product reaches the
        // AudioSource at once.
        set {
            _groupVolume = value;
            Volume = _volume;
        }
    }
    
    public bool IsPlaying
    {
        get {
            // mIsPlaying stays true for a looping sound that the mobile zero-volume rule has
            // stopped, so the sound still counts as playing.
            return mIsPlaying || AudioSource.isPlaying;
        }
    }
    
    public float Volume
    {
        get {
            return _volume;
        }
        set {
            _volume = value;
            // For example, Volume 0.5 with a group volume of 0.8 gives a source volume of 0.4.
            var volume = _volume*_groupVolume;
            if (mIsMobile && _soundGroup != null) {
                if (volume == 0) {
                    AudioSource.Stop();
                } else if (Priority <= _soundGroup.ResetSubstate() && AudioSource.volume == 0 && mIsPlaying) {
                    AudioSource.Play();
                }
            }
            AudioSource.volume = volume;
        }
    }
    
    
    public bool mFadeIsRunning
    {
        get {
            return mIsFading;
        }
        protected set {
            mIsFading = value;
        }
    }

    public int Priority = 1;
    public bool PlayOnAwake = false;
    public SoundGroupManager.SoundGroup SoundGroup;
    
    #endregion
    
    #region Private Variables
    private bool mIsMobile = false;
    private bool mIsFading = false;
    private bool mIsPlaying = false;
    private bool mFadeIsIn = false;
    
    private float mTimeToKill;
    private float mFadeStartVolume;
    private float mFadeTimeTotal;
    private float mFadeTimeElapsed;
    
    private float _groupVolume = 1.0f;
    private float _volume = 1;
    private SoundGroupManager _soundGroup;
    
    #endregion
    
#region Unity functions
    public override void Awake() {
        base.Awake();
        mIsMobile = Core.Logger.GetMagicPlatform() == MagicPlatform.MOBILE;
        if (PlayOnAwake) {
            Play();
        }
    }

    public void PlayFadeIn(float fadeTime)
    {
        Play();
        StartFadeIn(fadeTime);
    }

    public void Play()
    {
        // Without a manager, which can only happen in the editor here, the threshold defaults to
        // 1, so only components with Priority 1 or less play.
        var priority = 1;
        if (_soundGroup == null) {
            if(!UnityEngine.Application.isEditor) {
                return;
            }
        } else {
            priority = _soundGroup.ResetSubstate();
        }
        mTimeToKill = 0.0f;
        // A new Play cancels any running fade and restores the volume that fade started from.
        if (mFadeIsRunning) {
            mFadeIsRunning = false;
            Volume = mFadeStartVolume;
        }
        if (Priority <= priority) {
            // On mobile a silent source is not started; the Volume setter starts it later once the
            // volume becomes non-zero.
            if (!mIsMobile || AudioSource.volume > 0) {
                AudioSource.Play();
            }
        }
        if (AudioSource.loop) {
            mIsPlaying = true;
        }

    }

    public void PlayAt(Vector3 position) {
        var priority = 1;
        if (_soundGroup == null) {
            if(!UnityEngine.Application.isEditor) {
                return;
            }
        } else {
            priority = _soundGroup.ResetSubstate();
        }

        if (Priority <= priority) {
            if (!mIsMobile || AudioSource.volume > 0) {
                PlayClipAt (AudioSource.clip, position);
            }
        }
    }

    public void PlayRandomOffset(float fadeTime = 0) {
        // The random start point is chosen only when nothing is playing, so a sound that is
        // already running is not made to jump.
        if (AudioSource.clip != null && !mIsPlaying && !AudioSource.isPlaying) {
            float length = AudioSource.clip.length;
            float time = Random.Range(0f, 1f) * length;
            AudioSource.time = time;
        }
        Play();
        StartFadeIn(fadeTime);
    }

    /// <summary>
    /// A temporary object copies this source's clip, volume and distance settings, plays at pos and
    /// is destroyed after the clip's length.
    /// </summary>
    void PlayClipAt(AudioClip clip, Vector3 pos)
    {
        GameObject tempGO = new GameObject("TempAudio"); // create the temp object
        tempGO.transform.position = pos; // set its position
        AudioSource aSource = tempGO.AddComponent<AudioSource>(); // add an audio source
        aSource.clip = AudioSource.clip; // define the clip
        aSource.volume = AudioSource.volume;
        aSource.rolloffMode = AudioSource.rolloffMode;
        aSource.minDistance = AudioSource.minDistance;
        aSource.maxDistance = AudioSource.maxDistance;
        aSource.Play(); // start the sound
        Destroy(tempGO, clip.length); // destroy object after clip duration
    }

    public void PlayUntil(float stopTime) {
        Play();
        // The stop time is set after Play because Play resets it to 0; Update compares it with the
        // playback position.
        mTimeToKill = stopTime;
    }
    
    public void SetManager(SoundGroupManager soundGroup)
    {
        _soundGroup = soundGroup;
    }

    public void Stop() {
        AudioSource.Stop();
        mIsPlaying = false;
    }
    
    public void FadeOut (float time) {
        // A fade-out counts mFadeTimeElapsed down from time; a zero time or a source that is not
        // playing stops at once.
        if (time > 0 && audio.isPlaying) {
            mFadeTimeTotal = time;
            mFadeTimeElapsed = time;
            mFadeStartVolume = Volume;
            mFadeIsRunning = true;
            mFadeIsIn = false;
        } else {
            Stop();
        }
    }
    #endregion
    #region Fade Functions
    public void Update() {
        #region Auto Kill
        if (mTimeToKill>0 && audio.time >= mTimeToKill) {
            Stop ();
            mTimeToKill = 0.0f;
        }
        #endregion
        #region Fade Update

        if (!mFadeIsRunning) {
            return;
        }
        
        mFadeTimeElapsed -= Time.deltaTime;
        // For a 2 s fade, 0.5 s in leaves 1.5, so the ratio is 0.75; a fade-in inverts this to
        // 0.25, and the volume is the ratio times the start volume.
        var lerpRatio = mFadeTimeElapsed / mFadeTimeTotal;
        if (mFadeIsIn) {
            lerpRatio = 1 - lerpRatio;
        }
        Volume = Mathf.Max(0.0f, lerpRatio) * mFadeStartVolume;
        // At the end, a fade-out stops the source and restores its start volume so the next Play
        // is audible; a fade-in simply ends at the start volume.
        if (lerpRatio <= 0 || lerpRatio >= 1f) {
            mFadeIsRunning = false;
            if (!mFadeIsIn) {
                Stop();
                Volume = mFadeStartVolume;
            }
        }
        #endregion
    }

    private void StartFadeIn(float time) {
        // Records the current Volume as the target, then zeroes both the stored value and the
        // source so that Update can ramp up from silence; a time of zero or less leaves the volume
        // unchanged.
        if (time > 0) {
            mFadeTimeTotal = time;
            mFadeTimeElapsed = time;
            mFadeStartVolume = Volume;
            _volume = 0f;
            AudioSource.volume = 0f;
            mFadeIsRunning = true;
            mFadeIsIn = true;
        }
    }
    #endregion
}
