/*
 * Soul eater piece pickup. ItemID, set in Go, selects both its display object and the found flag
 * set on collection. After collection the special item menu is set up, then opened after 0.1
 * seconds if the player is alive.
 */
using UnityEngine;

public class ItemSoulEaterPiece : ItemWeaponOrModule
{
	private float AngleOffset { get; set; }

	public override void Go(Vector3 pos, Quaternion rotation, Vector3 force, ItemToken itemToken, bool grows, FindScreenType findScreenType, bool usesNewMovementType = false, ItemMovementType movementType = ItemMovementType.Static, int itemId = 0)
	{
		base.Go(pos, rotation, force, itemToken, grows, findScreenType, usesNewMovementType, movementType, itemId);
		CreateItemDisplayObject(RunnerStage.Persistence.RenderTextureManager.SoulEaterPieceObjArray[ItemID]);
	}

	protected override void ItemCollected()
	{
		RunnerStage.CurrentGameData.SoulEaterPiecesFoundArray[ItemID] = true;
		ItemDisplay.Remove();
		StartCoroutine(RoutinePickupItemDelay());
	}

	private System.Collections.IEnumerator RoutinePickupItemDelay()
	{
		yield return new WaitForSeconds(0.1f);

        RunnerStage.UISystem.MenuDictionary[MenuType.SpecialItem].GetComponent<MenuSpecialItem>().ItemSetup(PooledItemType.SoulEaterPiece, ItemID, true, null);
		if(RunnerStage.Player.IsAlive)
        {
			RunnerStage.UISystem.OpenMenu(MenuType.SpecialItem);
		}
	}

	/// <summary>
	/// Drops the collect collider reference and makes the body kinematic, so UpdatePosition alone
	/// moves the piece. Ids 0, 1 and 2 get angle offsets 0, 120 and 240.
	/// </summary>
	public void SetToFlyToAlter()
	{
		CollectCollider = null;
		RB.isKinematic = true;
		const float angleOffsetStep = 120;
		AngleOffset = ItemID * angleOffsetStep;
	}

	/// <summary>
	/// Places the piece distance units above centrePos, rotated about the route forward axis by the
	/// piece's offset minus angle.
	/// </summary>
	public void UpdatePosition(Vector3 centrePos, float angle, float distance)
	{
		Vector3 pos = centrePos + Quaternion.AngleAxis(-angle + AngleOffset, RunnerStage.MainRouteData.ForwardDir) * (Vector3.up * distance);
		RB.MovePosition(pos);
	}
}
