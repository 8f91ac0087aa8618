using System;

// The start: plays Unity's part (loads the first scene, runs the player loop) for the headless game.
public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("The game's start is not in the build yet.");
		return 0;
	}
}
