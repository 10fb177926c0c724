/*
 * Reads an IES photometric file (LM-63): the format line, [KEYWORD] value lines, the TILT block,
 * then the numeric block with the lamp data, the vertical and horizontal angles and one candela
 * value per angle pair. Angle positions are fractional indices into the angle lists, and
 * InterpolateBilinear samples the candela table at such a pair of positions; a position outside
 * the measured range (-1) gives 0. Type C horizontal angles measured over 0-90 or 0-180 degrees
 * are mirrored to cover the full circle, and a single angle means a rotationally symmetric lamp.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public class IESReader
{
    private readonly Dictionary<string, string> keywords = new Dictionary<string, string>();
    private float[] verticalAngles;
    private float[] horizontalAngles;
    private float[,] candelas; // [horizontal, vertical]

    public string FileFormatVersion { get; private set; }
    /// <summary>
    /// Lumens of all lamps together, or -1 when the file gives absolute photometry.
    /// </summary>
    public float TotalLumens { get; private set; }
    public float MaxCandelas { get; private set; }
    /// <summary>
    /// 1 is Type C, 2 Type B, 3 Type A.
    /// </summary>
    public int PhotometricType { get; private set; }

    /// <summary>
    /// Returns null on success, otherwise the reason the data could not be read.
    /// </summary>
    public string ReadFromStream(StreamReader reader)
    {
        var line = reader.ReadLine();
        if (line == null)
            return "The IES data is empty.";
        FileFormatVersion = line.StartsWith("IESNA") ? line.Substring(line.IndexOf(':') + 1).Trim() : "LM-63-1986";

        string tilt = null;
        while (tilt == null && (line = reader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.StartsWith("TILT="))
                tilt = line.Substring(5).Trim();
            else if (line.StartsWith("[") && line.IndexOf(']') > 0)
            {
                int end = line.IndexOf(']');
                keywords[line.Substring(1, end - 1)] = line.Substring(end + 1).Trim();
            }
        }
        if (tilt == null)
            return "The IES data has no TILT line.";

        var numbers = new List<float>();
        foreach (var token in reader.ReadToEnd().Split(new[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (!float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return "Invalid number in the IES data: " + token;
            numbers.Add(value);
        }

        int pos = 0;
        // TILT=INCLUDE brings the lamp geometry, a count and that many angles and factors.
        if (tilt == "INCLUDE" && numbers.Count > 1)
            pos = 2 + 2 * (int)numbers[1];
        if (numbers.Count < pos + 13)
            return "The IES data is too short.";

        int numLamps = (int)numbers[pos];
        float lumensPerLamp = numbers[pos + 1];
        float multiplier = numbers[pos + 2] * numbers[pos + 10] * numbers[pos + 11];
        int numVertical = (int)numbers[pos + 3];
        int numHorizontal = (int)numbers[pos + 4];
        PhotometricType = (int)numbers[pos + 5];
        pos += 13;
        if (numVertical < 1 || numHorizontal < 1 || numbers.Count < pos + numVertical + numHorizontal + numVertical * numHorizontal)
            return "The IES data does not hold all its angles and candela values.";

        TotalLumens = lumensPerLamp < 0 ? -1f : lumensPerLamp * numLamps;
        verticalAngles = numbers.GetRange(pos, numVertical).ToArray();
        horizontalAngles = numbers.GetRange(pos + numVertical, numHorizontal).ToArray();
        pos += numVertical + numHorizontal;
        candelas = new float[numHorizontal, numVertical];
        MaxCandelas = 0;
        for (int h = 0; h < numHorizontal; h++)
            for (int v = 0; v < numVertical; v++)
            {
                candelas[h, v] = numbers[pos++] * multiplier;
                MaxCandelas = Math.Max(MaxCandelas, candelas[h, v]);
            }
        return null;
    }

    public string GetKeywordValue(string keyword)
    {
        return keywords.TryGetValue(keyword, out var value) ? value : "";
    }

    public float ComputeTypeCHorizontalAnglePosition(float angle)
    {
        float last = horizontalAngles[horizontalAngles.Length - 1];
        angle = ((angle % 360) + 360) % 360;
        if (last == 0)
            return 0;
        if (last <= 90)
        {
            if (angle > 180) angle = 360 - angle;
            if (angle > 90) angle = 180 - angle;
        }
        else if (last <= 180 && angle > 180)
            angle = 360 - angle;
        return Position(horizontalAngles, Math.Min(angle, last));
    }

    public float ComputeVerticalAnglePosition(float angle)
    {
        return Position(verticalAngles, angle);
    }

    public float InterpolateBilinear(float horizontalPosition, float verticalPosition)
    {
        if (horizontalPosition < 0 || verticalPosition < 0)
            return 0;
        int h0 = (int)horizontalPosition, v0 = (int)verticalPosition;
        int h1 = Math.Min(h0 + 1, horizontalAngles.Length - 1), v1 = Math.Min(v0 + 1, verticalAngles.Length - 1);
        float th = horizontalPosition - h0, tv = verticalPosition - v0;
        float a = candelas[h0, v0] + (candelas[h0, v1] - candelas[h0, v0]) * tv;
        float b = candelas[h1, v0] + (candelas[h1, v1] - candelas[h1, v0]) * tv;
        return a + (b - a) * th;
    }

    /// <summary>
    /// Fractional index of angle in the ascending list: 45 in {0, 30, 60} gives 1.5. An angle
    /// outside the list's range gives -1.
    /// </summary>
    static float Position(float[] angles, float angle)
    {
        if (angle < angles[0] || angle > angles[angles.Length - 1])
            return -1;
        for (int i = 0; i < angles.Length - 1; i++)
            if (angle <= angles[i + 1])
                return angles[i + 1] > angles[i] ? i + (angle - angles[i]) / (angles[i + 1] - angles[i]) : i;
        return angles.Length - 1;
    }
}
