using System;

// Stand-in for the NUBI client, which can't be had here: it only shows that it was started
// and in which working folder.
internal class NubiClient
{
    private static void Main()
    {
        Console.WriteLine("nubi_client started in " + Environment.CurrentDirectory);
    }
}
