/*
 * Decides once whether the state machine should start in Unknown. The answer is true only when no
 * forced reset is configured and the instrument reports activity. It is cached on the first read,
 * so later reads neither query the instrument nor see configuration changes.
 */
namespace PrisaDex.StateMachines
{
    public class UnknownStateDeterminer : IUnknownStateDeterminer
    {
        private readonly IActivityChecker activityChecker;
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        /// <summary>
        /// Null means not yet computed; after the first read it holds the cached answer.
        /// </summary>
        private bool? shouldStartInUnknownState = null;

        public UnknownStateDeterminer(IActivityChecker activityChecker, ITemperatureControllerConfiguration temperatureControllerConfiguration)
        {
            this.activityChecker = activityChecker;
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
        }

        public bool ShouldStartInUnknownState
        {
            get
            {
                if (this.shouldStartInUnknownState != null)
                {
                    return (bool)this.shouldStartInUnknownState;
                }
                
                // ForceReset short-circuits the check, so the instrument is not queried at all
                // when a reset is forced.
                bool value = !this.temperatureControllerConfiguration.ForceReset && this.activityChecker.CheckIfInstrumentIsActive();
                this.shouldStartInUnknownState = value;
                return value;
            }
        }
    }
}
