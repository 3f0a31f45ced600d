/*
 * Checks every argument against GameHost.Words before building anything and exits with 1 on an
 * unknown one; otherwise prints one Step line per input and returns 0.
 */
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        foreach (string word in args)
        {
            if (Array.IndexOf(GameHost.Words, word) < 0)
            {
                Console.WriteLine("Unknown input '" + word + "'. The inputs are: " + string.Join(" ", GameHost.Words));
                return 1;
            }
        }
        GameHost host = new GameHost();
        foreach (string word in args)
        {
            Console.WriteLine(host.Step(word));
        }
        return 0;
    }
}
