// Stand-in for the game client: notes where it was started.
using System;
using System.IO;

internal static class Wow
{
    private static void Main()
    {
        File.WriteAllText("gestartet.txt", Environment.CurrentDirectory);
    }
}
