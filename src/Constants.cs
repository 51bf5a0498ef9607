/*
 * Gathers the game's fixed tuning numbers, ids and name strings into nested static classes,
 * grouped by subsystem: player, animation, materials, scenes, camera, layers, input, text,
 * upgrades and more. Almost everything is a C# const, so its value is copied into calling code at
 * compile time. The Animator state hashes are static readonly fields, computed once when their
 * class is first used. A few small static helpers derive values from these: max energy from an
 * idol count, a material's colour property name, and a stage's text code and scene index. Nested
 * classes named Camera, Input and Physics hide the UnityEngine types of the same name inside
 * Constants, so code written here must qualify those types.
 */
using UnityEngine;

public static class Constants {
	public const string PersistenceStr = "Persistence";

	public const float DefaultTurnDuration = 0.2f;

	public const int ModuleLimit = 3;

	public const int EnergyOrbTotalFromBoss = 15;

	public const int ThreatLevelLimit = 5;

	public const int WaveDestructionBloodMetalBonus = 30;

	/// <summary>
	/// Equals Unity's default fixed timestep of 0.02 seconds, which is 50 physics steps per second.
	/// </summary>
	public const float FixedDeltaTimeBase = 0.02f;

	/// <summary>
	/// The difficulty levels are the ordered ints 0, 1 and 2, so a comparison such as difficulty
	/// &gt;= DIFFICULTY_NORMAL follows the order easy, normal, hard.
	/// </summary>
	public const int DIFFICULTY_EASY = 0;

	public const int DIFFICULTY_NORMAL = 1;

	public const int DIFFICULTY_HARD = 2;

	public const int SecretTotal = 19;

	/// <summary>
	/// Unlock progress values come in pairs, and each Confirmed value is one above its plain value
	/// (1 then 2, 5 then 6). Values 3 and 4 have no name here.
	/// </summary>
	public const int UnlockProgressNewGamePlus = 1;

	public const int UnlockProgressNewGamePlusConfirmed = 2;

	public const int UnlockProgressOneHitMode = 5;

	public const int UnlockProgressOneHitModeConfirmed = 6;

	/// <summary>
	/// Orbitals and Tutorial are nested inside this class, so other code reaches them as
	/// Constants.Player.Orbitals and Constants.Player.Tutorial.
	/// </summary>
	public static class Player {
		/// <summary>
		/// The module-extended duration is exactly 4/3 of the base: 0.825 × 4/3 = 1.1. The
		/// post-boost value of 0.45 is shorter than both.
		/// </summary>
		public const float InvulnerabilityDuration = 0.825f;

		public const float InvulnerabilityDurationModuleExtended = 1.1f;

		public const float InvulnerabilityDurationAfterBoost = 0.45f;

		/// <summary>
		/// The multipliers are plain factors. On Damage.StandardDamage of 10, the critical factor
		/// gives 33.3 and the back-slash factor gives 11.
		/// </summary>
		public const float CriticalHitDamageMultiplier = 3.33f;

		public const float BackSlashDamageMultiplier = 1.1f;

		public const int TherionBaseHP = 5;

		public const int BaseEnergy = 1000;

		public const int HPLowThreshold = 1;

		/// <summary>
		/// Orb energy rises in steps of 40: Low 100, Normal 140, High 180. Against BaseEnergy 1000,
		/// that is 10 orbs, about 7.1 orbs and about 5.6 orbs' worth.
		/// </summary>
		public const int EnergyPerOrbNormal = 140;

		public const int EnergyPerOrbHigh = 180;

		public const int EnergyPerOrbLow = 100;

		/// <summary>
		/// 500 is half of BaseEnergy and equals FuelPerOrb, although the two are separate
		/// constants.
		/// </summary>
		public const int EnergyBlueHeart = 500;

		public const int EnergyBoMZap = 10;

		public const int FuelPerOrb = 500;

		public const int EnergyPerIdol = 100;

		public const float OrbiterRotationSpeed = 250f;

		public const int SlashDashAttackId = 10;

