/// <summary>
/// What a multiplayer mini-game action does to the game state.
/// </summary>
public enum EMultiplayerActionType
{
	None,
	StartNewGame,
	StartCountdown,
	StartRunningGame,
	UpdateGameState,
	EndGame
}
