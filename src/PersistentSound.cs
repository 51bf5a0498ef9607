/*
 * Plays one sound on an object that survives scene loads, then destroys the object. Play must run
 * first, because it initialises the SoundAudioSource that the coroutine uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PersistentSound : MonoBehaviour
{
    [SerializeField]
    private SoundData SoundData;
    [SerializeField]
    private SoundAudioSource SoundAudioSource;

    public void Play(SoundPlayer soundPlayer)
    {
        DontDestroyOnLoad(gameObject);
        SoundAudioSource.Initiate(soundPlayer, false, false);
        StartCoroutine(RoutinePlay());
    }
    private IEnumerator RoutinePlay()
    {
        SoundAudioSource.PlaySound(SoundData, 1f);
        // Waits until the clip stops, then one second more before destroying the object.
        while (SoundAudioSource.AudioSource.isPlaying == true)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
    }
}
