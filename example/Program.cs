/*
 * Reads the options, then either prints the library example once or builds a GameHost and feeds it
 * standard input line by line. Non-empty output is echoed until the game reports Ended or input
 * runs out.
 */
using System;

namespace Example
{
    /// <summary>
    /// The start: plays the engine's part for the game, reading commands a line at a time, or runs
    /// the framework's short example with `library`.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            int seed = 1;
            string prefs = "playerprefs.txt";
            string facebook = null;
            bool library = false;
            // An option that takes a value consumes the next argument. A value option given last,
            // or any unrecognised word, stops with exit code 2 before anything is built.
            for (int i = 0; i < args.Length; i++)
            {
                // int.Parse throws on a non-numeric seed rather than falling back to 1.
                if (args[i] == "--seed" && i + 1 < args.Length) seed = int.Parse(args[++i]);
                else if (args[i] == "--prefs" && i + 1 < args.Length) prefs = args[++i];
                else if (args[i] == "--facebook" && i + 1 < args.Length) facebook = args[++i];
                else if (args[i] == "library") library = true;
                else { Console.Error.WriteLine("unknown argument: " + args[i]); return 2; }
            }
            if (library)
            {
                Console.Write(Library.LibraryExample.Run());
                return 0;
            }
            var game = new GameHost(seed, prefs, facebook);
            string line;
            while (!game.Ended && (line = Console.ReadLine()) != null)
            {
                string output = game.Execute(line);
                if (output.Length > 0) Console.Write(output);
            }
            // Runs whether the loop stopped on Ended or on end of input, and its output is not
            // written.
            game.Execute("quit");
            return 0;
        }
    }
}
