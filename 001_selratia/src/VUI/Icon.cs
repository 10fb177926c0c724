/*
 * Creates a single image element. Init adds an Image to this GameObject, loads its sprite by name
 * from StyleSheet, sizes it square and adds a Tooltip when text is given. ChangeIcon swaps the
 * sprite afterwards, so Init must run first. SetInteractable does nothing here and is virtual so
 * subclasses can react.
 */
using UnityEngine;
using UnityEngine.UI;
using selratia;


namespace VUI
{
    /// Component consisting of one icon.
    public class Icon : MonoBehaviour, IComponent
    {
        public Image icon; // icon image
        public Tooltip tooltip;

        // This property is used to group the gameobjects in folders
        public GameObject MainGO { get; private set;}

        /// Initializes an icon element.
        /// @param iconName
        /// @param tooltipText you can delet this GO or disable it if not needed. Otherwise the tooltip can break (You can manually activate it later).
        public Icon Init(string iconName, string tooltipText = null, int size = 32)
        {
            MainGO = gameObject;
            icon = MainGO.AddComponent<Image>();
            icon.sprite = StyleSheet.LoadIcon(iconName);
            // Square size, for example 32x32 by default.
            MainGO.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
            // With no tooltip text no Tooltip is added, and the tooltip field stays null.
            if (tooltipText != null)
            {
                tooltip = MainGO.AddComponent<Tooltip>();
                tooltip.tolltipText = tooltipText;
            }
            return this;

        }

        /// Sets if the element is interactable (turn white) or not (turn gray).
        public virtual void SetInteractable(bool interactable)
        {
        }

        // Change icon by name
        public void ChangeIcon(string iconName)
        {
            icon.sprite = StyleSheet.LoadIcon(iconName);
        }
    }
}
