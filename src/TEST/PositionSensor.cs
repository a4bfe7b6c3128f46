/*
 * Turns channel 0's analog reading into a bellows position by scaling it to a 100 mm full scale;
 * the input is opened once in the constructor and read afresh on every call.
 */
using System;

using Microsoft.SPOT.Hardware;

using Cpu = Microsoft.SPOT.Hardware.Cpu;

namespace TEST
{
    public class PositionSensor
    {
        private const double FullScaleIn_MM = 100.0;

        #region Constructor

        public PositionSensor()
        {
            _input = new AnalogInput(Cpu.AnalogChannel.ANALOG_0);
        }

        #endregion

        #region Operational Methods

        // The bellows position in millimetres.
        public void GetPosition(out double positionIn_MM)
        {
            // A reading of 0.42 gives 42.0 mm.
            positionIn_MM = _input.Read() * FullScaleIn_MM;
        }

        #endregion

        private AnalogInput _input;
    }
}
