/*
 * Collects every IAwakeable and IUpdateable under this object once, in Awake, and relays Unity's
 * Awake, Start and Update calls to them in that order.
 */
using UnityEngine;

public class Awaker : MonoBehaviour
{
    public IAwakeable[] awakeables;
    public IUpdateable[] updateables;

    void Awake()
    {
        // The true argument includes inactive children, and components added after Awake are never
        // picked up.
        awakeables = GetComponentsInChildren<IAwakeable>(true);
        updateables = GetComponentsInChildren<IUpdateable>(true);

        foreach(var a in awakeables)
        {
            a.OnAwake();
        }
    }

    void Start()
    {
        foreach(var a in awakeables)
        {
            a.OnStart();
        }
    }

    void Update()
    {
        foreach(var u in updateables)
        {
            u.OnUpdate();
        }
    }
}
