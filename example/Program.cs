// The start: does the host's part (see Stage), runs one Radar Scanner pulse over the stage file
// named by the first argument, and shows the chat, the effect, the icons and the question marks.
using System;
using System.IO;
using RoR2;
using RoR2.UI;
using ScannerPlusOne.Example;
using UnityEngine;

if (args.Length != 1)
{
    Console.WriteLine("Usage: dotnet run --project example -- <stage file>");
    return 1;
}

Stage.LoadPlugin();
Stage.Scan(Stage.Build(File.ReadLines(args[0])));

foreach (PingIndicator ping in PingIndicator.instancesList)
{
    Console.WriteLine("Ping: " + Stage.Describe(ping));
}

foreach (GameObject questionMark in ChestRevealer.questionMarks)
{
    Console.WriteLine("Question mark: " + questionMark.name);
}

return 0;
