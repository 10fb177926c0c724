/*
 * Creates VUI elements. Each element gets a new, bare child GameObject of the parent (no
 * RectTransform, since the elements add or bring their own in Init) carrying the element's
 * component, which the caller then initialises with Init. The instance form remembers one parent
 * for several elements. The RectTransform extensions set one edge's inset from its anchors.
 */
using UnityEngine;

namespace VUI
{
    public class ComponentFactory
    {
        private readonly GameObject parent;

        public ComponentFactory(GameObject parent)
        {
            this.parent = parent;
        }

        public T Create<T>(string name) where T : MonoBehaviour, IComponent
        {
            return Create<T>(parent, name);
        }

        public static T Create<T>(GameObject parent, string name) where T : MonoBehaviour, IComponent
        {
            var go = new GameObject(name);
            // Local values are kept, so the element starts at its parent's origin with scale one.
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }
    }

    public static class RectTransformExtensions
    {
        public static void SetLeft(this RectTransform rt, float left)
        {
            rt.offsetMin = new Vector2(left, rt.offsetMin.y);
        }

        public static void SetRight(this RectTransform rt, float right)
        {
            rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
        }

        public static void SetTop(this RectTransform rt, float top)
        {
            rt.offsetMax = new Vector2(rt.offsetMax.x, -top);
        }

        public static void SetBottom(this RectTransform rt, float bottom)
        {
            rt.offsetMin = new Vector2(rt.offsetMin.x, bottom);
        }
    }
}
