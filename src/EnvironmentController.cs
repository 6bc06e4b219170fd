/*
 * Keeps each parallax background layer covering the camera. Start registers every layer in
 * parallaxObjects as tile 0 at its scene position and applies the fx setting read from PlayerPrefs
 * in Awake. Each frame a camera-attached layer follows the camera's x, while every other layer
 * gets a clone, placed one scaled width apart, for each tile index around the camera that has none
 * yet; tiles are never removed. SetFX switches the effects on every tile through the static
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentController : MonoBehaviour
{
    public List<ParallaxRepeater> parallaxObjects;
    private bool isFX;

    private static EnvironmentController self;

    /// <summary>
    /// Per original layer, tiles by index, where index 0 is the original itself.
    /// </summary>
    public Dictionary<ParallaxRepeater, Dictionary<int, ParallaxRepeater>> rapeaters = new Dictionary<ParallaxRepeater, Dictionary<int, ParallaxRepeater>>();

    void Awake()
    {
        self = this;
        isFX = PlayerPrefs.GetInt("fx", 1) == 1;
    }

    void Start()
    {
        foreach (ParallaxRepeater item in parallaxObjects)
        {
            rapeaters.Add(item, new Dictionary<int, ParallaxRepeater>());
            rapeaters[item].Add(0, item);
            item.initialPosition = item.transform.position;
            item.SetFX(isFX);
        }
    }

    void Update()
    {
        float cameraX = Camera.main.transform.position.x;
        float size = CameraController.self.size;

        foreach (ParallaxRepeater item in parallaxObjects)
        {
            if (item.attachedToCamera)
            {
                item.transform.position = new Vector3(cameraX + item.initialPosition.x, item.transform.position.y, item.transform.position.z);
            }
            else
            {
                float scaledWidth = item.width * item.transform.localScale.x;
                // Tiling example: width 10 at scale 2 gives 20; a camera at x 45 with the layer
                // starting at x 5 gives index 2; a camera size of 30 gives count 2 and a half-span
                // of 1, so tiles 1 to 4 are ensured.
                float currentIndexRaw = (cameraX - item.initialPosition.x) / scaledWidth;
                int currentIndex = Mathf.FloorToInt(currentIndexRaw);

                int count = Mathf.CeilToInt(size / scaledWidth);
                int startIndex = currentIndex - Mathf.CeilToInt(count / 2f);
                int endIndex = currentIndex + Mathf.CeilToInt(count / 2f) + 1;

                for (int i = startIndex; i <= endIndex; i++)
                {
                    ParallaxRepeater parallaxRepeater;
                    rapeaters[item].TryGetValue(i, out parallaxRepeater);

                    if (!parallaxRepeater)
                    {
                        Vector3 pos = new Vector3(item.initialPosition.x + i * scaledWidth, item.initialPosition.y, item.initialPosition.z);
                        parallaxRepeater = Instantiate(item) as ParallaxRepeater;
                        parallaxRepeater.initialPosition = pos;
                        parallaxRepeater.transform.SetParent(transform);
                        parallaxRepeater.transform.position = pos;
                        rapeaters[item][i] = parallaxRepeater;
                        parallaxRepeater.SetFX(isFX);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing before Awake has stored an instance; the new state is not written back to
    /// PlayerPrefs here.
    /// </summary>
    public static void SetFX(bool state)
    {
        if (self)
        {
            self.isFX = state;
            foreach (KeyValuePair<ParallaxRepeater, Dictionary<int, ParallaxRepeater>> item in self.rapeaters)
            {
                foreach (KeyValuePair<int, ParallaxRepeater> fxes in item.Value)
                {
                    fxes.Value.SetFX(state);
                }
            }
        }
    }
}
