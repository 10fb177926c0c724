using System.Xml.Serialization;

namespace selratia.settings
{
    /// <summary>
    /// One entry of a settings file: the setting's name and its serialized value.
    /// </summary>
    public class SettingsItem
    {
        [XmlAttribute("name")]
        public string Name;

        [XmlText]
        public string Value;
    }
}
