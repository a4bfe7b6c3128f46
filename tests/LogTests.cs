/*
 * Writes one record, reopens the log for writing and writes a second. It then asks for the log
 * over the shell and checks that exactly these two records arrive on COM1, each with the fields of
 * its move.
 */
using TEST;
using Xunit;

namespace Tests
{
    [Collection("rig")]
    public class LogTests
    {
        [Fact]
        public void LogSendsEachRecordOverBluetooth()
        {
            // Log files left from earlier runs are deleted, so only this test's records are sent.
            foreach (string old in Directory.GetFiles(".", "SD*log_*.bin"))
                File.Delete(old);
            Log.OpenForWriting();
            Rig.Sensor(50);
            Bellows.CheckLimits();
            Bellows.MoveToPosition(60, 1, 1, 1000, false);
            Log.Write();
            Log.Close();
            Log.OpenForWriting();
            Bellows.MoveToPosition(40, 1, 1, 1000, false);
            Log.Write();

            using Operator shell = Operator.LogIn("operator_a", "<PASSWORD_1>");
            // Waits for at least two CRLF line ends; three parts after the split means two records
            // with nothing after the last CRLF.
            string[] lines = Rig.Received("COM1", () => shell.Say("LOG"), text => text.Split("\r\n").Length > 2).Split("\r\n");

            Assert.Equal(3, lines.Length);
            Assert.Equal("", lines[2]);
            // The first field is a timestamp from the last minute.
            Assert.InRange(DateTime.Parse(lines[0].Split('\t')[0]), DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.EndsWith("\t0.00\t0.00\t50.00\t60.00\t10.00\t70.00\t36.00\t59.00\t61.00\t1000.00\tExtending to Position\tClosed\t0\t", lines[0]);
            Assert.EndsWith("\t0.00\t0.00\t50.00\t40.00\t-10.00\t70.00\t36.00\t39.00\t41.00\t-1000.00\tRetracting To Position\tOpen\t0\t", lines[1]);
        }
    }
}
