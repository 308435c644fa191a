/*
 * Carries a loop key, output channel and heater status from a detector to subscribers.
 * GetException turns them into a HeaterException whose message also includes the status
 * description.
 */
namespace PrisaDex.Errors
{
    using System;
    using MLInfrastructure;
    
    public class HeaterErrorEventArgs : EventArgs
    {
        public HeaterErrorEventArgs(string key, string channel, HeaterStatus heaterStatus)
        {
            this.Key = key;
            this.Channel = channel;
            this.HeaterStatus = heaterStatus;
        }

        public string Key { get; }

        public string Channel { get; }

        public HeaterStatus HeaterStatus { get; }

        public HeaterException GetException()
        {
            // The same three values go both into the message text and onto the exception's
            // properties.
            string message = $"'{this.Key}' heater (output {this.Channel}) failed ({this.HeaterStatus.GetDescription()}).";
            return new HeaterException(message, this.Key, this.Channel, this.HeaterStatus);
        }
    }
}
