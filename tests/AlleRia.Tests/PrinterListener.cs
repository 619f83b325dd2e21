using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace AlleRia.Tests
{
    /// <summary>
    /// A network printer on 127.0.0.1: each job is one connection, read whole once it is closed.
    /// </summary>
    public sealed class PrinterListener : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public PrinterListener() => listener.Start();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public string Address => "127.0.0.1:" + Port;

        /// <summary>The next job, each byte as one char (ISO-8859-1).</summary>
        public string NextJob()
        {
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(TimeSpan.FromSeconds(10)), "no print job arrived");
            using (var client = accept.Result)
            using (var received = new MemoryStream())
            {
                client.GetStream().CopyTo(received);
                return Latin1(received.ToArray());
            }
        }

        public static string Latin1(byte[] bytes) => Encoding.GetEncoding(28591).GetString(bytes);

        public static string Bytes(params int[] bytes) => new string(bytes.Select(b => (char)b).ToArray());

        public void Dispose() => listener.Stop();
    }
}
