/*
 * Message box whose accept button initialises the game's Sequence_SpaceOdyssey with true, then
 * hides.
 */
using UnityEngine;

public class DLG_Prestige : DLG_MessageBox {
	#region Inspector
	#endregion
	
	public void AcceptPrestige() {
		Game game = Scene.Instance.Game;
		game.Sequence_SpaceOdyssey.Initialise(true);
		Hide();
	}
}