		/// <summary>
		/// The boomerang factor is below 1 and lowers damage, so 10 becomes 8. The two module
		/// factors raise damage, so 10 becomes 12.5 and 11.5.
		/// </summary>
		public const float BoomerangWeaponDamageMultiplier = 0.8f;

		public const float BathorynModuleDamageIncreaseMultiplier = 1.25f;

		public const float TherionsFistModuleDamageIncreaseMultiplier = 1.15f;

		/// <summary>
		/// The speeds and accelerations scale from the Normal value of 10. Fast is 1.5× the speed
		/// but 2× the acceleration, and Slow is half of each. VerySlow is a quarter of the speed
		/// and has no matching acceleration.
		/// </summary>
		public const float MovementEventSpeedNormal = 10f;

		public const float MovementEventSpeedFast = 15f;

		public const float MovementEventSpeedSlow = 5f;

		public const float MovementEventSpeedVerySlow = 2.5f;

		public const float MovementEventAccNormal = 10f;

		public const float MovementEventAccFast = 20f;

		public const float MovementEventAccSlow = 5f;

		/// <summary>
		/// Equals BaseEnergy plus idolTotal times EnergyPerIdol. Example: 3 idols gives 1300. There
		/// is no check on negative or large counts.
		/// </summary>
		public static int GetMaxEnergy(int idolTotal)
    {
        return BaseEnergy + idolTotal * EnergyPerIdol;
	}

		/// <summary>
		/// The enhanced values add 25 to energy gain (50 to 75), 10 to base damage (25 to 35) and 3
		/// to the per-level step (8 to 11).
		/// </summary>
		public static class Orbitals {
			public const int OrbitalEnergyGainBase = 50;

			public const int OrbitalEnergyGainEnhanced = 75;

			public const int OrbitalDamageBase = 25;

			public const int OrbitalDamagePerLevel = 8;

			public const int OrbitalDamageEnhanced = 35;

			public const int OrbitalDamagePerLevelEnhanced = 11;
}
		public static class Tutorial {
			/// <summary>
			/// Values 1 and 2 are distinct single bits, so both can sit in one int, combined with
			/// bitwise OR, without overlapping.
			/// </summary>
			public const int ShowedBloodMetalTutorial = 1;

			public const int ShowedBloodShatterTutorial = 2;
}}
		/// <summary>
		/// Each field holds Animator.StringToHash of a state name. The string must match the
		/// Animator state name exactly, including spaces and case, or the hash will match no state.
		/// Identical strings give identical hashes, so AnimationStates.Land and Mech.Land hold the
		/// same value.
		/// </summary>
		public static class AnimationStates {
			public static readonly int Idle = Animator.StringToHash("Idle");
			public static readonly int Walk = Animator.StringToHash("Walk");
			public static readonly int BackOff = Animator.StringToHash("Back Off");
			public static readonly int Fly = Animator.StringToHash("Fly");
			public static readonly int Run = Animator.StringToHash("Run");
			public static readonly int Leap = Animator.StringToHash("Leap");
			public static readonly int Fall = Animator.StringToHash("Fall");
			public static readonly int Land = Animator.StringToHash("Land");
			public static readonly int Slide = Animator.StringToHash("Slide");
			public static readonly int Spawn = Animator.StringToHash("Spawn");
			public static readonly int Damaged = Animator.StringToHash("Damaged");
			public static readonly int Parry = Animator.StringToHash("Parry");
			public static readonly int Parried_1 = Animator.StringToHash("Parried 1");
			public static readonly int Parried_2 = Animator.StringToHash("Parried 2");
			public static readonly int Hurt = Animator.StringToHash("Hurt");
			public static readonly int BlownUp = Animator.StringToHash("Blown Up");
			public static readonly int Death = Animator.StringToHash("Death");
			public static readonly int Death2 = Animator.StringToHash("Death 2");
			public static readonly int Movement = Animator.StringToHash("Movement");
			public static readonly int Block = Animator.StringToHash("Block");
			public static readonly int BlockHold = Animator.StringToHash("Block Hold");
			public static readonly int Attack_1 = Animator.StringToHash("Attack 1");
			public static readonly int Attack_2 = Animator.StringToHash("Attack 2");
			public static readonly int Attack_3 = Animator.StringToHash("Attack 3");
			public static readonly int Attack_4 = Animator.StringToHash("Attack 4");
			public static readonly int Attack_5 = Animator.StringToHash("Attack 5");
			public static readonly int AerialAttack = Animator.StringToHash("Aerial Attack");
			public static readonly int CriticalAttack = Animator.StringToHash("Critical Attack");
			public static readonly int Aim = Animator.StringToHash("Aim");
			public static readonly int Fire = Animator.StringToHash("Fire");
			public static readonly int Burst = Animator.StringToHash("Burst");

