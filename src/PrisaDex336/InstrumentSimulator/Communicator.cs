/*
 * Stands in for an instrument link: each written command goes to an ISimulator, and any non-empty
 * reply is queued for the next Read, so Query is a Write then a Read. Connect must run before
 * Write or Read since it creates the reply queue; Disconnect disposes it and clears the settings.
 * Write and Read can be set to fail after a configured number of seconds, imitating a closed port.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using PrisaDex.MLInfrastructure.InstrumentDriverCore;
using MCSPlatformCommon.Communicators;
using MCSPlatformCommon.Settings;

namespace PrisaDex.PrisaDex336.InstrumentSimulator
{
    public class Communicator : ICommunicator
    {
        private const int ViErrorSystemError = -1073807360;
        private readonly ISimulator simulator;
        private readonly SimulatorModeParams simulatorModeParams;

        private BlockingCollection<string> responseBuffer;
        private string expectedInstrumentSignature;
        /// <summary>
        /// Started at construction and never reset, so the simulated port failure is timed from
        /// object creation, not from Connect.
        /// </summary>
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly object lockObject = new object();

        public Communicator(ISimulator simulator, ITemperatureControllerConfiguration temperatureControllerConfiguration)
        {
            this.simulator = simulator;
            simulatorModeParams = temperatureControllerConfiguration.SimulatorModeParams;
        }

        public string ActualResource
        {
            get { return InterfaceSettings == null ? string.Empty : InterfaceSettings.ConnectionString; }
        }

        public string InstrumentSignature
        {
            // Null when only the one-argument Connect was used with non-simulator settings.
            get { return IsDisconnected ? string.Empty : (InterfaceSettings is SimulatorSettings ? "Simulator" : expectedInstrumentSignature); }
        }

        public bool IsSimulator
        {
            get { return true; }
        }

        public ICommunicationLogger CommunicationLogger { get; set; }

        private InterfaceSettings InterfaceSettings { get; set; }

        private bool IsDisconnected
        {
            get { return InterfaceSettings == null; }
        }

        public void Connect(InterfaceSettings interfaceSettings)
        {
            InterfaceSettings = interfaceSettings;
            lock (lockObject)
            {
                responseBuffer = new BlockingCollection<string>();
            }
        }

        /// <summary>
        /// No id query is sent and idQueryCommand is unused; signature ABC is stored and gives the
        /// reply Simulated ABC.
        /// </summary>
        public string Connect(InterfaceSettings interfaceSettings, string idQueryCommand, string instrumentSignature)
        {
            expectedInstrumentSignature = instrumentSignature;
            Connect(interfaceSettings);
            return $"Simulated {instrumentSignature}";
        }

        public void Disconnect()
        {
            lock (lockObject)
            {
                // Clearing InterfaceSettings marks the link disconnected, so the signature and
                // resource read empty after this.
                InterfaceSettings = null;
                responseBuffer.Dispose();
            }
        }

        public void Write(string command)
        {
            ThrowIfSimulatingPortClosedException(simulatorModeParams.SecondsToThrowExceptionOnWrite);

            var response = simulator.Execute(command);

            CommunicationLogger.LogWrite(command);

            // A command with no reply queues nothing, so a following Read gets an older queued
            // reply or an empty string.
            if (string.IsNullOrEmpty(response))
            {
                return;
            }

            lock (lockObject)
            {
                responseBuffer.Add(response);
            }
        }

        public string Read()
        {
            lock (lockObject)
            {
                ThrowIfSimulatingPortClosedException(simulatorModeParams.SecondsToThrowExceptionOnRead);

                // Take would block on an empty queue, so the count check returns an empty string
                // instead; replies come out oldest first.
                var response = responseBuffer.Count > 0 ? responseBuffer.Take() : string.Empty;
                CommunicationLogger.LogRead(response);
                return response;
            }
        }

        public string Query(string query)
        {
            Write(query);
            return Read();
        }

        public string Query(string query, int timeoutOverrideInMilliseconds)
        {
            // The timeout is not used; this behaves exactly like Query(query).
            return Query(query);
        }

        /// <summary>
        /// Throws on every call once the elapsed time passes the given seconds; 0 disables the
        /// check. Example: 5 means a call at 5001 ms after construction throws.
        /// </summary>
        private void ThrowIfSimulatingPortClosedException(int seconds)
        {
            if (seconds == 0)
            {
                return;
            }
            if (stopwatch.ElapsedMilliseconds > seconds * 1000)
            {
                var innerException = new InvalidOperationException($"Unknown system error. {ViErrorSystemError}");
                throw new InstrumentCommunicationException("PrisaDex336", "Simulating Port closed exception.", innerException);
            }
        }
    }
}
