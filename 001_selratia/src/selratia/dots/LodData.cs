/*
 * Holds level-of-detail state for one node: the node, a screen factor both constructors leave at
 * zero, and a level starting at zero.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;

namespace selratia.dots
{
    internal class LodData
    {
        public ColibriNode Node;
        public float ScreenFactor;
        public int Level;

        public LodData(ColibriNode node)
        {
            Node = node;
            ScreenFactor = 0;
        }

        public LodData()
        {
        }
    }
}
