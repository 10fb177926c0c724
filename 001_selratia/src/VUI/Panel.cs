/*
 * Builds a masked, scrollable panel in code. Init creates a content object under the panel whose
 * vertical layout grows to its children's preferred height, wires a ScrollRect and a vertical
 * scrollbar to it, and leaves the panel inactive. Children are made by ComponentFactory inside
 * that content object and recorded in named groups, so interactability can be switched for
 * everything or for one group. UpdateSize fits the panel to the scaled screen height and width,
 * and narrows the content by the scrollbar width when the content is taller than the screen. It
 * runs from Init, on every resolution change, on enable, and from Update whenever the layout's
 * preferred height or the content height changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VUI
{
    public class Panel : MonoBehaviour, IComponent
    {
        public GameObject MainGO { get; private set; }
        /// <summary>
        /// Maps a group name to its components, and one component can sit in several groups. Init
        /// creates the "main" group; GetGroup creates any other group on first use.
        /// </summary>
        Dictionary<string, List<IComponent>> children = new Dictionary<string, List<IComponent>>();

        public GameObject Container { get; private set; }
        public GameObject vertScrollbar;
        public GameObject horScrollbar;

        public Icon scrollbarIcon;

        /// <summary>
        /// Width of the vertical scrollbar (or height of a horizontal one), in canvas units;
        /// UpdateSize also takes it off the content width while the vertical bar is shown.
        /// </summary>
        const float handleSize = 10;
        private ContentSizeFitter sizeFitter;
        private HorizontalOrVerticalLayoutGroup layout;

        private RectTransform mainRect;
        private RectTransform rectContainer;

        /// <summary>
        /// Values last seen by Update. A difference from the current layout height or content
        /// height triggers UpdateSize, so resizing runs only on change and not on every frame.
        /// </summary>
        private float oldPrefferHeight = 0;
        private float oldPanelHeight = 0;

        /// <summary>
        /// Requested panel width from Init; UpdateSize uses it unless the screen is narrower.
        /// </summary>
        private float layoutWidth = 0;

        /// <summary>
        /// Controller whose resolution event this panel listens to; the handler is removed on destroy.
        /// </summary>
        private CameraController cameraController;
        // add child
        // set visible/interactable

        public Panel Init(int layoutWidth = 600)
        {
            // Init must run before anything else on the panel, because it creates Container, which
            // AddChild, AddSeparator, Update and UpdateSize all use.
            this.layoutWidth = layoutWidth;
            MainGO = gameObject;

            Container = new GameObject(MainGO.name + "_content");
            Container.transform.SetParent(MainGO.transform);

            var containerLayout = Container.AddComponent<VerticalLayoutGroup>();
            containerLayout.padding.top = 12;
            containerLayout.padding.bottom = 12;
            containerLayout.padding.left = 12;
            containerLayout.padding.right = 12;
            containerLayout.spacing = 0;
            // The layout sets each child's width but leaves child heights to the children; the
            // ContentSizeFitter below then sizes the container to the summed preferred height,
            // which Update and UpdateSize read.
            containerLayout.childForceExpandWidth = false;
            containerLayout.childForceExpandHeight = false;
            containerLayout.childControlWidth = true;
            containerLayout.childControlHeight = false;

            sizeFitter = Container.AddComponent<ContentSizeFitter>();
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Panel color
            var panelDefaultColor = StyleSheet.panelBackgroundColor;
            var image = MainGO.AddComponent<Image>();
            image.color = panelDefaultColor;
            mainRect = MainGO.GetComponent<RectTransform>();
            // Sibling index 0 draws the panel behind its later siblings under the same parent.
            mainRect.SetSiblingIndex(0);
            // A top-left pivot and anchors measure offsets from the parent's top-left corner, so
            // offsetMax.y of -54 puts the top edge 54 units down; UpdateSize counts those 54 units
            // as space already used above the panel.
            mainRect.pivot = new Vector2(0, 1);
            mainRect.anchorMin = new Vector2(0, 1);
            mainRect.anchorMax = new Vector2(0, 1);
            mainRect.offsetMin = new Vector2(10, -100);
            mainRect.offsetMax = new Vector2(layoutWidth, -54);

            rectContainer = Container.GetComponent<RectTransform>();

            rectContainer.pivot = new Vector2(0, 1);
            rectContainer.anchorMin = new Vector2(0, 1);
            rectContainer.anchorMax = new Vector2(0, 1);
            // The content starts with the same rectangle as the panel; UpdateSize later replaces
            // its width, and the size fitter its height.
            rectContainer.offsetMin = new Vector2(10, -100);
            rectContainer.offsetMax = new Vector2(layoutWidth, -54);
            rectContainer.localScale = new Vector3(1f, 1f, 1f);

            // The Mask clips scrolled content to the panel Image's area.
            MainGO.AddComponent<Mask>();

            var scrollRect = MainGO.AddComponent<ScrollRect>();

            // scroll bar

            vertScrollbar = createScrollbar(MainGO.name + "_vert_scrollbar", Scrollbar.Direction.BottomToTop);

            // Setting callbacks, because the default constructor initializes the class with 0 size => no scroll bars, we need to update it upon resizing of the panel
            var cc = FindObjectOfType<CameraController>();
            // Expects a CameraController in the scene. The handler keeps the panel sized to each
            // new resolution.
            cameraController = cc;
            cc.OnResolutionChange += OnResolutionChanged;

            UpdateSize();

            // The panel starts hidden; showing it triggers OnEnable, which resizes it again.
            MainGO.SetActive(false);

            children["main"] = new List<IComponent>();

            scrollRect.scrollSensitivity = 10;
            scrollRect.content = rectContainer;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.verticalScrollbar = vertScrollbar.GetComponent<Scrollbar>();
            // AutoHide hides the vertical scrollbar whenever the content fits inside the viewport.
            scrollRect.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            return this;
        }

        /// <summary>
        /// Builds a track Image holding a Scrollbar, with a child handle Image. A vertical bar is
        /// docked on the right edge, handleSize wide and inset by offset at top and bottom; a
        /// horizontal bar stretches along the bottom. Init only asks for the vertical direction.
        /// </summary>
        GameObject createScrollbar(string name, Scrollbar.Direction direction)
        {
            // bar
            var barGO = new GameObject(name);
            barGO.transform.SetParent(MainGO.transform);
            var barImage = barGO.AddComponent<Image>();
            barImage.color = StyleSheet.scrollBackgroundColor;
            barImage.raycastTarget = true;
            barImage.maskable = true;
            barImage.type = Image.Type.Sliced;
            barImage.pixelsPerUnitMultiplier = 1.0f;

            var scrollbar = barGO.AddComponent<Scrollbar>();

            // handle
            var handleGO = new GameObject(name + "_handle");
            var handleImage = handleGO.AddComponent<Image>();
            handleImage.color = StyleSheet.scrollHandleColor;
            handleImage.raycastTarget = true;
            handleImage.maskable = true;
            handleImage.type = Image.Type.Sliced;
            handleImage.pixelsPerUnitMultiplier = 1.0f;
            handleGO.transform.SetParent(barGO.transform);

            scrollbar.handleRect = handleGO.GetComponent<RectTransform>();
            scrollbar.direction = direction;

            var isVertical = direction == Scrollbar.Direction.BottomToTop || direction == Scrollbar.Direction.TopToBottom;

            var barRectTransform = barGO.GetComponent<RectTransform>();
            barRectTransform.pivot = new Vector2(.5f, .5f);
            barRectTransform.localScale = new Vector3(1f, 1f, 1f);
            var offset = 2;
            barRectTransform.SetTop(offset);

            if (isVertical)
            {
                // vertical layout
                barRectTransform.anchorMin = new Vector2(1, 0);
                barRectTransform.anchorMax = new Vector2(1, 1);
                barRectTransform.SetBottom(offset);
                barRectTransform.SetRight(0);
                barRectTransform.SetLeft(-handleSize - offset);
                barRectTransform.sizeDelta = new Vector2(handleSize, barRectTransform.sizeDelta.y);
            }
            else
            {
                // horizontal layout
                barRectTransform.anchorMin = new Vector2(0, 0);
                barRectTransform.anchorMax = new Vector2(1, 0);
                barRectTransform.SetLeft(offset);
                barRectTransform.SetRight(offset);
                barRectTransform.SetBottom(handleSize);
                barRectTransform.sizeDelta = new Vector2(barRectTransform.sizeDelta.x, handleSize);
            }


            // The handle is stretched to fill the track; as handleRect, the Scrollbar then sizes
            // and moves it along the bar direction.
            var handleRectTransform = handleGO.GetComponent<RectTransform>();
            handleRectTransform.sizeDelta = new Vector2(handleSize, handleSize);
            handleRectTransform.SetLeft(0);
            handleRectTransform.SetRight(0);
            handleRectTransform.SetTop(0);
            handleRectTransform.SetBottom(0);

            return barGO;
        }

        /// <summary>
        /// Reaches every group, so a component listed in several groups gets the call once per
        /// group. With a single argument, C# picks this overload over the next one, because this
        /// one needs no default filled in.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            foreach (var kvp in children)
            {
                foreach (var o in kvp.Value)
                {
                    o.SetInteractable(interactable);
                }
            }
        }
        /// <summary>
        /// Reaches only the named group. An unknown name does nothing and does not create the
        /// group.
        /// </summary>
        public void SetInteractable(bool interactable, string groupName = "")
        {
            if (children.ContainsKey(groupName) == false)
            {
                return;
            }
            foreach (var o in children[groupName])
            {
                o.SetInteractable(interactable);
            }
        }

        public T AddChild<T>(string name = "", string group = "main") where T : MonoBehaviour, IComponent
        {
            return AddChild<T>(name, new string[] { group });
        }

        /// <summary>
        /// The item is always parented to Container, whatever groups it joins. Membership only
        /// decides which SetInteractable calls reach it and, through Rollout, its visibility. A
        /// group named twice gets the item twice.
        /// </summary>
        public T AddChild<T>(string name, string[] groups) where T : MonoBehaviour, IComponent
        {
            var item = ComponentFactory.Create<T>(Container, name);

            foreach (var group in groups)
            {
                GetGroup(group).Add(item);
            }

            return item;
        }

        /// <summary>
        /// A separator is an 8-unit tall, full-width row holding a 2-unit line centred vertically,
        /// tinted white at 0.02 alpha so it stays faint. It joins no group, so SetInteractable
        /// never reaches it.
        /// </summary>
        public GameObject AddSeparator()
        {
            var separator = new GameObject("div");
            separator.transform.SetParent(Container.transform, false);

            var containerRect = separator.AddComponent<RectTransform>();
            containerRect.anchorMin = new Vector2(0, 1);
            containerRect.anchorMax = new Vector2(1, 1);
            containerRect.pivot = new Vector2(0, 1);
            containerRect.offsetMin = new Vector2(0, 0);
            containerRect.offsetMax = new Vector2(0, 8);

            separator.AddComponent<LayoutElement>().flexibleWidth = 1;

            var line = new GameObject("image");
            line.transform.SetParent(separator.transform, false);

            var lineImg = line.AddComponent<Image>();
            lineImg.color = new Color(1, 1, 1, 0.02f);

            var rectTransform = line.GetComponent<RectTransform>();
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMin = new Vector2(0f, 0.5f);
            rectTransform.anchorMax = new Vector2(1f, 0.5f);
            rectTransform.sizeDelta = new Vector2(0f, 2f);
            return separator;
        }
        /// <summary>
        /// Polls each frame and calls UpdateSize only when the content's preferred height or its
        /// rect height has changed, which catches rows being added, shown or hidden.
        /// </summary>
        void Update()                       // Awake, Start - no working due weird order of initialization
        {
            var vGr = Container.GetComponent<VerticalLayoutGroup>();

            layout = vGr;

            if (layout == null)
            {
                return;
            }

            // Example: a rollout expands and preferredHeight goes from 300 to 420. UpdateSize runs
            // once, and storing 420 stops it from running again on the next frames.
            if (oldPrefferHeight != layout.preferredHeight || oldPanelHeight != rectContainer.sizeDelta.y)
            {
                UpdateSize();
                oldPrefferHeight = layout.preferredHeight;
                oldPanelHeight = rectContainer.sizeDelta.y;
            }
        }

        /// <summary>
        /// Returns early until Init has set MainGO, because Container and mainRect do not exist
        /// before then.
        /// </summary>
        void UpdateSize()
        {
            // NOTE: on the first call this game uninitialized and the preferedHeight and other stuff are 0
            if (MainGO == null)
            {
                return;
            }

            var vGr = Container.GetComponent<VerticalLayoutGroup>();
            var margin = 10f;
            // Total height needed is the space above the panel (54 after Init), plus the content's
            // preferred height, plus a 10-unit margin; for example 54 + 800 + 10 = 864.
            var h = Mathf.Abs(mainRect.offsetMax.y) + vGr.preferredHeight + margin;

            var sizeDelta = rectContainer.sizeDelta;

            // Screen pixels are divided by the scale factor of the CanvasScaler on the object
            // named "UI" to get canvas units, so that object must exist. For example, 1080 px at
            // scale 1.5 gives 720.
            var scaleFactor = GameObject.Find("UI").GetComponent<CanvasScaler>().scaleFactor;
            var screenHeight = Screen.height / scaleFactor;

            // Continuing the example, 864 > 720, so the panel height becomes 720 - 54 - 10 = 656
            // and the scrollbar gets room to scroll. When the content fits, the panel keeps the
            // content's own height and so shrinks to it.
            var scrOn = h > screenHeight;
            if (scrOn) // we need scrollbar
            {
                // HEIGHT OF THE PANEL IF NEEDED
                var vertRenderH = screenHeight - Mathf.Abs(mainRect.offsetMax.y) - margin;
                sizeDelta.y = vertRenderH;
                sizeDelta.x = sizeDelta.x + handleSize; // it comes with a bug: the improper resizing of the container vertical scrollbar, if not
            }

            // The width check adds a margin on each side of layoutWidth. For example, layoutWidth
            // 600 on a 560-unit-wide canvas gives 620 > 560, so the width becomes 560 - 20 = 540.
            var w = layoutWidth + 2 * margin;
            var screenWidth = Screen.width / scaleFactor;
            var scrOnW = w > screenWidth;
            var overlayStateW = layoutWidth;

            if (scrOnW)
            {
                overlayStateW = screenWidth - 2 * margin;
                sizeDelta.x = overlayStateW;
            }
            sizeDelta.x = overlayStateW;
            mainRect.sizeDelta = sizeDelta;

            // While the vertical bar shows, the content is handleSize narrower than the panel so
            // rows do not sit under the bar (540 becomes 530). Only the width is set here; the
            // ContentSizeFitter keeps control of the height.
            var rectW = scrOn ? overlayStateW - handleSize : overlayStateW;
            rectContainer.sizeDelta = new Vector2(rectW, rectContainer.sizeDelta.y);

            // resize (panel) and (content) - if outside of parent
            // check preferredH in content
            // make vertical scroll bar enabled if h<preffered H 
        }

        /// <summary>
        /// Resizes each time the panel is shown, since the screen or the content may have changed
        /// while it was inactive.
        /// </summary>
        void OnEnable()
        {
            UpdateSize();
        }

        private void OnResolutionChanged(Vector2 res)
        {
            UpdateSize();
        }

        void OnDestroy()
        {
            if (cameraController != null)
            {
                cameraController.OnResolutionChange -= OnResolutionChanged;
            }
        }

        /// <summary>
        /// Creates the group on first request, so callers (Rollout passes its label) always get a
        /// live list they can append to.
        /// </summary>
        public List<IComponent> GetGroup(string groupName)
        {
            if (!children.ContainsKey(groupName))
            {
                children[groupName] = new List<IComponent>();
            }

            return children[groupName];
        }
    }
}
