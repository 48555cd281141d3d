// The start: the game with the car named by the first argument (none: the default car), then one
// player action a line from standard input, each answered with the game's state.
using System;
using System.Linq;

public static class Program {
	public static void Main(string[] args) {
		Game.Start(args.FirstOrDefault());
		Console.WriteLine(Game.Status());
		string line;
		while (Game.Manager != null && (line = Console.ReadLine()) != null) {
			// An error in the game's code is printed, as the engine's console would, and the game goes on.
			try {
				if (line.Trim() != "")
					Console.WriteLine(Game.Do(line.Trim()) ? Game.Status() : "actions: " + Game.Actions);
			} catch (Exception e) {
				Console.WriteLine(e.GetType().Name + ": " + e.Message);
			}
		}
		// The player leaves for the menu, which runs a second.
		if (Game.Manager != null)
			Game.Do("exit");
		Game.Run(1);
		Console.WriteLine(Game.Status());
	}
}
