/*
 * Builds the viewer's screen under the object named UI: the toolbar along the top edge, the
 * panels (export, animation bar, colour corrections, navigation info, live link, bottom info
 * line), the hide-UI toggle, the safe-frame bars, the frame counter and the still-frame
 * background. Each toolbar toggle shows its panel and hides the others. A binary scene has no
 * host application to link to, so its toolbar offers no live-link toggle. SafeFrame is the
 * camera's viewport fit, persisted under that name by SettingsPersister.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Utility;
using VUI;

public class UIController : MonoBehaviour
{
    const float toolbarHeight = 40;

    public GameObject toolbar { get; private set; }
    public CanvasScaler canvasScaler => GetComponent<CanvasScaler>();
    public UIEnumParam<CameraController.ViewportFitType> SafeFrame =>
        GameObject.Find("Camera").GetComponent<CameraController>().ViewportFit;

    /// <summary>
    /// Visibility of each toolbar-switched panel; at most one is true at a time.
    /// </summary>
    private readonly List<UIParam<bool>> panelsVisible = new List<UIParam<bool>>();
    private GameObject fpsCounter;
    private GameObject status;
    private RawImage backgroundImage;

    /// <summary>
    /// Choices of the toolbar's safe-frame dropdown, in ViewportFitType order.
    /// </summary>
    string[][] safeFrameOptions = { new[] {"Full Screen"}, new[] {"Scene Aspect"}, new[] {"Scene Size"} };

    public void Initialize(bool binaryScene)
    {
        status = GameObject.Find("info_status");
        var cameraGO = GameObject.Find("Camera");

        backgroundImage = CreateRect("BackgroundImage", transform, Vector2.zero, Vector2.one).AddComponent<RawImage>();
        backgroundImage.raycastTarget = false;
        backgroundImage.gameObject.SetActive(false);

        toolbar = CreateRect("Toolbar", transform, new Vector2(0, 1), new Vector2(1, 1));
        var toolbarRect = toolbar.GetComponent<RectTransform>();
        toolbarRect.pivot = new Vector2(0.5f, 1);
        toolbarRect.sizeDelta = new Vector2(0, toolbarHeight);
        toolbar.AddComponent<Image>().color = StyleSheet.panelBackgroundColor;
        var toolbarRow = ComponentFactory.Create<IconsRow>(toolbar, "ToolbarRow").Init();
        var rowLayout = toolbarRow.MainGO.GetComponent<HorizontalLayoutGroup>();
        rowLayout.padding = new RectOffset(10, 10, 4, 4);

        // The animation bar is its own panel object: a strip along the bottom edge that
        // AnimationUI shows only while the scene has animation.
        var animationGO = CreateRect("AnimationUI", transform, new Vector2(0, 0), new Vector2(1, 0));
        var animationRect = animationGO.GetComponent<RectTransform>();
        animationRect.pivot = new Vector2(0.5f, 0);
        animationRect.offsetMin = new Vector2(10, 10);
        animationRect.offsetMax = new Vector2(-10, 10 + toolbarHeight);
        animationGO.AddComponent<Image>().color = StyleSheet.panelBackgroundColor;
        animationGO.AddComponent<AnimationUI>().Initialize();

        AddPanelToggle(toolbarRow, "Export", "<b>Export</b>\nExports images, image sequences and videos.",
            CreatePanelHost("SaveImageUI").AddComponent<SaveImageUI>().Initialize());
        AddPanelToggle(toolbarRow, "ColorCorrections", "<b>Color Corrections</b>\nTonemapping, exposure, contrast, saturation, temperature and tint.",
            GetComponent<ColorCorrectionsUI>().Initialize());
        AddPanelToggle(toolbarRow, "Info", "<b>Navigation</b>\nNavigation mode and keyboard shortcuts.",
            CreatePanelHost("InfoPanelUI").AddComponent<InfoPanelUI>().Initialize());
        var liveLinkPanel = CreatePanelHost("LiveLinkPanel").AddComponent<LiveLinkPanel>().Initialize();
        if (!binaryScene)
            AddPanelToggle(toolbarRow, "LiveLink", "<b>Live Link</b>\nSync the camera and the sun with the host application.", liveLinkPanel);
        toolbarRow.AddSeparator();
        toolbarRow.AddItem<DropDown>("SafeFrame").Init(safeFrameOptions, SafeFrame.IntParam, 140);

        CreatePanelHost("BottomInfoPanel").AddComponent<BottomInfoPanel>().Initialize();

        fpsCounter = CreateRect("FPSCounter", transform, new Vector2(1, 1), new Vector2(1, 1));
        var fpsRect = fpsCounter.GetComponent<RectTransform>();
        fpsRect.pivot = new Vector2(1, 1);
        fpsRect.anchoredPosition = new Vector2(-10, -toolbarHeight - 4);
        fpsRect.sizeDelta = new Vector2(100, 20);
        var fpsText = fpsCounter.AddComponent<Text>();
        fpsText.font = StyleSheet.Font;
        fpsText.fontSize = 14;
        fpsText.alignment = TextAnchor.UpperRight;
        fpsText.color = StyleSheet.iconColor;
        fpsText.raycastTarget = false;
        fpsCounter.AddComponent<FPSCounter>();

        ComponentFactory.Create<HideUIToggle>(gameObject, "HideUIToggle").Init();
        ComponentFactory.Create<SafeFramePanels>(gameObject, "SafeFramePanels")
            .Init(cameraGO.GetComponent<CameraController>(), cameraGO.GetComponent<Camera>());
    }

    /// <summary>
    /// A full-screen child of UI that a panel script builds its panel in, so the panel's anchors
    /// measure from the screen's corners.
    /// </summary>
    GameObject CreatePanelHost(string name)
    {
        return CreateRect(name, transform, Vector2.zero, Vector2.one);
    }

    static GameObject CreateRect(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var rect = go.AddComponent<RectTransform>();
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        return go;
    }

    void AddPanelToggle(IconsRow row, string iconName, string tooltip, GameObject panel)
    {
        var visible = new UIParam<bool>(false);
        visible.OnChange += show =>
        {
            if (show)
            {
                foreach (var other in panelsVisible)
                    if (other != visible)
                        other.Value = false;
            }
            panel.SetActive(show);
        };
        panelsVisible.Add(visible);
        row.AddItem<IconToggle>(iconName).Init(false, iconName, visible, null, true, true, 32, tooltip, switchColor: true);
    }

    public void hidePanels()
    {
        foreach (var visible in panelsVisible)
            visible.Value = false;
    }

    public void showOrHideToolbar(bool show)
    {
        toolbar.SetActive(show);
    }

    public void showOrHideFPSCounter(bool show)
    {
        fpsCounter.SetActive(show);
    }

    public void showOrHideStatus(bool show)
    {
        status.SetActive(show);
    }

    /// <summary>
    /// Shows a still frame behind all other UI, in place of the disabled camera.
    /// </summary>
    public void showBackgroundImage(Texture2D texture)
    {
        backgroundImage.texture = texture;
        backgroundImage.transform.SetSiblingIndex(0);
        backgroundImage.gameObject.SetActive(true);
    }

    public void hideBakcgroundImage()
    {
        backgroundImage.gameObject.SetActive(false);
        backgroundImage.texture = null;
    }
}
