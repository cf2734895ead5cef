/*
 * Base component whose EvalAnimCurve evaluates a curve at a uniformly random time between its
 * first and last key times.
 */
using System;
using UnityEngine;

namespace TelveVia
{
    [Serializable]
    public class GeneratorBase : MonoBehaviour
    {
        public static float EvalAnimCurve(AnimationCurve curve)
        {
            float start = curve.keys[0].time;
            float end = curve.keys[curve.keys.Length - 1].time;
            return curve.Evaluate(UnityEngine.Random.Range(start, end));
        }
    }
}
