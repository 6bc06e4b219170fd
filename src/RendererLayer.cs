/*
 * Both Unity callbacks are empty, so the component has no effect.
 */
using UnityEngine;

public class RendererLayer : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
