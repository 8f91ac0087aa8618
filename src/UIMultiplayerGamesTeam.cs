/*
 * Displays one team's widget in the loot nexus HUD. InitTeam applies the team's icon and primary
 * and secondary colours and resets the score display to zero, and UpdateVisuals then shows the
 * score and the progress toward the game's points-to-win.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMultiplayerGamesTeam : MonoBehaviour
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Image scoreProgress;

	[SerializeField]
	private TextMeshProUGUI scoreLabel;

	[SerializeField]
	private Graphic[] tintPrimary;

	[SerializeField]
	private Graphic[] tintSecondary;

	public void InitTeam(EMultiplayerTeam team)
	{
		var teamVisuals = GameDefines.instance.NexusDefinition.GetTeamVisuals(team);
		icon.sprite = teamVisuals.Icon;
		for (int i = 0; i < tintPrimary.Length; i++)
		{
			tintPrimary[i].color = teamVisuals.PrimaryColour;
		}
		for (int j = 0; j < tintSecondary.Length; j++)
		{
			tintSecondary[j].color = teamVisuals.SecondaryColour;
		}
		scoreProgress.fillAmount = 0f;
		scoreLabel.text = "00";
	}

	public void UpdateVisuals(MultiplayerGameLoot data, int score)
	{
		// Fill is the score over the points needed. For example, 3 of 10 gives 0.3.
		scoreProgress.fillAmount = (float)score / (float)data.PointsToWin;
		// The "00" format pads to two digits, so 7 shows "07" and 123 shows "123".
		scoreLabel.text = score.ToString("00");
	}
}
