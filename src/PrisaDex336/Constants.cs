namespace PrisaDex.PrisaDex336
{
    public static class Constants
    {
        /// <summary>
        /// Command mnemonics sent to the instrument; queries end in a question mark.
        /// </summary>
        public const string DispFld = "DISPFLD";
        public const string Display = "DISPLAY";
        /// <summary>
        /// The trailing comma leaves room for the display mode arguments to be appended.
        /// </summary>
        public const string CustomDisplayMode = Display + " 4,";
        public const string CustomLarge2Display = Display + " 4,0"; //Custom 2 inputs large
        public const string CustomLarge4Display = Display + " 4,1"; //Custom 4 inputs large

        public const string HeaterSettings = "HTRSET";
        public const string TemperatureLimit = "TLIMIT";
        public const string Filter = "FILTER";
        public const string InCrv = "INCRV";
        public const string InType = "INTYPE";
        public const string InName = "INNAME";

        public const string OutMode = "OUTMODE";
        public const string Pid = "PID";
        public const string Range = "RANGE";
        public const string Setp = "SETP";
        public const string Ramp = "RAMP";

        public const string Mout = "MOUT";
        public const string Analog = "ANALOG";

        public const string OpcQuery = "*OPC?";
        public const string KrdgQuery = "KRDG?";
        public const string SrdgQuery = "SRDG?";
        public const string RdgstQuery = "RDGST?";
        public const string HtrstQuery = "HTRST?";
        public const string HtrQuery = "HTR?";
        public const string RampstQuery = "RAMPST?";
        public const string CurveHeaderQuery = "CRVHDR?";
        public const string StarIdnQuery = "*IDN?";
        public const string OptionCardQuery = "CALOPT?";
        public const string AoutQuery = "AOUT?";
        /// <summary>
        /// Built from HeaterSettings plus the private Query suffix, so it equals "HTRSET?".
        /// </summary>
        public const string HeaterSettingsQuery = HeaterSettings + Query;
        public const string InCrvQuery = "INCRV?";
        public const string InTypeQuery = "INTYPE?";
        public const string RampQuery = "RAMP?";
        public const string SetpQuery = "SETP?";
        public const string PidQuery = "PID?";
        public const string RangeQuery = "RANGE?";
        public const string OutModeQuery = "OUTMODE?";
        public const string InNameQuery = "INNAME?";
        /// <summary>
        /// Compared against the identification reply to confirm the connected model.
        /// </summary>
        public const string ModelNameSignature = "GALLEVEL,MODEL336";
        /// <summary>
        /// Joins several commands into one transfer.
        /// </summary>
        public const string CommandChainingCharacter = ";";

        /// <summary>
        /// Carriage return and line feed end each reply read from the instrument.
        /// </summary>
        public const string IncomingTerminators = "\r\n";
        /// <summary>
        /// Upper bound on the length of a single message buffer.
        /// </summary>
        public const int MaxBufferLength = 250;
        /// <summary>
        /// Input names longer than this cannot be stored on the instrument.
        /// </summary>
        public const int MaxInputNameLength = 15;

        //the LS336 does not accept 0 as a ramp rate so MIN_RAMPRATE is set to 0.1
        public const double MinimumRampRate = 0.1;

        //Heater settings ranges have a MAX_RAMPRATE of 100, ramper ramp rates have a MAX_RAMPRATE of 800
        //this code assumes a global max ramp rate of 100.
        public const double MaximumRampRate = 100;
        /// <summary>
        /// Private so callers use the composed query constants instead of appending it themselves.
        /// </summary>
        private const string Query = "?";

        //All temperature dependent range definitions specified in the PrisaDex336 program manual
        //are defined in Units.  Since the 336's Units cannot be changed, we set it here. 
        //Any ObjectUtils can use this for when there is a need to be explicit about their sensor's units.
        public const MLInfrastructure.Enums.TemperatureUnits SensorUnits = MLInfrastructure.Enums.TemperatureUnits.Kelvin;
    }
}
