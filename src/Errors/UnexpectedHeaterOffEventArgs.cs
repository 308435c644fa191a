/*
 * Describes a heater output found off by key, channel, temperature and shutdown temperature, and
 * builds the exception reported for it.
 */
namespace PrisaDex.Errors
{
    using System;

    public class UnexpectedHeaterOffEventArgs : EventArgs
    {
        public UnexpectedHeaterOffEventArgs(string key, string channel, double temperature, double shutdownTemperature)
        {
            this.Key = key;
            this.Channel = channel;
            this.Temperature = temperature;
            this.ShutdownTemperature = shutdownTemperature;
        }

        public string Key { get; }

        public string Channel { get; }

        public double Temperature { get; }

        public double ShutdownTemperature { get; }

        public UnexpectedHeaterOffException GetException()
        {
            string message = $"'{Key}' heater (output {Channel}) was";
            // A temperature within 2.0 of the shutdown limit, or above it, is reported as a limit
            // shutdown. Example: limit 320 and temperature 318.5 give 1.5, which is less than 2.0.
            // A temperature of 310 gives 10 and the plain message.
            if (ShutdownTemperature - Temperature < 2.0)
            {
                message += $" shut down because temperature exceeded the limit ({ShutdownTemperature}[K]).";
            }
            else
            {
                message += " unexpectedly shut down.";
            }

            // Temperature and ShutdownTemperature are passed on unchanged to the exception's
            // preferred-units properties.
            return new UnexpectedHeaterOffException(
                message,
                Key,
                Channel,
                Temperature,
                ShutdownTemperature);
        }
    }
}
