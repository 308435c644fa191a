/*
 * Holds the outcome of one go-to-temperature run and writes it as a comma-separated row whose
 * columns line up with HeaderText. Temperatures are stored in the preferred units and converted to
 * kelvin only when the row is written, and durations go out as minutes. The settle criteria column
 * is whatever SettleCriteriaDomain's HeaderText and ToString produce, so those two must agree with
 * each other for the row to stay aligned.
 */
using System;
using System.Globalization;
using System.IO;
using PrisaDex.DomainControllers;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex
{
    public class GoToTemperatureResult
    {
        private const string Delimiter = ",";

        /// <summary>
        /// There are eleven fixed columns plus whatever SettleCriteriaDomain.HeaderText adds; a
        /// column added here must be added at the same position in ToString, including the
        /// setpoint-before-temperature order of the start and finish pairs.
        /// </summary>
        public static string HeaderText => "Configuration file" + Delimiter +
                                           "Start" + Delimiter +
                                           "Finish" + Delimiter +
                                           "Estimate[min]" + Delimiter +
                                           "Actual[min]" + Delimiter +
                                           "Start setpoint[K]" + Delimiter +
                                           "Start temperature[K]" + Delimiter +
                                           "Finish setpoint[K]" + Delimiter +
                                           "Finish temperature[K]" + Delimiter +
                                           SettleCriteriaDomain.HeaderText + Delimiter +
                                           "Timeout" + Delimiter +
                                           "Aborted";

        public string ConfigurationFilename { get; set; }

        public DateTime StartDateTime { get; set; }

        public DateTime FinishDateTime { get; set; }

        public TimeSpan EstimatedDuration { get; set; }

        public TimeSpan ActualDuration { get; set; }

        /// <summary>
        /// ToString converts each of the four temperature properties from this unit to kelvin, so
        /// it must be the unit those values were stored in.
        /// </summary>
        public TemperatureUnits PreferredUnits { get; set; }

        public double StartTemperatureInPreferredUnits { get; set; }

        public double StartSetpointInPreferredUnits { get; set; }

        public double FinishSetpointInPreferredUnits { get; set; }

        public double FinishTemperatureInPreferredUnits { get; set; }

        public SettleCriteriaDomain SettleCriteria { get; set; }

        public bool IsTimeout { get; set; }

        public bool IsAborted { get; set; }

        /// <summary>
        /// Booleans are written as True or False; a null SettleCriteria or file name writes an
        /// empty field, because concatenation treats null as empty, so the column count is kept.
        /// </summary>
        public override string ToString()
        {
            // The folder and extension are dropped, e.g. "cfg/Fast.json" becomes "Fast". Durations
            // are minutes to two decimals, e.g. 90 seconds writes 1.50, and numbers have a decimal
            // point whatever the culture. Dates use the current culture's general format. Nothing is quoted, so a file name must not contain a
            // comma.
            return string.Empty +
                   Path.GetFileNameWithoutExtension(ConfigurationFilename) + Delimiter +
                   StartDateTime.ToString("G") + Delimiter +
                   FinishDateTime.ToString("G") + Delimiter +
                   EstimatedDuration.TotalMinutes.ToString("F2", CultureInfo.InvariantCulture) + Delimiter +
                   ActualDuration.TotalMinutes.ToString("F2", CultureInfo.InvariantCulture) + Delimiter +
                   PreferredUnits.ConvertTo(TemperatureUnits.Kelvin, StartSetpointInPreferredUnits).ToString(CultureInfo.InvariantCulture) + Delimiter +
                   PreferredUnits.ConvertTo(TemperatureUnits.Kelvin, StartTemperatureInPreferredUnits).ToString(CultureInfo.InvariantCulture) + Delimiter +
                   PreferredUnits.ConvertTo(TemperatureUnits.Kelvin, FinishSetpointInPreferredUnits).ToString(CultureInfo.InvariantCulture) + Delimiter +
                   PreferredUnits.ConvertTo(TemperatureUnits.Kelvin, FinishTemperatureInPreferredUnits).ToString(CultureInfo.InvariantCulture) + Delimiter +
                   SettleCriteria + Delimiter +
                   IsTimeout + Delimiter +
                   IsAborted;
        }
    }
}
