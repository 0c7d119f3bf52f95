using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of sprite objects: GetPooledObject gives one that is off, making one when all are in use.
/// </summary>
public class NewObjectPoolerScript : MonoBehaviour
{
    private List<GameObject> pooledObjects = new List<GameObject>();

    public GameObject GetPooledObject()
    {
        GameObject pooled = pooledObjects.Find(o => !o.activeSelf);
        if (pooled == null)
        {
            pooled = new GameObject(gameObject.name + pooledObjects.Count);
            pooled.AddComponent<SpriteRenderer>();
            pooled.SetActive(false);
            pooledObjects.Add(pooled);
        }
        return pooled;
    }

    public void ClearPooledObject()
    {
        foreach (GameObject pooled in pooledObjects)
            pooled.SetActive(false);
    }
}
