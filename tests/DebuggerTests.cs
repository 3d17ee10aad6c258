/*
 * Checks that the log window appends each line with a bracketed time stamp and that its button
 * empties the log.
 */
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class DebuggerTests
    {
        [Fact]
        public void Add_text_appends_timed_lines_and_the_button_clears_them()
        {
            using (var debugger = new Debugger())
            {
                debugger.Show();
                Control memo = debugger.Controls["debug_memo"];
                debugger.add_text("first");
                debugger.add_text("second");
                // Each line must end in a newline, and the first stamp must contain hh:mm digits.
                Assert.Matches(@"^\[[^\]]*\d\d:\d\d[^\]]*\] first\r?\n\[[^\]]*\] second\r?\n$", memo.Text);
                ((Button)debugger.Controls["button1"]).PerformClick();
                Assert.Equal("", memo.Text);
            }
        }
    }
}
