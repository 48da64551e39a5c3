using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.InputSystem;

// Does the engine's part: builds the arena, then plays player 0 from commands read one a line.
if (args.Length > 0 && !new[] { "air", "fire", "spray" }.Contains(args[0]))
{
    Console.Error.WriteLine("usage: dotnet run --project example [air|fire|spray]");
    return 1;
}

var arena = new Arena(args.Length > 0 ? args[0] : null);
InputActionAsset actions = arena.Players[0].GetComponent<PlayerInput>().actions;
float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    try
    {
        switch (words[0])
        {
            case "press":
                actions[words[1]].Press();
                break;
            case "release":
                actions[words[1]].Release();
                break;
            case "move":
                arena.Move(Number(words[1]), Number(words[2]));
                break;
            case "wait":
                arena.Wait(Number(words[1]));
                Console.Write(arena.Status());
                break;
            default:
                Console.WriteLine($"unknown command '{line}': press, release, move or wait");
                break;
        }
    }
    catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is KeyNotFoundException)
    {
        Console.WriteLine($"skipped '{line}': {e.Message}");
    }
}
return 0;
