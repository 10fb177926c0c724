/*
 * Lays out a horizontal row with an editable path field and an "Open" icon button that shows a
 * native save-file dialog. It keeps a UIParam<string> in step with the path. Every edit is checked
 * by pathIsValid; the param receives the path, or an empty string when the check fails. Non-empty
 * param changes are copied back into the field without notifying. The button builds a filter
 * string from Extensions, shows the dialog, and passes the chosen path through the same
 * onValueChanged handler, so validation and the param update happen in one place.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using selratia;

namespace VUI
{
    /// Group with a label and a file picker.
    public class FilePicker : MonoBehaviour, IComponent
    {

        Label fileName;

        IconButton btn;
        public GameObject MainGO { get; private set; }

        /// Extensions for the file picker window, the extension without dot first.
        /// Example: {{"png" "Pictures .png"} {"jpg" "Pictures .jpg"}}
        /// If the chosen file has none of these extensions, the first one is used.
        public string[][] Extensions;
        /// <summary>
        /// Result of the last validity check; the dialog is also pre-filled with the field text
        /// only when this is true.
        /// </summary>
        public bool HasValidFile;

        /// Initializes a FileSelector.
        /// Single action.
        /// @param param container that will be set to the values given by the user
        /// @param pickerName name of the window shown to the user to select file/s
        /// @param minWidth minimum width that the entry requires
        public FilePicker Init(UIParam<string> param, int minWidth = 400, int minHeight = 24, string pickerName = "Select file", string[][] extensions = null)
        {

            // Stored in a field because the click handler reads Extensions when it runs, not when
            // Init runs.
            this.Extensions = extensions;
            // FACTORY TYPE A
            // ---------------------
            MainGO = gameObject;
            // horizontal layout for the label and the input field
            HorizontalLayoutGroup mainHorizontalLayout = MainGO.AddComponent<HorizontalLayoutGroup>();
            mainHorizontalLayout.childAlignment = TextAnchor.MiddleLeft;
            mainHorizontalLayout.childForceExpandWidth = true;
            mainHorizontalLayout.childControlWidth = true;
            mainHorizontalLayout.spacing = 8;

            // Input field
            var pathInputObject = new GameObject("FilePathInputField");
            pathInputObject.transform.SetParent(MainGO.transform, false);
            var pathInputObjectInput = pathInputObject.AddComponent<UnityEngine.UI.InputField>();
            // Set before the listener below is attached, so this starting text is never validated
            // or written to the param.
            pathInputObjectInput.text = "Select output file path ...";
            pathInputObjectInput.readOnly = false;

            // Input field text object
            var pathInputObjectInputTextGO = new GameObject("Text");
            Text pathInputObjectInputText = pathInputObjectInputTextGO.AddComponent<Text>();
            pathInputObjectInputText.transform.SetParent(pathInputObject.transform, false);
            pathInputObjectInputText.font = StyleSheet.Font;
            pathInputObjectInputText.fontSize = StyleSheet.fontSize;
            pathInputObjectInputText.alignment = TextAnchor.MiddleLeft;
            // With rich text off, a path containing angle brackets is shown literally.
            pathInputObjectInputText.supportRichText = false;
            RectTransform inputFieldTextRectTransform = pathInputObjectInputTextGO.GetComponent<RectTransform>();
            inputFieldTextRectTransform.pivot = new Vector2(0.5f, 0.5f);
            inputFieldTextRectTransform.anchorMin = new Vector2(0, 0);
            inputFieldTextRectTransform.anchorMax = new Vector2(1, 1);
            inputFieldTextRectTransform.offsetMin = new Vector2(0, 0);
            inputFieldTextRectTransform.offsetMax = new Vector2(0, 0);

            pathInputObjectInput.textComponent = pathInputObjectInputText;

            // Layout
            var textBoxLayout = pathInputObject.AddComponent<LayoutElement>();
            textBoxLayout.minWidth = 100;
            // The high flexible width gives the field most of the row's spare width next to the
            // fixed-size button.
            textBoxLayout.flexibleWidth = 10;

            pathInputObjectInput.onValueChanged.AddListener((filePath) =>
            {
                // For example, a path whose folder does not exist stores "" in the param, so the
                // param never holds an unusable path.
                HasValidFile = pathIsValid(filePath);
                param.SetValue(HasValidFile ? filePath : "");
            });

            param.OnChange += (filePath) =>
            {

                // An empty value is skipped, so an invalid edit that clears the param does not
                // wipe the text the user is still typing.
                if (!String.IsNullOrEmpty(filePath))
                {
                    pathInputObjectInput.SetTextWithoutNotify(filePath);
                }
            };

            btn = ComponentFactory.Create<IconButton>(MainGO, "Open")
                .Init(
                    () =>
                    {
                        // Without Extensions the button does nothing at all.
                        if (Extensions != null)
                        {
                            // For {{"png",...},{"jpg",...}} this gives " *.png *.jpg"; the
                            // descriptions in e[1] are not used.
                            string allExtensions = "";
                            foreach (var e in Extensions)
                            {
                                allExtensions += " *." + e[0];
                            }
                            string[] filters = { allExtensions, allExtensions };
                            // Cancelling the dialog yields an empty result, and the return below
                            // leaves the field and the param unchanged.
                            string s = NativeAPI.SaveFile(pickerName, HasValidFile ? pathInputObjectInput.text : "", filters, true);
                            if (String.IsNullOrEmpty(s))
                            {
                                return;
                            }
                            string selecterdExtension = System.IO.Path.GetExtension(s);
                            string fileExtension = System.IO.Path.GetExtension(param.Value);

                            int selectedExtension = -1;
                            // Current extension is not in the list
                            for (int i = 0; i < Extensions.Length; i++)
                            {
                                // Exact string comparison: a chosen ".PNG" does not match the
                                // entry "png".
                                if ("." + Extensions[i][0] == selecterdExtension)
                                {
                                    selectedExtension = i;
                                    break;
                                }
                            }


                            // With no matching entry, the chosen path's extension is replaced by the
                            // first entry's extension.
                            if (selectedExtension == -1)
                            {
                                s = System.IO.Path.ChangeExtension(s, "." + Extensions[0][0]);
                            }

                            // Invoking the listener does not change the field text itself. It
                            // validates s and sets the param, and any OnChange raised for a
                            // non-empty path then copies it into the field.
                            pathInputObjectInput.onValueChanged.Invoke(s);
                        }
                    }, "Open", true, minHeight);

            return this;
        }


        /// <summary>
        /// Requires a non-empty path, a file-name part and an existing directory. "C:/out/" fails
        /// for the empty file name; "x.png" fails because its directory part is empty and does not
        /// exist.
        /// </summary>
        bool pathIsValid(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
                return false; // GetDirectoryName throws on an empty path
            string fileName = System.IO.Path.GetFileName(filePath);
            string folderPath = System.IO.Path.GetDirectoryName(filePath);
            return !String.IsNullOrEmpty(filePath) && System.IO.Directory.Exists(folderPath) && !String.IsNullOrEmpty(fileName);
        }

        public void SetInteractable(bool interactable)
        {
            // Only the button is toggled; the path field stays editable.
            btn.SetInteractable(interactable);
        }
    }
}
