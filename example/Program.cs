// The start: does the host's part and no more. It loads the plug-in as BepInEx's loader does,
// then runs the game's frames over the texts given on the command line.
using System;
using CN_AllInOne;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- \"Start Game\" \"<b>Settings</b>\" ...");
    return;
}

var canvas = new GameObject();
var early = canvas.AddComponent<Text>();
early.text = args[0];

new GameObject().AddComponent<AllInOnePatchPlugin>();

foreach (var text in args)
{
    Console.WriteLine("== " + text);
    var ui = canvas.AddComponent<Text>();
    ui.text = text;
    Console.WriteLine("Text.text: " + ui.text);
    var tmp = canvas.AddComponent<TMP_Text>();
    tmp.text = text;
    Console.WriteLine("TMP_Text.text: " + tmp.text);
    var tmpSet = canvas.AddComponent<TMP_Text>();
    tmpSet.SetText(text);
    Console.WriteLine("TMP_Text.SetText: " + tmpSet.text);
    var rect = new Rect(10, 10, 200, 30);
    GUI.Label(rect, text);
    GUI.Button(rect, new GUIContent(text));
    GUILayout.Label(new GUIContent(text));
    GUILayout.Button(text);
}

Console.WriteLine("== set before the plug-in loaded");
Console.WriteLine("Text.text: " + early.text);
PlayerLoop.Run(20f);
Console.WriteLine("after 20 s of frames: " + early.text);
