/*
 * Spawns skid smoke where wheels touch this object. While a collider tagged "Wheel" stays in
 * contact and its rigidbody's squared speed exceeds sqrvelocityToSmoke, one smoke instance per
 * wheel is created on first use, moved to the first contact point, turned to 90 or -90 degrees by
 * the sign of the horizontal velocity, played and time-stamped. LateUpdate stops any instance not
 * refreshed within particleLifeTime seconds of real time; instances are kept for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class Track : MonoBehaviour
{
    public ParticleSystem smoke;
    public float particleLifeTime = 0.5f;
    /// <summary>
    /// Compared with the squared speed, so a speed threshold of 3 needs a value of 9.
    /// </summary>
    public float sqrvelocityToSmoke = 1;

    Dictionary<GameObject, ParticleSystem> dic = new Dictionary<GameObject, ParticleSystem>();
    Dictionary<ParticleSystem, float> times = new Dictionary<ParticleSystem, float>();

    void OnCollisionStay2D(Collision2D other)
    {
        if (other.gameObject.tag == "Wheel")
        {
            Vector3 v = other.rigidbody.velocity;
            if (v.sqrMagnitude > sqrvelocityToSmoke)
            {
                if (!dic.ContainsKey(other.gameObject))
                {
                    dic.Add(other.gameObject, Instantiate(smoke));
                    times.Add(dic[other.gameObject], 0);
                }

                dic[other.gameObject].transform.position = other.contacts[0].point;
                dic[other.gameObject].transform.rotation = Quaternion.Euler(0, 0, v.x > 0 ? 90 : -90);
                dic[other.gameObject].Play();

                times[dic[other.gameObject]] = Time.realtimeSinceStartup;
            }
        }
    }

    void LateUpdate()
    {
        foreach (KeyValuePair<ParticleSystem, float> item in times)
        {
            if(item.Value + particleLifeTime < Time.realtimeSinceStartup)
            {
                item.Key.Stop();
            }
        }
    }
}
