/*
 * Lists and loads the preinstalled temperature-controller configurations, stored as JSON files in
 * a folder the product supplies when this service is constructed. AvailableConfigurationFileNames
 * rebuilds its list from disk on every read, so it shows files added or removed since the last
 * read. LoadConfigurationFile turns a listed name back into a path and deserializes that file into
 * Ls336Settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrisaDex.MCSPlatform.Interfaces;
using PrisaDex.MLInfrastructure;
namespace PrisaDex.Services
{
    public class Ls336ConfigurationDataService : ILs336ConfigurationDataService
    {
        private const string ConfigurationFileExtension = "json";
        private const string ConfigurationDoesNotExist = "{0} does not exist";
        private readonly string folderPath;
        /// <summary>
        /// The same list instance is cleared and refilled on each refresh, so a reference a caller
        /// kept from an earlier read changes contents on the next read.
        /// </summary>
        private List<string> availableConfigFileNames;

        public Ls336ConfigurationDataService(IProduct product)
        {
            this.folderPath = product.PreInstalledTemperaturePlatformConfigurationsDirectory;
            // Must come before the refresh, which clears this list rather than creating one.
            this.AvailableConfigurationFileNames = new List<string>();
            this.RefreshAvailableConfigurationFileNames();
        }

        public string FileExtension => ConfigurationFileExtension;

        public List<string> AvailableConfigurationFileNames
        {
            get
            {
                this.RefreshAvailableConfigurationFileNames();
                return this.availableConfigFileNames;
            }

            private set
            {
                this.availableConfigFileNames = value;
            }
        }

        public Ls336Settings LoadConfigurationFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("fileName argument must not be null or empty.");
            }

            // ".json" is appended here, so callers pass the bare name as listed; for example, "A"
            // resolves to "A.json" in the folder.
            var filePath = Path.Combine(folderPath, fileName + ".json");
            if (!File.Exists(filePath))
            {
                throw new ArgumentException(string.Format(ConfigurationDoesNotExist, filePath));
            }

            return JsonSerializer<Ls336Settings>.CreateFromFile(filePath);
        }

        private void RefreshAvailableConfigurationFileNames()
        {
            string extension = ".json";
            var folder = new DirectoryInfo(this.folderPath);
            // A file matches when ".json" appears anywhere in its name, and every occurrence is
            // removed, so "a.json.bak" is listed as "a.bak".
            var fileNamesWithExtension = folder.GetFiles()
                                               .Where(file => file.Name.Contains(extension))
                                               .Select(file => file.Name.Replace(extension, string.Empty))
                                               .ToList();

            this.availableConfigFileNames.Clear();
            foreach (var fileName in fileNamesWithExtension)
            {
                this.availableConfigFileNames.Add(fileName);
            }
        }
    }
}
