/*
 * Drives the bellows through the shared rig: a test sets the sensor, calls the bellows methods
 * directly and checks the motor commands that reach COM3, the direction text and the valve state.
 * Every test shares one started program, so most first set the sensor and run CheckLimits to give
 * the bellows a known position.
 */
using TEST;
using Xunit;

namespace Tests
{
    [Collection("rig")]
    public class BellowsTests
    {
        private static void Sends(string expected, Action action) =>
            Assert.Equal(expected, Rig.Received("COM3", action, text => text.Length >= expected.Length));

        /// <summary>
        /// Index 9 is the tenth field of Stringify's tab-separated text, the valve state.
        /// </summary>
        private static string Valve => Bellows.Stringify().Split('\t')[9];

        // As the program's loop reads the sensor.
        private static void At(double mm)
        {
            Rig.Sensor(mm);
            Bellows.CheckLimits();
        }

        [Fact]
        public void StartUpTurnsTheMotorOffAndClosesTheValve()
        {
            // The port file is read from the rig's start, so this checks the very first commands
            // that start-up sent.
            Assert.StartsWith("MO=0;UM=2;", File.ReadAllText("COM3.txt"));
            Assert.EndsWith("\tClosed\t", Rig.BellowsAtStart);
        }

        [Fact]
        public void MoveToPositionExtendsUntilTheSensorIsThere()
        {
            At(50);
            Sends("MO=1;JV=1000;BG;", () => Bellows.MoveToPosition(60, 1, 1, 1000, false));
            Assert.Equal("Extend To  Position ", Bellows.Direction);
            Assert.Equal("Closed", Valve);

            Rig.Sensor(55);
            Bellows.CheckPosition();
            // At 55 mm the target of 60 is not yet reached, so the move carries on.
            Assert.Equal("Extend To  Position ", Bellows.Direction);

            Rig.Sensor(60);
            Sends("ST;MO=0;", Bellows.CheckPosition);
            Assert.Equal("Stopped             ", Bellows.Direction);
        }

        [Fact]
        public void MoveToALowerPositionRetractsWithTheValveOpen()
        {
            At(50);
            // A target below the sensor reading gives a negative jog velocity of the same size and
            // opens the valve.
            Sends("MO=1;JV=-1000;BG;", () => Bellows.MoveToPosition(40, 1, 1, 1000, false));
            Assert.Equal("Retract To Position ", Bellows.Direction);
            Assert.Equal("Open", Valve);
        }

        [Theory]
        [InlineData(500, "MO=1;JV=500;BG;", "Extending           ", "Closed")]
        [InlineData(-500, "MO=1;JV=-500;BG;", "Retracting          ", "Open")]
        [InlineData(0, "MO=1;JV=0;BG;", "Stopped             ", "Closed")]
        public void UpdateMotorSpeedJogs(double speed, string command, string direction, string valve)
        {
            Sends(command, () => Bellows.UpdateMotorSpeed(speed));
            Assert.Equal(direction, Bellows.Direction);
            Assert.Equal(valve, Valve);
        }

        [Fact]
        public void CheckLimitsThrowsOutsideTheLimitsUnlessAForcedMoveRuns()
        {
            At(50);
            Rig.Sensor(80);
            // 80 mm throws here, and 30 mm throws below, while 50 mm passes.
            Assert.ThrowsAny<Exception>(Bellows.CheckLimits);

            Bellows.MoveToPosition(50, 1, 1, 1000, true);
            // With the forced move (last argument true), CheckLimits passes at 80 mm until
            // CheckPosition sees the target of 50 reached; after that, 30 mm throws again.
            Bellows.CheckLimits();

            Rig.Sensor(50);
            Bellows.CheckPosition();
            Rig.Sensor(30);
            Assert.ThrowsAny<Exception>(Bellows.CheckLimits);
        }

        [Theory]
        [InlineData(65)]
        [InlineData(68)]
        public void MaximumPositiveBuoyancyReturnsOnceTheSensorIsAtOrPastThePosition(double reached)
        {
            At(50);
            var ascent = new Thread(() => Bellows.MaximumPositiveBuoyancy(65));
            ascent.Start();
            // The call blocks its caller: the thread is still running after 1.5 s while the sensor
            // stays at 50.
            Assert.False(ascent.Join(1500));

            Rig.Sensor(reached);
            // A reading of 68 shows that overshooting 65 also ends the wait.
            Assert.True(ascent.Join(5000));
            Assert.Equal("Stopped             ", Bellows.Direction);
        }
    }
}
