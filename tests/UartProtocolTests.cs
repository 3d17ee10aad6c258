/*
 * Tests uart_protocol directly against the peer end of the cable: opening and closing, framing of
 * outgoing text, decoding of good and damaged frames, and the one-byte acknowledgement. xUnit
 * builds a new instance for each test, so every test opens its own port in the constructor and
 * closes it in Dispose.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class UartProtocolTests : IDisposable
    {
        private readonly uart_protocol uart = new uart_protocol();
        private readonly bool opened;
        private readonly SerialPort peer = Cable.OpenPeer();

        public UartProtocolTests()
        {
            uart.config_virtual_port(9600);
            // The result is asserted only in Connect_opens_and_closes_the_port.
            opened = uart.port_connect(true, Cable.A);
        }

        public void Dispose()
        {
            uart.port_connect(false, Cable.A);
            peer.Close();
        }

        [Fact]
        public void Connect_opens_and_closes_the_port()
        {
            Assert.False(new uart_protocol().is_connected());
            Assert.True(opened);
            Assert.True(uart.is_connected());
            Assert.True(uart.port_connect(false, Cable.A));
            Assert.False(uart.is_connected());
        }

        [Fact]
        public void Send_puts_the_frame_on_the_line()
        {
            uart.prepare_frame(5, 200, "abc");
            uart.send_packet();
            Assert.Equal(Cable.Frame(5, 200, "abc"), Cable.Read(peer, 12));
            string longest = new string('x', 255);
            uart.prepare_frame(5, 200, longest);
            uart.send_packet();
            // 264 = 7 header + 255 text + 2 CRC; 255 is the largest value the one-byte length
            // field holds.
            Assert.Equal(Cable.Frame(5, 200, longest), Cable.Read(peer, 264));
        }

        [Fact]
        public void Receive_decodes_a_good_frame_once()
        {
            Cable.Deliver(uart, peer, Cable.Frame(7, 9, "hello"));
            recv_packet packet = uart.get_packet();
            Assert.True(packet.ok_flag);
            Assert.Equal(7, packet.source_adr);
            Assert.Equal(9, packet.dest_adr);
            Assert.Equal(request_type.send_string_msg, packet.request);
            Assert.Equal(5, packet.packet_len);
            Assert.Equal("hello", Encoding.ASCII.GetString(packet.packet, 0, 5));
            // A second call right after must not return the same packet again.
            Assert.False(uart.get_packet().ok_flag);

            // 200 zero bytes of noise ahead of a frame with an empty payload must be skipped, and
            // the empty frame still decodes.
            Cable.Deliver(uart, peer, new byte[200].Concat(Cable.Frame(7, 9, "")).ToArray());
            packet = uart.get_packet();
            Assert.True(packet.ok_flag);
            Assert.Equal(0, packet.packet_len);
        }

        [Fact]
        public void Receive_drops_bad_frames_and_takes_the_next_good_one()
        {
            byte[] wrongCrc = Cable.Frame(1, 2, "abc");
            // Flipping the low CRC byte must make the frame be dropped.
            wrongCrc[wrongCrc.Length - 1] ^= 0xFF;
            // 51 text bytes: more than the 50 the decoder accepts, though the length byte could
            // say up to 255.
            byte[] tooLong = Cable.Frame(1, 2, new string('a', 51));
            foreach (byte[] bad in new[] { wrongCrc, tooLong })
            {
                Cable.Deliver(uart, peer, bad);
                Assert.False(uart.get_packet().ok_flag);
                // A good frame after each bad one shows the decoder has recovered.
                Cable.Deliver(uart, peer, Cable.Frame(3, 4, "ok"));
                recv_packet packet = uart.get_packet();
                Assert.True(packet.ok_flag);
                Assert.Equal(3, packet.source_adr);
            }
        }

        [Fact]
        public void Acknowledge_is_sent_and_received()
        {
            uart.send_ack();
            Assert.Equal(new byte[] { 0x0D }, Cable.Read(peer, 1));
            Cable.Deliver(uart, peer, new byte[] { 0x0D });
            Assert.True(uart.is_ack(false));
            // is_ack(true) clears the flag and itself returns false.
            Assert.False(uart.is_ack(true));
            Assert.False(uart.is_ack(false));
            // 0x0D inside a frame's payload must not count as an acknowledgement.
            Cable.Deliver(uart, peer, Cable.Frame(1, 2, "a\rb"));
            Assert.True(uart.get_packet().ok_flag);
            Assert.False(uart.is_ack(false));
        }
    }
}
