using UnityEngine;

public class Projectile : MonoBehaviour
{
    [HideInInspector]
    public Transform source;                //Transform for the chargeups and muzzleflash.
    [HideInInspector]
    public Transform destination;

    [Header("Settings")]
    public float speed;                //Speed at which the bullet travels.
    public float duration;

    public float fireDelay;

    [Header("Basic FX")]
    public GameObject muzzleFlash;      // Flash that appears when the bullet is fired.
    public GameObject hit;          //Collision effect for hit.
    public GameObject fizzle;   //Collision effect for miss.
    
    public AudioClip soundFire;            //Sound made when fired.
    public AudioClip soundHit;               //Sound made on when hit.

    [Header("Critical FX")]
    public GameObject critHit;
    public AudioClip soundCrit;

    //Functions can be subscribed to these delegates.
    public delegate void EventHandler();
    public EventHandler OnBeginHit;    //Called when the bullet Fires
    public EventHandler OnEndHit;      //Called when the bullet impacts it's target.
    public EventHandler OnFinished;    //Called when the bullet is destroyed. (Eg. impact, out of bounds)

}
