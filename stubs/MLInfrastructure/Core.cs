// Stand-in for the maker's infrastructure library (PrisaDex.MLInfrastructure): temperatures and
// their units, approximate comparison, enum descriptions, JSON files, fluent validators.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using FluentValidation;
using Newtonsoft.Json;
using PrisaDex.MLInfrastructure.Enums;

namespace PrisaDex.MLInfrastructure
{
    /// <summary>Marks the members a user script may call.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Method)]
    public class ScriptableAttribute : Attribute
    {
    }

    /// <summary>A temperature value with its units; equal by value and units.</summary>
    [DataContract(Namespace = "")]
    public class Temperature
    {
        public Temperature()
        {
        }

        public Temperature(double value, TemperatureUnits units)
        {
            Value = value;
            Units = units;
        }

        [DataMember]
        public double? Value { get; set; }

        [DataMember]
        public TemperatureUnits Units { get; set; }

        public static Temperature Kelvin(double value) => new Temperature(value, TemperatureUnits.Kelvin);

        public static Temperature Celsius(double value) => new Temperature(value, TemperatureUnits.Celcius);

        public static Temperature Create(double value, TemperatureUnits units) => new Temperature(value, units);

        public Temperature ConvertTo(TemperatureUnits units) =>
            new Temperature(Value.HasValue ? Units.ConvertTo(units, Value.Value) : double.NaN, units);

        public override bool Equals(object obj) => obj is Temperature other && Nullable.Equals(Value, other.Value) && Units == other.Units;

        public override int GetHashCode() => HashCode.Combine(Value, Units);

        public override string ToString() => $"{Value?.ToString(CultureInfo.CurrentCulture)} {Units.GetDescription()}";
    }

    public static class MathHelper
    {
        /// <summary>True when a and b differ by less than one unit in the given decimal digit.</summary>
        public static bool AreEqual(this double a, double b, int precisionDigits = 3)
        {
            return a.Equals(b) || Math.Abs(a - b) < Math.Pow(10, -precisionDigits);
        }
    }

    public static class EnumExtensions
    {
        /// <summary>The member's Description attribute, else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }

    /// <summary>Reads and writes data-contract objects as JSON files.</summary>
    public static class JsonSerializer<T>
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented
        };

        public static T CreateFromFile(string path) => JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Settings);

        public static void SaveToFile(T value, string path) => File.WriteAllText(path, JsonConvert.SerializeObject(value, typeof(T), Settings));
    }

    public abstract class FluentValidator<T> : AbstractValidator<T>
    {
    }
}

namespace PrisaDex.MLInfrastructure.Enums
{
    /// <summary>Temperature units, numbered as the instrument numbers them.</summary>
    public enum TemperatureUnits
    {
        [Description("K")] Kelvin = 1,
        [Description("K")] K = Kelvin,
        [Description("°C")] Celcius = 2,
        [Description("°C")] Celsius = Celcius,
        [Description("Sensor units")] SensorUnits = 3
    }

    public static class TemperatureUnitsExtensions
    {
        public static double ConvertToSi(this TemperatureUnits units, double value) => units.ConvertTo(TemperatureUnits.Kelvin, value);

        public static double ConvertTo(this TemperatureUnits from, TemperatureUnits to, double value)
        {
            if (from == to)
            {
                return value;
            }
            if (from == TemperatureUnits.SensorUnits || to == TemperatureUnits.SensorUnits)
            {
                throw new NotSupportedException("Sensor units cannot be converted to a temperature.");
            }
            return from == TemperatureUnits.Kelvin ? value - 273.15 : value + 273.15;
        }
    }

    public enum OnOff
    {
        Off = 0,
        On = 1
    }

    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }
}
