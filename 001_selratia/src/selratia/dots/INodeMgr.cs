/*
 * The two interchangeable back ends SceneManager drives: the node manager (entities or plain
 * GameObjects) and the grass manager (compute shader or entities). Changes are queued by the
 * Update/Delete calls and take effect in ExecuteChanges; the Render calls redraw every frame.
 */
using UnityEngine;

namespace selratia.dots
{
    internal interface INodeMgr
    {
        void UpdateNode(ColibriNode node);
        void UpdateSceneNode(ColibriNode node);
        void UpdateLodNode(string name, LodData[] lodData);
        void RemoveByName(string name);
        void RemoveNode(ColibriNode node);
        void UpdateRootTransform();
        void Clear();
        bool SceneEmpty();
        Bounds CalculateWorldBounds();
        void UpdateInstancer(Instancer instancer);
        void DeleteInstancer(Instancer instancer);
        void ExecuteChanges();
        void RenderInstances();
        void UpdateInfinitePlane(ColibriNode plane);
        void DeleteInfinitePlane(ColibriNode plane);
    }

    internal interface IGrassMgr
    {
        void Handle(colibri.Action action, ColibriNode node);
        void RemoveNode(ColibriNode node);
        void Clear();
        bool Empty();
        void UpdateRootTransform();
        void Render();
    }
}
