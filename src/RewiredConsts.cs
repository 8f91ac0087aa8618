/// <summary>
/// The ids of the game's input actions and their map categories, as the input setup generates
/// them. The prompts name the two classes as the id sets their action fields pick from.
/// </summary>
public static class RewiredConsts
{
	public static class Action
	{
	}

	public static class Category
	{
	}
}
