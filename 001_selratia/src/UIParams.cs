/*
 * Observable setting values. UIParam holds a value and its default and raises OnChange only when a
 * new value differs. UIEnumParam stores an enum inside an int UIParam so that int-based controls
 * can bind to it. Both implement ISetting with string serialization, and ParamFormatters turn
 * seconds into clock text for labels.
 */
using System;
using selratia.settings;
using Unity.Mathematics;
using UnityEngine;
using Settings = selratia.settings;


public class UIParam<T> : ISetting
{
    private readonly T defaultValue;
    private T value;

    public Action<T> OnChange;
    
    public T Value
    {
        get => value;
        set => SetValue(value);
    }
    
    public UIParam(T defaultValue)
    {
        this.defaultValue = defaultValue;
        this.value = defaultValue;
    }

    public T GetValue()
    {
        return this.value;
    }

    public void SetValue(T newValue)
    {
        // Compares by calling Equals on the current value, which therefore must not be null here.
        if (!this.value.Equals(newValue))
        {
            this.value = newValue;
            OnChange?.Invoke(newValue);
        }
    }

    /// <summary>
    /// Usable only when T is float; the casts through object throw otherwise. Changes of 1e-6 or
    /// less are ignored, so 0.5 to 0.5000005 raises no event. For UIParam&lt;float&gt;, callers
    /// passing a float bind here rather than to SetValue(T), because C# prefers the overload whose
    /// parameter is not built from T.
    /// </summary>
    public void SetValue(float newValue)
    {
        if (Mathf.Abs(newValue - (float)(object)value) > 0.000001)
        {
            value = (T)(object)newValue;
            OnChange?.Invoke(value);
        }
    }

    public UIParam<string> ToStringListener()
    {
        var res = new UIParam<string>(this.Value.ToString());
        // Listeners on the returned param receive each new string, but its Value stays at the text
        // it was created with.
        this.OnChange += newVal => { res.OnChange?.Invoke(newVal.ToString()); };
        return res;
    }

    public UIParam<string> ToStringListener(Func<T, string> formatter = null)
    {
        var res = new UIParam<string>(this.Value.ToString());
        this.OnChange += newVal => { res.OnChange?.Invoke(formatter(newVal)); };
        return res;
    }

    public string Serialize()
    {
        return value.ToString();
    }

    public void Deserialize(string newValue)
    {
        // Converts the text to T with Convert.ChangeType and goes through SetValue, so an
        // unchanged value raises no event.
        SetValue((T)System.Convert.ChangeType(newValue, typeof(T)));
    }

    public void ResetToDefault()
    {
        this.SetValue(this.defaultValue);
    }
}
public class UIEnumParam<T> : ISetting where T : Enum
{
    public UIParam<int> IntParam = new UIParam<int>(0);

    public Action<T> OnChange;
    
    private readonly T defaultValue;
    
    private readonly int NumNamesInEnum = Enum.GetNames(typeof(T)).Length;

    public UIEnumParam(T defaultValue)
    {
        this.defaultValue = defaultValue;
        var val = ToInt(defaultValue);
        // Set before the subscription below, so construction raises no enum OnChange.
        IntParam.SetValue(val);
        IntParam.OnChange += (newValue) =>
            OnChange?.Invoke(FromInt(newValue));
    }

    public void SetValue(T newValue)
    {
        var val = ToInt(newValue);
        if (val != IntParam.Value)
            IntParam.SetValue(ToInt(newValue));
    }

    public T Value
    {
        get => FromInt(IntParam.Value);
        set => SetValue(value);
    }
    public string Serialize()
    {
        return ToInt(Value).ToString();
    }

    public void Deserialize(string newValue)
    {
        // Enum.Parse accepts a name or a number, so the number Serialize writes reads back: "2"
        // becomes the member with value 2.
        SetValue((T)Enum.Parse(typeof(T), newValue));
    }

    public void ResetToDefault()
    {
        this.SetValue(this.defaultValue);
    }

    private int ToInt(T v)
    {
        return ((int)(object) v);
    }
    
    private T FromInt(int v)
    {
        var vi = (int) v;
        // Values outside 0 to count−1 become default: with three names, 5 maps to default(T). This
        // relies on the members being numbered from zero without gaps.
        return ((vi < 0 || vi > NumNamesInEnum - 1)) ? default : (T)(object)vi;
    }
}




public class ParamFormatters
{
    
    public static string TimeInterval(float seconds)
    {
        // Rounds to whole seconds, and mm drops the hours, so 3725 s shows "02:05".
        TimeSpan ts = new TimeSpan(0, 0, 0, (int)Mathf.Round(seconds));
        
        return ts.ToString(@"mm\:ss");
    }
    
    public static Func<float, string> AnimationTime(UIParam<float> totalTimeParam)
    {
        return (seconds) =>
        {
            TimeSpan ts = new TimeSpan(0, 0, 0, (int)Mathf.Round(seconds));

            // Switches to hh:mm:ss only when the total exceeds 3600 s; with a total of 4000, 3725
            // s shows "01:02:05".
            return totalTimeParam.Value > 3600 ? ts.ToString(@"hh\:mm\:ss") : ts.ToString(@"mm\:ss");
        };
    }
}
