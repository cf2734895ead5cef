/*
 * Gives a cloud shell its own material built from shader unless a preset one is kept, scales the
 * shell from atmosphere height, and pushes cloud parameters into the material. Setup writes
 * parameters only when Awake created the material. Before each render, the material's queue and
 * object position are refreshed.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
public class Clouds : MonoBehaviour {
    public Shader shader;
    public Material myMat;

    bool setupMat;

    public bool overrideMat;
    public bool overrideScale;

    private void Awake() {
        // A new material is made unless overrideMat is set and a material is already assigned.
        if (myMat == null || overrideMat == false) {
            MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
            mr.sharedMaterial = new Material(shader);
            myMat = mr.sharedMaterial;

            setupMat = true;
        }
    }

    public void Setup(float atmoHeight, float cloudDensity, Texture cloudTexture1, Texture cloudTexture2, float cloudSpeed, Color cloudColor, Gradient densityColor, Gradient twilightColor, float tiling) {
        if (overrideScale == false) {
            // Scale grows 5% per unit of height: atmoHeight 10 gives 1.5 on every axis.
            float size = 1 + 0.05f * atmoHeight;
            transform.localScale = size.asVector3();
        }

        if (setupMat == true) {
            myMat.SetFloat("cloudDensity", cloudDensity);
            myMat.SetTexture("cloudTexture1", cloudTexture1);
            myMat.SetTexture("cloudTexture2", cloudTexture2);
            myMat.SetColor("cloudColor", cloudColor);

            myMat.SetFloat("speed", cloudSpeed / 30f);

            myMat.SetFloat("tiling", tiling);
        }
    }

    private void OnWillRenderObject() {
        UpdateShader();
    }

    void UpdateShader() {
        myMat.renderQueue = 3001;
        myMat.SetVector("objPos", transform.position);
    }
}
