using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a defeat on a started stage reads, set in the stage's scene before its Awake runs: a
/// checkpoint pad on the stage's first route, and the parts of the player's death that the
/// Player prefab holds (the blast and its sounds, and the mesh that the blast hides).
/// </summary>
public sealed partial class StageFixture {
    /// <summary>
    /// A landing pad token that the scene holds on the first route of the stage that StartStage
    /// has built and whose Awake hasn't run yet, so the stage spawns its pad as it enters the route.
    /// </summary>
    public LandingPadToken StageLandingPadToken(int id, Vector3 position) {
        RouteSpline route = RunnerStage.AreaManager.AreaList[0].InitialRouteSpline;
        LandingPadToken token = PadToken(id, position);
        token.Area = route.Area;
        token.Mood = route.Area.Mood;
        // The camera's place on the route where the pad lies under the player's start: the route's start.
        token.DistanceAlongRoute = 0f;
        token.RouteSpline = route;
        token.ConnectedRouteList = new List<RouteSpline> { route };
        token.RouteTraveller = token.gameObject.AddComponent<RouteTraveller>();
        RunnerStage.LandingPadTokenArray = new[] { token };
        return token;
    }

    /// <summary>The player's death parts on the Player prefab, before the stage spawns the player.</summary>
    public void PlayerDeathParts() {
        GameObject obj = RunnerStage.ReferenceHolder.PlayerObj;
        PlayerDeath death = obj.GetComponent<PlayerDeath>();
        Set(death, "PreExplodePTFX", Child(obj, "Pre Explode PTFX").AddComponent<ParticleSystem>());
        Set(death, "PreExplodeSound", Program.Sound("Pre Explode", obj.transform));
        Set(death, "ScreamSound", Program.Sound("Scream", obj.transform));
        Set(death, "ExplodePTFX", Child(obj, "Explode PTFX").AddComponent<PooledPTFX>());
        // The engine's high-speed effect, which the blast hides with the rest of the player.
        Set(obj.GetComponent<PlayerFX>(), "EngineHighSpeedPTFX", Child(obj, "Engine High Speed PTFX").AddComponent<ParticleSystem>());
        obj.GetComponent<Player>().ExplodeSound = Program.Sound("Explode", obj.transform);
        MeshFX meshFX = obj.GetComponent<MeshFX>();
        MeshRenderer mesh = Child(obj, "Mesh Renderer").AddComponent<MeshRenderer>();
        mesh.material = new Material((Shader)null);
        meshFX.MeshList.Add(new MeshData { Renderer = mesh });
        // The new game's weapons' parts that the blast throws off: none here.
        CurrentGameData data = RunnerStage.CurrentGameData;
        foreach (GameObject weapon in new[] { data.DestroyerWeapons[DestroyerType.Hellwraith].BaseData.WeaponObj, data.MeleeWeapons[MeleeType.Bathoryn].BaseData.ObjArray[0] }) {
            ExplodingPartManager parts = weapon.AddComponent<ExplodingPartManager>();
            parts.ExplodingPartList = new List<ExplodingPart>();
            weapon.GetComponent<EquippedWeapon>().ExplodingPartManager = parts;
        }
    }
}
