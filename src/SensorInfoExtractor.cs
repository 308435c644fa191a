/*
 * Builds a list describing input channels once and answers lookups against it by channel or access
 * key. Entries come first from the loops' inputs, then from the standalone inputs, and last from
 * each remaining available channel, whose type and curve are queried from the instrument. The list
 * is built on the first read of SensorInfo and reused afterwards, so later instrument or
 * configuration changes are not seen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MCSPlatformCommon.Communicators;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex
{
    public class SensorInfoExtractor : ISensorInfoExtractor
    {
        private readonly IInTypeQuery inTypeQuery;
        private readonly ICurveQuery curveQuery;
        private readonly ITemperatureControllerConfiguration temperatureControllerConfiguration;
        private readonly IInputChannelValidator inputChannelValidator;
        private IReadOnlyList<SensorInfo> sensorInfo;

        public SensorInfoExtractor(IInTypeQuery inTypeQuery, ICurveQuery curveQuery,
            ITemperatureControllerConfiguration temperatureControllerConfiguration,
            IInputChannelValidator inputChannelValidator)
        {
            this.inTypeQuery = inTypeQuery;
            this.curveQuery = curveQuery;
            this.temperatureControllerConfiguration = temperatureControllerConfiguration;
            this.inputChannelValidator = inputChannelValidator;
        }

        public IReadOnlyList<SensorInfo> SensorInfo => sensorInfo ?? (sensorInfo = ExtractSensorInfo());

        public SensorInfo GetSensorInfoByInputChannel(string inputChannel, bool throwIfSensorUnitsOrNoCurve = false)
        {
            // FirstOrDefault returns the first entry for the channel, so a loop's entry wins over
            // a standalone input on the same channel. Null comes back when no entry matches.
            var sensorInfo = SensorInfo.FirstOrDefault(s => s.Channel == inputChannel);
            // Units are checked before the curve, so a channel that fails both reports sensor
            // units.
            if (throwIfSensorUnitsOrNoCurve)
            {
                ThrowIfSensorUnits(sensorInfo);
                ThrowIfNoCurve(sensorInfo);
            }

            return sensorInfo;
        }

        public SensorInfo GetSensorInfoByAccessKey(string accessKey)
        {
            return SensorInfo.FirstOrDefault(s => s.AccessKey == accessKey);
        }

        private static void ThrowIfNoCurve(SensorInfo sensorInfo)
        {
            // A curve number of 0 is treated as no curve.
            if (sensorInfo.CurveNumber == 0)
            {
                var message = $"Cannot read temperature because no curve is associated with the channel '{sensorInfo.Channel}'.";
                throw new InvalidInstrumentConfigurationException("PrisaDex336", message);
            }
        }

        private static void ThrowIfSensorUnits(SensorInfo sensorInfo)
        {
            if (sensorInfo.PreferredUnits == TemperatureUnits.SensorUnits)
            {
                throw new NotSupportedException($"Cannot read temperature because the channel '{sensorInfo.Channel}' is configured for sensor units.");
            }
        }

        private IReadOnlyList<SensorInfo> ExtractSensorInfo()
        {
            var sensorInfo = new List<SensorInfo>();
            // A copy is taken so configured channels can be removed from it without changing the
            // validator's list.
            var availableChannels = new List<string>(inputChannelValidator.AvailableChannels);

            foreach (var loop in temperatureControllerConfiguration.Loops)
            {
                var input = loop.Value.Input;
                // The entry whose key equals the configured sample loop is the default, and
                // configured entries keep their key as the access key.
                var info = new SensorInfo
                {
                    Channel = input.Channel,
                    PreferredUnits = input.PreferredUnits,
                    SensorType = input.SensorType,
                    CurveNumber = input.CurveNumber,
                    AccessKey = loop.Key,
                    IsDefault = loop.Key == temperatureControllerConfiguration.SampleLoop
                };
                // List.Remove drops one occurrence, so a configured channel is not queried again
                // below. A channel used by several entries still gets one entry per use.
                availableChannels.Remove(input.Channel);
                sensorInfo.Add(info);
            }
            
            foreach (var inputKeyPair in temperatureControllerConfiguration.Inputs)
            {
                var input = inputKeyPair.Value;
                var info = new SensorInfo
                {
                    Channel = input.Channel,
                    PreferredUnits = input.PreferredUnits,
                    SensorType = input.SensorType,
                    CurveNumber = input.CurveNumber,
                    AccessKey = inputKeyPair.Key,
                    IsDefault = inputKeyPair.Key == temperatureControllerConfiguration.SampleLoop
                };
                availableChannels.Remove(input.Channel);
                sensorInfo.Add(info);
            }

            // Only channels that no configuration entry claimed are sent to the instrument, with
            // two queries each. These entries get an empty access key and are never the default.
            foreach (var channel in availableChannels)
            {
                var input = inTypeQuery.QueryInType(channel);
                var info = new SensorInfo
                {
                    Channel = channel,
                    PreferredUnits = input.PreferredUnits,
                    SensorType = input.SensorType,
                    CurveNumber = curveQuery.QueryCurveNumber(channel),
                    AccessKey = string.Empty,
                    IsDefault = false
                };
                sensorInfo.Add(info);
            }

            // The list is wrapped read-only so callers cannot change the cached list.
            return new ReadOnlyCollection<SensorInfo>(sensorInfo);
        }
    }
}
