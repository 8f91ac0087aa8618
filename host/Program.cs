using System;
using Host;
using UnityEngine;

// The start: plays Unity's part (loads the first scene, runs the player loop) for the headless game.
// Usage: host [--data DIR] [--assets DIR] [--frames N] [new | load SLOT]
public static class Program
{
	public static int Main(string[] args)
	{
		string data = "./userdata";
		string assets = null;
		int frames = 0;
		string command = null;
		int slot = 0;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--data":
					data = args[++i];
					break;
				case "--assets":
					assets = args[++i];
					break;
				case "--frames":
					frames = int.Parse(args[++i]);
					break;
				case "new":
					command = "new";
					break;
				case "load":
					command = "load";
					slot = int.Parse(args[++i]);
					break;
				case "-h":
				case "--help":
					Console.WriteLine("usage: host [--data DIR] [--assets DIR] [--frames N] [new | load SLOT]");
					return 0;
				default:
					Console.Error.WriteLine("unknown argument: " + args[i]);
					return 2;
			}
		}

		Game.Boot(data, assets);
		int start = Game.Frame;
		bool ok = true;
		if (command == "new") ok = Game.NewGame(frames > 0 ? frames : 3000);
		else if (command == "load") ok = Game.LoadSlot(slot, frames > 0 ? frames : 3000);
		else Game.WaitForMainMenu(frames > 0 ? frames : 3000);

		// The rest of the frames asked for (all of them when only the menu runs), or until the game quits.
		if (frames > 0) Game.RunFrames(Math.Max(0, frames - (Game.Frame - start)));
		else while (!Game.quitRequested) Game.RunFrames(1);

		if (MachineManager.instance != null) Debug.Log("[Host] frame " + Game.Frame + ", sim tick " + MachineManager.instance.curTick);
		Game.Exit();
		return ok ? 0 : 1;
	}
}
