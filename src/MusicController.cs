/*
 * Plays one music track at a time on a single AudioSource and crossfades between tracks: the
 * current track fades out, then a queued track starts. PlayMusic is the entry point. When nothing
 * is playing it starts the track at once; otherwise it stores the request in SavedMusicData, and
 * the fade-out coroutine starts it when the volume reaches zero. IsPlaying, IsFadingOut and
 * LastPlayedMusic are the shared state that picks the branch. Initiate must run before any play
 * call, because the output volume also reads two levels from SoundPlayer. RecordTimeStamp and
 * ResumeMusic save a track's playback position and later restart it from there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicController : MonoBehaviour
{
    /// <summary>
    /// Coroutines are started and stopped by these strings, so they must match the method names
    /// exactly; StopCoroutine by name only stops routines that were started by name.
    /// </summary>
    private const string ROUTINE_FADE_IN = "RoutineFadeIn";
    private const string ROUTINE_FADE_OUT = "RoutineFadeOut";

    [SerializeField]
    private MusicData MiniBossMusic;
    [SerializeField]
    private MusicData BossMusic;
    [SerializeField]
    private MusicData AlternateBossMusic;
    [SerializeField]
    private MusicData[] EndOfStageMusicArray;
    /// <summary>
    /// Start positions below this many seconds count as starting from the beginning when StartMusic
    /// decides whether to skip the fade-in.
    /// </summary>
    private const float MusicStartTimeCutOff = 0.1f;

    private SoundPlayer SoundPlayer { get; set; }
    private AudioSource MusicSource { get; set; }
    /// <summary>
    /// Id of the most recently started track; requests with the same Id are neither restarted nor
    /// faded out.
    /// </summary>
    private string LastPlayedMusic { get; set; }
    /// <summary>
    /// Cleared as soon as a fade-out begins, so RecordTimeStamp ignores a track that is leaving.
    /// </summary>
    private MusicData CurrentlyPlayingMusicData { get; set; }
    /// <summary>
    /// Track waiting to start once the current fade-out finishes; StartMusic, StopMusic and a
    /// cancelled fade clear it.
    /// </summary>
    private MusicData SavedMusicData { get; set; }
    private float SavedStartTime { get; set; }
    private bool IsPlaying { get; set; }
    private bool IsFadingOut { get; set; }
    /// <summary>
    /// Fade level from 0 to 1, written by both fade coroutines and multiplied into the output
    /// volume.
    /// </summary>
    private float MusicVolume { get; set; }
    private float SpecificSongVolume { get; set; }


    private float TimeStamp {get; set;}
    private string TimeStampMusic { get; set; }
    private MusicData TimeStampedMusicData { get; set; }



    /// <summary>
    /// Puts the music AudioSource on a new child object. ignoreListenerPause keeps music audible
    /// while AudioListener.pause is set, and effects, listener effects and reverb zones are
    /// bypassed.
    /// </summary>
    public void Initiate(SoundPlayer soundPlayer)
    {
        SoundPlayer = soundPlayer;
        var go = new GameObject("music");
        go.transform.SetParent(transform);
        MusicSource = go.AddComponent<AudioSource>();
        MusicSource.playOnAwake = false;
        MusicSource.bypassEffects = true;
        MusicSource.bypassListenerEffects = true;
        MusicSource.bypassReverbZones = true;
        MusicSource.loop = true;
        MusicSource.ignoreListenerPause = true;

    }

    public void PlayMiniBossMusic()
    {
        PlayMusic(MiniBossMusic);
    }
    public void PlayBossMusic()
    {
        PlayMusic(BossMusic);
    }
    public void PlayAlternateBossMusic()
    {
        PlayMusic(AlternateBossMusic);
    }
    /// <summary>
    /// Uses a 0.6 second fade-out, and a zero timestamp that StartMusic replaces with the track's
    /// own StartTime.
    /// </summary>
    public void PlayMusic(MusicData musicData)
    {
        PlayMusic(musicData, 0.6f, 0f);
    }
    public void PlayMusic(MusicData musicData, float fadeOutDuration)
    {
        PlayMusic(musicData, fadeOutDuration, 0f);
    }
    /// <summary>
    /// slot indexes EndOfStageMusicArray directly, so an out-of-range slot throws.
    /// </summary>
    public void PlayEndOfStageMusic(int slot)
    {
        PlayMusic(EndOfStageMusicArray[slot], 0.5f);
    }
    public void PlayMusic(MusicData musicData, float fadeOutDuration, float timeStamp)
    {
        if(musicData != null)
        {
            if(IsPlaying == false)
            {
                StartMusic(musicData, timeStamp);
            }
            else
            {
                // A fade-out is already running, so fadeOutDuration is not used here; only the
                // queued track changes.
                if (IsFadingOut)
                {
                    // Asking again for the track that is fading out stops the fade and snaps it
                    // back to full volume instead of restarting it from its start time.
                    if (musicData.Id == LastPlayedMusic)
                    {
                        StopCoroutine(ROUTINE_FADE_OUT);
                        SavedMusicData = null;
                        CurrentlyPlayingMusicData = musicData;
                        MusicVolume = 1f;
                        IsFadingOut = false;
                        UpdateVolume();
                    }
                    else
                    {
                        // A different track replaces whatever was queued; the running fade-out
                        // starts it when the volume hits zero.
                        SavedMusicData = musicData;
                        SavedStartTime = timeStamp;
                    }
                }
                else
                {
                    // The same Id while playing normally is ignored, so repeated calls do not
                    // restart the track.
                    if(musicData.Id != LastPlayedMusic)
                    {
                        SavedMusicData = musicData;
                        SavedStartTime = timeStamp;
                        FadeOutMusic(fadeOutDuration);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Replaces whatever is on the source. It fades in unless the start is near zero and the track
    /// has no fade-in; for example, startTime 0 with FadeInDuration 0 gives full volume at once,
    /// while a resume at 12 seconds fades in over FadeInDuration.
    /// </summary>
    private void StartMusic(MusicData musicData, float startTime)
    {
        MusicSource.Stop();
        MusicSource.loop = musicData.Loops;
        CurrentlyPlayingMusicData = musicData;
        SpecificSongVolume = musicData.Volume;

        if(startTime < MusicStartTimeCutOff && Mathf.Approximately(musicData.FadeInDuration, 0f))
        {
            MusicVolume = 1f;
        }
        else
        {
            MusicVolume = 0f;
            StartCoroutine(ROUTINE_FADE_IN, musicData.FadeInDuration);
        }
        UpdateVolume();

        // A zero request means "use the track's StartTime", while a saved resume position is kept;
        // for example, StartTime 4.5 with startTime 0 plays from 4.5 seconds.
        if(musicData.StartTime > 0f)
        {
            if (Mathf.Approximately(startTime, 0f))
            {
                startTime = musicData.StartTime;
            }
        }
        MusicSource.clip = musicData.AudioClip;
        MusicSource.time = startTime;
        MusicSource.Play();

        IsPlaying = true;
        LastPlayedMusic = musicData.Id;
        // Cleared so the queued track is not started a second time.
        SavedMusicData = null;
    }
    /// <summary>
    /// Does nothing if nothing is playing or a fade-out is already running. Stopping the fade-in
    /// first keeps the two coroutines from both writing MusicVolume. A duration of zero or less
    /// stops the music immediately.
    /// </summary>
    public void FadeOutMusic(float duration = 0.6f)
    {
        if (IsPlaying)
        {
            if (IsFadingOut == false)
            {
                CurrentlyPlayingMusicData = null;
                StopCoroutine(ROUTINE_FADE_IN);

                if (duration > 0f)
                {
                    IsFadingOut = true;
                    StartCoroutine(ROUTINE_FADE_OUT, duration);
                }
                else
                {
                    IsPlaying = false;
                    MusicSource.Stop();
                }        
            }
        }
    }
    /// <summary>
    /// Advances in real time using unscaledDeltaTime, so the fade still progresses when
    /// Time.timeScale is 0; for example, a 2 second fade at 60 fps adds about 0.0083 per frame.
    /// </summary>
    private IEnumerator RoutineFadeIn(float duration)
    {
        float timer = 0f;
        while (timer < 1f)
        {
            timer = Mathf.MoveTowards(timer, 1f, Time.unscaledDeltaTime / duration);
            MusicVolume = timer;
            UpdateVolume();
            yield return null;
        }
    }
    private IEnumerator RoutineFadeOut(float duration)
    {
        float timer = 0f;
        float volume = MusicVolume;
        // Scales the fade time by the current level, so a partly faded-in track fades at the same
        // rate; for example, volume 0.5 and duration 0.6 gives 0.3 seconds.
        duration *= volume;

        // The loop ends when the volume reaches zero, or earlier if IsFadingOut is cleared, as
        // StopMusic does.
        while (IsFadingOut)
        {
            timer = Mathf.MoveTowards(timer, 1f, Time.unscaledDeltaTime / duration);
            MusicVolume = Mathf.Lerp(volume, 0f, timer);
            UpdateVolume();
            if(Mathf.Approximately(MusicVolume, 0f))
            {
                IsFadingOut = false;
                IsPlaying = false;
                MusicSource.Stop();
            }
            yield return null;
        }

        // Starts the queued track only after the old one has stopped; StopMusic clears the queue,
        // so nothing starts after a hard stop.
        if(SavedMusicData != null)
        {
            StartMusic(SavedMusicData, SavedStartTime);
        }
    }
    /// <summary>
    /// Replays the track saved by RecordTimeStamp from the saved position, fading out the current
    /// track over 1 second. The saved data is cleared, so a second call does nothing; if the same
    /// Id is still playing, PlayMusic ignores the request.
    /// </summary>
    public void ResumeMusic()
    {
        if(TimeStampedMusicData != null)
        {
            PlayMusic(TimeStampedMusicData, 1f, TimeStamp);
            TimeStampedMusicData = null;
        }
    }
    public void RecordTimeStamp()
    {
        // Only records a track that is playing and not fading out, because FadeOutMusic clears
        // CurrentlyPlayingMusicData.
        if (IsPlaying)
        {
            if (CurrentlyPlayingMusicData != null)
            {
                TimeStampedMusicData = CurrentlyPlayingMusicData;
                TimeStamp = MusicSource.time;
                TimeStampMusic = LastPlayedMusic;
            }
        }
    }
    /// <summary>
    /// Stops at once; clearing IsFadingOut ends a running fade-out loop on its next frame, and the
    /// cleared queue means that loop starts nothing.
    /// </summary>
    public void StopMusic()
    {
        MusicSource.Stop();
        IsFadingOut = false;
        IsPlaying = false;
        SavedMusicData = null;
    }

    /// <summary>
    /// Multiplies four factors; for example, a song volume of 0.8, a fade level of 0.5, a music
    /// setting of 1 and a pause level of 1 give 0.4.
    /// </summary>
    public void UpdateVolume()
    {
        MusicSource.volume = SpecificSongVolume * MusicVolume * SoundPlayer.MusicVolume * SoundPlayer.PauseVolume;
    }
}
