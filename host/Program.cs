// Host: plays Unity's part for the game. Registers the scenes and prefabs, starts in "Loading" and reads one
// command a line from standard input (see Commands). WEB_SERVER_URL and PERSISTENT_DATA_PATH come from the environment.
using System;
using UnityEngine;

namespace Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Game.Start();
            Console.WriteLine("Kunfoglaló is running. Commands: screen [path] | click path | rclick path | hover path | type path text | key K... | scroll n | wait s | pick file | cancel | quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Commands.Execute(line))
                {
                    break;
                }
            }
            return 0;
        }
    }

    internal static class Game
    {
        // Registers every scene and starts the first one, as Unity does with the build's scene list.
        public static void Start()
        {
            Engine.Reset();
            Scenes.Register();
            Engine.LoadSceneNow("Loading");
            Engine.Run(0.1f);
        }
    }
}
