/*
 * Numbers the three heater output unit kinds from 1 and marks the enum Scriptable.
 */
using PrisaDex.MLInfrastructure;

namespace PrisaDex.PrisaDex336
{
    [Scriptable]
    public enum HeaterOutputUnits
    {
        Current = 1,
        Power = 2,
        AnalogOutputVoltage = 3,
    }
}
