/*
 * Lets code that is not a MonoBehaviour run a coroutine. Each call creates a new GameObject
 * holding a CoroutinerInstance, which survives scene loads and destroys itself once the wrapped
 * coroutine finishes.
 */
using System.Collections;
using UnityEngine;

public class Coroutiner
{
    public static Coroutine StartCoroutine(IEnumerator iterationResult)
    {
        GameObject coroutinerObject = new GameObject("Coroutiner");
        CoroutinerInstance coroutiner = coroutinerObject.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;
        return coroutiner.ProcessWork(iterationResult);
    }
}

public class CoroutinerInstance : MonoBehaviour
{
    private void Awake()
    {
        GameObject.DontDestroyOnLoad(this);
    }

    public Coroutine ProcessWork(IEnumerator iterationResult)
    {
        return StartCoroutine(DestroyWhenComplete(iterationResult));
    }

    /// <summary>
    /// Waits for the inner coroutine to finish completely before destroying the host object.
    /// </summary>
    public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
    {
        // Starting the iteration as a separate process
        yield return StartCoroutine(iterationResult);

        // Destroying the GameObject
        Destroy(gameObject);

    }
}
