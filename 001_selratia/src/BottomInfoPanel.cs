/*
 * Shows one line of text in a panel along the bottom edge, driven by the public content parameter.
 * Setting content updates the label and shows or hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using VUI;

class BottomInfoPanel : MonoBehaviour
{

    public UIParam<string> content = new UIParam<string>("");

    private MeasurementTool measurementTool;
    private Panel bottomPanel;

    public GameObject Initialize()
    {
        measurementTool = FindObjectOfType<MeasurementTool>();
        
        var componentFactory = new ComponentFactory(this.gameObject);
        
        var width = 600;
        bottomPanel = componentFactory.Create<Panel>("BottomInfoPanel").Init(width);
        bottomPanel.AddChild<Label>("BottomInfoPanelText", "main").Init(content.GetValue(), true, 14, 5, TextAnchor.MiddleLeft, content);

        var rect = bottomPanel.GetComponent<RectTransform>();
        // The anchors span the full width at the bottom, with the pivot on the bottom-right
        // corner.
        rect.anchorMin = new Vector2(0.0f, 0);
        rect.anchorMax = new Vector2(1.0f, 0); 
        rect.pivot = new Vector2(1.0f, 0.0f); 
        rect.anchoredPosition = new Vector3(0.0f, 0.0f, 0);
        
        bottomPanel.MainGO.GetComponent<RectTransform>().offsetMax = new Vector2(width, -54);

        bottomPanel.Container.GetComponent<VerticalLayoutGroup>().childControlHeight = true;

        content.OnChange += newContent =>
        {
            // Null or "" hides the panel and any other text shows it. No change has fired at
            // initialization, so the initial visibility is left as created.
            if(string.IsNullOrEmpty(newContent))
                bottomPanel.MainGO.SetActive(false);
            else
                bottomPanel.MainGO.SetActive(true);

        };
        
        return bottomPanel.MainGO;
    }
}
