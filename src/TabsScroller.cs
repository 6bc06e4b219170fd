/*
 * Shows one tab at a time and slides between them. ShowTab places the target one width to the
 * side, and Update moves the old tab out and the new one in until the new one reaches zero, then
 * hides the old tab. active equal to next means idle, and active -1 means no tab is shown; a
 * request made during a slide is queued, only the latest kept, and replayed when the slide ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class TabsScroller : MonoBehaviour
{
    public bool moveRandom;
    public float switchTime = 0.2f;
    public bool movePingPong;
    public bool moveLeft = true;
    public bool moveDirectly = true;

    public List<RectTransform> tabs;
    public int active = -1;
    float width;
    int next = -1;
    float speed;
    int queueTab = -1;

    void Start()
    {
        // Width is read once here, so later resizes of this rect do not change the slide distance.
        width = GetComponent<RectTransform>().rect.width;

        for(int i = 0; i < tabs.Count; i++)
        {
            tabs[i].gameObject.SetActive(active == i);
        }
    }

    public void ShowTab(int tab)
    {
        if (tab < tabs.Count)
        {
            queueTab = -1;

            // Update does not run while the object is inactive, so the current tab is dropped and
            // the new one is shown at once without sliding.
            if (!gameObject.activeInHierarchy)
            {
                if (active >= 0)
                {
                    tabs[active].gameObject.SetActive(false);
                }

                active = -1;
            }

            if (active < 0)
            {
                active = tab;
                tabs[active].gameObject.SetActive(true);
                tabs[active].anchoredPosition = Vector2.zero;
                next = active;
            }
            else if (active != next)
            {
                queueTab = tab;
            }
            else
            {
                if(active != tab)
                {
                    // e.g. width 800 and switchTime 0.2 give 4000 units per second, so each slide
                    // lasts 0.2 seconds.
                    speed = width / switchTime;
                    next = tab;
                    if (moveDirectly)
                    {
                        // A larger index slides left; with none of the three flags set, the
                        // previous direction is kept.
                        moveLeft = next > active;
                    }
                    else if (moveRandom)
                    {
                        moveLeft = Random.value > 0.5f;
                    }
                    else if (movePingPong)
                    {
                        moveLeft = !moveLeft;
                    }
                    tabs[next].gameObject.SetActive(true);
                    tabs[next].anchoredPosition = new Vector2(moveLeft ? width : -width, 0);
                }
            }           
        }
    }

    void Update()
    {
        if (active >= 0 && next >= 0 && active != next)
        {
            tabs[active].anchoredPosition = Vector2.MoveTowards(tabs[active].anchoredPosition, new Vector2(moveLeft ? -width : width, 0), Time.deltaTime * speed);
            tabs[next].anchoredPosition = Vector2.MoveTowards(tabs[next].anchoredPosition, Vector2.zero, Time.deltaTime * speed);
            // The exact comparison holds because MoveTowards returns the target itself once it is
            // within one step.
            if (tabs[next].anchoredPosition == Vector2.zero)
            {
                tabs[active].gameObject.SetActive(false);
                active = next;
                if (queueTab >= 0)
                {
                    ShowTab(queueTab);
                }
            }
        }
    }
}
