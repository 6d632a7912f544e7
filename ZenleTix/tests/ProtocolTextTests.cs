/*
 * Pins the behaviour of the string extensions on sample agent messages and command-line arguments.
 */
using ZenleTix;
using Xunit;

namespace ZenleTix.Tests
{
    /// <summary>
    /// The string rules with which MainWindow reads the native agent's messages and its own
    /// command line.
    /// </summary>
    public class ProtocolTextTests
    {
        [Fact]
        public void RemoveTheseTakesOutEachHeaderTokenOnceAsAWholeWord()
        {
            string msg = "NATIVEAGENT 1 1 MESSAGE:at 10:30 in room 1";

            // Each "1" removes only the first matching token, so the two header ones go while
            // "room 1" keeps its 1; "10:30" stays because only whole tokens match.
            string rest = msg.RemoveThese(new string[] { "NATIVEAGENT", "1", "1" });

            Assert.Equal("MESSAGE:at 10:30 in room 1", rest);
        }

        [Fact]
        public void GetBetweenReadsAStatusText()
        {
            Assert.Equal(" Connected to Jane ", "NATIVEAGENT 1 7 STATUS MSG: Connected to Jane SEVERITY:0".GetBetween("MSG:", "SEVERITY"));
            // SEVERITY comes before MSG: here and none follows it, so the result is empty; the
            // first case shows that surrounding spaces are kept.
            Assert.Equal("", "NATIVEAGENT 1 7 STATUS SEVERITY:0 MSG:late".GetBetween("MSG:", "SEVERITY"));
        }

        [Fact]
        public void FindStartingWithFindsTheProductNameArgument()
        {
            string[] args = { "ZenleTix.exe", "K1", "ProcessOwner:me", "ProductName:Evdeza%20Assist" };

            Assert.Equal(3, args.FindStartingWith("ProductName:"));
            Assert.Equal(-1, args.FindStartingWith("apptype:"));
        }
    }
}
