/*
 * Estimates temperature drift as the slope of a least-squares line through the readings inside a
 * sliding time window. Each call evicts readings older than the window and adds the new one.
 * Running sums of time, time squared, temperature and time times temperature are kept in step with
 * parallel queues, so each reading costs constant work plus its evictions. Times are seconds since
 * construction. The slope is converted from degrees per second to degrees per minute.
 */
using System;
using System.Collections.Generic;

namespace PrisaDex.TemperatureMonitor
{
    public class LeastSquaresRegression : IDriftCalculator
    {
        /// <summary>
        /// x values are seconds since this moment. A reading stamped before construction gets a
        /// negative x, which the formula still handles.
        /// </summary>
        private readonly DateTime startTimestamp;
        private readonly double driftMeasurementSeconds;
        /// <summary>
        /// The five queues are kept in lockstep: every enqueue and dequeue touches all of them, so
        /// their heads always describe the same reading.
        /// </summary>
        private readonly Queue<InputReading> inputReadings = new Queue<InputReading>();
        private readonly Queue<double> timestamps = new Queue<double>();
        private readonly Queue<double> timestampsSquared = new Queue<double>();
        private readonly Queue<double> temperatures = new Queue<double>();
        private readonly Queue<double> crossProducts = new Queue<double>();
        
        private double sumTimestamps;
        private double sumTimestampSquared;
        private double sumTemperatures;
        private double sumCrossProduct;

        public LeastSquaresRegression(double driftMeasurementSeconds)
        {
            startTimestamp = DateTime.Now;
            this.driftMeasurementSeconds = driftMeasurementSeconds;
        }

        public double CalculateDrift(InputReading newReading)
        {
            double oldestTimestamp = 0.0;
            double oldestTimestampSquared = 0.0;
            double oldestTemperature = 0.0;
            double oldestCrossProduct = 0.0;

            // Every reading older than driftMeasurementSeconds is evicted, so after a long gap
            // the window starts again from the new reading.
            while (ExceedsMeasurementPeriod(newReading))
            {
                // The evicted values are added up; when nothing is evicted they stay zero, so the
                // subtractions below leave the sums unchanged.
                inputReadings.Dequeue();
                // Example with a 60 s window: with readings at 0 s and 30 s queued, a reading at
                // 61 s evicts the 0 s one because 61 > 60. The 30 s reading stays, since 31 is not
                // > 60.
                oldestTimestamp += timestamps.Dequeue();
                oldestTimestampSquared += timestampsSquared.Dequeue();
                oldestTemperature += temperatures.Dequeue();
                oldestCrossProduct += crossProducts.Dequeue();
            }

            inputReadings.Enqueue(newReading);

            var newTimestamp = newReading.Timestamp - startTimestamp;
            var totalNewTimestamp = newTimestamp.TotalSeconds;
            timestamps.Enqueue(totalNewTimestamp);
            // Each running sum has the evicted total subtracted and the new value added, so it
            // always covers just the queued readings.
            sumTimestamps -= oldestTimestamp;
            sumTimestamps += totalNewTimestamp;

            var newTimestampSquared = totalNewTimestamp * totalNewTimestamp;
            timestampsSquared.Enqueue(newTimestampSquared);
            sumTimestampSquared -= oldestTimestampSquared;
            sumTimestampSquared += newTimestampSquared;

            var newTemperature = newReading.TemperatureInPreferredUnits;
            temperatures.Enqueue(newTemperature);
            sumTemperatures -= oldestTemperature;
            sumTemperatures += newTemperature;

            var newCrossProduct = totalNewTimestamp * newTemperature;
            crossProducts.Enqueue(newCrossProduct);
            sumCrossProduct -= oldestCrossProduct;
            sumCrossProduct += newCrossProduct;

            return CalculateTemperatureDrift();
        }

        private double CalculateTemperatureDrift()
        {
            var n = inputReadings.Count;
            // n is at least 1 here because the new reading was just enqueued, and one point has no
            // slope. If every queued reading has the same timestamp, the denominator is 0 and the
            // double division yields infinity or NaN.
            if (n == 1)
            {
                return 0.0;
            }

            // Example: points (0 s, 20) and (60 s, 21) give n=2, sumX=60, sumX²=3600, sumY=41,
            // sumXY=1260. Numerator 2·1260−60·41=60, denominator 2·3600−3600=3600. The slope is
            // 1/60 degrees per second, which times 60 is 1 degree per minute.
            var temperatureDriftSecondsInDegrees =
                ((n * sumCrossProduct) - (sumTimestamps * sumTemperatures)) /
                ((n * sumTimestampSquared) - (sumTimestamps * sumTimestamps));

            return temperatureDriftSecondsInDegrees * 60.0;
        }

        private bool ExceedsMeasurementPeriod(InputReading newReading)
        {
            // The comparison is strictly greater, so a reading exactly driftMeasurementSeconds
            // older than the new one stays in the window.
            return GetDurationInSeconds(newReading) > driftMeasurementSeconds;
        }

        private double GetDurationInSeconds(InputReading newReading)
        {
            var oldestReading = GetOldestReading(newReading);
            var duration = newReading.Timestamp - oldestReading.Timestamp;
            return duration.TotalSeconds;
        }

        private InputReading GetOldestReading(InputReading newReading)
        {
            // With an empty queue the new reading is its own oldest, the duration is zero, and the
            // eviction loop stops.
            return inputReadings.Count > 0 ? inputReadings.Peek() : newReading;
        }
    }
}
