/*
 * Adds slowly wandering offsets to the blended position, Euler rotation, FOV and orthographic
 * size. It samples 1D simplex noise at coordinates that advance on every Modify call. Each axis
 * has its own coordinate, moved by its velocity times Time.smoothDeltaTime, so the axes drift
 * independently, and the amplitudes scale the offsets. It reports priority 0.
 */
using UnityEngine;

public class LayeredCamShot_Drift : LayeredCamShotModifier
{
    private float noiseFov = 0;

    /// <summary>
    /// All coordinates start at zero, so two axes with equal velocities would always sample the
    /// same noise and move in lockstep.
    /// </summary>
    [Tooltip("Rate of motion through noise, which in effect scales it. Make sure each number is unique")] 
    public Vector3 positionVelocity = new Vector3(.51f, .52f, .531f);
    public float positionAmplitude = .02f;


    [Tooltip("Rate of motion through noise, which in effect scales it. Make sure each number is unique")]
    public Vector3 rotationVelocity = new Vector3(.531f, .511f, .52f);
    public float rotationAmplitude = .02f;


    public float fovVelocity = 0.5f;
    public float fovAmplitude = .02f;

    public float globalNoiseScale = 1;
    public float globalAmplitudeScale = 1;
    
     
    private Vector3 noisePosition = Vector3.zero;
    private Vector3 noiseRotation = Vector3.zero;

    public override int GetPriority()
    {
        return 0;
    }

    public override void Modify(ref LayeredCamMgr.CamData data)
    {
        // An inactive modifier returns the data unchanged.
        if(!this.isActiveAndEnabled)
        {
            return;
        }

        // The coordinates advance only while the amplitude is positive, and on every call rather
        // than every frame.
        if (this.positionAmplitude > 0)
        {
            this.noisePosition.x += this.positionVelocity.x * Time.smoothDeltaTime;
            this.noisePosition.y += this.positionVelocity.y * Time.smoothDeltaTime;
            this.noisePosition.z += this.positionVelocity.z * Time.smoothDeltaTime;
            // globalNoiseScale multiplies the coordinate, so 2 makes the drift wander twice as
            // fast.
            float noiseX = SimplexNoise.Noise.Generate(this.noisePosition.x * this.globalNoiseScale);
            float noiseY = SimplexNoise.Noise.Generate(this.noisePosition.y * this.globalNoiseScale);
            float noiseZ = SimplexNoise.Noise.Generate(this.noisePosition.z * this.globalNoiseScale);

            // For example, a noise sample of 0.5 with amplitude 0.02 and a global scale of 1
            // shifts that axis by 0.01 world units.
            noiseX *= this.positionAmplitude * this.globalAmplitudeScale;
            noiseY *= this.positionAmplitude * this.globalAmplitudeScale;
            noiseZ *= this.positionAmplitude * this.globalAmplitudeScale;

            data.pos.x += noiseX;
            data.pos.y += noiseY;
            data.pos.z += noiseZ;
        }



        if (this.rotationAmplitude > 0)
        {
            this.noiseRotation.x += this.rotationVelocity.x * Time.smoothDeltaTime;
            this.noiseRotation.y += this.rotationVelocity.y * Time.smoothDeltaTime;
            this.noiseRotation.z += this.rotationVelocity.z * Time.smoothDeltaTime;
            float noiseX = SimplexNoise.Noise.Generate(this.noiseRotation.x * this.globalNoiseScale);
            float noiseY = SimplexNoise.Noise.Generate(this.noiseRotation.y * this.globalNoiseScale);
            float noiseZ = SimplexNoise.Noise.Generate(this.noiseRotation.z * this.globalNoiseScale);

            noiseX *= this.rotationAmplitude * this.globalAmplitudeScale;
            noiseY *= this.rotationAmplitude * this.globalAmplitudeScale;
            noiseZ *= this.rotationAmplitude * this.globalAmplitudeScale;

            // Offsets are added to the Euler angles in degrees, and the quaternion is then rebuilt
            // from them.
            Vector3 rot = data.rot.eulerAngles;

            rot.x += noiseX;
            rot.y += noiseY;
            rot.z += noiseZ;

            data.rot = Quaternion.Euler (rot);
        }

        if (this.fovAmplitude > 0)
        {
            // One noise value is shared, so FOV and orthographic size receive the same offset.
            this.noiseFov += this.fovVelocity * Time.smoothDeltaTime;
            float noiseFov = SimplexNoise.Noise.Generate(this.noiseFov * this.globalNoiseScale);
            noiseFov *= this.fovAmplitude * this.globalAmplitudeScale;
            data.FOV += noiseFov;
            data.orthoSize += noiseFov;
        }

    }
}
