/*
 * Opens a gateway once enough locks are released, using event-trigger callbacks. ET_Unlock counts
 * releases and shows a gate-unlocked message when the count first equals NumberOfLocks.
 * ET_OpenCheck unlocks at once when the count is high enough. If it is not and HasUnlockPeriod is
 * set, it keeps polling for a while. Unlock deactivates the listed objects and fires
 * UnlockedTrigger, latching AlreadyOpened so it happens once.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Counts lock releases and, when the count reaches NumberOfLocks, opens the gate on an open check.
/// </summary>
public class GatewayManager : MonoBehaviour
{
    [SerializeField]
    private RunnerStage RunnerStage;
    [SerializeField]
    private int NumberOfLocks = 2;
    [SerializeField]
    private GameObject[] DeactivateObjArray;
    [SerializeField]
    private EventTrigger UnlockedTrigger;

    [SerializeField]
    private bool TestUnlocked;
    [SerializeField]
    private bool HasUnlockPeriod;

    #region Properties

    private bool AlreadyOpened { get; set; }
    private int UnlockTotal { get; set; }

    #endregion
    
    public void ET_Unlock()
    {
        this.UnlockTotal++;
        // Equality rather than a greater-or-equal test means the message appears only on the
        // release that first reaches the required count, not on any later ones.
        if (this.UnlockTotal == this.NumberOfLocks)
        {
            this.StartCoroutine(this.RoutineShowUnlockedMessage());
        }
    }

    private IEnumerator RoutineShowUnlockedMessage()
    {
        // The message is delayed 0.6 seconds after that release.
        yield return new WaitForSeconds(0.6f);

        this.RunnerStage.UISystem.TextManager.ShowMessage("MSG_GateUnlocked", true, TextAnchor.MiddleCenter);
    }

    public void ET_OpenCheck()
    {
        bool testUnlocked = false;

        if (!this.AlreadyOpened)
        {
            if ((this.UnlockTotal >= this.NumberOfLocks || testUnlocked))
            {
                this.Unlock();
            }
            else
            {
                if (this.HasUnlockPeriod)
                {
                    // Each failed check while HasUnlockPeriod is set starts its own polling
                    // routine.
                    this.StartCoroutine(this.RoutineUnlockPeriod());
                }
            }
        }
    }

    private IEnumerator RoutineUnlockPeriod()
    {
        float timer = 0f;
        // Polls for up to 10 seconds of time counted only while Stage.CanUpdate is true, unlocking
        // as soon as enough locks are released. Unlock sets AlreadyOpened, which ends every
        // running poll.
        while (timer < 10f && !this.AlreadyOpened)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                if (this.UnlockTotal >= this.NumberOfLocks)
                {
                    this.Unlock();
                }
            }

            yield return null;
        }
    }


    private void Unlock()
    {
        // Set before anything else, so ET_OpenCheck and running polls stop calling Unlock.
        this.AlreadyOpened = true;

        if (this.DeactivateObjArray != null && this.DeactivateObjArray.Length > 0)
        {
            foreach (var obj in this.DeactivateObjArray)
            {
                // Each entry is dereferenced, so every array element must be assigned.
                obj.gameObject.SetActive(false);
            }
        }

        this.UnlockedTrigger.Trigger(this.RunnerStage);
    }
}
