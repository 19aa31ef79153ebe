/*
 * Recycles MonoBehaviour instances. destroy deactivates an object and parks it under the game's
 * free-list object. instantiate hands back the most recently parked object, reactivated and
 * reparented, and only clones the prefab when none is free.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool<T> where T : MonoBehaviour
{
    private List<T> freeList = new List<T>();

    public T instantiate(T prefab, Transform parent = null)
    {
        T obj = null;
        if (freeList.Count > 0)
        {
            obj = freeList[freeList.Count - 1];
            freeList.RemoveAt(freeList.Count - 1);
            obj.gameObject.SetActive(true);
        }
        else
        {
            obj = GameObject.Instantiate(prefab);
        }
        // Reused objects have only their active state and parent reset; everything else stays as
        // it was left.
        obj.transform.SetParent(parent);
        return obj;
    }

    public void destroy(T obj)
    {
        obj.gameObject.SetActive(false);
        freeList.Add(obj);
        obj.transform.parent = PiperMain.p.game.freeListObject.transform;
    }
}
