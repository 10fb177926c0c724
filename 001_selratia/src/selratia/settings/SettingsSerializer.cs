/*
 * Persists named settings as XML. Save writes one entry per dictionary key, holding the key and
 * the string from Serialize; Load reads such a document and feeds each stored string back through
 * Deserialize. Entries whose name is not a key in the dictionary are skipped, and keys absent from
 * the file keep their current values.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

namespace selratia.settings
{
    [XmlRoot("vision-settings")]
    public class Settings
    {
        [XmlAttribute("version")]
        public string Version = "1.0.0";

        [XmlArray("entries")]
        [XmlArrayItem("entry")]
        public SettingsItem[] items;

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create the object when loading.
        /// </summary>
        public Settings()
        { }

        public Settings(int numParams)
        {
            // Sized exactly to the dictionary, so Save fills every slot.
            items = new SettingsItem[numParams];
        }
    }

    public class SettingsSerializer
    {
        private XmlSerializer serializer = new XmlSerializer(typeof(Settings));

        public void Save(string file, Dictionary<string, ISetting> persistedParams)
        {
            FileStream settingsStream;
            try
            {
                // FileMode.Create truncates an existing file; if opening fails, the error is
                // logged and nothing is written.
                settingsStream = File.Open(file, FileMode.Create);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Could not open settings file '" + file + "' for writing with error '" + e.Message + "'");
                return;
            }
            try
            {
                Save(settingsStream, persistedParams);
            }
            finally
            {
                settingsStream.Close();
            }
        }
        public void Save(Stream stream, Dictionary<string, ISetting> persistedParams)
        {
            Settings options = new Settings(persistedParams.Count);

            var i = 0;
            foreach (var item in persistedParams)
            {
                options.items[i++] = new SettingsItem
                {
                    Name = item.Key,
                    Value = item.Value.Serialize(),
                };
            }
            serializer.Serialize(stream, options);
        }
        public void Load(string file, Dictionary<string, ISetting> persistedParams)
        {
            // A missing file is not an error, and the settings keep their current values.
            if (!File.Exists(file))
            {
                UnityEngine.Debug.Log("Provided setting file '" + file + "' does not exist yet");
                return;
            }

            FileStream settingsStream = File.Open(file, FileMode.Open);
            try
            {
                Load(settingsStream, persistedParams);
            }
            finally
            {
                settingsStream.Close();
            }
        }

        public void Load(Stream stream, Dictionary<string, ISetting> persistedParams)
        {
            Settings options;
            // Prohibits DTDs and resolves no external references while reading.
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                options = (Settings)serializer.Deserialize(reader);
            }
            foreach (var item in options.items)
            {
                if (persistedParams.ContainsKey(item.Name))
                {
                    persistedParams[item.Name].Deserialize(item.Value);
                }
            }
        }
    }
}
