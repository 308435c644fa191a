/*
 * Reads every configured loop and input in one pass and turns the replies into a
 * TemperatureControllerMeasurement. The constructor builds a fixed list of sub queries from the
 * configuration and hands it to ChainedQueriesGenerator, which packs them into chained strings.
 * Each call sends those strings, joins the replies and splits them into one queue. The builders
 * then dequeue fields in the same order the queries were listed. Because the query list is fixed
 * at construction while the parser walks the configuration on every call, query order and parse
 * order must stay the same.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Drivers;
using TemperatureUnits = PrisaDex.MLInfrastructure.Enums.TemperatureUnits;

namespace PrisaDex.PrisaDex336
{
    using System.Linq;
    using PrisaDex.TemperatureMonitor;

    /// <summary>
    /// Represents an IMonitorQuery. This object reads queried response from PrisaDex 336 device. 
    /// </summary>
    public class MonitorQuery : IMonitorQuery
    {
        private const string ErrorMessage = "Parse error on monitor query response.";
        private readonly ICommunicator communicator;
        private readonly ILogger logger;
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly ITimestamp timestamp;
        /// <summary>
        /// Chained query strings built once by the constructor;
        /// DoGetTemperatureControllerMeasurement sends them in list order on every call.
        /// </summary>
        private readonly IList<string> queries;

        /// <summary>
        /// Creates new PrisaDex.PrisaDex336.MonitorQuery instance.
        /// </summary>
        /// <param name="communicator">Communicator to communicate with PrisaDex 336/419 through.</param>
        /// <param name="logger">PrisaDex.MLInfrastructure.InstrumentDriverCore.ILogger used to write logs.</param>
        /// <param name="temperatureControllerConfiguration">Model object containing the configuration information of the device (like how many inputs/outputs are there, option card being used).</param>
        /// <param name="timestamp">The timestamp object containing time.</param>
        public MonitorQuery(ICommunicator communicator, ILogger logger, ITemperatureControllerConfiguration temperatureControllerConfiguration, ITimestamp timestamp)
        {
            this.communicator = communicator;
            this.logger = logger;
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.timestamp = timestamp;
            // Built only here, so later changes to the configuration's loops or inputs reach
            // ConvertToMeasurement but not the queries, and the parser would then read the wrong
            // fields.
            queries = BuildChainedQueries();
        }

        /// <summary>
        /// Sends the monitoring commands and translates the received response.
        /// </summary>
        /// <returns>TemperatureControllerMeasurement containing the parsed content.</returns>
        /// <exception cref="InstrumentCommunicationException">Throws when parsing the monitoring commands' response failed.</exception>
        public TemperatureControllerMeasurement GetTemperatureControllerMeasurement()
        {
            try
            {
                return DoGetTemperatureControllerMeasurement();
            }
            catch (ObjectDisposedException)
            {
                return new TemperatureControllerMeasurement();
            }
        }

        private TemperatureControllerMeasurement DoGetTemperatureControllerMeasurement()
        {
            string response = string.Empty;

            foreach (var query in queries)
            {
                // Each chained reply is followed by ';' so that replies from separate chained
                // strings are split on the same separator as the sub queries inside one string.
                response += this.communicator.Query(query) + ";";
            }

            // The queue should hold one reply field per sub query, in send order; every builder
            // below consumes it by Dequeue, so one misplaced read shifts all later fields.
            Queue<string> parsedResponse = ChainedQueryResponseToQueueOfStringConverter.Convert(response, ';');

            TemperatureControllerMeasurement measurement = ConvertToMeasurement(parsedResponse);

            // The timestamp is taken after all replies have been read and parsed, not when the
            // first query was sent.
            measurement.Timestamp = this.timestamp.SystemTimestamp;

            return measurement;
        }

        private TemperatureControllerMeasurement ConvertToMeasurement(Queue<string> response)
        {
            TemperatureControllerMeasurement measurement = new TemperatureControllerMeasurement();

            // Must mirror BuildQueries: per loop, two input fields and then the output fields,
            // with all standalone inputs after the loops.
            foreach (var loopPair in temperatureControllerConfiguration.Loops)
            {
                // INPUT
                TemperatureUnits preferredUnits = loopPair.Value.Input.PreferredUnits;

                // OUTPUT
                string outputChannel = loopPair.Value.Output.Channel;

                // Object initializer members are assigned in textual order, so InputMeasurement
                // dequeues KRDG?/RDGST? before OutputMeasurement reads the output fields, matching
                // the order the queries were queued.
                LoopMeasurement loopModel = new LoopMeasurement
                {
                    Key = loopPair.Key,
                    InputMeasurement = BuildInputMeasurement(response, preferredUnits),
                    OutputMeasurement = BuildOutputMeasurement(response, preferredUnits, outputChannel)
                };

                measurement.LoopMeasurements.Add(loopPair.Key, loopModel);
            }

            // Standalone inputs are read after every loop, each converted to its own
            // PreferredUnits.
            foreach (var inputPair in temperatureControllerConfiguration.Inputs)
            {
                TemperatureUnits preferredUnits = inputPair.Value.PreferredUnits;
                measurement.InputMeasurements.Add(inputPair.Key, BuildInputMeasurement(response, preferredUnits));
            }

            return measurement;
        }

        private InputMeasurement BuildInputMeasurement(Queue<string> response, TemperatureUnits preferredUnits)
        {
            // Only overflow, null and format errors are logged as fatal and wrapped in
            // InstrumentCommunicationException with the instrument signature.
            try
            {
                return DoBuildInputMeasurement(response, preferredUnits);
            }
            catch (OverflowException exception)
            {
                logger.Fatal(ErrorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, ErrorMessage, exception);
            }
            catch (ArgumentNullException exception)
            {
                logger.Fatal(ErrorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, ErrorMessage, exception);
            }
            catch (FormatException exception)
            {
                logger.Fatal(ErrorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, ErrorMessage, exception);
            }
        }

        private InputMeasurement DoBuildInputMeasurement(Queue<string> response, TemperatureUnits preferredUnits)
        {
            // The KRDG? reading is parsed with the invariant culture, so '.' is always the decimal
            // point, and it is treated as Kelvin before conversion.
            double temperature = double.Parse(response.Dequeue(), CultureInfo.InvariantCulture);
            double temperatureInPreferredUnits = TemperatureUnitsExtensions.ConvertTo(TemperatureUnits.Kelvin, preferredUnits, temperature);

            // The RDGST? reply is an integer status code mapped through ToTemperatureSensorStatus.
            var status = int.Parse(response.Dequeue()).ToTemperatureSensorStatus();

            return new InputMeasurement
            {
                PreferredUnits = preferredUnits,
                TemperatureInPreferredUnits = temperatureInPreferredUnits,
                Status = status,
            };
        }

        private OutputMeasurement BuildOutputMeasurement(Queue<string> response, TemperatureUnits preferredUnits, string outputChannel)
        {
            try
            {
                return DoBuildOutputMeasurement(response, preferredUnits, outputChannel);
            }
            catch (OverflowException exception)
            {
                logger.Fatal(ErrorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, ErrorMessage, exception);
            }
            catch (ArgumentNullException exception)
            {
                logger.Fatal(ErrorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, ErrorMessage, exception);
            }
            catch (FormatException exception)
            {
                logger.Fatal(ErrorMessage);
                throw new InstrumentCommunicationException(communicator.InstrumentSignature, ErrorMessage, exception);
            }
        }

        /// <summary>
        /// Dequeues RANGE?, SETP?, RAMP?, RAMPST?, PID?, AOUT?/HTR? and, for outputs 1 and 2 only,
        /// HTRST?. Unlike the input temperature, the setpoint is kept as reported with no unit
        /// conversion. From the RAMP? reply only the second comma-separated field, the rate, is
        /// used.
        /// </summary>
        private OutputMeasurement DoBuildOutputMeasurement(Queue<string> response, TemperatureUnits preferredUnits, string outputChannel)
        {
            // RANGE
            var heaterRange = int.Parse(response.Dequeue());

            // SETP
            double setpointInPreferredUnits = double.Parse(response.Dequeue(), CultureInfo.InvariantCulture);

            // RAMP
            double rampRate = double.Parse(response.Dequeue().Split(',')[1], CultureInfo.InvariantCulture);

            // RAMPST
            bool isRamping = response.Dequeue().FromScpi();

            // PID
            var pids = response.Dequeue().Split(',');
            // The PID? reply is a single queue entry holding all three values separated by commas,
            // so it is split again here.
            double p = double.Parse(pids[0], CultureInfo.InvariantCulture);
            double i = double.Parse(pids[1], CultureInfo.InvariantCulture);
            double d = double.Parse(pids[2], CultureInfo.InvariantCulture);

            // AOUT? / HTR?
            double percent = double.Parse(response.Dequeue(), CultureInfo.InvariantCulture);

            // HTRST? (not for output 3 and 4)
            HeaterStatus heaterStatus = (HeaterStatus)(IsAnalogOutput(outputChannel) ? 0 : int.Parse(response.Dequeue()));

            // For outputs 3 and 4, HeaterStatus is (HeaterStatus)0, because no HTRST? reply was
            // queued for them.
            return new OutputMeasurement
            {
                PreferredUnits = preferredUnits,
                HeaterRange = heaterRange,
                SetpointInPreferredUnits = setpointInPreferredUnits,
                RampRate = rampRate,
                IsSetpointRamping = isRamping,
                P = p,
                I = i,
                D = d,
                OutputPercent = percent,
                HeaterStatus = heaterStatus,
            };
        }

        private IList<string> BuildChainedQueries()
        {
            var subQueries = BuildQueries();

            // Passes the sub queries, the ';' separator and Constants.MaxBufferLength to
            // ChainedQueriesGenerator; the returned strings are what gets sent.
            return ChainedQueriesGenerator.FromListOfQueries(subQueries, ';', Constants.MaxBufferLength);
        }

        private IList<string> BuildQueries()
        {
            List<string> queryList = new List<string>();

            // For example, one loop with input A and output 1, plus a standalone input B, gives 11
            // sub queries: KRDG? A, RDGST? A, RANGE? 1, SETP? 1, RAMP? 1, RAMPST? 1, PID? 1, HTR?
            // 1, HTRST? 1, KRDG? B, RDGST? B.
            foreach (var loopPair in temperatureControllerConfiguration.Loops)
            {
                queryList.AddRange(BuildInputQueries(loopPair.Value.Input));
                queryList.AddRange(BuildOutputQueries(loopPair.Value.Output));
            }

            foreach (var pair in temperatureControllerConfiguration.Inputs)
            {
                queryList.AddRange(BuildInputQueries(pair.Value));
            }

            return queryList;
        }

        private IList<string> BuildInputQueries(Input input)
        {
            return new List<string>()
            {
                "KRDG? " + input.Channel,
                "RDGST? " + input.Channel,
            };
        }

        private IList<string> BuildOutputQueries(Output output)
        {
            // Outputs 3 and 4 report their level with AOUT?, the others with HTR?; both replies
            // are parsed as the same percent field.
            string heaterPowerQuery = IsAnalogOutput(output.Channel) ? "AOUT?" : "HTR?";

            var queries = new List<string>
            {
                "RANGE? " + output.Channel,
                "SETP? " + output.Channel,
                "RAMP? " + output.Channel,
                "RAMPST? " + output.Channel,
                "PID? " + output.Channel,
                heaterPowerQuery + " " + output.Channel,
            };

            // HTRST? is left out for outputs 3 and 4; DoBuildOutputMeasurement skips the matching
            // dequeue using the same IsAnalogOutput test.
            if (!IsAnalogOutput(output.Channel))
            {
                queries.Add("HTRST? " + output.Channel);
            }

            return queries;
        }

        private bool IsAnalogOutput(string channel)
        {
            // Exact string comparison: any channel text other than "3" or "4" is treated as a
            // heater output.
            return channel == "3" || channel == "4";
        }
    }
}
