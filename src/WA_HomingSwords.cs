/*
 * Implements a hold-to-lock, release-to-fire homing weapon. Pressing fire moves State from Off to
 * Targeting, expands a ring and starts a routine that asks the targeting module for a new target
 * every 0.06 s. Releasing with at least one lock moves to Firing and starts a routine that
 * launches one pooled sword per active locked target, 0.07 s apart, on alternating sides.
 * Releasing with no locks, or finishing the launch, returns State to Off. The rank chooses the
 * pooled projectile type and how many targets can be locked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WA_HomingSwords : WeaponAction
{
    /// <summary>
    /// Off waits for a press, Targeting collects locks while fire is held, and Firing launches at
    /// the locked targets; FireHeld, the two routines and CancelAction move between them.
    /// </summary>
    private enum TargetingState { Off, Targeting, Firing }

    private TargetingState _State;

    protected override WeaponActionBufferMode BufferMode => WeaponActionBufferMode.NeverAllowOtherActionsToBuffer;

    protected override WeaponActionCooldownMode CooldownMode => WeaponActionCooldownMode.None;

    protected override float TimeCD => 0.075f;

    private TargetingState State
    {
        get { return _State; }

        set { _State = value; }
    }

    protected override int EnergyRequired => 40;

    private int PotentialEnergy { get; set; }

    /// <summary>
    /// Side sign for the next sword, 1 or -1; it is flipped after every launch so that consecutive
    /// swords leave on opposite sides.
    /// </summary>
    private int MissileDirAlternator { get; set; }

    private TargetingRing TargetingRing { get; set; }

    private int LockOnTargetLimit { get; set; }

    private WorldCanvas WorldCanvas { get; set; }

    protected override bool CanInterruptSelf => true;

    private PooledProjectileType ProjectileType { get; set; }

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);

        WorldCanvas = runnerStage.CreateWorldCanvas(WorldCanvasConnectionType.Player);

        TargetingSystem = gameObject.AddComponent<TargetingSystemModule>();

        TargetingSystem.Initiate(runnerStage, 0, 10, EnergyRequired, 10);

        TargetingRing = runnerStage.UISystem.CreateUIElement(runnerStage.UISystem.TargetingRingObj, WorldCanvas.transform, Vector2.zero, new Vector2(0.5f, 0.5f)).GetComponent<TargetingRing>();

        TargetingRing.Target = player;

        // Starting at 1 sends the first sword out on the forward side.
        MissileDirAlternator = 1;

        SetRank(weaponData.Rank);
    }

    protected override void UndoPreviousRank(int rankPrevious)
    {
        // Removes the pool for whatever ProjectileType holds at the moment of the call.
        ObjectPool.RemoveProjectilePool(ProjectileType);
    }

    public override void SetRank(int rank)
    {
        base.SetRank(rank);

        int targetLimit = 0;

        // Ranks 0 to 3 map to HomingSword1 to HomingSword4 and to limits of 6 to 9 locks; any
        // other rank leaves ProjectileType unchanged and passes a limit of 0.
        switch (rank)
        {
            case 0:
                ProjectileType = PooledProjectileType.HomingSword1;
                targetLimit = 6;
                break;
            case 1:
                ProjectileType = PooledProjectileType.HomingSword2;
                targetLimit = 7;
                break;
            case 2:
                ProjectileType = PooledProjectileType.HomingSword3;
                targetLimit = 8;
                break;
            case 3:
                ProjectileType = PooledProjectileType.HomingSword4;
                targetLimit = 9;
                break;
        }

        // The pool for the chosen type must exist before RoutineLaunchMissiles fires from it;
        // UndoPreviousRank and Remove take it away again.
        ObjectPool.AddProjectilePool(ProjectileType);

        TargetingSystem.UpdateTargetLimit(targetLimit);
    }

    public override void UpdateNonFixed()
    {
    }

    public override void FireHeld(bool com)
    {
        if (com)
        {
            // Only a press while Off starts targeting, so held calls made while Targeting or
            // Firing do nothing here.
            if (State == TargetingState.Off)
            {
                ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;

                State = TargetingState.Targeting;

                TargetingRing.Expand(true);
                UpdateTargetingRingColour();

                StartCoroutine(RoutineFireHeld());
            }
        }

        else
        {
            if (State == TargetingState.Targeting)
            {
                // With locks, the targets are released to the launch routine and the ring shows
                // them as confirmed; with none, the ring collapses and the action ends at once.
                if (TargetingSystem.HasTargets)
                {
                    ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;

                    TargetingSystem.Release();

                    State = TargetingState.Firing;

                    TargetingRing.TargetsConfirmed();

                    StartCoroutine(RoutineLaunchMissiles());
                }

                else
                {
                    State = TargetingState.Off;

                    TargetingRing.Expand(false);

                    ActionState = WeaponActionState.Off;
                }                    
            }
        }       
    }

    private void UpdateTargetingRingColour()
    {
        // The colour shows whether energy remains after the cost of the current locks. For
        // example, Energy 100 minus PotentialEnergy 40 leaves 60, which meets the 40 required, so
        // the call is SetColour(true); Energy 70 leaves 30, so the call is SetColour(false).
        if (Player.Energy - TargetingSystem.PotentialEnergy >= EnergyRequired)
            TargetingRing.SetColour(true);
        else
            TargetingRing.SetColour(false);
    }

    private IEnumerator RoutineFireHeld()
    {
        // Time accumulates only while Stage.CanUpdate is true, so a paused stage neither finds
        // targets nor advances the 0.06 s timer. The loop ends by itself once State leaves
        // Targeting.
        float counter = 0;
        float targetTime = 0.06f;

        while(State == TargetingState.Targeting)
        {
            if(Stage.CanUpdate)
            {
                counter += Time.deltaTime;

                if(counter >= targetTime)
                {
                    counter = 0;

                    TargetingSystem.FindNewTarget(Player.Position3D, Player.MainRouteUp, Player.MainRouteRight, Player.MainRouteForward);

                    UpdateTargetingRingColour();
                }
            }

            yield return null;
        }
    }

    private IEnumerator RoutineLaunchMissiles()
    {
        float targetTime = 0.07f;
        // Starting the counter at targetTime makes the first sword fire on the first updating
        // frame instead of after 0.07 s.
        float counter = targetTime;

        // The routine works on a copy of the occupied locks, so later changes inside the targeting
        // module do not alter this launch sequence.
        List<TargetData> targetList = new List<TargetData>(TargetingSystem.TargetDataOccupiedList);

        while (State == TargetingState.Firing && targetList.Count > 0)
        {
            if (Stage.CanUpdate)
            {
                counter += Time.deltaTime;

                if(counter >= targetTime)
                {
                    bool foundTarget = false;
                    TargetData targetData = null;

                    // Pops from the front until an active target is found. Inactive targets are
                    // dropped with no launch and no energy cost, so one tick can empty the list
                    // without firing.
                    while(!foundTarget && targetList.Count > 0)
                    {
                        if(targetList[0].IsActive)
                        {
                            foundTarget = true;
                            targetData = targetList[0];
                        }

                        targetList.RemoveAt(0);
                    }

                    if(targetData != null)
                    {
                        // Energy is paid per sword at launch, using the amount stored with that
                        // target.
                        Player.Energy -= targetData.EnergyUsed;

                        Vector3 initialDirectionLevel = Player.MainRouteForward * MissileDirAlternator;
                        // With the alternator at 1, the sword starts along forward turned -45
                        // degrees about MainRouteUp. At -1 it starts along backward turned +45
                        // degrees, so successive swords fan out to opposite sides.
                        Vector3 initialDirection = Quaternion.AngleAxis(45 * -MissileDirAlternator, Player.MainRouteUp) * initialDirectionLevel;

                        // The sword spawns 0.2 units up from the player's position and is handed
                        // its target for homing.
                        RunnerStage.FirePooledProjectile(ProjectileType, Player.Position3D + (Player.MainRouteUp * 0.2f), initialDirection, Player.MainRouteForward, Player.transform, AttackerType.Player, 1, true).InitiatePlayerHoming(targetData);

                        MissileDirAlternator = -MissileDirAlternator;
                    }

                    counter = 0;
                }
            }

            yield return null;
        }

        // Keeps the action in progress for 0.4 s after the last launch. If the player has died,
        // State is not reset here; CancelAction resets it when the player is not alive.
        if(Player.IsAlive)
        {
            yield return new WaitForSeconds(0.4f);

            ActionState = WeaponActionState.Off;

            State = TargetingState.Off;
        }
    }

    public override bool FireShot()
    {
        return true;
    }

    public override void CancelAction()
    {
        // Resets State while targeting, or at any time the player is dead. A live player in Firing
        // keeps State, so the launch routine runs on.
        if (State == TargetingState.Targeting || !Player.IsAlive)
        {
            State = TargetingState.Off;

            TargetingRing.Expand(false);

            TargetingSystem.CancelTargets();
        }

        base.CancelAction();
    }

    public override void Remove()
    {
        // The module, pool and UI objects created in Initiate and SetRank are torn down before the
        // base removal.
        TargetingSystem.Remove();

        ObjectPool.RemoveProjectilePool(ProjectileType);

        Destroy(TargetingRing.gameObject);
        Destroy(WorldCanvas.gameObject);

        base.Remove();
    }
}
