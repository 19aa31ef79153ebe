/*
 * Rebuilds a scene of test objects. Generate destroys the children from the last one down to index
 * 1, then instantiates quantityOfEach copies of every prefab under this transform.
 */
using UnityEngine;

public class PrefabSpawner : MonoBehaviour
{
    public int quantityOfEach = 20;
    public GameObject[] prefabs;

    public void Generate()
    {
        for (int i = transform.childCount - 1; i > 0; --i)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        foreach (GameObject prefab in prefabs)
        {
            for (int i = 0; i < quantityOfEach; i++)
            {
                // Passing true keeps each copy at the prefab's own world position instead of
                // placing it relative to this transform.
                Instantiate(prefab, transform, true);
            }
        }
    }
}
