/*
 * Adds a Toggle to Icon, so the icon switches between an on sprite and an off sprite and, if
 * asked, between the active and normal colour sets. User clicks go out to the shared UIParam<bool>
 * and to the callback. Param changes made elsewhere come back in without re-raising the toggle's
 * own event. InitCheckbox is the same toggle using the Checkbox icon at 16 units.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VUI
{
    public class IconToggle : Icon
    {
        private Toggle toggle;
        private Sprite onImg;
        private Sprite offImg;

        public IconToggle Init(
          bool state = false,
          string name = "",
          UIParam<bool> param = null,
          Action<bool> cb = null,
          bool interactable = true,
          bool clickable = true,
          int size = 32,
          string tooltipText = null,
          string tooltipTextOn = null,
          bool switchIcon = true,
          bool switchColor = false)
        {
            // The off sprite is the name with an _Off suffix, for example "Grid" and "Grid_Off".
            // With switchIcon false both sprites are the same, so only the colour or the tooltip
            // can change.
            string offIconName = switchIcon ? name + "_Off" : name;
            this.onImg = StyleSheet.LoadIcon(name);
            this.offImg = StyleSheet.LoadIcon(offIconName);

            // A param's current value wins over the state argument, so the initial sprite and the
            // toggle state match the shared value.
            state = param?.GetValue() ?? state;

            string initialIconName = state ? name : offIconName;

            base.Init(initialIconName, state && tooltipTextOn != null ? tooltipTextOn : tooltipText, size);

            // Adding the toggle component
          this.toggle = MainGO.AddComponent<Toggle>();
      
            this.toggle.transition = Selectable.Transition.ColorTint;
            this.toggle.colors = StyleSheet.Colors;
            this.toggle.isOn = state;
            this.toggle.interactable = interactable;
            // clickable false disables the Toggle component, so it stops reacting to clicks.
            // interactable only sets the Toggle's interactable flag.
            this.toggle.enabled = clickable;
            Navigation navigation = this.toggle.navigation;
            // Navigation is off, so keyboard or gamepad navigation never selects this toggle.
            navigation.mode = Navigation.Mode.None;
            this.toggle.navigation = navigation;


            LayoutElement layoutElement = MainGO.AddComponent<LayoutElement>();
            layoutElement.minHeight = size;
            layoutElement.preferredHeight = size;
            layoutElement.minWidth = size;
            layoutElement.preferredWidth = size;

            this.toggle.onValueChanged.AddListener((UnityAction<bool>) (value =>
            {
                if (switchIcon)
                    this.SwitchIcon(value);
                if (switchColor)
                    this.SwitchColor(value);
                // The tooltip only switches when an on-text was given; otherwise it stays
                // tooltipText in both states.
                if ((UnityEngine.Object) this.tooltip != (UnityEngine.Object) null && tooltipTextOn != null)
                    this.tooltip.tolltipText = value ? tooltipTextOn : tooltipText;
                param?.SetValue(value);
                cb?.Invoke(value);
            }));

            if (param != null)
            {
                System.Action<bool> onChange = null;
                onChange = (System.Action<bool>)(value =>
                {
                    if ((UnityEngine.Object) this.toggle == (UnityEngine.Object) null)
                    {
                        param.OnChange -= onChange;
                        return;
                    }
                    // SetIsOnWithoutNotify keeps the listener above from firing, so the value is
                    // not written back into the param. cb is still called here, so it also sees
                    // changes made from outside.
                    this.toggle.SetIsOnWithoutNotify(value);
                    if(switchIcon)
                        this.SwitchIcon(value);
                    if(switchColor)
                        this.SwitchColor(value);
                    if ((UnityEngine.Object) this.tooltip != (UnityEngine.Object) null && tooltipTextOn != null)
                        this.tooltip.tolltipText = value ? tooltipTextOn : tooltipText;
                    cb?.Invoke(value);
                });
                param.OnChange += onChange;
            }

            return this;
        }


        public IconToggle InitCheckbox(
          bool state = false,
          UIParam<bool> param = null,
          Action<bool> cb = null,
          bool interactable = true,
          bool clickable = true,
          string tooltipText = null)
        {
            return this.Init(state, "Checkbox", param, cb, interactable, clickable, 16, tooltipText, switchIcon: true, switchColor: false);
        }

        private void SwitchColor(bool state)
        {
            this.toggle.colors = state ? StyleSheet.ColorsActive : StyleSheet.Colors;
        }

        private void SwitchIcon(bool state)
        {
            this.icon.sprite = state ? this.onImg : this.offImg;
        }

        /// <summary>
        /// Both the base icon and the Toggle that handles clicks must get the flag.
        /// </summary>
        public override void SetInteractable(bool interactable)
        {
            base.SetInteractable(interactable);
            this.toggle.interactable = interactable;
        }
    }
}
