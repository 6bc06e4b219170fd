/*
 * Turns drags on a UI stick into mechanism input and shows weapon reload. Start caches the parent
 * Canvas used by OnDrag; Init supplies the mechanism that drags steer, releases without a drag
 * fire, and Update watches.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MechControl : MonoBehaviour {
    public RectTransform point;
    public Image reload;
    public float maxLength = 2;
    public bool useDragDelta;

    Canvas canvas;
    MechanismBase mech;

    bool dragged;

    private void Start()
    {
        canvas = point.GetComponentInParentRecursively<Canvas>(false);
    }

    public void Init(MechanismBase mech)
    {
        this.mech = mech;
    }

    public void OnDrag(BaseEventData eventData) {
        dragged = true;
        PointerEventData pointer = eventData as PointerEventData;
        if (pointer == null)
        {
            return;
        }
        // The limit is in the point's local units, e.g. maxLength 2 on a canvas scaled 0.5 gives
        // 4.
        float ml = maxLength / canvas.transform.localScale.x;
        if (useDragDelta)
        {
            point.localPosition = Vector3.ClampMagnitude((Vector2)point.localPosition + pointer.delta, ml);
        }
        else
        {
            // use swipe-pointer as delta
            point.localPosition = Vector3.ClampMagnitude(
                pointer.position - (Vector2)Camera.main.WorldToScreenPoint(transform.position),
                ml);
        }

        if (mech)
        {
            // This is a squared ratio, so a stick pulled halfway gives 0.25 rather than 0.5.
            float lenNorm = point.localPosition.sqrMagnitude / (ml * ml);
            Vector2 normed = (Vector2)point.localPosition.normalized;

            // The dot with left is 1 when pointing left and -1 when pointing right; after Remap
            // the sign is made negative when the point is at or above centre.
            mech.SetNextMechState(lenNorm, 
                Vector2.Dot(normed, Vector2.left).Remap(1, -1, 0, 180) * (point.localPosition.y < 0 ? 1 : -1));
        }
    }
    public void Down() { }
    public void Up()
    {
        // A release counts as a tap only when no OnDrag happened since the last release.
        if (!dragged)
        {
            Action();
        }
        dragged = false;
    }

    public void Action()
    {
        mech.Action();
    }

    private void Update()
    {
        if (mech && mech.isAlive)
        {
            // Each live weapon writes the fill, so with several weapons the last slot wins.
            foreach (BodySlot slot in mech.slots)
            {
                if (slot.additional && slot.additional is Weapon)
                {
                    Weapon weapon = slot.additional as Weapon;
                    if (weapon && weapon.isAlive)
                    {
                        reload.fillAmount = weapon.GetReloadingTime();
                    }
                }
            }
        }
        else {
            // Once the object is inactive Update stops, so the control stays hidden.
            gameObject.SetActive(false);
            reload.fillAmount = 1f;
        }
    }
}
