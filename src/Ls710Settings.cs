/*
 * Builds a settings object that reuses the inherited settings but gives its own name, model
 * number, instrument signature, instrument name and help page.
 */
using System.Runtime.Serialization;
using MCSPlatformCommon.Settings;

namespace PrisaDex;

[DataContract(Namespace = "")]
public sealed class Ls710Settings : Ls336Settings
{
    public Ls710Settings()
    {
        Name = "Ls710";
        ModelNumber = "710";
        InstrumentSignature = "LSCI,MODEL710";
        SelectedConfiguration = DefaultSelectedConfiguration;
        InstrumentName = "PrisaDex710";
    }

    public override string HelpContext => "Ls710Settings.html";

    /// <summary>
    /// The new object runs the constructor above, so it gets these model values rather than the
    /// base class's.
    /// </summary>
    protected override DeviceSettings CreateNewSettings()
    {
        return new Ls710Settings();
    }
}
