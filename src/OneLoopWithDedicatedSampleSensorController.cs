/*
 * Controls one heater loop but judges settling on a separate sample-space sensor. A requested
 * sample temperature is converted to SI and recorded as the settle target for the sample input. It
 * is then shifted by the loop's setpoint-offset domain table and sent as the loop's ramp target.
 * If the sample input reports a sensor error while the loop is controlling, the loop is turned off
 * and the task is aborted through the base class. When the communicator is a simulator, it is also
 * told which input coordinates with the controlling one and by what offset.
 */
using System.Collections.Generic;
using MCSPlatformCommon.Communicators;
using PrisaDex.MLInfrastructure.Enums;
using PrisaDex.Errors;
using PrisaDex.MLInfrastructure.Interfaces;
using PrisaDex.Logging;
using PrisaDex.StateMachines;

namespace PrisaDex
{
    public class OneLoopWithDedicatedSampleSensorController : LoopController
    {
        private readonly ICommunicator communicator;
        private readonly KeyValuePair<string, Input> sampleSpaceInput;
        private readonly ISensorErrorDetector sampleSensorErrorDetector;
        private bool disposed;

        public OneLoopWithDedicatedSampleSensorController(IWaiter waiter, TemperatureMonitor.IMonitor monitor,
            ISensorErrorDetectors sensorErrorDetectors, IGoToTemperatureTimeEstimator goToTemperatureTimeEstimator, IGoToTemperatureResultLogger goToTemperatureResultLogger,
            ICommunicator communicator, ITemperatureControllerConfiguration temperatureControllerConfiguration) :
            base(waiter, monitor, goToTemperatureTimeEstimator, goToTemperatureResultLogger, 
                temperatureControllerConfiguration, temperatureControllerConfiguration.SampleLoop)
        {
            this.communicator = communicator;
            // The sample-space input is looked up once. Its key selects the error detector and the
            // settle input, and its units become the preferred units, so callers give setpoints in
            // the sample sensor's units.
            sampleSpaceInput = temperatureControllerConfiguration.Inputs.GetSampleSpaceInput();
            sampleSensorErrorDetector = sensorErrorDetectors[sampleSpaceInput.Key];
            PreferredUnits = sampleSpaceInput.Value.PreferredUnits;
            sampleSensorErrorDetector.SensorErrorDetected += SampleSensorErrorDetector_SensorErrorDetected;
        }

        protected override void StartLoops(double temperatureInPreferredUnits,
            TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, 
            bool isDataAcquisitionInProgress)
        {
            double temperatureInSi = PreferredUnits.ConvertToSi(temperatureInPreferredUnits);
            Loop.InputToDetectSettle = sampleSpaceInput.Key;
            Loop.SetpointToDetectSettle = temperatureInSi;

            double setpointOffset = 0;
            // A table whose highest boundary is not positive is treated as empty, and no offset is
            // applied. Example: a target of 300 K with a domain offset of 2 sends the loop to 302
            // K, while settling is still judged at 300 K on the sample input.
            if (Loop.SetpointOffsetDomainTable.HighestDomainBoundary > 0)
            {
                setpointOffset = Loop.SetpointOffsetDomainTable.GetDomain(temperatureInSi).Offset;
            }
            double loopControllingInputTemperature = temperatureInSi + setpointOffset;

            RampCoordinatingInputIfSimulatorMode(setpointOffset);
            Loop.StartRamp(loopControllingInputTemperature, rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                sampleSensorErrorDetector.SensorErrorDetected -= SampleSensorErrorDetector_SensorErrorDetected;
                disposed = true;
            }

            base.Dispose(disposing);
        }

        private void RampCoordinatingInputIfSimulatorMode(double setpointOffset)
        {
            if (communicator.IsSimulator)
            {
                string controllingChannel = Loop.Input.Channel;
                string coordinatingChannel = sampleSpaceInput.Value.Channel;
                communicator.Write($"$CoordinatingInput {controllingChannel},{coordinatingChannel},{setpointOffset}");
            }
        }

        private void SampleSensorErrorDetector_SensorErrorDetected(object sender, SensorErrorEventArgs e)
        {
            // Errors that arrive while the loop is not controlling are ignored, so an idle loop
            // with a faulty sample sensor raises nothing.
            if (Loop.ControlState.IsControlling())
            {
                Loop.TurnOff();
                AbortTaskAndRaise(e);
            }
        }
    }
}
