using System;

/// <summary>
/// The start: builds the scene, runs its first frame, then takes one command a line from standard
/// input until the end of input or a click on quit.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var host = new Host(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null && host.Execute(line))
        {
        }
    }
}
