// Stand-in for Rewired: PlayerSaveData, the player's maps as Player.GetSaveData hands them out to be saved.
using System.Collections.Generic;

namespace Rewired
{
	public class PlayerSaveData
	{
		public IEnumerable<ControllerMapSaveData> AllControllerMapSaveData { get; private set; }

		internal PlayerSaveData(IEnumerable<ControllerMapSaveData> allControllerMapSaveData)
		{
			AllControllerMapSaveData = allControllerMapSaveData;
		}
	}

	public class ControllerMapSaveData
	{
		public ControllerMap map { get; private set; }

		internal ControllerMapSaveData(ControllerMap map)
		{
			this.map = map;
		}
	}
}
