/*
 * The UI prefabs UIPrefabs can instantiate.
 */
public enum UIPrefabType
{
    DROP_DOWN
}
