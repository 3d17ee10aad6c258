/*
 * Drives the main window end to end over the cable's A link, with the test acting as the device on
 * B. It connects, sends a frame, then feeds one back and checks both the log and the
 * acknowledgement.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class Form1Tests
    {
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void Window_connects_sends_and_answers_a_received_frame()
        {
            using (var form = new Form1())
            using (SerialPort peer = Cable.OpenPeer())
            {
                form.Show();
                form.Controls["port_name"].Text = Cable.A;
                ((Button)form.Controls["connect_button"]).PerformClick();
                ((NumericUpDown)form.Controls["source_address"]).Value = 1;
                ((NumericUpDown)form.Controls["dest_address"]).Value = 2;
                form.Controls["message"].Text = "ping";
                ((Button)form.Controls["send_button"]).PerformClick();
                // 13 bytes: a 7-byte header, four text bytes and a 2-byte CRC.
                Assert.Equal(Cable.Frame(1, 2, "ping"), Cable.Read(peer, 13));

                // Deliver raises DataReceived itself, reaching the private uart field by
                // reflection.
                Cable.Deliver((uart_protocol)Field(form, "uart"), peer, Cable.Frame(2, 1, "pong"));
                Control memo = ((Form)Field(form, "debugger")).Controls["debug_memo"];
                var watch = Stopwatch.StartNew();
                while (!memo.Text.Contains("pong") && watch.ElapsedMilliseconds < 3000) Application.DoEvents();
                Assert.Contains("Odebrano od 2 do 1: pong", memo.Text);
                // Logging the packet must be followed by the 0x0D acknowledgement on the line.
                Assert.Equal(new byte[] { 0x0D }, Cable.Read(peer, 1));
                ((Button)form.Controls["connect_button"]).PerformClick();
            }
        }
    }
}
