using System;
using System.Collections.Generic;
using System.Configuration;

namespace LTP
{
    /// <summary>
    /// Reads LTP.exe.config, starts the relay and one reader per configured feed, and stops the
    /// readers when Enter is pressed.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            Variables.FIX = settings["FIX"];
            Variables.XceedKey = settings["XceedKey"];
            Variables.sCreateFile = settings["CreateFile"];
            Variables.nReadingSpeed = int.Parse(settings["ReadingSpeed"]);

            Broadcast.StartServer(settings["RemoteIP"], int.Parse(settings["RemotePort"]), int.Parse(settings["LocalPort"]));

            // Each feed is SEGMENT,GroupIP,Port,Y|N; Y joins GroupIP as a multicast group.
            List<LTPBroadCastReader> readers = new List<LTPBroadCastReader>();
            foreach (string feed in settings["Feeds"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = feed.Trim().Split(',');
                readers.Add(new LTPBroadCastReader(settings["LocalIP"], f[1], int.Parse(f[2]), f[3] == "Y", f[0], 0));
            }

            Console.WriteLine("LTP relays to " + settings["RemoteIP"] + ":" + settings["RemotePort"] + ". Press Enter to stop.");
            Console.ReadLine();
            foreach (LTPBroadCastReader reader in readers)
            {
                reader.Stop();
            }
        }
    }
}
