/*
 * Xunit tests for the encryption round trip, the UDP listener on port 4400, the local-address
 * sender on port 4000 and the console entry point, which is checked by capturing its output.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using eFÜ.General.Klassen;
using Xunit;

namespace eFÜ.Tests
{
    public class VerschlüsslungTests
    {
        [Fact]
        public void TextKommtZurückFalschesPasswortGibtLeer()
        {
            var text = "Grüße aus Köln, Äpfel und Öl: " + new string('ß', 40);
            var verschlüsselt = new Verschlüsslung("geheim").Verschlüsseln(text);
            Assert.Equal(text, new Verschlüsslung("geheim").Entschlüsseln(verschlüsselt));
            // A wrong password yields an empty string rather than an exception.
            Assert.Equal(string.Empty, new Verschlüsslung("falsch").Entschlüsseln(verschlüsselt));
        }
    }

    public class BroadcastTests
    {
        [Fact]
        public void EmpfängtZweiDatagrammeBisClose()
        {
            var server = new Broadcast_Server(true);
            var empfangen = new BlockingCollection<string>();
            server.Received += () => empfangen.Add(server.IPServer);
            using (var client = new UdpClient("127.0.0.1", 4400))
            {
                foreach (var ip in new[] { "127.0.0.2", "127.0.0.3" })
                {
                    client.Send(Encoding.Unicode.GetBytes(ip), ip.Length * 2);
                    // Waits up to 5000 ms, so each address must arrive before the next one is
                    // sent.
                    Assert.True(empfangen.TryTake(out var text, 5000));
                    Assert.Equal(ip, text);
                }
                server.Close();
                // Once Close has run, a further datagram must raise no event within 500 ms.
                client.Send(new byte[2], 2);
                Assert.False(empfangen.TryTake(out _, 500));
            }
            using (var belegt = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Binding 4400 without address reuse makes a new listener's constructor fail with
                // SocketException.
                belegt.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                belegt.Bind(new IPEndPoint(IPAddress.Any, 4400));
                Assert.Throws<SocketException>(() => new Broadcast_Server(true));
            }
        }

        [Fact]
        public void SendetEigeneIPv4Adresse()
        {
            // Port 4000 is bound before sending so the datagram is caught, and the timeout keeps
            // the test from hanging if nothing arrives.
            using (var empfänger = new UdpClient(4000))
            {
                empfänger.Client.ReceiveTimeout = 5000;
                new Broadcast_Server().SendLocalIP();
                var absender = new IPEndPoint(IPAddress.Any, 0);
                var ip = IPAddress.Parse(Encoding.Unicode.GetString(empfänger.Receive(ref absender)));
                Assert.Equal(AddressFamily.InterNetwork, ip.AddressFamily);
                Assert.Contains(ip, Dns.GetHostAddresses(Dns.GetHostName()));
            }
        }
    }

    public class ProgramTests
    {
        [Fact]
        public void VerschlüsselnEntschlüsselnUndAufruf()
        {
            var text = "Prüfung äöü";
            Assert.Equal(text, Ausführen("entschlüsseln", "pw", Ausführen("verschlüsseln", "pw", text)));
            Assert.StartsWith("Aufruf:", Ausführen());
            Assert.Equal(1, Environment.ExitCode);
            // Reset so the exit code from the usage path does not carry past this test.
            Environment.ExitCode = 0;
        }

        /// <summary>
        /// Redirects Console.Out to a StringWriter while Main runs and restores the original writer
        /// even if Main throws, then returns the output without its trailing newline.
        /// </summary>
        private static string Ausführen(params string[] args)
        {
            var ausgabe = new StringWriter();
            var konsole = Console.Out;
            Console.SetOut(ausgabe);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(konsole);
            }
            return ausgabe.ToString().TrimEnd();
        }
    }
}
