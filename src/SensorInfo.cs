using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;


namespace PrisaDex
{
     /// <summary>
     /// Describes one input sensor: its channel, type, curve, units, access key and whether it is
     /// the default. Every member except AccessKey is marked Scriptable.
     /// </summary>
     [Scriptable]
     public class SensorInfo
     {
         [Scriptable] public TemperatureUnits PreferredUnits { get; set; }

         [Scriptable] public string SensorType { get; set; }

         [Scriptable] public string Channel { get; set; }

         [Scriptable] public int CurveNumber { get; set; }

         public string AccessKey { get; set; }

         [Scriptable] public bool IsDefault { get; set; }
     }
}
