/*
 * Runs the scripted scene where collected pieces form the SoulEater weapon, driven by route event
 * triggers. ET_Check turns off the event nodes unless every piece has been found and the weapon is
 * not already owned. ET_Go starts RoutineGo, which orbits the pieces around the player, shows two
 * text triggers, and carries the pieces to the weapon-form centre. They then spread out and
 * collapse inward. Effects play, and a static weapon item is spawned whose collect callback
 * resumes route movement. Player control is turned back on at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired.Integration.UnityUI;


public class SoulEaterManager : MonoBehaviour
{
    [SerializeField] private RunnerStage RunnerStage;
    [SerializeField] private RouteSplineEventNode[] EventNodeArray;

    [SerializeField] private GameObject WeaponPieceObj;
    [SerializeField] private Transform WeaponFormCentreTrans;
    private Vector3 WeaponFormCentre => WeaponFormCentreTrans.transform.position;

    [SerializeField] private PooledPTFX[] WeaponAppearPTFX;
    [SerializeField] private PooledPTFX AltarCallingWeaponPTFX;

    [SerializeField] private TextTrigger[] TextTriggerArray;

    [SerializeField] private bool TestOn;


    #region EventTrigger Functions	
    public void ET_Check()
    {
        bool foundAllSoulEaterPieces = true;
        foreach (var b in RunnerStage.CurrentGameData.SoulEaterPiecesFoundArray)
        {
            if (!b)
                foundAllSoulEaterPieces = false;
        }

        // Already owning the weapon cancels the sequence just as a missing piece does.
        if (foundAllSoulEaterPieces && RunnerStage.CurrentGameData.DestroyerWeapons[DestroyerType.SoulEater].Owned)
            foundAllSoulEaterPieces = false;

        if (!foundAllSoulEaterPieces)
        {
            foreach (var eventNode in EventNodeArray)
            {
                eventNode.IsActive = false;
            }
        }
    }

    public void ET_Go()
    {
        StartCoroutine(RoutineGo());
    }
    #endregion


    private IEnumerator RoutineGo()
    {
        yield return new WaitForSeconds(0.25f);

        Vector3 itemCentre = RunnerStage.Player.CentralPoint;

        // The array is sized by the piece total constant, but the loop below fills only indices 0
        // to 2.
        ItemSoulEaterPiece[] weaponPieceArray = new ItemSoulEaterPiece[Constants.Upgrade.SoulEaterPieceTotal];
        for (int i = 0; i < 3; i++)
        {
            ItemSoulEaterPiece weaponPiece = Instantiate(WeaponPieceObj).GetComponent<ItemSoulEaterPiece>();
            weaponPiece.Initiate(null, RunnerStage);
            // Each piece gets its loop index as its last argument and is then set to fly to the
            // altar. From here on its position comes only from UpdatePosition in the loop below.
            weaponPiece.Go(itemCentre, Quaternion.identity, Vector3.zero, null, 
                true, FindScreenType.Off, true, ItemMovementType.Static, i);   
            weaponPiece.SetToFlyToAlter();
            weaponPieceArray[i] = weaponPiece;
        }

        var itemStartPoint = itemCentre;
        float movementTimer = 0;
        float movementDuration = 4.2f;
        float rotAngle = 0;
        float rotSpeed = 0;
        // Spin speeds are in degrees per second; rotAngle is wrapped to stay below 360.
        float rotSpeedTarget = 90;
        float rot360 = 360;

        float distance = 0;
        float distanceDefault = 1.3f;
        float distanceExpand = 2f;
        float changeDistanceTimer = 0;
        float changeDistanceDuration = 1f;
        float distanceExpandDuration = 0.6f;
        float distanceContractDuration = 0.5f;

        int state = 0;

        float timer = 0;

        AltarCallingWeaponPTFX.Go(RunnerStage);

        // A six-state sequence. State 0 eases the orbit radius from 0 to 1.3 and spin from 0 to 90
        // over 1 second, then shows the first text. State 1 waits for that text to finish, and
        // state 2 waits 0.7 seconds before the second text. State 3 moves the centre to
        // WeaponFormCentre over 4.2 seconds without waiting for that text. State 4 widens the
        // radius to 2 over 0.6 seconds. State 5 collapses it to 0 over 0.5 seconds while spin
        // rises to 270.
        while (state < 6)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        changeDistanceTimer = Mathf.MoveTowards(changeDistanceTimer, 1, Time.deltaTime / changeDistanceDuration);
                        float easeValue = Calculations.GetEaseValue(changeDistanceTimer, EaseType.EaseInOutSine);
                        distance = Mathf.Lerp(0, distanceDefault, easeValue);
                        rotSpeed = Mathf.Lerp(0, rotSpeedTarget, easeValue);
                        // Mathf.MoveTowards stops exactly at its target, so this check is met on
                        // the frame the timer reaches 1.
                        if (Mathf.Approximately(changeDistanceTimer, 1))
                        {
                            changeDistanceTimer = 0;
                            state++;
                            TextTriggerArray[0].Trigger(RunnerStage);
                        }
                        break;
                    case 1:
                        if (TextTriggerArray[0].TextIsFinished)
                        {
                            state++;
                            // An extra frame wait before the fixed-update yield at the end of the
                            // loop.
                            yield return null;
                        }
                        break;
                    case 2:
                        timer += Time.deltaTime;
                        if (timer >= 0.7f)
                        {
                            TextTriggerArray[1].Trigger(RunnerStage);
                            state++;
                        }              
                        break;
                    case 3:
                        movementTimer = Mathf.MoveTowards(movementTimer, 1, Time.deltaTime / movementDuration);
                        float easeMovement = Calculations.GetEaseValue(movementTimer, EaseType.EaseInOutSine);
                        itemCentre = Vector3.Lerp(itemStartPoint, WeaponFormCentre, easeMovement);
                        if (Mathf.Approximately(movementTimer, 1))
                        {
                            changeDistanceTimer = 0;
                            state++;
                        }
                        break;
                    case 4:
                        changeDistanceTimer = Mathf.MoveTowards(changeDistanceTimer, 1, Time.deltaTime / distanceExpandDuration);
                        float expandEaseValue = Calculations.GetEaseValue(changeDistanceTimer, EaseType.EaseInOutSine);
                        distance = Mathf.Lerp(distanceDefault, distanceExpand, expandEaseValue);
                        if (Mathf.Approximately(changeDistanceTimer, 1))
                        {
                            // The calling effect starts fading out as the pieces begin collapsing.
                            AltarCallingWeaponPTFX.Stop(0.85f);
                            changeDistanceTimer = 0;
                            state++;
                        }
                        break;
                    case 5:
                        changeDistanceTimer = Mathf.MoveTowards(changeDistanceTimer, 1, Time.deltaTime / distanceContractDuration);
                        float contractEaseValue = Calculations.GetEaseValue(changeDistanceTimer, EaseType.EaseInSine);
                        distance = Mathf.Lerp(distanceExpand, 0, contractEaseValue);
                        rotSpeed = Mathf.Lerp(rotSpeedTarget, rotSpeedTarget * 3, contractEaseValue);
                        if (Mathf.Approximately(changeDistanceTimer, 1))
                        {
                            changeDistanceTimer = 0;
                            state++;
                        }
                        break;
                }

                rotAngle += rotSpeed * Time.deltaTime;
                // A single subtraction is enough, since one step at the top speed of 270 is far
                // below 360.
                if (rotAngle >= rot360)
                    rotAngle -= rot360;

                foreach (var itemWeaponPiece in weaponPieceArray)
                {
                    itemWeaponPiece.UpdatePosition(itemCentre, rotAngle, distance);
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        // Once the pieces have collapsed, the first appear effect plays and the pieces are
        // removed. The weapon appears 1.4 seconds later at the last orbit centre.
        WeaponAppearPTFX[0].Initiate(null, RunnerStage);
        WeaponAppearPTFX[0].Go(RunnerStage);

        foreach (var itemWeaponPiece in weaponPieceArray)
        {
            itemWeaponPiece.Remove();
        }


        yield return new WaitForSeconds(1.4f);

        // Spawned as Static, so the item neither moves nor expires. SoulEaterCollected runs when
        // it is collected.
        RunnerStage.SpawnWeaponItem(DestroyerType.SoulEater, itemCentre, Vector3.zero, 0, WeaponDropMovementMode.Static, new FunctionBool(SoulEaterCollected));

        WeaponAppearPTFX[1].Initiate(null, RunnerStage);
        WeaponAppearPTFX[1].Go(RunnerStage);
        RunnerStage.ShakeCamera(0.14f, 0.22f);
        RunnerStage.CreateFlashFade(FaderColour.White, 0.4f, 0.15f);

        WeaponAppearPTFX[2].Initiate(null, RunnerStage);
        WeaponAppearPTFX[2].Go(RunnerStage);

        yield return new WaitForSeconds(1.15f);

        WeaponAppearPTFX[1].Stop(0.2f);
        RunnerStage.Player.PlayerControl.SetPlayerControl(true);
    }

    /// <summary>
    /// The equipped flag is ignored; route movement resumes after 1.5 seconds either way.
    /// </summary>
    private void SoulEaterCollected(bool equipped)
    {
        RunnerStage.ContinueRouteMovement(1.5f);
    }
}
