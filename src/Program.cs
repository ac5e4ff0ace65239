/*
 * Chooses an action from the first argument: encrypt or decrypt the third argument with the second
 * as password, print each received broadcast address until Enter is pressed, or send the local
 * address once. Any other input prints usage and sets exit code 1.
 */
using System;
using eFÜ.General.Klassen;

namespace eFÜ
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var befehl = args.Length > 0 ? args[0] : string.Empty;
            // Exactly three arguments are required, so a missing or extra argument falls through
            // to the usage branch.
            if (befehl == "verschlüsseln" && args.Length == 3)
            {
                Console.WriteLine(new Verschlüsslung(args[1]).Verschlüsseln(args[2]));
            }
            else if (befehl == "entschlüsseln" && args.Length == 3)
            {
                Console.WriteLine(new Verschlüsslung(args[1]).Entschlüsseln(args[2]));
            }
            else if (befehl == "empfangen")
            {
                var server = new Broadcast_Server(true);
                server.Received += () => Console.WriteLine(server.IPServer);
                Console.ReadLine();
                server.Close();
            }
            else if (befehl == "senden")
            {
                new Broadcast_Server().SendLocalIP();
            }
            else
            {
                Console.WriteLine("Aufruf: eFÜ.exe verschlüsseln <passwort> <text> | entschlüsseln <passwort> <base64> | empfangen | senden");
                Environment.ExitCode = 1;
            }
        }
    }
}
