/*
 * Mirrors a Toggle onto groups of objects: Switch activates actives and deactivates inactives when
 * on, the reverse when off, applies the matching enable and disable lists and fires onActive or
 * onInactive. SyncState, run from Start, subscribes Switch to the toggle and applies its current
 * state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ToggleBackgroundSwitcher : MonoBehaviour
{
    public Toggle toggle;
    public GameObject[] actives, inactives;
    public GameObject[] enableOnActivated, enableOnInactivated, disableOnActivated, disableOnInactivated;
    public Toggle.ToggleEvent onActive, onInactive;

    void Start()
    {
        SyncState();
    }

    [ContextMenu("Set On")]
    public void SetOn()
    {
        // Falls back to a Toggle on the same object when none is assigned.
        if (toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }

        if (toggle)
        {
            // Changes made here reach Switch through onValueChanged only after SyncState has
            // subscribed it.
            toggle.isOn = true;
        }
    }

    [ContextMenu("Set Off")]
    public void SetOff()
    {
        if (toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }

        if (toggle)
        {
            toggle.isOn = false;
        }
    }

    [ContextMenu("Sync State")]
    public void SyncState()
    {
        if(toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }

        if (toggle)
        {
            // Removing first keeps repeated SyncState calls from subscribing Switch twice.
            toggle.onValueChanged.RemoveListener(Switch);
            toggle.onValueChanged.AddListener(Switch);
            Switch(toggle.isOn);
        }
    }

    public void Switch(bool isOn)
    {
        SetStates(actives, isOn);
        SetStates(inactives, !isOn);

        if (isOn)
        {
            SetStates(enableOnActivated, true);
            SetStates(disableOnActivated, false);
            onActive.Invoke(true);
        }
        else
        {
            SetStates(enableOnInactivated, true);
            SetStates(disableOnInactivated, false);
            onInactive.Invoke(false);
        }
    }

    private void SetStates(GameObject[] objects, bool state)
    {
        foreach (var o in objects)
        {
            // Null entries are skipped.
            if (o)
            {
                o.SetActive(state);
            }
        }
    }
}
