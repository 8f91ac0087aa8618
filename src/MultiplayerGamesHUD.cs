/*
 * Drives the multiplayer minigame HUD. UpdateVisuals hides the HUD outside a game. Otherwise it
 * shows either the pre-game panel (name, state text, countdown and ready list) or the active panel
 * (scoreboard text, plus team widgets for loot nexus games). OnGameStart assigns team widgets to
 * teams in sorted order and fills _uiTeamsMap, which UpdateLootNexusUI depends on. For loot games
 * it must therefore run before the first active-state update. While the HUD is visible the main
 * HUD notification bar is hidden, and it reappears when the HUD hides.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerGamesHUD : MonoBehaviour
{
	[System.Serializable]
	private struct TeamUISetup
	{
		public GameObject GameObject;

		public Image Icon;

		public Image ScoreProgress;

		public TextMeshProUGUI ScoreLabel;

		public Graphic[] TintPrimary;

		public Graphic[] TintSecondary;
	}

	[Header("Pre Game")]
	[SerializeField]
	private GameObject m_preGameState;

	[SerializeField]
	private TextMeshProUGUI m_gameName;

	[SerializeField]
	private TextMeshProUGUI m_gameState;

	[SerializeField]
	private TextMeshProUGUI m_timer;

	[SerializeField]
	private TextMeshProUGUI m_playersList;

	[Header("Game")]
	[SerializeField]
	private GameObject m_activeGame;

	[SerializeField]
	private TextMeshProUGUI m_scoreBoard;

	[Header("Loot Nexus")]
	[SerializeField]
	private GameObject m_lootNexusContainer;

	[SerializeField]
	private GameObject m_playerLootingNexusIndicator;

	[SerializeField]
	private GameObject m_vsIndicator;

	[SerializeField]
	private Image m_nexusLootProgress;

	[SerializeField]
	private UIMultiplayerGamesTeam[] m_uiTeams = new UIMultiplayerGamesTeam[0];

	/// <summary>
	/// Frame of the most recent UpdateVisuals, compared in Awake to tell a deliberate activation
	/// from any other.
	/// </summary>
	private int _frameShown = -1;

	private Dictionary<EMultiplayerTeam, UIMultiplayerGamesTeam> _uiTeamsMap = new Dictionary<EMultiplayerTeam, UIMultiplayerGamesTeam>();

	public bool IsVisible { get; private set; }

	public void SetVisible(bool isVisible)
	{
		IsVisible = isVisible;
		base.gameObject.SetActive(isVisible);
		// The notification bar is shown exactly when this HUD is hidden.
		UIManager.instance.hud.notificationBar.gameObject.SetActive(!IsVisible);
	}

	public void OnGameStart(MultiplayerGameState gameState)
	{
		if (gameState.RuntimeLogic is MultiplayerGameLootRuntimeState gameLootRuntimeState)
		{
			LootNexusGameStarted(gameState, gameLootRuntimeState);
		}
	}

	public void UpdateVisuals(MultiplayerGameState gameState)
	{
		if (!gameState.IsInGame)
		{
			SetVisible(isVisible: false);
			return;
		}
		// Any state other than None, Active or Ended counts as pre-game.
		bool flag = ShouldShowPreGameState(gameState);
		if (flag)
		{
			string displayName = gameState.ActiveGameData.DisplayName;
			string multiplayerGameStateName = GetMultiplayerGameStateName(gameState);
			WELVEREL_Utils.SetLocFormatString(m_gameName, displayName);
			// Only ReadyingUp and Countdown have state text. In other pre-game states the label
			// keeps its previous text.
			if (!string.IsNullOrEmpty(multiplayerGameStateName))
			{
				WELVEREL_Utils.SetLocFormatString(m_gameState, multiplayerGameStateName);
			}
			float timeRemaining;
			// When no countdown is running the timer label is left unchanged. N1 formats 3.46 as
			// "3.5s".
			if (gameState.TryGetCurrentCountdown(out timeRemaining))
			{
				m_timer.text = $"{timeRemaining:N1}s";
			}
			m_playersList.text = GetPlayersListText(gameState);
		}
		else
		{
			MultiplayerGameState.PlayerState[] players = gameState.RuntimeState.Players;
			string text = "";
			// When Players is null, players?.Length is null and the comparison is false, so the
			// loop is skipped and the scoreboard is cleared.
			for (int i = 0; i < players?.Length; i++)
			{
				// Entries whose net id matches no known player are left out of the scoreboard.
				if (GameState.instance.TryGetPlayerByNetId(players[i].PlayerNetId, out var player))
				{
					// Each line reads like "[TeamName] PlayerName : 12".
					text += $"[{GameDefines.instance.NexusDefinition.GetDisplayNameForTeam(players[i].Team)}] {player.display.displayNameRichText} : {players[i].Points}\n";
				}
			}
			m_scoreBoard.text = text;
			if (gameState.RuntimeLogic is MultiplayerGameLootRuntimeState gameLootRuntimeState)
			{
				UpdateLootNexusUI(gameState, gameLootRuntimeState);
				m_lootNexusContainer.SetActive(true);
			}
			else
			{
				m_lootNexusContainer.SetActive(false);
			}
		}
		// Exactly one of the two panels is active.
		m_activeGame.SetActive(!flag);
		m_preGameState.SetActive(flag);
		// _frameShown is set before SetVisible, because activating the object for the first time
		// runs Awake immediately. Awake then sees the same frame and leaves the HUD shown.
		_frameShown = Time.frameCount;
		SetVisible(isVisible: true);
	}

	private void Awake()
	{
		// If the object is activated any other way than through UpdateVisuals, it hides itself.
		if (Time.frameCount != _frameShown)
		{
			base.gameObject.SetActive(value: false);
		}
	}

	private void LootNexusGameStarted(MultiplayerGameState gameState, MultiplayerGameLootRuntimeState lootNexus)
	{
		foreach (KeyValuePair<EMultiplayerTeam, UIMultiplayerGamesTeam> item in _uiTeamsMap)
		{
			EMultiplayerTeam key = item.Key;
			UIMultiplayerGamesTeam value = item.Value;
			// This hides the team widgets from the previous game; those are the same objects
			// held in m_uiTeams and are reused below.
			value.gameObject.SetActive(false);
		}
		_uiTeamsMap.Clear();
		// Teams are sorted by enum value, so widget slots follow team order instead of dictionary
		// order.
		List<EMultiplayerTeam> list = new List<EMultiplayerTeam>(gameState.GetTeamScores().Keys);
		list.Sort();
		float num = 0f;
		for (int i = 0; i < m_uiTeams.Length; i++)
		{
			// Widgets beyond the number of teams are hidden. Teams beyond the number of widgets
			// get no widget and no map entry.
			bool flag = i < list.Count;
			if (flag)
			{
				m_uiTeams[i].InitTeam(list[i]);
				_uiTeamsMap.Add(list[i], m_uiTeams[i]);
				// The VS indicator is placed at the average y of the used widgets. For example,
				// widgets at 50 and -50 put it at 0.
				num += (m_uiTeams[i].transform as RectTransform).anchoredPosition.y;
			}
			m_uiTeams[i].gameObject.SetActive(flag);
		}
		(m_vsIndicator.transform as RectTransform).anchoredPosition = new Vector2(0f, num / (float)list.Count);
	}

	private void UpdateLootNexusUI(MultiplayerGameState gameState, MultiplayerGameLootRuntimeState lootNexus)
	{
		MultiplayerGameLoot multiplayerGameLoot = gameState.ActiveGameData as MultiplayerGameLoot;
		// The local player's net id must be present in PlayerData, or this lookup throws.
		MultiplayerGameLootRuntimeState.PlayerInNexusTimer playerInNexusTimer = lootNexus.PlayerData[Player.instance.networkedPlayer.netId];
		if (playerInNexusTimer.IsInNexus)
		{
			// Progress is the nexus timer over the time needed to loot, clamped to 0–1. For
			// example, 1.5 s of 3 s gives 0.5. It is updated only while the player is in the
			// nexus, and is hidden otherwise.
			m_nexusLootProgress.fillAmount = Mathf.Clamp01(playerInNexusTimer.Timer / multiplayerGameLoot.TimeToLootNexus);
		}
		m_playerLootingNexusIndicator.SetActive(playerInNexusTimer.IsInNexus);
		foreach (KeyValuePair<EMultiplayerTeam, int> teamScore in gameState.GetTeamScores())
		{
			// Every team in the scores must have received a widget in LootNexusGameStarted, or the
			// map lookup throws.
			_uiTeamsMap[teamScore.Key].UpdateVisuals(multiplayerGameLoot, teamScore.Value);
		}
	}

	private static string GetPlayersListText(MultiplayerGameState gameState)
	{
		string text = "";
		foreach (KeyValuePair<string, NetworkedPlayer> allPlayer in GameState.instance.allPlayers)
		{
			allPlayer.Deconstruct(out var _, out var value);
			NetworkedPlayer networkedPlayer = value;
			text = text + networkedPlayer.display.displayNameRichText + ": ";
			// Lists every known player, not only those in this game, with one line each reading
			// "Ready" or "Waiting...".
			text = ((!networkedPlayer.IsReadyToStartMultiplayerGame) ? (text + "Waiting...") : (text + "Ready"));
			text += "\n";
		}
		return text;
	}

	private static bool ShouldShowPreGameState(MultiplayerGameState gameState)
	{
		return gameState.CurrentState != MultiplayerGameState.EGameState.None && gameState.CurrentState != MultiplayerGameState.EGameState.Active && gameState.CurrentState != MultiplayerGameState.EGameState.Ended;
	}

	private static string GetMultiplayerGameStateName(MultiplayerGameState gameState)
	{
		return gameState.CurrentState switch
		{
			MultiplayerGameState.EGameState.ReadyingUp => "Equip Laser Gun to join!", 
			MultiplayerGameState.EGameState.Countdown => "Game Starting...", 
			_ => string.Empty, 
		};
	}
}
