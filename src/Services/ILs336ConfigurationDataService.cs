/*
 * Lists the available configuration file names, gives their extension, and loads one file by name
 * into Ls336Settings.
 */
using System.Collections.Generic;

namespace PrisaDex.Services
{
    public interface ILs336ConfigurationDataService
    {
        string FileExtension { get; }
        List<string> AvailableConfigurationFileNames { get; }
        Ls336Settings LoadConfigurationFile(string fileName);
    }
}
