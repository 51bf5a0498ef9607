/*
 * Shows and updates one boss health bar. Initiate sets the boss's damage and heal callbacks and
 * picks the bar width. SetupBar takes the first free slot in RunnerStage.BossModuleArray, places
 * the bar by slot index, grows it, and adds the name after one second. When the boss's HP reaches
 * 0, the slot is freed and the bar is removed after a short delay.
 */
using System.Collections;
using UnityEngine;

public class BossModule : MonoBehaviour
{
	private const float BarSizeNormal = 390f;
    private const float BarSizeLarge = 520f;

	private ProgressBar HealthBar { get; set; }

	private RunnerStage RunnerStage { get; set; }

	private bool IsDefeated { get; set; }

    private float BarSize { get; set; }
 
    public void Initiate(BossType bossType, Entity boss, bool largeBar)
	{
        RunnerStage = boss.RunnerStage;
        boss.EntityTakenDamageFunction = BossDamaged;
        boss.EntityHealedFunction = BossHealed;

        if (!largeBar)
        {
            BarSize = BarSizeNormal;
        }
        else
        {
            BarSize = BarSizeLarge;
        }

        SetupBar(bossType, boss);
	}

	private void SetupBar(BossType bossType, Entity boss)
	{
		int i = 0;
		// Stops at the first null slot, so the array must have a free slot.
		for (; RunnerStage.BossModuleArray[i] != null; i++)
		{
		}

		// Bars stack 28 units apart; slot 0 sits at y 45 and slot 2 at y 101.
		Vector2 pos = new Vector2(0, 45 + 28 * i);

		if (!Stage.HUDOn)
		{
			// With the HUD off, the bar is still made but placed 1000 units lower.
			pos += new Vector2(0, -1000);
		}

		UIElement healthBarGO = RunnerStage.UISystem.CreateUIElement(RunnerStage.UISystem.BossHealthBarObj, RunnerStage.PlayerHUD.HolderBossBar.transform, pos, new Vector2(0.5f, 0.5f));
		HealthBar = healthBarGO.GetComponent<ProgressBar>();
		HealthBar.Initiate(0f, false);
		HealthBar.UpdateBar(boss.HP, boss.HPMax);
        HealthBar.GrowBar(BarSize, 1.5f, 0.5f);

		RunnerStage.BossModuleArray[i] = this;

		StartCoroutine(RoutineAddNameToBar(bossType));
	}

	public void BossDamaged(Entity boss)
    {
        // The IsDefeated guard ignores damage after death, so the slot is freed and the bar
        // removed only once.
        if (!IsDefeated)
        {
            HealthBar.DamageBar(boss.HP, boss.HPMax);

            if (boss.HP == 0)
            {
                IsDefeated = true;

                for (int i = 0; i < RunnerStage.BossModuleArray.Length; i++)
                {
                    if (RunnerStage.BossModuleArray[i] != null && RunnerStage.BossModuleArray[i] == this)
                    {
                        RunnerStage.BossModuleArray[i] = null;
                    }
                }

                StartCoroutine(RoutineRemoveHealthBarDelay());
            }
        }
    }
		
	/// <summary>
	/// Healing is not guarded by IsDefeated.
	/// </summary>
	public void BossHealed(Entity boss)
	{
		HealthBar.HealBar(boss.HP, boss.HPMax);
	}

	private IEnumerator RoutineAddNameToBar(BossType bossType)
	{
		yield return new WaitForSeconds(1f);

		// The name is skipped if the boss was defeated within the first second; the key is "BOSS_"
		// followed by the enum name.
		if (!IsDefeated)
			HealthBar.AddName("BOSS_" + bossType.ToString());
	}

	private IEnumerator RoutineRemoveHealthBarDelay()
	{
		yield return new WaitForSeconds(.4f);
		HealthBar.KillBar(.4f);
	}
}
