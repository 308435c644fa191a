/*
 * Answers an instrument driver's text commands from an in-memory model of sensor inputs and heater
 * outputs. Every Execute call takes the lock and advances the thermal model by the wall time since
 * the previous call. It then splits the string and sends each part to Query or Command, which read
 * and write the SimulatedInput and SimulatedOutput records. Setpoints live in each output's ramper
 * in kelvin. Temperatures, coordinating-input offsets and the temperature-limit shutdown change
 * only inside Advance, so the model moves only when commands arrive. Fault timings and initial
 * heater ranges come from the configuration's simulator parameters, with fault times counted from
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using MCSPlatformCommon.Drivers;
using PrisaDex.InstrumentSimulator;
using PrisaDex.MLInfrastructure.Enums;
using static System.FormattableString;
using ILogger = PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger;
using TemperatureUnits = PrisaDex.MLInfrastructure.Enums.TemperatureUnits;

namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    /// <summary>
    /// Simulated Model 336. It stores what the driver sets, answers its queries, moves each input
    /// toward the setpoint of the output that controls it with a first-order lag, and raises the
    /// faults in SimulatorModeParams once their seconds have passed (0 = never).
    /// </summary>
    public class Simulator : ISimulator
    {
        /// <summary>
        /// Starting temperature of every input and starting setpoint of every output; also the
        /// reference point of the NTC reading.
        /// </summary>
        private const double AmbientKelvin = 295;
        /// <summary>
        /// With 2 s, an input covers about 63% of the distance to its target in 2 s and about 86%
        /// in 4 s.
        /// </summary>
        private const double TimeConstantSeconds = 2;
        /// <summary>
        /// Within this distance the lag lands exactly on its target, so a settled input reports the
        /// setpoint exactly instead of approaching it forever.
        /// </summary>
        private const double SnapKelvin = 0.0005;
        /// <summary>
        /// Dispatched in Command like the instrument's own mnemonics, and compared after
        /// ExecutePart upper-cases the text.
        /// </summary>
        private const string CoordinatingInputCommand = "$COORDINATINGINPUT";
        private const string IdnResponse = "LSCI,MODEL336,SIM0000/0000000,1.0";
        private const string CurveHeaderResponse = "SIM CURVE,SIM00000,2,+2000.000,1";

        /// <summary>
        /// Execute holds this lock for a whole chained string, so Advance and the parts of one
        /// string never interleave with another caller's.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Started at construction; drives the thermal model and times the faults.
        /// </summary>
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly OptionCard optionCard;
        private readonly SimulatorModeParams simulatorModeParams;
        private readonly ILogger logger;
        /// <summary>
        /// Case-insensitive, so "a" and "A" name the same input. With the scanner card the inputs
        /// are D1 to D5 in place of D.
        /// </summary>
        private readonly Dictionary<string, SimulatedInput> inputs = new Dictionary<string, SimulatedInput>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed "1" to "4" with the default ordinal, case-sensitive comparer.
        /// </summary>
        private readonly Dictionary<string, SimulatedOutput> outputs = new Dictionary<string, SimulatedOutput>();
        /// <summary>
        /// Keyed by the controlling input channel.
        /// </summary>
        private readonly Dictionary<string, CoordinatingInputAndOffset> coordinatingInputs = new Dictionary<string, CoordinatingInputAndOffset>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Stopwatch seconds at the previous Advance. It starts at 0 like the stopwatch, so the
        /// first call covers the time since construction.
        /// </summary>
        private double lastAdvanceSeconds;

        public Simulator(ITemperatureControllerConfiguration temperatureControllerConfiguration, OptionCard optionCard,
            Func<ITemperatureSetpointRamper> ramperFactory, ILogger logger)
        {
            this.optionCard = optionCard;
            this.logger = logger;
            // Missing simulator parameters mean no faults and no configured heater ranges.
            simulatorModeParams = temperatureControllerConfiguration.SimulatorModeParams ?? new SimulatorModeParams();

            var channels = optionCard == OptionCard.Scanner ? new[] {"A", "B", "C", "D1", "D2", "D3", "D4", "D5"} : new[] {"A", "B", "C", "D"};
            foreach (var channel in channels)
            {
                inputs.Add(channel, new SimulatedInput {Channel = channel});
            }
            for (var number = 1; number <= 4; number++)
            {
                var channel = FormatInteger(number);
                var output = new SimulatedOutput
                {
                    Channel = channel,
                    Ramper = ramperFactory(),
                    Mode = new OutputModeParams(OutputMode.Off, ChannelName(number), false),
                    Range = simulatorModeParams.HeaterRanges?.GetValueOrDefault(channel) ?? 0,
                };
                // A closed-loop output holds ambient until a SETP arrives, so the input it
                // controls stays where it is.
                output.Ramper.CurrentSetpoint = AmbientKelvin;
                outputs.Add(channel, output);
            }
            // Runs last because it writes into the inputs and outputs built above.
            Preload(temperatureControllerConfiguration);
        }

        /// <summary>
        /// Runs a ';'-chained string and returns one field per query, joined with ';'. Never throws.
        /// </summary>
        public string Execute(string command)
        {
            lock (lockObject)
            {
                try
                {
                    // Advance runs first, so every query in the string sees temperatures and any
                    // shutdown brought up to now.
                    Advance();
                    // Null or empty text gives "". Commands return null and are dropped, while
                    // queries keep a field even when it is empty; e.g. "SETP 1,10;OPC?;FOO?;OPC?"
                    // gives "1;;1".
                    var replies = (command ?? string.Empty).Split(Constants.CommandChainingCharacter[0])
                        .Select(part => part.Trim())
                        .Where(part => part.Length > 0)
                        .Select(ExecutePart)
                        .Where(reply => reply != null)
                        .ToList();
                    return string.Join(Constants.CommandChainingCharacter, replies);
                }
                catch (Exception exception)
                {
                    // ExecutePart already catches its own failures, so this is a last guard; the
                    // caller then gets an empty reply.
                    logger?.Error($"Simulator failed on '{command}': {exception.Message}");
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the reply of a query ("" if unknown or malformed), or null for a command.
        /// </summary>
        private string ExecutePart(string part)
        {
            var spaceIndex = part.IndexOf(' ');
            // The mnemonic ends at the first space and is upper-cased, so "krdg? a" matches KRDG?.
            var mnemonic = (spaceIndex < 0 ? part : part.Substring(0, spaceIndex)).ToUpperInvariant();
            // Arguments are split on commas, trimmed and stripped of quotes; e.g. 'INNAME A,"Cold
            // head"' gives A and Cold head.
            var args = spaceIndex < 0 ? new string[0] : part.Substring(spaceIndex + 1).Split(',').Select(arg => arg.Trim().Trim('"')).ToArray();
            // Anything ending in ? counts as a query, even an unknown one.
            var isQuery = mnemonic.EndsWith("?", StringComparison.Ordinal);
            try
            {
                if (isQuery)
                {
                    var reply = Query(mnemonic, args);
                    if (reply == null)
                    {
                        logger?.Error($"Simulator ignored unknown query '{part}'.");
                    }
                    return reply ?? string.Empty;
                }
                if (!Command(mnemonic, args))
                {
                    logger?.Error($"Simulator ignored unknown command '{part}'.");
                }
                return null;
            }
            catch (Exception exception)
            {
                // Missing arguments, unknown channels and bad numbers all land here, and the
                // string's other parts still run.
                logger?.Error($"Simulator ignored malformed '{part}': {exception.Message}");
                return isQuery ? string.Empty : null;
            }
        }

        private string Query(string mnemonic, string[] args)
        {
            switch (mnemonic)
            {
                case Constants.StarIdnQuery:
                    return IdnResponse;
                case Constants.OpcQuery:
                    return "1";
                case Constants.OptionCardQuery:
                    return FormatInteger((int) optionCard);
                case Constants.CurveHeaderQuery:
                    return CurveHeaderResponse;
                case Constants.KrdgQuery:
                    // A disabled input reads 0, whatever its modelled temperature.
                    return FormatNumber(IsEnabled(GetInput(args[0])) ? GetInput(args[0]).TemperatureKelvin : 0);
                case Constants.SrdgQuery:
                    return FormatNumber(SensorReading(GetInput(args[0])));
                case Constants.RdgstQuery:
                    return SensorStatus(GetInput(args[0])).ToRdgStQueryResponse();
                case Constants.InTypeQuery:
                    return string.Join(",", GetInput(args[0]).InType.Select(FormatInteger));
                case Constants.InCrvQuery:
                    return FormatInteger(GetInput(args[0]).Curve);
                case Constants.InNameQuery:
                    return GetInput(args[0]).Name;
                case Constants.OutModeQuery:
                    return GetOutput(args[0]).Mode.ConstructQueryResponseString(optionCard);
                case Constants.SetpQuery:
                    var output = GetOutput(args[0]);
                    // The ramper holds kelvin, and the reply is converted into the units of the
                    // input this output controls.
                    return FormatNumber(TemperatureUnits.Kelvin.ConvertTo(ControlUnits(output), output.Ramper.CurrentSetpoint));
                case Constants.RampQuery:
                    // The rate is given with one decimal and an explicit sign; e.g. ramping on at
                    // 2.5 gives "1,+2.5".
                    return Invariant($"{(GetOutput(args[0]).IsRampOn ? 1 : 0)},{GetOutput(args[0]).RampRate:+0.0;-0.0}");
                case Constants.RampstQuery:
                    return GetOutput(args[0]).Ramper.IsSetpointRamping ? "1" : "0";
                case Constants.RangeQuery:
                    // Reports 0 while the abrupt-off fault is active, though the stored range is
                    // kept for when it is read again.
                    return FormatInteger(EffectiveRange(GetOutput(args[0])));
                case Constants.PidQuery:
                    var pid = GetOutput(args[0]).Pid;
                    return Invariant($"{pid.P:+0.0;-0.0},{pid.I:+0.0;-0.0},{pid.D:+0.0;-0.0}");
                case Constants.HtrQuery:
                case Constants.AoutQuery:
                    // Two decimals; an off heater gives "0.00".
                    return Invariant($"{HeaterPercent(GetOutput(args[0])):0.00}");
                case Constants.HtrstQuery:
                    return FormatInteger((int) HeaterStatusOf(GetOutput(args[0])));
                case Constants.HeaterSettingsQuery:
                    return GetOutput(args[0]).HeaterSettings;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Applies a command; false if the mnemonic is unknown. Every argument is parsed before
        /// anything is stored.
        /// </summary>
        private bool Command(string mnemonic, string[] args)
        {
            switch (mnemonic)
            {
                case Constants.Setp:
                    SetSetpoint(GetOutput(args[0]), ParseDouble(args[1]));
                    return true;
                case Constants.Ramp:
                    SetRamp(GetOutput(args[0]), args[1].FromScpi(), ParseDouble(args[2]));
                    return true;
                case Constants.Range:
                    SetRange(GetOutput(args[0]), ParseInteger(args[1]));
                    return true;
                case Constants.Pid:
                    // A new Pid is stored only after all three numbers parse, so a bad value
                    // leaves the old gains in place.
                    GetOutput(args[0]).Pid = new Pid {P = ParseDouble(args[1]), I = ParseDouble(args[2]), D = ParseDouble(args[3])};
                    return true;
                case Constants.OutMode:
                    // The third argument is an input code, stored as that channel's name through
                    // ChannelName; the fourth is read with FromScpi.
                    GetOutput(args[0]).Mode = new OutputModeParams((OutputMode) ParseInteger(args[1]), ChannelName(ParseInteger(args[2])), args[3].FromScpi());
                    return true;
                case Constants.HeaterSettings:
                    // The HTRSET values are reformatted on storage, so HTRSET? returns normalized
                    // text such as "1,0,+1.414,1".
                    GetOutput(args[0]).HeaterSettings = FormatHeaterSettings(ParseInteger(args[1]), ParseInteger(args[2]), ParseDouble(args[3]), ParseInteger(args[4]));
                    return true;
                case Constants.InType:
                    var inType = args.Skip(1).Select(ParseInteger).ToArray();
                    // Exactly five values must follow the channel, otherwise the command is
                    // rejected and the old INTYPE stays.
                    GetInput(args[0]).InType = inType.Length == 5 ? inType : throw new ArgumentException("INTYPE takes five values.");
                    return true;
                case Constants.InCrv:
                    GetInput(args[0]).Curve = ParseInteger(args[1]);
                    return true;
                case Constants.InName:
                    // Arguments were split on commas, so they are joined back to keep a name that
                    // itself contains commas.
                    GetInput(args[0]).Name = string.Join(",", args.Skip(1));
                    return true;
                case Constants.TemperatureLimit:
                    GetInput(args[0]).TLimitKelvin = ParseDouble(args[1]);
                    return true;
                case CoordinatingInputCommand:
                    // Both channels must exist before the pairing is stored.
                    SetCoordinatingInput(GetInput(args[0]), GetInput(args[1]), ParseDouble(args[2]));
                    return true;
                case Constants.Mout:
                case Constants.Analog:
                case Constants.Filter:
                case Constants.Display:
                case Constants.DispFld:
                    // Accepted; nothing the simulator reports depends on them.
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ramps to the new setpoint when the ramp is on with a rate above 0; otherwise steps.
        /// </summary>
        private void SetSetpoint(SimulatedOutput output, double valueInControlUnits)
        {
            // The value arrives in the units of the controlling input and is converted to kelvin
            // for the ramper.
            var kelvin = ControlUnits(output).ConvertToSi(valueInControlUnits);
            // Ramping on with a rate of 0 still steps at once.
            if (output.IsRampOn && output.RampRate > 0)
            {
                output.Ramper.Start(kelvin, output.RampRate);
            }
            else
            {
                output.Ramper.CurrentSetpoint = kelvin;
            }
        }

        /// <summary>
        /// Off freezes the setpoint; on changes the rate of a running ramp, or waits for the next SETP.
        /// </summary>
        private static void SetRamp(SimulatedOutput output, bool isOn, double rate)
        {
            output.IsRampOn = isOn;
            // Stored even when ramping is off, so RAMP? reports the rate and a later SETP with
            // ramping on uses it.
            output.RampRate = rate;
            if (!isOn)
            {
                output.Ramper.Stop();
            }
            else if (output.Ramper.IsSetpointRamping)
            {
                output.Ramper.ChangeRampRate(rate);
            }
        }

        private static void SetRange(SimulatedOutput output, int range)
        {
            // Outputs 3 and 4 accept ranges 0 to 1 and outputs 1 and 2 accept 0 to 3; a range
            // outside throws and the old one stays.
            var maximumRange = output.Channel == "3" || output.Channel == "4" ? 1 : 3;
            if (range < 0 || range > maximumRange)
            {
                throw new ArgumentOutOfRangeException(nameof(range), range, "Invalid heater range.");
            }
            output.Range = range;
        }

        /// <summary>
        /// From now on the coordinating input follows the controlling input minus the offset (K).
        /// </summary>
        private void SetCoordinatingInput(SimulatedInput controlling, SimulatedInput coordinating, double offset)
        {
            // Refused, because such a pairing would make an input chase itself minus the offset.
            if (controlling == coordinating)
            {
                throw new ArgumentException("An input cannot coordinate itself.");
            }
            // Keyed by the controlling input, so a new pairing for it replaces the previous one;
            // nothing here removes a pairing.
            coordinatingInputs[controlling.Channel] = new CoordinatingInputAndOffset {InputChannel = coordinating.Channel, SetpointOffset = offset};
        }

        /// <summary>
        /// Brings every temperature up to now, then applies the TLIMIT shutdown to all outputs.
        /// </summary>
        private void Advance()
        {
            var now = stopwatch.Elapsed.TotalSeconds;
            // The elapsed time since the previous Advance, so the model moves by the real gap
            // between commands however far apart they come.
            var elapsedSeconds = now - lastAdvanceSeconds;
            lastAdvanceSeconds = now;

            // Coordinating inputs are left out of this loop; they follow their controlling input
            // in the next loop.
            foreach (var input in inputs.Values.Where(input => !coordinatingInputs.Values.Any(pair => pair.InputChannel == input.Channel)))
            {
                // An input follows the setpoint of a closed-loop output that controls it whatever
                // the range, unless that heater is abruptly off; otherwise it holds.
                var output = outputs.Values.FirstOrDefault(candidate => candidate.Mode.OutputMode == OutputMode.ClosedLoopPid
                    && string.Equals(candidate.Mode.InputChannel, input.Channel, StringComparison.OrdinalIgnoreCase) && !IsAbruptlyOff(candidate));
                if (output != null)
                {
                    // When several outputs control the same input, only the first one found is
                    // used.
                    input.TemperatureKelvin = Lag(input.TemperatureKelvin, output.Ramper.CurrentSetpoint, elapsedSeconds);
                }
            }
            // Runs after the first loop, so each coordinating input chases the freshly updated
            // controlling temperature; e.g. a controlling input at 10 K with offset 2 gives a
            // target of 8 K.
            foreach (var pair in coordinatingInputs)
            {
                var coordinating = inputs[pair.Value.InputChannel];
                coordinating.TemperatureKelvin = Lag(coordinating.TemperatureKelvin, inputs[pair.Key].TemperatureKelvin - pair.Value.SetpointOffset, elapsedSeconds);
            }

            // Only enabled inputs with a positive limit can trip; a limit of 0 turns the check
            // off.
            var overLimit = inputs.Values.FirstOrDefault(input => IsEnabled(input) && input.TLimitKelvin > 0 && input.TemperatureKelvin > input.TLimitKelvin);
            // Once every range is 0 this no longer fires, so each trip is logged once; a later
            // RANGE command turns a heater back on and can let it trip again.
            if (overLimit != null && outputs.Values.Any(output => output.Range != 0))
            {
                logger?.Info($"Simulator: input {overLimit.Channel} exceeded its temperature limit; all heaters turned off.");
                foreach (var output in outputs.Values)
                {
                    output.Range = 0;
                }
            }
        }

        private static double Lag(double value, double target, double elapsedSeconds)
        {
            // First-order step. From 295 K toward 4 K over 2 s the factor is 1 − e^−1 ≈ 0.632,
            // which gives about 111.1 K.
            var next = value + (target - value) * (1 - Math.Exp(-elapsedSeconds / TimeConstantSeconds));
            return Math.Abs(target - next) < SnapKelvin ? target : next;
        }

        /// <summary>
        /// Seconds are counted from construction, and 0 or less never fires; 1000L keeps the
        /// multiplication in long.
        /// </summary>
        private bool IsFaultActive(int seconds) => seconds > 0 && stopwatch.ElapsedMilliseconds > seconds * 1000L;

        private TemperatureSensorStatus SensorStatus(SimulatedInput input)
        {
            var sensor = simulatorModeParams.Sensors?.GetValueOrDefault(input.Channel);
            // Valid unless this input has a configured fault whose time has come.
            return sensor != null && IsFaultActive(sensor.SecondsToSensorError) ? sensor.SensorErrorType : TemperatureSensorStatus.Valid;
        }

        private HeaterOutput HeaterFault(SimulatedOutput output) => simulatorModeParams.HeaterOutputs?.GetValueOrDefault(output.Channel);

        private HeaterStatus HeaterStatusOf(SimulatedOutput output)
        {
            var heater = HeaterFault(output);
            // Valid unless this output has a configured heater fault whose time has come.
            return heater != null && IsFaultActive(heater.SecondsToHeaterError) ? heater.HeaterStatus : HeaterStatus.Valid;
        }

        /// <summary>
        /// An output with no configured heater fault counts as 0 seconds, so it is never abruptly
        /// off.
        /// </summary>
        private bool IsAbruptlyOff(SimulatedOutput output) => IsFaultActive(HeaterFault(output)?.SecondsToAbruptlyTurnOffHeater ?? 0);

        /// <summary>
        /// The stored range, or 0 while the heater is abruptly off.
        /// </summary>
        private int EffectiveRange(SimulatedOutput output) => IsAbruptlyOff(output) ? 0 : output.Range;

        /// <summary>
        /// The configured percent while the heater is on; not clamped, so 100 or more gives full power.
        /// </summary>
        private double HeaterPercent(SimulatedOutput output) => EffectiveRange(output) > 0 ? HeaterFault(output)?.Percent ?? 0 : 0;

        /// <summary>
        /// Units of the input that OUTMODE assigns to the output; SETP and SETP? use them.
        /// </summary>
        private TemperatureUnits ControlUnits(SimulatedOutput output) =>
            output.Mode.InputChannel != null && inputs.TryGetValue(output.Mode.InputChannel, out var input) ? input.Units : TemperatureUnits.Kelvin;

        private static bool IsEnabled(SimulatedInput input) => input.Type != SensorType.Disabled;

        /// <summary>
        /// A plausible monotonic reading in sensor units (V, Ω, mV or nF); 0 for a disabled input.
        /// </summary>
        private static double SensorReading(SimulatedInput input)
        {
            // Clamped to 1 K, so the NTC power law never divides by zero.
            var kelvin = Math.Max(input.TemperatureKelvin, 1);
            switch (input.Type)
            {
                // Examples at 295 K: the diode gives 1.7 − 0.708 = 0.992, the PTC gives 100 × (1 +
                // 0.00385 × 21.85) ≈ 108.4, and the NTC gives 1000.
                case SensorType.Diode: return Math.Max(0, 1.7 - 0.0024 * kelvin);
                case SensorType.PtcRtd: return Math.Max(0, 100 * (1 + 0.00385 * (kelvin - 273.15)));
                case SensorType.NtcRtd: return 1000 * Math.Pow(AmbientKelvin / kelvin, 1.5);
                // The thermocouple value goes negative below 273.15 K, and it is about 0.896 at
                // 295 K.
                case SensorType.Thermocouple: return 0.041 * (kelvin - 273.15);
                case SensorType.Capacitance: return 10 + 0.01 * kelvin;
                default: return 0;
            }
        }

        private string ChannelName(int code) =>
            optionCard == OptionCard.Scanner ? ((InputChannelWithScannerOptionCard) code).ToString() : ((InputChannel) code).ToString();

        private SimulatedInput GetInput(string channel) =>
            inputs.TryGetValue(channel, out var input) ? input : throw new ArgumentException($"Unknown input '{channel}'.");

        private SimulatedOutput GetOutput(string channel) =>
            outputs.TryGetValue(channel, out var output) ? output : throw new ArgumentException($"Unknown output '{channel}'.");

        /// <summary>
        /// Loads the configured inputs and loop outputs, so the state is right even when the driver
        /// skips its reset; later commands override it.
        /// </summary>
        private void Preload(ITemperatureControllerConfiguration configuration)
        {
            // A missing loop or input map counts as empty.
            var loops = configuration.Loops?.Values.ToList() ?? new List<Loop>();
            // Loop inputs come first and standalone inputs second, so a standalone entry for the
            // same channel overwrites the loop's values.
            foreach (var input in loops.Select(loop => loop.Input).Concat(configuration.Inputs?.Values ?? Enumerable.Empty<Input>()))
            {
                if (input?.Channel != null && inputs.TryGetValue(input.Channel, out var simulatedInput))
                {
                    // A sensor type name that does not parse leaves the input disabled.
                    var type = Enum.TryParse(input.SensorType, out SensorType sensorType) ? sensorType : SensorType.Disabled;
                    simulatedInput.InType = new[] {(int) type, input.AutoRange ? 1 : 0, input.ManualRange, input.Compensation ? 1 : 0, (int) input.PreferredUnits};
                    simulatedInput.Curve = input.CurveNumber;
                    simulatedInput.Name = input.InputName ?? string.Empty;
                    simulatedInput.TLimitKelvin = input.ShutdownTemperature;
                }
            }
            // Only loops naming both an input and an output get a closed-loop mode.
            foreach (var loop in loops.Where(loop => loop.Input?.Channel != null && loop.Output?.Channel != null))
            {
                if (outputs.TryGetValue(loop.Output.Channel, out var output))
                {
                    output.Mode = new OutputModeParams(OutputMode.ClosedLoopPid, loop.Input.Channel, false);
                    // The values OutputInitializer sends with HTRSET.
                    var resistance = loop.Output.HeaterResistance;
                    // Worked example: 25 Ω and 50 W on output 1 give min(√2 ≈ 1.414, 50/25 = 2, 2)
                    // = 1.414 A; outputs other than 1 are capped at 1.414 as well.
                    var current = Math.Min(Math.Min(Math.Sqrt(loop.Output.HeaterPower / resistance), 50 / resistance), output.Channel == "1" ? 2 : 1.414);
                    // An output units name that does not parse falls back to 1.
                    var units = Enum.TryParse(loop.Output.OutputUnits, out HeaterOutputUnits outputUnits) ? (int) outputUnits : 1;
                    // The first field is 1 below 50 Ω and 2 from 50 Ω upward; a resistance of 0
                    // stores a current of 0.
                    output.HeaterSettings = FormatHeaterSettings(resistance < 50 ? 1 : 2, 0, resistance > 0 ? current : 0, units);
                }
            }
        }

        private static string FormatHeaterSettings(int resistance, int maximumCurrent, double maximumUserCurrent, int display) =>
            Invariant($"{resistance},{maximumCurrent},{maximumUserCurrent:+0.000;-0.000},{display}");

        /// <summary>
        /// Three decimals with a sign; e.g. 4.2 gives "+4.200".
        /// </summary>
        private static string FormatNumber(double value) => value.ToString("+0.000;-0.000", CultureInfo.InvariantCulture);

        private static string FormatInteger(int value) => value.ToString(CultureInfo.InvariantCulture);

        private static double ParseDouble(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static int ParseInteger(string text) => int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);

        /// <summary>
        /// State of one sensor input. InType holds the INTYPE fields: type, autorange, range,
        /// compensation, units.
        /// </summary>
        private class SimulatedInput
        {
            public string Channel { get; set; }
            /// <summary>
            /// Type 0 with kelvin units until an INTYPE command or Preload sets them.
            /// </summary>
            public int[] InType { get; set; } = {0, 0, 0, 0, (int) TemperatureUnits.Kelvin};
            /// <summary>
            /// Type and Units are both derived from InType, so one INTYPE command changes them
            /// together.
            /// </summary>
            public SensorType Type => (SensorType) InType[0];
            public TemperatureUnits Units => (TemperatureUnits) InType[4];
            public int Curve { get; set; }
            public string Name { get; set; } = string.Empty;
            public double TLimitKelvin { get; set; }
            /// <summary>
            /// Starts at ambient, so readings begin near room temperature.
            /// </summary>
            public double TemperatureKelvin { get; set; } = AmbientKelvin;
        }

        /// <summary>
        /// State of one output. The ramper holds the setpoint in K; HeaterSettings is the HTRSET? reply.
        /// </summary>
        private class SimulatedOutput
        {
            public string Channel { get; set; }
            public ITemperatureSetpointRamper Ramper { get; set; }
            public OutputModeParams Mode { get; set; }
            public int Range { get; set; }
            public bool IsRampOn { get; set; }
            public double RampRate { get; set; }
            /// <summary>
            /// The reply to PID? until a PID command replaces it.
            /// </summary>
            public Pid Pid { get; set; } = new Pid {P = 50, I = 20, D = 0};
            /// <summary>
            /// The reply to HTRSET? until an HTRSET command or Preload replaces it: "1,0,+0.000,1".
            /// </summary>
            public string HeaterSettings { get; set; } = FormatHeaterSettings(1, 0, 0, 1);
        }
    }
}
