/*
 * Initializes the GOG Galaxy SDK with the serialized client credentials, signs the user in, and
 * unlocks achievements, showing each unlock as a popup. Initiate must run first: only a successful
 * init sets isInitialized, and that flag gates the per-frame ProcessData pump, unlocking, clearing
 * and shutdown. A coroutine polls until sign-in completes, then requests the user's stats, creates
 * the retrieve listener and maps Galaxy's game language to a LanguageType. Unlocks are appended to
 * UnlockedAchievementsReady, and ShowAchievement and RoutineAchievementWait, guarded by PopUpOn,
 * display that queue one entry at a time.
 */
using Galaxy.Api;
using Helpers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Init GOG Galaxy and handle achievement unlocking
/// </summary>
[DisallowMultipleComponent]
public class GogGalaxyManager : MonoBehaviour
{
    #region Class
    /// <summary>
    /// Gets the outcome of the stats and achievements request, delivered during ProcessData;
    /// retrieved holds whether the latest request succeeded.
    /// </summary>
    private class UserStatsAndAchievementsRetrieveListener : GlobalUserStatsAndAchievementsRetrieveListener
    {
        public bool retrieved;
        public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
        {
            retrieved = true;
            Debug.Log("User " + userID + " stats and achievements retrieved");
        }

        public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
        {
            retrieved = false;
            Debug.LogWarning("User " + userID + " stats and achievements could not be retrieved, for reason " + failureReason.ToString());
        }
    }
    #endregion
    #region Properties
    public string clientID;
    public string clientSecret;

    private const int ProductId = 1889332257;
    private bool isInitialized = false;

    [SerializeField]
    private GameObject AchievementPopupObj;
    #endregion
    #region Constant Fields
    private const string AchievementSpriteFolder = "AchievementSprites/";
    #endregion
    #region Runtime Fields
    private UserStatsAndAchievementsRetrieveListener achievementRetrieveListener;
    /// <summary>
    /// FIFO queue of achievements waiting for a popup. It stays null until Initiate succeeds, which
    /// is why every path that adds to it checks isInitialized first.
    /// </summary>
    private List<AchievementType> UnlockedAchievementsReady { get; set; } = null;
    /// <summary>
    /// True while a popup's wait coroutine is running, so a new unlock only queues its entry
    /// instead of starting a second display chain.
    /// </summary>
    private bool PopUpOn { get; set; }
    private AchievementManager AchievementManager { get; set; }
    #endregion
    #region Runtime Properties
    public LanguageType DetectedLanguage { get; set; }
    #endregion
    #region Methods
    /// <summary>
    /// If Init throws, the method returns before isInitialized and the queue are set, and every
    /// other public method then does nothing. DetectedLanguage stays English until the sign-in
    /// routine detects the real language.
    /// </summary>
    public void Initiate(AchievementManager achievementManager)
    {
        AchievementManager = achievementManager;

        try {
            GalaxyInstance.Init(new InitParams(clientID, clientSecret));
        } catch (GalaxyInstance.Error error) {
            Debug.LogError("Failed to initialize GOG Galaxy: Error = " + error.ToString(), this);
            return;
        }
        Debug.Log("Galaxy SDK was initialized", this);
        isInitialized = true;

        UnlockedAchievementsReady = new List<AchievementType>();

        DetectedLanguage = LanguageType.English;

        SignIn();
    }

    /// <summary>
    /// Passes isRealUnlock false, so after 8 unscaled seconds these three are only queued for
    /// popups and nothing is written to Galaxy.
    /// </summary>
    IEnumerator RoutineAchievementTest()
    {
        yield return new WaitForSecondsRealtime(8);
        UnlockAchievement(AchievementType.ALL_MODULES, false);
        UnlockAchievement(AchievementType.DEFEATED_VROLL_TRUE_METAL, false);
        UnlockAchievement(AchievementType.DESTROY_ALL_WHEELS, false);
    }

