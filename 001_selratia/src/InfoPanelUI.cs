/*
 * Builds a navigation panel that starts hidden. It holds a keymap dropdown bound to the input
 * manager's current keymap, and a label listing that keymap's shortcuts, which is rewritten
 * whenever the keymap changes.
 */
using UnityEngine;
using UnityEngine.UI;
using VUI;

class InfoPanelUI : MonoBehaviour
{
    public GameObject Initialize()
    {
        InputManager im = GameObject.FindObjectOfType<InputManager>();

        var componentFactory = new ComponentFactory(this.gameObject);

        var panel = componentFactory.Create<Panel>("InfoPanel").Init();
        // The dropdown is bound to the keymap's int value, so the entry order must follow the
        // Keymap numbering.
        string[][] keymaps = 
        {
            new[] {"SketchUp"},
            new[] {"Rhino"}
        };

        panel.AddChild<RowWithLabel>("Navigation Mode", "main").Init(componentFactory.Create<DropDown>("").Init(keymaps, im.currentKeymap.IntParam, containerWidth:100),
            label: "<b>Switches between the preset navigation modes / keymaps.</b>\n");

        // Sketchup selects its own list; every other keymap falls back to the Rhino list.
        string shortcutsString = (int)im.currentKeymap.Value == (int)InputManager.Keymap.SketchUp
            ? keyboardShortcuts.scketupShortcutsString
            : keyboardShortcuts.rhinoShortcutsString;

        var shortcuts = panel.AddChild<Label>("Text", "main").Init(shortcutsString);

        // Keeps the label in step with later keymap changes; the line above only covers the value
        // at build time.
        im.currentKeymap.OnChange += (newKemap)=>
        {
            var newShortcutsString = (int)newKemap == (int)InputManager.Keymap.SketchUp
                ? keyboardShortcuts.scketupShortcutsString
                : keyboardShortcuts.rhinoShortcutsString;
            shortcuts.Text = newShortcutsString;
        };
        
        panel.MainGO.SetActive(false);
        panel.Container.GetComponent<VerticalLayoutGroup>().childControlHeight = true;

        return panel.MainGO;
    }
}
