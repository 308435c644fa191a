/*
 * Heater conditions, each with a display description; Valid's description is empty, and the enum
 * is marked Scriptable.
 */
namespace PrisaDex
{
    using PrisaDex.MLInfrastructure;
    using System.ComponentModel;

    [Scriptable]
    public enum HeaterStatus
    {
        // ReSharper disable once InconsistentNaming
        [Description("")]
        Valid = 0,
        [Description("Heater open")]
        HeaterOpen = 1,
        [Description("Heater short")]
        HeaterShort = 2
    }
}