    private void SignIn()
    {
        Debug.Log("Signing user in...");
        try {
            GalaxyInstance.User().SignInGalaxy();
            // SignInGalaxy only starts the sign-in, so the coroutine polls for its result. If the
            // call throws, the coroutine never starts, and stats and language are never fetched.
            StartCoroutine(RoutineSignIn());
        } catch (GalaxyInstance.Error error) {
            Debug.LogWarning("SignIn failed for reason " + error);
        }
    }
    private IEnumerator RoutineSignIn()
    {
        // Checks once per frame with no timeout, so everything below waits until sign-in succeeds.
        while (!GalaxyInstance.User().SignedIn())
        {
            yield return null;
        }
        GetStats();
        Listener.Create(ref achievementRetrieveListener);

        string languageStr = null;
        try {
            languageStr = GalaxyInstance.Apps().GetCurrentGameLanguage();
        } catch (GalaxyInstance.Error error) {
            Debug.LogWarning("failed to retrieve language for reason " + error);
        }
        if (languageStr != null)
            DetectedLanguage = GetLanguageTypeFromStr(languageStr);
    }

    /// <summary>
    /// Matches exact lower-case strings: "portuguese (brazilian)" gives BrazilianPortuguese, both
    /// English variants give English, and any unlisted or differently cased string falls back to
    /// English.
    /// </summary>
    private LanguageType GetLanguageTypeFromStr(string languageStr)
    {
        if (languageStr == null)
            return LanguageType.English;

        switch (languageStr)
        {
            case "english": return LanguageType.English;
            case "british english": return LanguageType.English;
            case "german": return LanguageType.German;
            case "spanish": return LanguageType.Spanish;
            case "french": return LanguageType.French;
            case "italian": return LanguageType.Italian;
            case "japanese": return LanguageType.Japanese;
            case "polish": return LanguageType.Polish;
            case "portuguese": return LanguageType.Portuguese;
            case "portuguese (brazilian)": return LanguageType.BrazilianPortuguese;
            case "russian": return LanguageType.Russian;
            case "ukrainian": return LanguageType.Ukrainian;
            case "chinese (simplified)": return LanguageType.SimplifiedChinese;
            case "chinese (traditional)": return LanguageType.TraditionalChinese;
            default: return LanguageType.English;
        }
    }
    // GetStats
    public void GetStats()
    {
        try {
            GalaxyInstance.Stats().RequestUserStatsAndAchievements();
            Debug.Log("Status: getting user stats");
        } catch (GalaxyInstance.Error error) {
            Debug.Log("Exception caught: " + error.Message);
        }
    }
    /// <summary>
    /// Disposes the listener before shutting the SDK down, and skips both if Initiate failed.
    /// </summary>
    private void OnDestroy()
    {
        if (!isInitialized)
            return;

        Listener.Dispose(ref achievementRetrieveListener);

        if (Application.isEditor)
            GalaxyInstance.ShutdownEx(new ShutdownParams(true));
        else
            GalaxyInstance.Shutdown(true);
    }
    private void Update()
    {
        if (!isInitialized)
            return;

        // Galaxy delivers its callbacks, including the retrieve listener's, only while ProcessData
        // is pumped, so it is called every frame.
        GalaxyInstance.ProcessData();
    }

