/*
 * Holds one ButtonControl per viewer action and works out which actions share a key or button.
 * Subclasses assign every property in their constructor and then call initMaps. initMaps uses
 * reflection to group property names by shared control. The two public methods then rebind a group
 * by property name: activate copies one property's current control onto its original group, and
 * deactivate moves the other sharers of its current control onto the Y key so they stop firing.
 */
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem;

public abstract class ShortcutsKeys
{
    /// <summary>
    /// Keyed by control instance and written only in initMaps, so it keeps the bindings from
    /// construction time even after later rebinding.
    /// </summary>
    Dictionary<ButtonControl, List<string>> propertiesNameByBtnControll = new Dictionary<ButtonControl, List<string>>();
    /// <summary>
    /// Each value is the same list object as the group it belongs to in the first map, so every
    /// member of a group sees one shared list.
    /// </summary>
    Dictionary<string, List<string>> propertiesAndTheirCollisions = new Dictionary<string, List<string>>();
    public ButtonControl forward1 { get; protected set; }
    public ButtonControl backward1 { get; protected set; }
    public ButtonControl left1 { get; protected set; }
    public ButtonControl right1 { get; protected set; }
    public ButtonControl up1 { get; protected set; }
    public ButtonControl down1 { get; protected set; }
    public ButtonControl forward2 { get; protected set; }
    public ButtonControl backward2 { get; protected set; }
    public ButtonControl left2 { get; protected set; }
    public ButtonControl right2 { get; protected set; }
    public ButtonControl up2 { get; protected set; }
    public ButtonControl down2 { get; protected set; }
    public ButtonControl lookAround { get; protected set; }
    public ButtonControl lookAround1 { get; protected set; }
    public ButtonControl lookAround2 { get; protected set; }
    public ButtonControl changeFlyMode { get; protected set; }
    public ButtonControl resetEnvironment { get; protected set; }
    public ButtonControl orbit { get; protected set; }
    public ButtonControl panModifire { get; protected set; }
    public ButtonControl pan { get; protected set; }
    public ButtonControl zoomModifire { get; protected set; }
    public ButtonControl zoomModifire1 { get; protected set; }
    public ButtonControl zoom { get; protected set; }
    public ButtonControl increaseSpeedWhileFly { get; protected set; }
    public ButtonControl increaseSpeed { get; protected set; }
    public ButtonControl decreaseSpeed { get; protected set; }
    public ButtonControl changeSunModifirekey { get; protected set; }
    public ButtonControl changeSunDirection { get; protected set; }
    public ButtonControl changeSunIntensity { get; protected set; }
    public ButtonControl changeSunIndirectIntensity { get; protected set; }
    public ButtonControl manualUpdateIndirectLight { get; protected set; }
    public ButtonControl loadScene1 { get; protected set; }
    public ButtonControl loadScene2 { get; protected set; }
    public ButtonControl clearScene1 { get; protected set; }
    public ButtonControl clearScene2 { get; protected set; }
    public ButtonControl resetCamera { get; protected set; }
    public ButtonControl hideUI { get; protected set; }
    public ButtonControl measurementTool { get; protected set; }
    public ButtonControl measurementToolPointSelection { get; protected set; }


    /// <summary>
    /// The name must be a public property, otherwise GetProperty returns null and the call throws.
    /// The list includes the property itself, so that property is simply set to its own value.
    /// </summary>
    public void activateCollisionsOfProperty(string mainProppertyName)
    {
        ButtonControl mainBtnControl = (ButtonControl)this.GetType().GetProperty(mainProppertyName).GetValue(this, null);

        foreach (string propertyName in propertiesAndTheirCollisions[mainProppertyName])
        {
            this.GetType().GetProperty(propertyName).SetValue(this, mainBtnControl, null);
        }
    }

    public void deactivateCollisionsOfProperty(string mainProppertyName)
    {
        ButtonControl dummyBtnControl = Keyboard.current.yKey;
        ButtonControl mainBtnControl = (ButtonControl)this.GetType().GetProperty(mainProppertyName).GetValue(this, null);

        // The lookup uses the control the property holds now. If that control was not present when
        // initMaps ran, the lookup throws KeyNotFoundException. For example, in ShortcutsSketchUP,
        // "pan" on the middle button sends orbit, zoom, lookAround1 and changeSunIndirectIntensity
        // to Y.
        foreach (string propertyName in propertiesNameByBtnControll[mainBtnControl])
        {
            if (mainProppertyName!= propertyName)
                this.GetType().GetProperty(propertyName).SetValue(this, dummyBtnControl, null);
        }
    }

    /// <summary>
    /// This must run after every property has been assigned. Every public property must hold a
    /// non-null ButtonControl, because the cast or Dictionary.Add throws otherwise.
    /// </summary>
    protected void initMaps()
    {
        PropertyInfo[] properties = this.GetType().GetProperties();
        foreach (PropertyInfo property in properties)
        {
            string propertyName = property.Name;
            ButtonControl propertyButtonControl = (ButtonControl)property.GetValue(this, null);
            if (!propertiesNameByBtnControll.ContainsKey(propertyButtonControl))
            {
                propertiesNameByBtnControll.Add(propertyButtonControl, new List<string>());
            }
            propertiesNameByBtnControll[propertyButtonControl].Add(propertyName);
        }

        // This second pass runs only after grouping is finished, so each property gets its
        // complete group.
        foreach (PropertyInfo property in properties)
        {
            string propertyName = property.Name;
            ButtonControl propertyButtonControl = (ButtonControl)property.GetValue(this, null);
            propertiesAndTheirCollisions[propertyName] = propertiesNameByBtnControll[propertyButtonControl];
    }
}
}
