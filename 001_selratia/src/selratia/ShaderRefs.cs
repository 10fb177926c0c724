/*
 * Holds compute shader references on this component for other scripts.
 */
using UnityEngine;

namespace selratia
{
	public class ShaderRefs : MonoBehaviour
	{
		public ComputeShader InstantiateGrass;
		public ComputeShader Clouds;
	}
}
