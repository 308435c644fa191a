/*
 * Represents a loop whose activity is not known, which Start chooses when the instrument already
 * looks active. Only two commands are overridden here. StartRamp can first reinitialize the
 * instrument and verify curves, then goes to Ramping with the requested target. TurnOff goes to
 * Off. Every other command falls to the base State behaviour.
 */
using MCSPlatformCommon.Drivers;
namespace PrisaDex.StateMachines
{
    public class UnknownState : State, IUnknownState
    {
        private readonly IInstrumentInitializer instrumentInitializer;
        private readonly ICurveVerifier curveVerifier;
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;

        public UnknownState(IInstrumentInitializer instrumentInitializer, ICurveVerifier curveVerifier,
            ITemperatureControllerConfiguration temperatureControllerConfiguration)
        {
            this.instrumentInitializer = instrumentInitializer;
            this.curveVerifier = curveVerifier;
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.ControlState = TemperatureControlState.Unknown;
        }

        public override void StartRamp(double destinationSetpoint, TemperatureRampMode rampMode, double rampRateInDegreesPerMinute, bool isDataAcquisitionInProgress)
        {
            // Initialization and curve verification run before the transition, so an exception
            // from either leaves the loop in Unknown and no ramp starts.
            if (this.temperatureControllerConfiguration.InitializeOnUnknownToRampingTransition)
            {
                this.instrumentInitializer.InitializeInstrument();                
                this.curveVerifier.VerifyCurves();
            }

            var stateTransition = new StateTransition(TemperatureControlState.Unknown, TemperatureControlState.Ramping,
                                    destinationSetpoint, rampMode, rampRateInDegreesPerMinute, isDataAcquisitionInProgress);
            this.StateController.GoToNextState(stateTransition);
        }

        public override void TurnOff()
        {
            this.StateController.GoToNextState(new StateTransition(TemperatureControlState.Unknown, TemperatureControlState.Off));
        }
    }
}
