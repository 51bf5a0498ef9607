/*
 * Coordinates the ships listed in TiamatArray around a window area. It prepares a shared bolt pool
 * once, hands out target points near the player while keeping ships apart, and gives each ship a
 * smash-through window with its matching spawn trigger. Points and slots are consumed from
 * serialized lists, so every claim changes what the next caller can get.
 */
using System.Collections.Generic;
using UnityEngine;

public class TiamatWindowManager : MonoBehaviour
{
    [SerializeField] private RunnerStage RunnerStage = null;
    [SerializeField] private MovementBarricade WindowArea = null;
    [SerializeField] private EnemyToken[] TiamatArray = null;
    [SerializeField] public ProjectilePool BoltPool = null;
    [SerializeField] public List<DestructibleToken> SmashThroughWindowList = null;
    [SerializeField] public List<EnemySpawnTriggerSingular> SpawnTriggerList = null;
    [SerializeField] private List<Vector3> TargetPointList = null;
    private bool HasBeenInitiated { get; set; }

    public void Initiate()
    {
        // Guarded so repeated calls do nothing. The pool is detached to the scene root, where its
        // local position and rotation become the world origin with no rotation, and is then
        // initialised.
        if (HasBeenInitiated == false)
        {
            HasBeenInitiated = true;
            BoltPool.transform.SetParent(null);
            BoltPool.transform.localPosition = Vector3.zero;
            BoltPool.transform.localEulerAngles = Vector3.zero;
            BoltPool.Initiate(RunnerStage, false);
        }
    }

    private TiamatShip GetOtherTiamat(Character tiamat)
    {
        // Returns the first other listed ship whose character is alive, as a TiamatShip component,
        // or null when there is none.
        foreach (EnemyToken thisToken in TiamatArray)
        {
            if (thisToken.EnemyControl != null && thisToken.EnemyControl.Character != tiamat && thisToken.EnemyControl.Character.IsAlive)
            {
                return thisToken.EnemyControl.GetComponent<TiamatShip>();
            }
        }
        return null;
    }

    public Vector3 GetWindowPoint(Character tiamat, Vector3 currentPosition, bool hasValidCurrentPosition, out bool reusingCurrentPosition)
    {
        // Aims at a spot 12 units to the ship's right of the player.
        Vector3 playerPos = RunnerStage.Player.Position3D + tiamat.PersonalRight * 12f;
        int highestIndex = 0;
        int closestPointIndex = 0;
        float highestDistance = float.PositiveInfinity;

        TiamatShip otherTiamat = GetOtherTiamat(tiamat);
        // Picks the point nearest that spot, skipping any within 6 units of the other ship's
        // target. If none qualifies, index 0 stays selected and the best distance stays infinite.
        foreach (Vector3 item in TargetPointList)
        {
            float distanceToPlayer = Vector3.Distance(item, playerPos);
            if (distanceToPlayer < highestDistance)
            {
                bool invalidtargetPoint = false;
                if (otherTiamat != null)
                {
                    float distanceToTargetWindow = Vector3.Distance(item, otherTiamat.TargetWindowPoint);
                    if (distanceToTargetWindow < 6f) {
                        invalidtargetPoint = true;
                    }
                }
                if (!invalidtargetPoint)
                {
                    highestDistance = distanceToPlayer;
                    closestPointIndex = highestIndex;
                }
            }
            highestIndex++;
        }
        reusingCurrentPosition = false;
        // A valid current position is kept when it is nearer than the best free point. Example: a
        // current position at 4 units and a best point at 5 keeps the current one.
        if (hasValidCurrentPosition)
        {
            float distanceToTarget = Vector3.Distance(currentPosition, playerPos);
            if (distanceToTarget < highestDistance)
            {
                reusingCurrentPosition = true;
            }
        }
        
        Vector3 outputtedPosition = currentPosition;
        if (reusingCurrentPosition == false)
        {
            // Claiming removes the point from the pool and returns the old position to it, so the
            // pool size stays the same once a ship already holds a position.
            outputtedPosition = TargetPointList[closestPointIndex];
            TargetPointList.RemoveAt(closestPointIndex);
            if (hasValidCurrentPosition)
            {
                TargetPointList.Add(currentPosition);
            }
        }

        return outputtedPosition;
    }

    public void GetWindowSlot(Character tiamat, out DestructibleToken targetWindow, out EnemySpawnTriggerSingular enemySpawnData)
    {
        int slotID = 0;
        // With two or more slots and another living ship, the lower ship (smaller y) takes slot 1
        // and the higher one takes slot 0.
        if (SpawnTriggerList.Count > 1)
        {
            TiamatShip otherTiamat = GetOtherTiamat(tiamat);
            if (otherTiamat != null)
            {
                if (tiamat.Position3D.y < otherTiamat.Position3D.y) {
                    slotID = 1;
                }
            }
        }

        enemySpawnData = SpawnTriggerList[slotID];
        targetWindow = SmashThroughWindowList[slotID];
        // Both lists are index-aligned and the slot is removed from each, so each window and its
        // spawn trigger are handed out only once.
        SpawnTriggerList.RemoveAt(slotID);
        SmashThroughWindowList.RemoveAt(slotID);
    }
}
