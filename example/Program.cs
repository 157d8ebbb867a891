// Plays the game from standard input, one command a line; an optional first argument seeds Random.
using UnityEngine;

if (args.Length > 0)
{
    Random.InitState(int.Parse(args[0]));
}
GameScene scene = GameScene.Build();
string line;
while ((line = System.Console.ReadLine()) != null)
{
    string reply = scene.Command(line);
    if (reply != "")
    {
        System.Console.WriteLine(reply);
    }
}
