/*
 * Keeps which options of the Dropdown on the same GameObject may be picked. The Dropdown builds
 * its option list ("Dropdown List", one Toggle per option) only while the list is open, so Update
 * applies the state to those toggles whenever the list is shown. The selected option always stays
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VUI
{
    public class DropDownController : MonoBehaviour
    {
        private readonly Dictionary<int, bool> optionEnabled = new Dictionary<int, bool>();
        private bool allEnabled = true;

        public void EnableOption(int index, bool enable)
        {
            optionEnabled[index] = enable;
        }

        public void EnableAllOptions(bool enable)
        {
            optionEnabled.Clear();
            allEnabled = enable;
        }

        public bool IsOptionEnabled(int index)
        {
            if (index == GetComponent<Dropdown>().value)
                return true;
            return optionEnabled.TryGetValue(index, out var enabled) ? enabled : allEnabled;
        }

        void Update()
        {
            var list = transform.Find("Dropdown List");
            if (list == null)
                return;
            // Only active toggles are listed, so the inactive template item is skipped.
            var items = list.GetComponentsInChildren<Toggle>();
            for (int i = 0; i < items.Length; i++)
                items[i].interactable = IsOptionEnabled(i);
        }
    }
}
