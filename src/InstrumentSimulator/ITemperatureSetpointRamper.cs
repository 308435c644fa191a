/*
 * Contract for moving a setpoint toward a target at a given rate, with the rate changeable during
 * a ramp and the ramping state readable.
 */
namespace PrisaDex.InstrumentSimulator
{
    public interface ITemperatureSetpointRamper
    {
        bool IsSetpointRamping { get;  }
        double CurrentSetpoint { get; set; }

        void Start(double setpoint, double rampRate);
        void Stop();
        void ChangeRampRate(double rampRate);
    }
}
