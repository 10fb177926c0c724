/*
 * These tests check that SettingsSerializer saves named ISetting values to a file and that Load
 * writes them back into params. Load only changes params whose names are in the file, and a
 * missing file leaves every value as it was. A truncated file makes Load throw, and a later Save
 * replaces the file whole.
 */
using System.Collections.Generic;
using System.IO;
using selratia.settings;
using Xunit;

public class SettingsSerializerTests
{
    enum Mode { A, B, C }

    [Fact]
    public void SavedSettingsLoadBackIntoTheirParams()
    {
        var exposure = new UIParam<float>(0f) { Value = 1.5f };
        var mode = new UIEnumParam<Mode>(Mode.A) { Value = Mode.C };
        // GetTempFileName creates an empty file, and Save writes over it.
        var file = Path.GetTempFileName();
        new SettingsSerializer().Save(file, new Dictionary<string, ISetting> { ["exposure"] = exposure, ["mode"] = mode });

        var exposure2 = new UIParam<float>(0f);
        var mode2 = new UIEnumParam<Mode>(Mode.A);
        // The key "other" was never saved, so Load finds no entry for it and its initial 7 stays.
        var untouched = new UIParam<int>(7);
        new SettingsSerializer().Load(file, new Dictionary<string, ISetting> { ["exposure"] = exposure2, ["mode"] = mode2, ["other"] = untouched });

        Assert.Equal(1.5f, exposure2.Value);
        Assert.Equal(Mode.C, mode2.Value);
        Assert.Equal(7, untouched.Value);
    }

    [Fact]
    public void MissingFileKeepsCurrentValues()
    {
        var p = new UIParam<float>(2f);
        new SettingsSerializer().Load(Path.Combine(Path.GetTempPath(), "no-such-settings.xml"), new Dictionary<string, ISetting> { ["p"] = p });
        Assert.Equal(2f, p.Value);
    }

    [Fact]
    public void AFileThatFailsToLoadIsSavedOver()
    {
        var file = Path.GetTempFileName();
        // The XML stops after the opening entries element, so it cannot parse. ThrowsAny accepts
        // any exception type.
        File.WriteAllText(file, "<vision-settings version=\"1.0.0\"><entries>");
        var p = new UIParam<float>(0f);
        var settings = new Dictionary<string, ISetting> { ["p"] = p };
        Assert.ThrowsAny<System.Exception>(() => new SettingsSerializer().Load(file, settings));
        p.Value = 1.5f;
        // Reloading 1.5 into a fresh param shows this Save replaced the broken content rather than
        // failing on it.
        new SettingsSerializer().Save(file, settings);
        var p2 = new UIParam<float>(0f);
        new SettingsSerializer().Load(file, new Dictionary<string, ISetting> { ["p"] = p2 });
        Assert.Equal(1.5f, p2.Value);
    }
}
