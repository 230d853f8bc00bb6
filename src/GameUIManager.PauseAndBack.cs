public partial class GameUIManager
{
	/// <summary>
	/// The reverse of GameResume: the player and its music stop, the resume group and the top menu
	/// show. A pause asked for in mid-jump waits for the landing, where the jump calls this again.
	/// </summary>
	public void GamePause()
	{
		var player = MapRegenaration.instance.player;
		if (player.isStart && player.character != null && player.character.isJumping)
		{
			player.waitForPause = true;
			return;
		}

		pauseGroup.SetActive(false);
		resumeGroup.SetActive(true);
		touchPanel.SetActive(false);

		if (player.isStart)
			player.Pause();
		if (menuTop.state != UIAnimation.State.IsShow)
			menuTop.Show();
	}

	/// <summary>
	/// Leaves the gameplay for the stage list: a run still going ends, the road and the gameplay
	/// canvas are hidden, and once the list shows, the current tile is refreshed (scrolling to a
	/// newly unlocked stage, or playing the current track's music).
	/// </summary>
	public void BackFromGamePlay()
	{
		var player = MapRegenaration.instance.player;
		if (player.isStart && !player.isPause)
			player.Pause();
		player.isStart = false;

		gameContent.SetActive(false);
		touchPanel.SetActive(false);
		pauseGroup.SetActive(true);
		resumeGroup.SetActive(false);

		gamePlayCanvas.Hide();
		if (menuTop.state == UIAnimation.State.IsHide)
			menuTop.Show();
		stagesCanvas.Show(false, null, RefreshCurrentStage);
	}
}
