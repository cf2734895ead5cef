/*
 * Marks a camera placement that the layered manager blends instead of rendering. Awake disables
 * the shot's own Camera, and the manager reads its transform, FOV and orthographic size through
 * Extract. While enabled, the shot is registered with the manager; if no manager exists yet, a
 * coroutine waits for one. Disabling the shot removes it. RampWeight tweens the weight with
 * DOTween to fade the shot in or out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class LayeredCamShot : MonoBehaviour
{
    [Tooltip("The layer this camera shot is on")]
    public int camLayer;

    [Tooltip("Current weight of the shot (how much it is blended into the final camera)")]
    public float weight = 0.0f;

    private Camera _cam;

    public Camera cam
    {
        get
        {
            // Cached on first access; Awake's call fills _cam, which Extract then reads directly.
            if (this._cam == null)
            {
                this._cam = this.GetComponent<Camera>();
            }
            return this._cam;
        }
    }

    private List<LayeredCamShotModifier> modifiers = new List<LayeredCamShotModifier>();

    public void AddModifier(LayeredCamShotModifier modifier)
    {
        this.modifiers.Add(modifier);
        this.modifiers.Sort(delegate(LayeredCamShotModifier x, LayeredCamShotModifier y)
        {
            int xPri = x.GetPriority();
            int yPri = y.GetPriority();

            if (xPri == yPri)
            {
                return 0;
            }
            else if (xPri < yPri)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        });
    }

    public void RemoveModifier(LayeredCamShotModifier modifier)
    {
        this.modifiers.Remove(modifier);
    }

    void Awake()
    {
        this.cam.enabled = false;
    }

    void OnEnable()
    {
        if (LayeredCamMgr.Instance)
        {
            LayeredCamMgr.Instance.AddShot(this);
        }
        else
        {
            StartCoroutine(this.Register());
        }
    }

    public void Extract(ref LayeredCamMgr.CamData data)
    {
        data.pos = this.transform.position;
        data.rot = this.transform.rotation;
        data.FOV = this._cam.fieldOfView;
        data.orthoSize = this._cam.orthographicSize;

        // The shot's own modifiers run in ascending priority on its data before the manager blends
        // it with others.
        for (var i = 0; i < this.modifiers.Count; ++i)
        {
            this.modifiers[i].Modify(ref data);
        }
    }



    void OnDisable()
    {
        if (LayeredCamMgr.Instance)
        {
            LayeredCamMgr.Instance.RemoveShot(this);
        }
    }

    private IEnumerator Register()
    {
        while (LayeredCamMgr.Instance == null)
        {
            // Polls once per frame until a manager has set Instance.
            yield return new WaitForEndOfFrame();
        }
        LayeredCamMgr.Instance.AddShot(this);
    }

    public void RampWeight(float time, float weight, Ease ease = Ease.InOutCubic)
    {
        // Killing the tweens targeted at this shot lets a new ramp replace a running one, so two
        // tweens never write weight at once.
        DOTween.Kill(this);
        DOTween.To(()=> this.weight, x=> this.weight = x, weight, time).SetEase(ease).SetTarget(this);
    }

}
