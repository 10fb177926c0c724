namespace selratia.settings
{
    /// <summary>
    /// A value that SettingsSerializer persists as a string.
    /// </summary>
    public interface ISetting
    {
        string Serialize();
        void Deserialize(string value);
    }
}