			/// <summary>
			/// Inside this class, Transform names the int field below and not
			/// UnityEngine.Transform, so any code added here must qualify the component type.
			/// </summary>
			public static class Enemy {
				public static readonly int Hang = Animator.StringToHash("Hang");
				public static readonly int TailAttack = Animator.StringToHash("Tail Attack");
				public static readonly int Dive = Animator.StringToHash("Dive");
				public static readonly int Roar = Animator.StringToHash("Roar");
				public static readonly int Pain = Animator.StringToHash("Pain");
				public static readonly int PainLoop = Animator.StringToHash("Pain Loop");
				public static readonly int GolemStatue = Animator.StringToHash("Golem Statue");
				public static readonly int Cast1 = Animator.StringToHash("Cast 1");
				public static readonly int CastLoop1 = Animator.StringToHash("Cast Loop 1");
				public static readonly int Cast2 = Animator.StringToHash("Cast 2");
				public static readonly int Cast3 = Animator.StringToHash("Cast 3");
				public static readonly int Transform = Animator.StringToHash("Transform");
				public static readonly int Rise = Animator.StringToHash("Rise");
				public static readonly int Reverse = Animator.StringToHash("Reverse");
				public static readonly int Teleport = Animator.StringToHash("Teleport");
				public static readonly int Summon = Animator.StringToHash("Summon");
}			public static class Switch {
				public static readonly int On = Animator.StringToHash("On");
				public static readonly int OnToOff = Animator.StringToHash("On to Off");
				public static readonly int Off = Animator.StringToHash("Off");
				public static readonly int OffToOn = Animator.StringToHash("Off to On");
}			public static class Mech {
				public static readonly int SwordCombo1 = Animator.StringToHash("Sword Combo 1");
				public static readonly int SwordCombo2 = Animator.StringToHash("Sword Combo 2");
				public static readonly int BackSlash1 = Animator.StringToHash("Back Slash 1");
				public static readonly int BackSlash2 = Animator.StringToHash("Back Slash 2");
				public static readonly int Dash = Animator.StringToHash("Dash");
				public static readonly int CriticalSlash1 = Animator.StringToHash("Critical Slash 1");
				public static readonly int CriticalSlash2 = Animator.StringToHash("Critical Slash 2");
				public static readonly int Headbang = Animator.StringToHash("Headbang");
				public static readonly int StandPoint = Animator.StringToHash("Stand Point");
				public static readonly int FlyPoint = Animator.StringToHash("Fly Point");
				public static readonly int TakeOff = Animator.StringToHash("Take Off");
				public static readonly int SpinAttack = Animator.StringToHash("Spin Attack");
				public static readonly int ChestBeam = Animator.StringToHash("Chest Beam");
				public static readonly int Land = Animator.StringToHash("Land");
				public static readonly int LandLoop = Animator.StringToHash("Land Loop");
				public static readonly int EquipmentHover = Animator.StringToHash("Equipment Hover");
				public static readonly int SlowDown = Animator.StringToHash("Slow Down");
				public static readonly int SwordLock = Animator.StringToHash("Sword Lock");
				public static readonly int SwordLockWin = Animator.StringToHash("Sword Lock Win");
				public static readonly int SwordLockLose = Animator.StringToHash("Sword Lock Lose");
				public static readonly int SlicerShots = Animator.StringToHash("Slicer Shots");
				public static readonly int DoubleShot = Animator.StringToHash("Double Shot");
				/// <summary>
				/// Each hash follows its string and not the field name, so ChargeClawL hashes "Claw
				/// Dive L" and ChargeClawR hashes "Claw Dive R".
				/// </summary>
				public static readonly int ReadyClawL = Animator.StringToHash("Claw Ready L");
				public static readonly int ChargeClawL = Animator.StringToHash("Claw Dive L");
				public static readonly int ReadyClawR = Animator.StringToHash("Claw Ready R");
				public static readonly int ChargeClawR = Animator.StringToHash("Claw Dive R");
				public static readonly int ClawGrabL = Animator.StringToHash("Claw Grab L");
				public static readonly int ClawGrabR = Animator.StringToHash("Claw Grab R");
				public static readonly int ClawGrabFailL = Animator.StringToHash("Claw Grab Fail L");
				public static readonly int ClawGrabFailR = Animator.StringToHash("Claw Grab Fail R");
				public static readonly int ClawGrabSuccessL = Animator.StringToHash("Claw Grab Success L");
				public static readonly int ClawGrabSuccessR = Animator.StringToHash("Claw Grab Success R");
				public static readonly int LaunchMissiles = Animator.StringToHash("Launch Missiles");
				public static readonly int ThrowWeapon = Animator.StringToHash("Throw Weapon");
				public static readonly int ReadySword = Animator.StringToHash("Ready Sword");
				public static readonly int Stab = Animator.StringToHash("Stab");
}			public static class DragonMech {
				public static readonly int CrashDown = Animator.StringToHash("Crash Down");
				public static readonly int TailWave = Animator.StringToHash("Tail Wave");
				public static readonly int BeamUp = Animator.StringToHash("Beam Up");
				public static readonly int CoreFire = Animator.StringToHash("Core Fire");
				public static readonly int CoreFireFinish = Animator.StringToHash("Core Fire Finish");
				public static readonly int TailSlam = Animator.StringToHash("Tail Slam");
				public static readonly int ClawSwipe = Animator.StringToHash("Claw Swipe");
				public static readonly int Crouch = Animator.StringToHash("Crouch");
				public static readonly int BiteUp = Animator.StringToHash("Bite Up");
				public static readonly int Recoil = Animator.StringToHash("Recoil");
				public static readonly int RearUp = Animator.StringToHash("Rear Up");
				public static readonly int Collapse = Animator.StringToHash("Collapse");
}			public static class Door {
				public static readonly int Open = Animator.StringToHash("Open");
				public static readonly int OpenToClosed = Animator.StringToHash("Open to Closed");
				public static readonly int Closed = Animator.StringToHash("Closed");
				public static readonly int ClosedToOpen = Animator.StringToHash("Closed to Open");
}			public static class Therion {
				public static readonly int ChargeUp = Animator.StringToHash("Charge Up");
				public static readonly int MegaSlash = Animator.StringToHash("Mega Slash");
}			public static class Vroll {
				public static readonly int Punch = Animator.StringToHash("Punch");
				public static readonly int Float = Animator.StringToHash("Float");
				public static readonly int Impaled = Animator.StringToHash("Impaled");
}}
		/// <summary>
		/// These are standard Unity shader property names. A material has only the properties its
		/// shader declares, and Material.HasProperty tells which ones it has.
		/// </summary>
		public static class MaterialProperties {
			public const string MainTex = "_MainTex";

