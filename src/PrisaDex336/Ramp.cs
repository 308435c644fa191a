namespace PrisaDex.PrisaDex336
{
    using PrisaDex.MLInfrastructure.Enums;

    /// <summary>
    /// Represents a ramp configuration.
    /// </summary>
    public class Ramp
    {
        /// <summary>
        /// Gets or sets whether the ramp is in an ON-state.
        /// </summary>
        public OnOff OnOff { get; set; }

        /// <summary>
        /// Gets or sets the speed of ramping in degress (same units as temperature control's) per minute.
        /// </summary>
        public double DegreePerMinute { get; set; }
    }
}
