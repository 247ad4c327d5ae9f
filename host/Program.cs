// The start: boots the game and reads the device's touch screen and buttons as lines on stdin.
using System;
using UnityEngine;

public static class Program {
	public static void Main(string[] args) {
		Game.Boot();
		EngineDriver.RunFrames(60);
		Console.WriteLine(ScreenPrint.Text());
		string line;
		while ((line = Console.ReadLine()) != null) {
			string l = line.Trim();
			if (l.Length == 0 || l.StartsWith("#")) continue;
			if (l == "quit" || l == "exit") break;
			try { Console.WriteLine(Commands.Run(l)); }
			catch (Exception e) { Console.WriteLine("! " + e.Message); }
		}
		EngineDriver.Quit();
		LocalGameServer.Stop();
	}
}
