// The device runner, standing in for the host that runs the app: it starts the app's MainLauncher
// activity on Stubs.Device and takes one command a line, from a terminal, a file or a pipe,
// printing the screen after each. Options: --server URL (else the app's server_url setting),
// --data FOLDER (the device's storage, default device-data).
using System;
using System.Collections.Generic;
using Stubs;

class Program
{
    static void Main(string[] args)
    {
        var settings = new Dictionary<string, string>();
        string folder = "device-data";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server")
                settings["server_url"] = args[i + 1];
            if (args[i] == "--data")
                folder = args[i + 1];
        }
        Device.Start(typeof(Core.android.Login).Assembly, folder, settings);
        Console.WriteLine(Device.Screen());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.StartsWith("#"))
                continue;
            Console.WriteLine("> " + line);
            try
            {
                Device.Execute(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            Console.WriteLine(Device.Screen());
        }
    }
}
