/*
 * Keeps matrix snapshots of the scene root, so managers can read them without touching the
 * Transform, including from worker threads. Changed refreshes the current matrix and scale when
 * Unity flags a move. ResetChanged then clears the flag and makes the current matrix the previous
 * one, so the two calls run as a pair.
 */
using Unity.Mathematics;
using UnityEngine;

namespace selratia.dots
{
    internal class TransformWrapper
    {
        private Transform transform;

        public float4x4 PrevTransform;
        public float4x4 PrevTransformInverse;
        public float4x4 CurrentTransform;
        public float3 Scale;

        public TransformWrapper(Transform transform)
        {
            this.transform = transform;
            Scale = transform.localScale;
            CurrentTransform = PrevTransform = transform.localToWorldMatrix;
            PrevTransformInverse = math.inverse(PrevTransform);
        }

        public bool Changed()
        {
            if (transform.hasChanged)
            {
                CurrentTransform = transform.localToWorldMatrix;
                Scale = transform.localScale;
                return true;
            }
            return false;
        }

        public void ResetChanged()
        {
            transform.hasChanged = false;
            PrevTransform = CurrentTransform;
            PrevTransformInverse = math.inverse(PrevTransform);
        }
    }
}
