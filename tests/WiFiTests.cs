/*
 * Checks the telnet shell end to end through the rig's Operator client. A MOVE reaches the motor
 * port and shows in STATUS, and a wrong password ends the session while the next login still
 * works. A rejoin of the wireless module keeps the shell running, and a malformed number only gets
 * an error reply.
 */
using System.Reflection;
using GHI.Premium.Net;
using TEST;
using WIFI;
using Xunit;

namespace Tests
{
    [Collection("rig")]
    public class WiFiTests
    {
        [Fact]
        public void AnOperatorMovesTheBellowsOverTelnet()
        {
            Rig.Sensor(50);
            Bellows.CheckLimits();
            using Operator shell = Operator.LogIn("operator_b", "<PASSWORD_2>");

            Assert.Equal("MO=1;JV=1000;BG;", Rig.Received("COM3", () => shell.Say("MOVE 60 1 1 1000"), text => text.Length >= 16));
            // STATUS runs straight after the move, so it shows the sensor's 50 mm and the move's
            // speed.
            Assert.Equal("Extend To  Position Bellows position is 50.00 speed 1000\r\n> ", shell.Say("STATUS"));
        }

        [Fact]
        public void AWrongPasswordClosesTheConnectionAndTheShellRestarts()
        {
            using (var intruder = new Operator())
            {
                intruder.Answer("Username: ");
                intruder.Say("operator_a", "Password: ");
                Assert.Equal("Answer correctly or you will be assimilated! :-)\r\n", intruder.Say("guess"));
            }

            using Operator shell = Operator.LogIn("operator_a", "<PASSWORD_1>");
            Assert.Contains("Bellows position is", shell.Say("STATUS"));
        }

        [Fact]
        public void ARejoinKeepsTheShellThatRuns()
        {
            // The module is read from WiFi's private static field _wifi; Join on it raises the
            // connectivity and address events again.
            var module = (WiFiRS9110)typeof(WiFi).GetField("_wifi", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            module.Join(new WiFiNetworkInfo(), "");
            Thread.Sleep(500);

            using Operator shell = Operator.LogIn("operator_a", "<PASSWORD_1>");
            Assert.Contains("Bellows position is", shell.Say("STATUS"));
        }

        [Fact]
        public void AWordForANumberIsAnsweredAndTheSessionGoesOn()
        {
            using Operator shell = Operator.LogIn("operator_a", "<PASSWORD_1>");

            // A word where a number is expected throws inside the handler, and the session answers
            // with an error line and carries on.
            Assert.StartsWith("Error: ", shell.Say("MOVE 60 one 1 1000"));
            Assert.Contains("Bellows position is", shell.Say("STATUS"));
        }
    }
}
