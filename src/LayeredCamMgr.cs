/*
 * Blends the camera shots registered on numbered layers into one camera pose each frame and
 * applies it to a target camera. Shots join the layer given by their camLayer through AddShot.
 * LateUpdate first regroups shots whose layer changed and collects those with positive weight. It
 * then blends the shots inside each layer by weight, and blends the layers in ascending index
 * order. The lowest active layer is the base, and each higher layer is lerped over it by its
 * clamped total weight. Manager-level modifiers, in ascending priority, alter the result before it
 * reaches the camera.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class LayeredCamMgr : MonoBehaviour
{
    //Camera data to apply to a shot or to the camera.
    [Serializable]
    public struct CamData
    {
        public Vector3 pos;
        public Quaternion rot;
        public float FOV;
        public float orthoSize;

        public void Apply(Camera cam)
        {
            // The floors of 0.1 and 0.01 keep a zero or negative blended or modified value from
            // reaching the camera.
            cam.fieldOfView = Mathf.Max(0.1f, this.FOV);
            cam.transform.position = this.pos;
            cam.transform.rotation = this.rot;
            cam.orthographicSize = Mathf.Max(0.01f, this.orthoSize);
        }

        public void Interp(CamData data, float weight)
        {
            // A weight of 0 keeps this data and 1 replaces it with the argument.
            weight = Mathf.Clamp01(weight);
            this.FOV = Mathf.Lerp(this.FOV, data.FOV, weight);
            this.pos = Vector3.Lerp(this.pos, data.pos, weight);
            this.rot = Quaternion.Lerp(this.rot, data.rot, weight);
            this.orthoSize = Mathf.Lerp(this.orthoSize, data.orthoSize, weight);
        }
    }

    [Serializable]
    private class Layer
    {
        public float totalWeight;
        public List<LayeredCamShot> cameras = new List<LayeredCamShot>();
        public List<LayeredCamShot> activeCams = new List<LayeredCamShot>();

        public CamData blendedData;
    }

    public static LayeredCamMgr Instance
    {
        get;
        private set;
    }

    public Camera TargetCamera;

    void Awake()
    {
        Instance = this;
    }

    public void AddShot(LayeredCamShot s)
    {
        // Grows the list so that index camLayer exists; for example camLayer 3 with one layer adds
        // three empty layers. camLayer must not be negative.
        while (this.layers.Count <= s.camLayer)
        {
            this.layers.Add(new Layer());
        }
        this.layers[s.camLayer].cameras.Add(s);
    }

    public void RemoveShot(LayeredCamShot s)
    {
        // Every layer is searched because the shot's camLayer may have changed since it was added.
        for (int i = 0; i < this.layers.Count; ++i)
        {
            this.layers[i].cameras.Remove(s);
        }
    }

    public void AddModifier(LayeredCamShotModifier modifier)
    {
        this.modifiers.Add(modifier);
        // Ascending order makes lower priority values run first in LateUpdate; List.Sort is not
        // stable, so modifiers with equal priority have no fixed order.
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

    private List<Layer> layers = new List<Layer>();

    private List<LayeredCamShotModifier> modifiers = new List<LayeredCamShotModifier>();

    /// <summary>
    /// Serves as the per-shot extraction buffer in the second pass and then as the accumulated
    /// result in the third.
    /// </summary>
    private CamData scratchData = new CamData();

    void LateUpdate()
    {
        // Falls back to Camera.main each frame while TargetCamera is unset.
        var targetCam = this.TargetCamera;

        if (targetCam == null)
        {
            targetCam = Camera.main;

            if (targetCam == null)
            {
                Debug.Log("Camera Manager cannot find Camera.main");
                return;
            }
        }

		LayeredCamShot shot = null;

		for (int i = 0; i < this.layers.Count; ++i)
		{
			var layer = this.layers[i];
			layer.totalWeight = 0;
			layer.activeCams.Clear();
			for (int j = 0; j < layer.cameras.Count; ++j)
			{
				shot = layer.cameras[j];

				//If the shot's layer has changed, move it to its new layer
				if (shot.camLayer != i)
				{
					// Decrementing j revisits the element that slid into slot j. A shot moved to a
					// higher layer is handled later in this same loop; a shot moved to a lower
					// layer takes part from the next frame.
					layer.cameras.Remove(shot);
					this.AddShot(shot);
					--j;
					continue;
				}

				if (shot.weight > 0)
				{
					shot = layer.cameras[j];
					// totalWeight sums the raw weights; it is clamped only when the layers are
					// blended.
					layer.totalWeight += shot.weight;
					layer.activeCams.Add(shot);
				}
			}
		}

		for (int i = 0; i < this.layers.Count; ++i)
		{
			var layer = this.layers[i];

			if (layer.activeCams.Count > 0)
			{
				// Lerping each new shot by shotWeight/runningWeight gives a weighted average. With
				// weights 0.25 and 0.75, running becomes 1.0 and t is 0.75, so the result is 0.25A
				// + 0.75B. With three weights of 1, the steps are 1/2 then 1/3, and each shot gets
				// an equal third. Weights above 1 count as 1.
				layer.activeCams[0].Extract(ref layer.blendedData);
				float runningWeight = Mathf.Clamp01(layer.activeCams[0].weight);
				for (int j = 1; j < layer.activeCams.Count; ++j)
				{
					shot = layer.activeCams[j];

					float shotWeight = Mathf.Clamp01(shot.weight);
					runningWeight += shotWeight;
					shot.Extract(ref this.scratchData);
					layer.blendedData.Interp(this.scratchData, runningWeight > 0 ? shotWeight / runningWeight : 0);
				}
			}
		}

		bool hasBase = false;

		for (int i = 0; i < this.layers.Count; ++i)
		{
			var layer = this.layers[i];

			// For example, two shots at 0.4 give a layer weight of 0.8.
			float layerWeight = Mathf.Clamp01(layer.totalWeight);

			if(layer.activeCams.Count == 0)
			{
				continue;
			}

			// The lowest active layer is taken at full strength whatever its weight.
			if(!hasBase)
			{
				this.scratchData = layer.blendedData;
				hasBase = true;
			}
			else if(layerWeight > 0)
			{
				this.scratchData.Interp(layer.blendedData, layerWeight);
			}
		}

		// When no shot has positive weight, the camera is left untouched this frame.
		if(!hasBase)
		{
			return;
		}

		//Run LayeredCamShotModifiers
		for(int i = 0; i < this.modifiers.Count; ++i)
		{
			this.modifiers[i].Modify(ref this.scratchData);
		}


		this.scratchData.Apply(targetCam);
    }
}
