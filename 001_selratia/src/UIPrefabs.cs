/*
 * Instantiates a UI prefab chosen by type and places it relative to a target object. Only
 * DROP_DOWN is mapped; any other type, or an unassigned DropDown field, throws before anything is
 * instantiated.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Settings = selratia.settings;

public class UIPrefabs : MonoBehaviour
{
    public GameObject DropDown;

    public GameObject GetPrefab(UIPrefabType type, GameObject target, bool replace = false)
    {
        GameObject prefab = null;

        switch (type)
        {
            case UIPrefabType.DROP_DOWN:
                prefab = DropDown;
                break;
        }

        if (prefab == null)
            throw new NotImplementedException("UIPrefab does not exist: " + type.ToString());


        var newInstance  = Instantiate(prefab);
        // Replace mode puts the copy beside the target under the target's parent and destroys the
        // target; otherwise the copy becomes the target's child. Both paths keep local values and
        // reset the scale to one.
        if (replace)
        {     
           newInstance.transform.SetParent(target.transform.parent, false);
           newInstance.transform.localScale = Vector3.one;
           Destroy(target);
        }
        else
        {
            newInstance.transform.SetParent(target.transform, false);
            newInstance.transform.localScale = Vector3.one;
        }

        return newInstance;

    }
}
