/*
 * Keeps a ring of evenly spaced slots turning around a target and moves the characters placed in
 * them. Initiate builds the slots and creates OrbitEntryList, so it must run before the other
 * members. UpdateOrbit is then called each frame to advance the ring angle and reposition each
 * occupied slot. Slots are filled by the add methods and freed either by the orbiter's unregister
 * callback or by clearing. Both paths adjust SlotsFilledCount, which IsFull and the destroy
 * routine rely on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OrbitRing : MonoBehaviour
{
    public List<OrbitEntry> OrbitEntryList { get; set; }

    /// <summary>
    /// This check is based on the counter; OrbitRingIsFull gets the same answer by scanning every
    /// slot for a free one.
    /// </summary>
    public bool IsFull { get { return SlotsFilledCount == OrbitEntryList.Count; } }

    private float OrbitAngle { get; set; }
    private float OrbitSpeed { get; set; }
    private float AngleSpacing { get; set; }
    private Transform OrbitTarget { get; set; }

    public int SlotsFilledCount { get; set; }

    public float OrbitDistance { get; set; }

    public Quaternion Rotation { get; set; }

    private int OrbitDir { get; set; }

    public float ExpandDuration { get; set; }
    public EaseType ExpandEaseType { get; set; }

    /// <summary>
    /// fireStep spaces out the slots allowed to fire. With canFire true and fireStep 2, slots 0, 3,
    /// 6 and so on fire: each firing slot resets the counter to 2, and the next two slots count it
    /// down. With fireStep 0, every slot may fire.
    /// </summary>
    public void Initiate(Transform targetTrans, float orbitDistance, int orbitCapacity, float orbitSpeed, Quaternion rot, bool canFire, int fireStep = 0, float expandDuration = 1.5f, EaseType expandEaseType = EaseType.EaseOutSine)
    {
        ExpandDuration = expandDuration;
        ExpandEaseType = expandEaseType;

        OrbitTarget = targetTrans;
        OrbitDistance = orbitDistance;

        SetOrbitSpeed(orbitSpeed);

        Rotation = rot;

        OrbitEntryList = new List<OrbitEntry>();
        int fireStepCounter = 0;

        for(int i = 0; i < orbitCapacity; ++i)
        {
            bool entryCanFire = false;

            if (canFire)
            {
                if (fireStep == 0)
                {
                    entryCanFire = true;
                }
                else if (fireStepCounter == 0)
                {
                    entryCanFire = true;
                    fireStepCounter = fireStep;
                }
                else
                {
                    --fireStepCounter;
                }
            }

            OrbitEntryList.Add(new OrbitEntry(this, entryCanFire));
        }

        // For example, a capacity of 6 gives 60 degrees between neighbouring slots.
        AngleSpacing = 360.0f / orbitCapacity;
    }

    public void SetOrbitSpeed(float orbitSpeed)
    {
        OrbitSpeed = orbitSpeed;

        // A speed of zero counts as the positive direction. AddOrbiter passes this sign to each
        // orbiter.
        if (orbitSpeed >= 0.0f)
        {
            OrbitDir = 1;
        }
        else
        {
            OrbitDir = -1;
        }
    }

    public void UpdateOrbit()
    {
        // A single wrap keeps the angle within 0 to 360, provided one frame's step stays under a
        // full turn.
        OrbitAngle += OrbitSpeed * Time.deltaTime;

        if (OrbitAngle >= 360.0f)
        {
            OrbitAngle -= 360.0f;
        }
        else if (OrbitAngle < 0.0f)
        {
            OrbitAngle += 360.0f;
        }

        int orbitAngleCount = 0;

        foreach (OrbitEntry orbitEntry in OrbitEntryList)
        {
            // Slot n sits AngleSpacing times n ahead of the ring angle. For example, spacing 90
            // and a ring angle of 300 give slot 2 an angle of 480, which the entry wraps to 120.
            orbitEntry.UpdateOrbit(OrbitAngle + (AngleSpacing * orbitAngleCount));
            ++orbitAngleCount;
        }
    }

    public bool AddOrbiterToFirstAvailable(Character orbiter, Vector3 up, Vector3 right, Vector3 forward)
    {
        bool added = false;

        for (int i = 0; added == false && i < OrbitEntryList.Count; ++i)
        { 
            if (OrbitEntryList[i].IsFree)
            {
                OrbitEntryList[i].AddOrbiter(orbiter, up, right, forward);
                added = true;
            }
        }

        return added;
    }

    public bool OrbitRingIsFull()
    {
        foreach(OrbitEntry orbitEntry in OrbitEntryList)
        {
            if (orbitEntry.IsFree)
            {
                return false;
            }
        }

        return true;
    }

    public bool AddOrbiterToRandom(Character orbiter, Vector3 up, Vector3 right, Vector3 forward)
    {
        bool added = false;
        // Draws from a copy so taken slots can be dropped from the draw without touching the ring.
        // Returns false once every slot has been tried and found taken.
        List<OrbitEntry> orbitEntryList = new List<OrbitEntry>(OrbitEntryList);

        while (added == false && orbitEntryList.Count > 0)
        {
            int random = UnityEngine.Random.Range(0, orbitEntryList.Count);

            if (orbitEntryList[random].IsFree)
            {
                orbitEntryList[random].AddOrbiter(orbiter, up, right, forward);
                added = true;
            }
            else
            {
                orbitEntryList.RemoveAt(random);
            }
        }

        return added;
    }

    public void ClearAllOrbitEntries()
    {
        foreach(OrbitEntry orbitEntry in OrbitEntryList)
        {
            orbitEntry.ClearOrbiter();
        }
    }

    public void DestroyAllOrbiters(float interval, bool removeInstantly = false)
    {
        StartCoroutine(RoutineDestroyAllOrbiters(interval, removeInstantly));
    }

    private IEnumerator RoutineDestroyAllOrbiters(float interval, bool removeInstantly)
    {
        YieldInstruction yieldWait = new WaitForSeconds(interval);

        // Each pass kills or removes the first occupied slot in list order, then waits interval
        // seconds, or one frame if interval is not positive. The loop relies on SlotsFilledCount
        // falling, which happens through OrbiterDestroyed when the orbiter unregisters.
        while (SlotsFilledCount > 0)
        {
            List<OrbitEntry> orbitEntryList = new List<OrbitEntry>(OrbitEntryList);
            bool hasEnemy = false;

            while (hasEnemy == false && orbitEntryList.Count > 0)
            {
                if (orbitEntryList[0].Orbiter != null)
                {
                    if (removeInstantly == false)
                    {
                        // The damage direction runs from the orbit target to the orbiter's centre.
                        orbitEntryList[0].Orbiter.Kill(new DamageData(orbitEntryList[0].Orbiter, 
                            orbitEntryList[0].Orbiter.HitColliders[0], Calculations.GetDirBetween2Vectors(OrbitTarget.transform.position, orbitEntryList[0].Orbiter.CentralPoint)));
                    }
                    else
                    {
                        orbitEntryList[0].Orbiter.RemoveInstantly();
                    }

                    hasEnemy = true;
                }

                orbitEntryList.RemoveAt(0);
            }

            if (interval > 0.0f)
            {
                yield return yieldWait;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// One slot of the ring. It holds at most one orbiter, tracks its own eased expansion from the
    /// centre and records whether it may fire.
    /// </summary>
    public class OrbitEntry
    {
        public Character Orbiter { get; set; }
        public OrbitRing OrbitRing { get; set; }

        public bool IsFree
        {
            get
            {
                return Orbiter == null;
            }
        }

        private float DistanceMultiplier { get; set; }
        private float DistanceExpandTime { get; set; }
        private bool CanFire { get; set; }

        public OrbitEntry(OrbitRing orbitRing, bool canFire)
        {
            OrbitRing = orbitRing;
            CanFire = canFire;
        }

        /// <summary>
        /// This method does not check IsFree itself; the ring's add methods call it only on free
        /// slots. Registering OrbiterDestroyed lets the slot free itself and lower the count when
        /// the orbiter unregisters.
        /// </summary>
        public void AddOrbiter(Character orbiter, Vector3 up, Vector3 right, Vector3 forward)
        {
            Orbiter = orbiter;
            Orbiter.OrbiterSetup(OrbitRing.OrbitTarget.transform.position, up, right, forward, OrbitRing.OrbitDir, CanFire);
            Orbiter.EntityUnregisteredFunction = new EntityFunction(OrbiterDestroyed);

            // Resetting expansion makes each new orbiter grow out from the target to full distance
            // over ExpandDuration.
            DistanceExpandTime = 0.0f;
            DistanceMultiplier = 0.0f;

            ++OrbitRing.SlotsFilledCount;
        }

        public void OrbiterDestroyed(Entity orbiter)
        {
            Orbiter = null;
            --OrbitRing.SlotsFilledCount;
        }

        public void UpdateOrbit(float orbitAngle)
        {
            if (Orbiter != null)
            {
                if (orbitAngle >= 360.0f)
                {
                    orbitAngle -= 360.0f;
                }
                else if (orbitAngle < 0.0f)
                {
                    orbitAngle += 360.0f;
                }

                // Expansion time runs from 0 to 1 over ExpandDuration and is passed through the
                // ease curve. Once it reaches 1, it stays there.
                if (!Mathf.Approximately(1.0f, DistanceExpandTime))
                {
                    DistanceExpandTime = Mathf.MoveTowards(DistanceExpandTime, 1.0f, Time.deltaTime / OrbitRing.ExpandDuration);
                    DistanceMultiplier = Calculations.GetEaseValue(DistanceExpandTime, OrbitRing.ExpandEaseType);
                }

                Vector3 moveDir = OrbitRing.Rotation * Vector3.up;

                // The ring's up direction is rotated about the ring's forward by the slot angle
                // and scaled by the eased distance. With distance 4 and multiplier 0.5, the
                // orbiter sits 2 units from the target.
                Vector3 offsetPos = Quaternion.AngleAxis(orbitAngle, (OrbitRing.Rotation * Vector3.forward)) * (moveDir * (OrbitRing.OrbitDistance * DistanceMultiplier));
                Quaternion tilt = Quaternion.AngleAxis(180 - orbitAngle, Vector3.right) * OrbitRing.Rotation;
                Orbiter.UpdateOrbitMovement(OrbitRing.OrbitTarget.transform.position + offsetPos, tilt, OrbitRing.OrbitSpeed, orbitAngle, DistanceMultiplier);
            }
        }

        public void ClearOrbiter()
        {
            if (Orbiter != null)
            {
                // The callback is unhooked first so that a later unregistration cannot lower
                // SlotsFilledCount a second time.
                Orbiter.EntityUnregisteredFunction = null;
                Orbiter = null;
                --OrbitRing.SlotsFilledCount;
            }
        }
    }
}
