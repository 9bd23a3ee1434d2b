using System;
using System.Globalization;

// The start: builds the scene, then reads the player's commands, one a line, and prints the screen after each.
Scene.Build();
Console.WriteLine(Scene.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2);
    if (words.Length == 2 && words[0] == "click")
        Console.WriteLine(Scene.Click(words[1]));
    else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
        Console.WriteLine(Scene.Wait(seconds));
    else
        Console.WriteLine("unknown command: " + line + " (click NAME, wait SECONDS)");
    Console.WriteLine(Scene.Screen());
}
