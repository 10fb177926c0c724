/*
 * The contract every VUI element meets: the GameObject it built (MainGO) and a switch for its
 * interactable state. Elements pass SetInteractable on to the elements they hold.
 */
using UnityEngine;

namespace VUI
{
    public interface IComponent
    {
        GameObject MainGO { get; }
        void SetInteractable(bool interactable);
    }
}
