// Stand-in for the main program that the launcher starts: prints, on one line, the arguments it received.
using System;

class MainProgram
{
    static void Main(string[] args)
    {
        Console.WriteLine(string.Join(" ", args));
    }
}
