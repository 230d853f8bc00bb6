// The start program: builds the scene, then runs the console device in real time on standard input.
using System;

public static class Program
{
    public static void Main()
    {
        Console.WriteLine(Device.Help);
        Scene.Build();
        Device.Run(Console.In, Console.Out, realTime: true);
    }
}
