// Stand-in for the host platform's device and interface settings (MCSPlatformCommon.Settings).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MCSPlatformCommon.Drivers;
using PrisaDex.MLInfrastructure.Models;
using Prism.Regions;

namespace MCSPlatformCommon.Settings
{
    /// <summary>
    /// A device's saved settings: its name, the interfaces it supports and the one in use. The
    /// simulator interface is always available, under the name "Simulator".
    /// </summary>
    [DataContract(Namespace = "")]
    public abstract class DeviceSettings : ModelBase
    {
        protected DeviceSettings()
        {
            SupportedInterfaces = new List<InterfaceSettings>();
            Simulator = new SimulatorSettings();
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ModelNumber { get; set; }

        [DataMember]
        public string InstrumentSignature { get; set; }

        public virtual string IdQuery => "*IDN?";

        [DataMember]
        public string CommunicationLoggerName { get; set; }

        [DataMember]
        public string CurrentInterface { get; set; }

        [DataMember]
        public string DefaultRealInterface { get; set; }

        [DataMember]
        public ICollection<InterfaceSettings> SupportedInterfaces { get; set; }

        [DataMember]
        public SimulatorSettings Simulator { get; set; }

        public InterfaceSettings CurrentInterfaceSettings =>
            CurrentInterface == Simulator.Name ? Simulator : SupportedInterfaces.FirstOrDefault(settings => settings.Name == CurrentInterface);

        public virtual string HelpTarget => string.Empty;

        public virtual string HelpContext => string.Empty;

        public abstract DriverCategory DriverCategory { get; }

        /// <summary>A new instance from CreateNewSettings with this instance's base fields.</summary>
        public virtual DeviceSettings Copy()
        {
            var copy = CreateNewSettings();
            copy.Name = Name;
            copy.ModelNumber = ModelNumber;
            copy.InstrumentSignature = InstrumentSignature;
            copy.CommunicationLoggerName = CommunicationLoggerName;
            copy.CopySupportedInterfacesFrom(this);
            copy.CurrentInterface = CurrentInterface;
            copy.DefaultRealInterface = DefaultRealInterface;
            return copy;
        }

        public void CopySupportedInterfacesFrom(DeviceSettings other)
        {
            SupportedInterfaces = other.SupportedInterfaces.ToList();
            Simulator = other.Simulator;
        }

        public virtual void ShowProperties(IRegionManager regionManager, DeviceSettings deviceSettings)
        {
        }

        protected abstract DeviceSettings CreateNewSettings();

        public override bool Equals(object obj) =>
            obj is DeviceSettings other && Name == other.Name && ModelNumber == other.ModelNumber && InstrumentSignature == other.InstrumentSignature
            && CurrentInterface == other.CurrentInterface && DefaultRealInterface == other.DefaultRealInterface;

        public override int GetHashCode() => (Name ?? string.Empty).GetHashCode();
    }

    /// <summary>How a device is reached; Name is what DeviceSettings.CurrentInterface selects.</summary>
    [DataContract(Namespace = "")]
    public abstract class InterfaceSettings
    {
        public abstract string Name { get; }

        public virtual string ConnectionString => Name;

        [DataMember]
        public int RecoveryTimeInMilliseconds { get; set; }

        [DataMember]
        public string CommunicationLoggerName { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SimulatorSettings : InterfaceSettings
    {
        public override string Name => "Simulator";
    }

    [DataContract(Namespace = "")]
    public abstract class RealInterfaceSettings : InterfaceSettings
    {
        [DataMember]
        public bool DisableTerminationSettingsChanges { get; set; }

        [DataMember]
        public int TerminationCharacter { get; set; }

        [DataMember]
        public bool TerminationCharacterEnabled { get; set; }

        [DataMember]
        public int TimeoutInMilliseconds { get; set; }
    }

    [DataContract(Namespace = "")]
    public class GpibSettings : RealInterfaceSettings
    {
        public override string Name => "Gpib";

        public override string ConnectionString => $"GPIB{Board}::{Address}::INSTR";

        [DataMember]
        public ushort Board { get; set; }

        [DataMember]
        public ushort Address { get; set; }
    }

    [DataContract(Namespace = "")]
    public class SerialSettings : RealInterfaceSettings
    {
        public override string Name => "Serial";

        public override string ConnectionString => $"{Port}::INSTR";

        [DataMember]
        public string Port { get; set; }

        [DataMember]
        public int BaudRate { get; set; }

        [DataMember]
        public short DataBits { get; set; }

        [DataMember]
        public Ivi.Visa.SerialStopBitsMode StopBits { get; set; }

        [DataMember]
        public Ivi.Visa.SerialParity Parity { get; set; }

        [DataMember]
        public bool DisableSerialSettingsChanges { get; set; }
    }

    [DataContract(Namespace = "")]
    public class TcpipSocketSettings : RealInterfaceSettings
    {
        public override string Name => "TcpipSocket";

        public override string ConnectionString => $"TCPIP{Board}::{IpAddress}::{Port}::SOCKET";

        [DataMember]
        public ushort Board { get; set; }

        [DataMember]
        public string IpAddress { get; set; }

        [DataMember]
        public ushort Port { get; set; }
    }

    [DataContract(Namespace = "")]
    public class NativeSerialSettings : InterfaceSettings
    {
        public NativeSerialSettings()
        {
        }

        public NativeSerialSettings(SerialSettings serialSettings)
        {
            Serial = serialSettings;
        }

        public override string Name => "NativeSerial";

        public override string ConnectionString => Serial?.Port;

        [DataMember]
        public SerialSettings Serial { get; set; }

        [DataMember]
        public bool DisableSerialSettingsChanges { get; set; }
    }

    [DataContract(Namespace = "")]
    public class NativeTcpipSocketSettings : InterfaceSettings
    {
        public NativeTcpipSocketSettings()
        {
        }

        public NativeTcpipSocketSettings(TcpipSocketSettings tcpipSocketSettings)
        {
            TcpipSocket = tcpipSocketSettings;
        }

        public override string Name => "NativeTcpipSocket";

        public override string ConnectionString => $"{TcpipSocket?.IpAddress}:{TcpipSocket?.Port}";

        [DataMember]
        public TcpipSocketSettings TcpipSocket { get; set; }
    }
}
