using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game through the host, as the program does, without echoing what it prints.
/// </summary>
static class Run
{
    public static void Game(int seed = 1, string screen = "1280x720", string language = "English", string device = "Handheld", string platform = "Android")
    {
        Player.Echo = false;
        GameHost.Start(new GameHost.Options { Seed = seed, Screen = screen, Language = language, Device = device, Platform = platform });
    }

    /// <summary>
    /// Starts and waits until the Game scene has run for a moment after the intro.
    /// </summary>
    public static Game_General InGame(int seed = 1, string screen = "1280x720", string language = "English", string device = "Handheld")
    {
        Game(seed, screen, language, device);
        GameHost.Execute("wait 4");
        return Game_General.instance;
    }

    public static void Lines(params string[] lines)
    {
        foreach (string l in lines) GameHost.Execute(l);
    }

    public static int CountPrinted(string prefix, int from = 0)
    {
        return Player.Printed.Skip(from).Count(l => l.StartsWith(prefix));
    }
}
