using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

// Both ends of the stand-in cable are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsFormsApplication1.Tests
{
    /// <summary>
    /// The stand-in cable's two links (stubs/null_modem.sh): the program uses A, the test is
    /// the device on B.
    /// </summary>
    static class Cable
    {
        public static readonly string A = Environment.GetEnvironmentVariable("NULL_MODEM_A");
        public static readonly string B = Environment.GetEnvironmentVariable("NULL_MODEM_B");

        public static SerialPort OpenPeer()
        {
            var peer = new SerialPort(B, 9600) { ReadTimeout = 3000 };
            peer.Open();
            peer.DiscardInBuffer();
            return peer;
        }

        public static byte[] Read(SerialPort peer, int count)
        {
            var buffer = new byte[count];
            for (int got = 0; got < count; ) got += peer.Read(buffer, got, count - got);
            return buffer;
        }

        /// <summary>
        /// Writes bytes from the peer, waits until they have arrived, then raises DataReceived
        /// on the protocol's port as the runtime would on Windows.
        /// </summary>
        public static void Deliver(uart_protocol uart, SerialPort peer, byte[] bytes)
        {
            var port = (SerialPort)typeof(uart_protocol)
                .GetField("virtual_com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(uart);
            peer.Write(bytes, 0, bytes.Length);
            var watch = Stopwatch.StartNew();
            while (port.BytesToRead < bytes.Length && watch.ElapsedMilliseconds < 3000) System.Threading.Thread.Sleep(10);
            typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(SerialDataReceivedEventArgs) }, null)
                .Invoke(port, new object[] { null });
        }

        /// <summary>
        /// A frame built here, with the CRC-16/MCRF4XX computed bit by bit, not by the program.
        /// </summary>
        public static byte[] Frame(byte source, byte dest, string text, byte? length = null)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            byte[] head = { 0x3C, 0x3C, source, dest, 0, 0, length ?? (byte)data.Length };
            byte[] body = head.Concat(data).ToArray();
            ushort crc = 0xFFFF;
            foreach (byte b in body.Skip(2))
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            return body.Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }
    }
}
