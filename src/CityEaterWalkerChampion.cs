/*
 * A slower CityEaterWalker variant whose fire cycle ends in a three-shot burst instead of a single
 * missile. After the same 2.2 s wait and 0.7 s charge, it fires WalkerChampionShot projectiles
 * 0.08 s apart. Each shot takes a random remaining angle and speed from lists refilled each burst,
 * then removes them, so no entry is reused within a burst. A 0.35 s recovery follows. Defeat is
 * reported to RunnerStage.ChampionDefeated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CityEaterWalkerChampion : CityEaterWalker
{
    protected override float MoveSpeed => 2.5f;

    protected override IEnumerator RoutineAim()
    {
        int state = 0;
        float timer = 0;

        CanAim = true;
        CanMove = true;
        bool going = true;

        float shotInterval = 0.08f;
        int shotCount = 0;
        int shotTotal = 3;

        List<float> shotAngleList = new List<float>();
        List<float> shotSpeedList = new List<float>();

        while (IsAlive && going)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0: // wait until can fire projectile

                        if (timer >= 2.2f && !IsTurning)
                        {
                            CanMove = false;
                            CanAim = false;
                            ChargeUp.Play();
                            timer = 0;
                            state++;
                        }

                        break;

                    case 1: // chargeup

                        if (timer >= 0.7f)
                        {
                            ChargeUp.Stop();

                            shotAngleList.Clear();
                            // The lists are refilled before every burst because firing empties
                            // them.
                            shotAngleList.AddMultiple(0, -25, 25);


                            shotSpeedList.Clear();
                            shotSpeedList.AddMultiple(8, 10, 12);
                            shotCount = 0;

                            // Starting the timer at the interval makes the first shot go out on
                            // the next frame instead of 0.08 s later.
                            timer = shotInterval;
                            state++;
                        }

                        break;

                    case 2: // fire

                        if (timer >= shotInterval)
                        {
                            if (InActiveView)
                            {
                                // Random.Range with int bounds excludes the maximum, so the index
                                // stays valid as the lists shrink from 3 to 2 to 1.
                                int index = Random.Range(0, shotAngleList.Count);
                                int index2 = Random.Range(0, shotSpeedList.Count);

                                // The angle in degrees rotates the turret direction about
                                // PersonalForward, fanning the shots in that plane.
                                RunnerStage.FirePooledProjectile(PooledProjectileType.WalkerChampionShot, TurretPoint,
                                    Quaternion.AngleAxis(shotAngleList[index], PersonalForward) * TurretDir,
                                    PersonalForward, Turret, AttackerType.Enemy,
                                    shotSpeedList[index2], true, IgnoreColliderArray);

                                shotAngleList.RemoveAt(index);
                                shotSpeedList.RemoveAt(index2);

                                shotCount++;

                                // After the third shot the routine moves to recovery. shotTotal
                                // must not exceed the list sizes, or the next pick would index an
                                // empty list.
                                if (shotCount == shotTotal)
                                {
                                    state++;
                                }
                            }
                            else
                            {
                                // Leaving view at any shot abandons the rest of the burst.
                                going = false;
                            }

                            // The timer resets after every attempt, so shots fall roughly 0, 0.08
                            // and 0.16 s into the burst.
                            timer = 0;
                        }

                        break;

                    case 3: // finish up
                        if (timer >= 0.35f)
                        {
                            CanAim = true;
                            CanMove = true;
                            timer = 0;

                            state = 0;

                            if (!InActiveView)
                            {
                                going = false;
                            }
                        }

                        break;

                    default:
                        break;
                }
            }

            yield return null;
        }
        
        ChargeUp.Stop();
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        // The stage receives the champion's central point after the base death handling.
        RunnerStage.ChampionDefeated(CentralPoint);
    }
}
