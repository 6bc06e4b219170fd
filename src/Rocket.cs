/*
 * Gives the vehicle a single impulse along the part's right axis once reloaded. It also shows an
 * effect for fxActiveTime seconds and sends event 0 so other clients show it too.
 */
using UnityEngine;

public class Rocket : ExtraBase
{
    [Header("Rocket")]
    public float force;
    public GameObject fx;
    public float fxActiveTime;

    public override void Construct(VehicleBase vehicle, BodySlot slot = null)
    {
        base.Construct(vehicle, slot);
    }

    public override void Action()
    {
        // Fires only when the reload time is 0, and setting lastUseTime restarts the reload.
        if (GetReloadingTime() == 0f)
        {
            lastUseTime = Time.timeSinceLevelLoad;
            // The push is reversed when the current direction equals the initial one.
            vehicle.rigidbody2D.AddForce(transform.right * force * (direction == initialDirection ? -1 : 1), ForceMode2D.Impulse);
            if (fx)
            {
                fx.SetActive(true);
                Invoke("SetFxInactive", fxActiveTime);
            }

            if (needReplicate)
            {
                PhotonNetwork.RaiseEvent(0, new object[] { slot.key }, true, null);
            }
        }
    }

    private void SetFxInactive()
    {
        if (fx)
        {
            fx.SetActive(false);
        }
    }
    protected override void OnEvent(byte eventcode, object content, int senderid)
    {
        object[] data = (object[])content;
        if ((string)data[0] == slot.key)
        {
            switch (eventcode)
            {
                // Remote copies only show the effect, and the push isn't applied here.
                case 0:
                    if (fx)
                    {
                        fx.SetActive(true);
                        Invoke("SetFxInactive", fxActiveTime);
                    }
                    break;
                default:
                    base.OnEvent(eventcode, content, senderid);
                    break;
            }
        }
    }
}