			public const string EmissionTex = "_EmissionMap";

			public const string Colour = "_Color";

			public const string TintColour = "_TintColor";

			public const string Tint = "_Tint";

			public const string Exposure = "_Exposure";

			public const string EmissionColour = "_EmissionColor";

			public const string Illumination = "_IllumColor";

			/// <summary>
			/// This is a shader keyword, not a property. It is switched with Material.EnableKeyword
			/// or DisableKeyword rather than set like the values around it.
			/// </summary>
			public const string EmissionKeyWord = "_EMISSION";

			public const string Rotation = "_Rotation";

			public const string DistortionBlend = "_DistortionBlend";

			public const string DissolveWidth = "_DissolveWidth";

			public const string DissolveAmount = "_DissolveAmount";

			public const string Alpha = "_Alpha";

			public const string HologramStripeColour = "_HologramStripeColor";

			/// <summary>
			/// Tries _Color, then _TintColor, then _EmissionColor, and returns the first one the
			/// material has. A material with none of the three gives null, and a null material
			/// throws before any check. The literals repeat Colour, TintColour and EmissionColour,
			/// so a change to one of those constants does not reach this method.
			/// </summary>
			public static string GetColourString(Material material)
    {
        return material.HasProperty("_Color") ? "_Color" : material.HasProperty("_TintColor") ? "_TintColor" : material.HasProperty("_EmissionColor") ? "_EmissionColor" : null;
    	}
}		public static class Scenes {
			/// <summary>
			/// The scenes are consecutive ints from 0 to 16 with no gaps. FirstStageOffset 5 equals
			/// Space, the first of the stage scenes, which run from Space to ThroneRoom (5 to 13).
			/// </summary>
			public const int Logos = 0;

			public const int Title = 1;

			public const int MissionComplete = 2;

			public const int Intro = 3;

			public const int Tutorial = 4;

			public const int Space = 5;

			public const int Ruins = 6;

			public const int Plains = 7;

			public const int Ocean = 8;

			public const int OuterCity = 9;

			public const int Wall = 10;

			public const int Fortress = 11;

			public const int Cathedral = 12;

			public const int ThroneRoom = 13;

			public const int FortressCollapse = 14;

			public const int Outro = 15;

			public const int Credits = 16;

			public const int FirstStageOffset = 5;

			/// <summary>
			/// Maps each of the nine named stages to an "LVL_" text code. Any other StageType value
			/// matches no case and returns null, including a value cast from an out-of-range int.
			/// </summary>
			public static string GetTextCodeForStage(StageType stageType)
    {
        string text = null;

        switch (stageType)
        {
            case StageType.Space:
                text = "LVL_Space";
                break;
            case StageType.Ruins:
                text = "LVL_Ruins";
                break;
            case StageType.Plains:
                text = "LVL_Plains";
                break;
            case StageType.Ocean:
                text = "LVL_Ocean";
                break;
            case StageType.OuterCity:
                text = "LVL_OuterCity";
                break;
            case StageType.Wall:
                text = "LVL_Wall";
                break;
            case StageType.Fortress:
                text = "LVL_Fortress";
                break;
            case StageType.Cathedral:
                text = "LVL_Cathedral";
                break;
            case StageType.ThroneRoom:
                text = "LVL_ThroneRoom";
                break;
        }

        return text;
    	}

			/// <summary>
			/// The cast accepts any int with no range check, so a number that matches no listed
			/// stage gets null back from the overload above.
			/// </summary>
			public static string GetTextCodeForStage(int stageNumber)
    {
        return GetTextCodeForStage((StageType)stageNumber);
    	}

			public static int GetStageSceneNumber(StageType stageType)
    {
        // Stage value plus FirstStageOffset minus 1. Value 1 maps to scene 5 (Space), and value 9
        // maps to scene 13 (ThroneRoom).
        return (int)stageType + FirstStageOffset - 1;
    	}

			/// <summary>
			/// Returns the enum's underlying int. This is the reverse of the int overload's cast,
			/// so GetTextCodeForStage(GetStageNumber(s)) gives the same result as
			/// GetTextCodeForStage(s).
			/// </summary>
			public static int GetStageNumber(StageType stageType)
    {
        return (int)stageType;
    	}
}		public static class Achievements {
			public const int ManyKills = 666;

			public const int ChampionsToKill = 20;

			public const int ManyBloodOfValfaris = 10;

			/// <summary>
			/// 7200 seconds is two hours.
			/// </summary>
			public const float FastCompletionTimeSeconds = 7200f;

			public const int LowDeathCompletionLimit = 10;

			public const int SpyFleaTotal = 8;

			public const int WheelTotal = 7;

			public const int FuelCanisterTotal = 25;

			public const int MegashipBlockTotal_Ocean = 7;

			public const int MegashipBlockTotal_Fortress = 10;
}		public static class AnimatorVariables {
			/// <summary>
			/// Animator parameter names are kept as strings here, unlike the hashed state names,
			/// and each must match an Animator parameter exactly. Inside this class, Time means the
			/// string constant below and hides UnityEngine.Time.
			/// </summary>
			public const string Gsp = "Gsp";

			public const string FlySpeed = "FlySpeed";

			public const string AimTime = "AimTime";

			public const string SpeedX = "SpeedX";

			public const string SpeedY = "SpeedY";

			public const string SpeedZ = "SpeedZ";

			public const string DirX = "DirX";

			public const string DirY = "DirY";

			public const string Time = "Time";

			public const string SwordLock = "SwordLock";

			public const string AttackSpeed = "AttackSpeed";

			public const string Rise = "Rise";

			public const string IdleSpeed = "IdleSpeed";

			public const string Grab = "Grab";

			public const string ChargeUpTime = "ChargeUpTime";

			public const string AnimSpeed = "AnimSpeed";

			public const string WaveSpeed = "WaveSpeed";
}		public static class Camera {
			public const float FovDefault = 40f;

			public const float SpeedSlow = 2f;

			public const float SpeedSlightlyFaster = 3f;

			public const float SpeedFast = 17f;

			public const float SpeedTowerRise = 1.2f;

			public const float EscapeVelocity = 21f;

			public const float SpeedTurbineRise = 1f;

			public const float DistanceDefault = 15f;

			public const float DistanceFar = 20f;

			public const float DistanceClose = 6.5f;

			/// <summary>
			/// The screen constants agree with each other. ScreenWidth 19 is twice ScreenRadiusX
			/// 9.5. ScreenHeight 10.6875 is 19 × 0.5625. ScreenRadiusY 5.34375 is half of
			/// ScreenHeight, which is also 9.5 × 0.5625.
			/// </summary>
			public const float ScreenRadiusX = 9.5f;

			public const float ScreenRadiusY = 5.34375f;

			/// <summary>
			/// 0.5625 is 9/16, the reciprocal of DefaultAspectMultiplier 1.7777778 (16/9), so these
			/// sizes describe a 16:9 view.
			/// </summary>
			public const float ScreenRadiusYMultiplier = 0.5625f;

			public const float ScreenWidth = 19f;

			public const float ScreenHeight = 10.6875f;

			public const float LandingPadVerticalOffsetY = 2f;

			public const float DefaultAspectMultiplier = 1.7777778f;

			public const float ActiveViewDepthZMultiplier = 1f;
}		public static class Damage {
			/// <summary>
			/// With StandardDamage of 10, WeakPointDamageMultiplier gives 10 × 1.4 = 14.
			/// </summary>
			public const int StandardDamage = 10;

			public const float WeakPointDamageMultiplier = 1.4f;

			/// <summary>
			/// The attack levels are ordered from 0 to 3: Normal, Heavy, Melee, then MeleeCritical.
			/// </summary>
			public const int AttackLevel_Normal = 0;

			public const int AttackLevel_Heavy = 1;

			public const int AttackLevel_Melee = 2;

			public const int AttackLevel_MeleeCritical = 3;

			/// <summary>
			/// These shake values belong to basic damage. FX.ShakeDuration of 0.03 is a separate
			/// and shorter duration.
			/// </summary>
			public const float BasicDamageShakeAmount = 0.35f;

			public const float BasicDamageShakeDuration = 0.15f;
}		public static class FX {
			public const float ShakeDuration = 0.03f;

			/// <summary>
			/// These are scaling factors. For example, an effect of 100 particles would become 40,
			/// 70 or 100 at low, medium or high quality.
			/// </summary>
			public static class ParticleQuality {
				public const float LowMultiplier = 0.4f;

				public const float MediumMultiplier = 0.7f;

				public const float HighMultiplier = 1f;
}}		public static class Folders {
			/// <summary>
			/// The paths use forward slashes and are written out in full rather than built from
			/// Prefabs. Renaming the Prefabs folder therefore means editing every path that starts
			/// with it.
			/// </summary>
			public const string Prefabs = "Prefabs";

			public const string PlayerPrefabs = "Prefabs/Player";

			public const string EnemyPrefabs = "Prefabs/Enemy";

			public const string UIPrefabs = "Prefabs/UI";

			public const string Materials = "Materials";
}		public static class Input {
			/// <summary>
			/// MinimumMovementMag of 0.2 is a magnitude threshold. MinimumInputTime of 0.04 is
			/// twice FixedDeltaTimeBase, 0.02.
			/// </summary>
			public const float MinimumMovementMag = 0.2f;

			public const float MinimumInputTime = 0.04f;

			/// <summary>
			/// The action ids are consecutive and distinct, running from 0 to 10.
			/// </summary>
			public static class ActionId {
				public const int MoveHorizontal = 0;

				public const int MoveVertical = 1;

				public const int Destroyer = 2;

				public const int Melee = 3;

				public const int Auxiliary = 4;

				public const int Boost = 5;

				public const int Checkpoint = 6;

				public const int Confirm = 7;

				public const int Cancel = 8;

				public const int Pause = 9;

				public const int Turn = 10;
}}		public static class Layers {
			/// <summary>
			/// These are Unity layer indices covering the full range Unity allows, 0 to 31, and
			/// they must match the layer names set in the project. Indices 0 and 4 are Unity's
			/// built-in Default and Water layers. A physics or raycast mask needs the bit, not the
			/// index: 1 &lt;&lt; Terrain is 1 &lt;&lt; 8 = 256, and 1 &lt;&lt; Terrain | 1 &lt;&lt;
			/// PlayerBody is 256 + 2048 = 2304.
			/// </summary>
			public const int Default = 0;

			public const int Water = 4;

			public const int Terrain = 8;

			public const int PlayerAttack = 9;

			public const int PlayerHit = 10;

			public const int PlayerBody = 11;

			public const int EnemyAttack = 12;

			public const int EnemyHit = 13;

			public const int EnemyBody = 14;

			public const int NeutralAttack = 15;

			public const int NeutralHit = 16;

			public const int DestructibleTerrainEnemy = 17;

			public const int DestructibleTerrainNeutral = 18;

			public const int CollidesWithTerrain = 19;

			public const int PlayerOnlyCollision = 20;

			public const int EnemyOnlyCollision = 21;

			public const int Giblet = 22;

			public const int PlayerEventTrigger = 23;

			public const int EnemyEventTrigger = 24;

			public const int Item = 25;

			public const int SquishyMan = 26;

			public const int Shield = 27;

			public const int DistantScenery = 28;

			public const int SwordClash = 29;

			public const int FlyingEnemy = 30;

			/// <summary>
			/// 31 is the last layer index, and a mask holding only this bit, 1 &lt;&lt; 31, is a
			/// negative int.
			/// </summary>
			public const int RenderTexture = 31;
}		public static class Physics {
			public const float GravityDefault = -15f;

			public const float GravitySpace = 0f;
}		public static class Save {
			/// <summary>
			/// Both base file names begin with a slash, so either one can be appended straight to a
			/// directory string with no separator.
			/// </summary>
			public const int SaveSlotTotal = 3;

			public const string BaseFileName = "/MechaTherion_";

			public const string BaseFileNameDemo = "/MechaTherionDemo_";
}		public static class Sound {
			public const int NumberOfAudioSources = 16;

			public const int NumberOfUIAudioSources = 5;

			public const float CamFocusPointMin = 11f;

			public const float CamFadeOutDistanceMultiplier = 0.05f;

			public const float DefaultMusicFadeOutDuration = 0.6f;
}		public static class Tags {
			/// <summary>
			/// Matches the GameController tag that Unity projects include by default, so it can be
			/// passed to GameObject.FindWithTag or CompareTag.
			/// </summary>
			public const string GameController = "GameController";
}		public static class Text {
			/// <summary>
			/// A TextMeshPro sprite tag is built as SpriteCodeStart + index + SpriteCodeEnd, so
			/// index 3 gives "&lt;sprite index=3&gt;".
			/// </summary>
			public const string SpriteCodeStart = "<sprite index=";

			public const string SpriteCodeEnd = ">";

			/// <summary>
			/// The ids are per platform and do not line up. 11 is DPad on PS4 but Minus on Switch
			/// and Windows on XBox, and DPad is 14 on the other two platforms. PS4 runs from 0 to
			/// 13 and the others from 0 to 14.
			/// </summary>
			public static class ButtonSpriteIds {
				public static class PS4 {
					public const int Cross = 0;

					public const int Circle = 1;

					public const int Square = 2;

					public const int Triangle = 3;

					public const int L1 = 4;

					public const int R1 = 5;

					public const int L2 = 6;

					public const int R2 = 7;

					public const int Options = 8;

					public const int LStick = 9;

					public const int RStick = 10;

					public const int DPad = 11;

					public const int LClick = 12;

					public const int RClick = 13;
}				public static class Switch {
					public const int A = 0;

					public const int B = 1;

					public const int X = 2;

					public const int Y = 3;

					public const int L = 4;

					public const int R = 5;

					public const int ZL = 6;

					public const int ZR = 7;

					public const int LStick = 8;

					public const int RStick = 9;

					public const int Plus = 10;

					public const int Minus = 11;

					public const int LClick = 12;

					public const int RClick = 13;

					public const int DPad = 14;
}				public static class XBox {
					public const int A = 0;

					public const int B = 1;

					public const int X = 2;

					public const int Y = 3;

					public const int LB = 4;

					public const int RB = 5;

					public const int LT = 6;

					public const int RT = 7;

					public const int LStick = 8;

					public const int RStick = 9;

					public const int Menu = 10;

					public const int Windows = 11;

					public const int LClick = 12;

					public const int RClick = 13;

					public const int DPad = 14;
}}}		public static class TextTags {
			/// <summary>
			/// Each open tag pairs with its close tag around the text, for example SmallCapsOpen +
			/// "menu" + SmallCapsClose.
			/// </summary>
			public const string OrangeColourHexOpen = "<color=#ffe71c>";

			public const string OrangeColourHexClose = "</color>";

			public const string SmallCapsOpen = "<smallcaps>";

			public const string SmallCapsClose = "</smallcaps>";
}		public static class Upgrade {
			/// <summary>
			/// BloodMetalFragmentMultiplier 0.01 is 1 / BloodMetalFragmentTotal, so 250 × 0.01 =
			/// 2.5.
			/// </summary>
			public const int WeaponUpgradeRankTotal = 4;

			public const int BloodMetalFragmentTotal = 100;

			public const float BloodMetalFragmentMultiplier = 0.01f;

			/// <summary>
			/// The limits scale by 100 in the same way. BloodMetalLimitOld gives 99900 × 0.01 =
			/// 999, which equals TrueBloodMetalLimit. BloodMetalLimit gives 999999900 × 0.01 =
			/// 9999999. 999999900 still fits in an int, whose maximum is 2147483647.
			/// </summary>
			public const int BloodMetalLimitOld = 99900;

			public const int BloodMetalLimit = 999999900;

			public const int TrueBloodMetalLimit = 999;

			/// <summary>
			/// The rank costs rise by 10 per rank, 20, 30 and 40, for 90 in total.
			/// </summary>
			public const int BloodMetalsRequired_Rank1 = 20;

			public const int BloodMetalsRequired_Rank2 = 30;

			public const int BloodMetalsRequired_Rank3 = 40;

			/// <summary>
			/// Multiplying by the rate of 10, an amount of 3 gives 30.
			/// </summary>
			public const int BloodOfValfarisToBloodMetalConversionRate = 10;

			public const int SoulEaterPieceTotal = 3;
}		public static class FacingDirection {
			/// <summary>
			/// Values of FacingDir: right is 1, left is -1, and 0 is the midway pose between them.
			/// </summary>
			public const int FacingLeft = -1;

			public const int FacingCentre = 0;

			public const int FacingRight = 1;
}		public static class Values {
			/// <summary>
			/// Half of 120 degrees in radians (60 degrees).
			/// </summary>
			public const float HalfRadian120 = 1.0471976f;
}}
