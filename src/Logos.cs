/*
 * Shows the intro logos in order and then loads the Title scene. For each logo, RoutineLogos
 * activates its holder, fades in from black, and waits. A video logo waits until VideoReachedEnd
 * sets FinishState to 1 and its hold time passes, and an image logo waits 3 s. Any button press
 * cuts the wait short. It then fades to black, and the loop waits for FadeFinished to set
 * FinishState to 2 before hiding the logo and moving on. Music fades out during the last fade-out.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class Logos : Stage
{
    [SerializeField]
    private IntroLogoData QuaroRixLogo;

    [SerializeField]
    private IntroLogoData FenvoViaLogo;

    [SerializeField]
    private MusicData LogoMusic = null;

    private const float LogoImageDuration = 3f;
    private const float LogoFadeDuration = 0.675f;

    public override SceneType SceneType => SceneType.Other;

    /// <summary>
    /// 0 while showing, 1 once the video has ended, 2 after the fade-out completes; it is reset for
    /// each logo.
    /// </summary>
    private int FinishState { get; set; }

    protected override void Awake()
    {
        base.Awake();

        StartCoroutine(RoutineLogos());
    }

    private IEnumerator RoutineLogos()
    {
        yield return new WaitForSeconds(0.1f);
        SoundPlayer.MusicController.PlayMusic(LogoMusic);
        yield return new WaitForSeconds(0.2f);

        const float holdDuration = 3f;

        var logoList = new System.Collections.Generic.List<IntroLogoData>();
        logoList.Add(QuaroRixLogo);
        logoList.Add(FenvoViaLogo);

        var timer = 0f;
        Fader fader = null;

        while (logoList.Count > 0)
        {
            FinishState = 0;

            var logoCurrent = logoList[0];
            logoCurrent.Holder.gameObject.SetActive(true);

            // The previous logo's fade-out fader is destroyed only now, just before the new
            // fade-in is created.
            if (fader != null)
                Destroy(fader.gameObject);

            fader = UISystem.CreateFader(new FaderData(FaderColour.Black, 1f, 0f, LogoFadeDuration, true));

            if (logoCurrent.Video != null)
            {
                logoCurrent.Video.SetDirectAudioVolume(0, SoundPlayer.SFXVolume);
                logoCurrent.Video.Play();
                // The handler is added on each pass, but VideoReachedEnd only moves the state from
                // 0 to 1.
                logoCurrent.Video.loopPointReached += VideoReachedEnd;
            }

            // Inputs are ignored during the fade-in, and the timer is reset once it ends.
            while (timer < LogoFadeDuration)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            timer = 0f;

            var isAcceptingInputs = true;
            while (isAcceptingInputs)
            {
                if (logoCurrent.Video != null)
                {
                    // A video logo's hold time starts counting only after the end event, so the
                    // video plays through first unless a button skips it.
                    if (FinishState == 1)
                    {
                        timer += Time.deltaTime;
                        if (timer >= logoCurrent.VideoFinishHoldDuration)
                            isAcceptingInputs = false;
                    }
                }
                else
                {
                    timer += Time.deltaTime;

                    if (timer >= holdDuration)
                    {
                        timer = 0f;
                        isAcceptingInputs = false;
                    }
                }

                // A button press ends the wait at once, even in the middle of a video.
                if (isAcceptingInputs && InputManager.AnyButtonWasPressed)
                {
                    isAcceptingInputs = false;
                }

                yield return null;
            }

            timer = 0f;

            fader = UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, LogoFadeDuration, true, FadeFinished));
            // The music fades out only with the last logo's fade.
            if (logoList.Count == 1)
                SoundPlayer.MusicController.FadeOutMusic(1.4f);

            // Waits for the fade-out callback before hiding the logo.
            while (FinishState < 2)
            {
                yield return null;
            }

            logoCurrent.Holder.gameObject.SetActive(false);

            logoList.RemoveAt(0);
        }

        yield return new WaitForSeconds(0.25f);

        SceneManager.LoadScene(Constants.Scenes.Title);
    }

    /// <summary>
    /// Set per logo in the inspector: leaving Video null makes the logo a timed image.
    /// </summary>
    [Serializable]
    public struct IntroLogoData
    {
        public GameObject Holder;
        public VideoPlayer Video;
        public float VideoFinishHoldDuration;
    }

    private void VideoReachedEnd(VideoPlayer vp)
    {
        // The check keeps a late video end event from overwriting the finished state 2.
        if (FinishState == 0)
        {
            FinishState = 1;
        }
    }

    private void FadeFinished(Fader fader)
    {
        FinishState = 2;
    }
}