    /// <summary>
    /// Returns false both when the user is not signed in and when the check throws. silent
    /// suppresses every log.
    /// </summary>
    public bool IsSignedIn(bool silent = false)
    {
        bool signedIn = false;
        if (!silent)
            Debug.Log("Checking SignedIn status...");
        try {
            signedIn = GalaxyInstance.User().SignedIn();
            if (!silent)
                Debug.Log("User SignedIn: " + signedIn);
        } catch (GalaxyInstance.Error error) {
            if (!silent)
                Debug.LogWarning("Could not check user signed in status for reason " + error);
        }
        return signedIn;
    }
    // SetAchievement
    public bool UnlockAchievement(AchievementType achievementType, bool isRealUnlock = true)
    {
        bool achievementUnlocked = false;
        if (isInitialized)
        {
            try
            {
                bool found = false;
                uint unlockTime = 0;
                string achievementApiName = achievementType.ToString();
                // The bool filled here tells whether Galaxy already has this achievement unlocked.
                // The API name is the enum member's name.
                GalaxyInstance.Stats().GetAchievement(achievementApiName, ref found, ref unlockTime);
                // A real unlock of an achievement that is already unlocked does nothing. A
                // display-only call (isRealUnlock false) skips the check and the write, so it
                // always queues a popup, even for an achievement already unlocked.
                if (!found || !isRealUnlock)
                {
                    if (isRealUnlock)
                    {
                        GalaxyInstance.Stats().SetAchievement(achievementApiName);
                        GalaxyInstance.Stats().StoreStatsAndAchievements();
                    }
                    Debug.Log("Status: got achievement " + achievementApiName);
                    UnlockedAchievementsReady.Add(achievementType);

                    // When a popup is already showing, RoutineAchievementWait picks the new entry
                    // up after the current one finishes.
                    if (!PopUpOn)
                        ShowAchievement();
                }
            }
            catch (GalaxyInstance.Error error)
            {
                Debug.Log("Exception caught: " + error.Message);
            }
        }

        return achievementUnlocked;
    }
    public string GetAchievementName(string apiKey)
    {
        Debug.Log("Trying to get achievement name " + apiKey);
        // Returns an empty string when the SDK call throws.
        string achievementName = "";
        try {
            achievementName = GalaxyInstance.Stats().GetAchievementDisplayName(apiKey);
            Debug.Log("Achievement display name: " + achievementName);
        } catch (GalaxyInstance.Error error) {
            Debug.LogWarning("Could not get name of achievement " + apiKey + " for reason: " + error);
        }
        return achievementName;
    }
    /// <summary>
    /// Precondition: the queue is not empty; callers add to it or check Count first. The display
    /// name comes from Galaxy, and the sprite is loaded from Resources under AchievementSprites/
    /// plus the enum name.
    /// </summary>
    private void ShowAchievement()
    {
        AchievementType x = UnlockedAchievementsReady[0];
        string apiKey = x.ToString();
        
        if (AchievementManager.Stage != null)
        {
            AchievementPopUp achievementPopup = AchievementManager.Stage.UISystem.CreateUIElement(AchievementPopupObj,
                AchievementManager.Stage.UISystem.transform, new Vector2(0, -3000f), new Vector2(1, 0)).GetComponent<AchievementPopUp>();
            string name = GalaxyInstance.Stats().GetAchievementDisplayName(apiKey);
            Sprite s = Resources.Load<Sprite>(AchievementSpriteFolder + apiKey);
            achievementPopup.AchievementSetup(name, s);

        }
        // Runs even when Stage is null, so the entry is dequeued and the wait still runs without
        // any popup being shown.
        PopUpOn = true;
        UnlockedAchievementsReady.RemoveAt(0);
        StartCoroutine(RoutineAchievementWait());
    }

    /// <summary>
    /// Waits in unscaled time, so pausing through timeScale does not hold the queue. The method
    /// then reopens the slot and shows the next entry, which chains until the queue is empty.
    /// </summary>
    IEnumerator RoutineAchievementWait()
    {
        yield return new WaitForSecondsRealtime(AchievementPopUp.TimeUntilNextAchievement);
        PopUpOn = false;
        if (UnlockedAchievementsReady.Count > 0)
            ShowAchievement();
    }
    /// <summary>
    /// Checks every AchievementType value, clears only those Galaxy reports as unlocked, and stores
    /// once at the end, and only if something was cleared.
    /// </summary>
    public void ClearAllAchievements()
    {
        if (isInitialized)
        {
            bool statsStored = false;
            foreach (AchievementType p in System.Enum.GetValues(typeof(AchievementType)))
            {
                string apiKey = p.ToString();
                bool found = false;
                uint unlockTime = 0;
                GalaxyInstance.Stats().GetAchievement(apiKey, ref found, ref unlockTime);
                if (found)
                {
                    Debug.Log(apiKey + "  cleared");
                    GalaxyInstance.Stats().ClearAchievement(apiKey);
                    statsStored = true;
                }
            }
            if (statsStored)
                GalaxyInstance.Stats().StoreStatsAndAchievements();
        }
    }
    #endregion
}
