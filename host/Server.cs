// Starts the local server stand-in (stubs/server) when GAME_SERVER=1, and points the engine's WWW at it.
using System;

public static class Server {
	public static void StartIfAsked() {
		if (Environment.GetEnvironmentVariable("GAME_SERVER") != "1") return;
		int port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int p) ? p : 8787;
		LocalGameServer.Start(port);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port);
	}
}
