// The start: plays Unity's part. Builds the first scene (Title, or the one named on the command
// line), then reads commands, one a line, from standard input.
using System;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            GalleryServer gallery = null;
            try
            {
                gallery = GalleryServer.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine("The gallery server could not start: " + e.GetBaseException().Message);
            }
            Scenes.Start(args.Length > 0 ? args[0] : "Title");
            var commands = new Commands();
            commands.Settle();
            Console.WriteLine("Scene " + Application.loadedLevelName + ". Type 'look' to see it, 'help' for the commands.");
            string line;
            while (!Application.isQuitting && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                var output = commands.Execute(line);
                if (output.Length > 0) Console.WriteLine(output);
            }
            if (gallery != null) gallery.DisposeAsync().AsTask().Wait();
            return 0;
        }
    }
}
