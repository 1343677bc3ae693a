/*
 * Asset holding named stream definitions, each pairing an AnimationCurve with a frame count.
 * GenerateVStream samples the curve into a float array with one entry per frame. GenerateGradient
 * samples it across a one-pixel-high greyscale texture whose width is rounded up to a power of
 * two. That texture is encoded as EXR in HDR mode and as PNG otherwise.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using Unity.Mathematics;

using NORDEVEX;


namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/VectorStreamGenerator")]
    public class VectorStreamGenerator : ScriptableObject
    {
        [System.Serializable]
        public struct StreamDefinition
        {
            public string streamName;
            public AnimationCurve animationCurve;
            public int frameCount;

            public void GenerateVStream()
            {
                Debug.Log("Generate with frameCount " + this.frameCount);
                // Frame counts outside 1 to 65536 are rejected before the array is allocated.
                if (frameCount <= 0 || frameCount > 65536)
                {
                    Debug.Log("Invalid Framecount");
                    return;
                }

                var distribution = new float[frameCount];
                for (int i = 0; i < frameCount; ++i)
                {
                    // remap stretches index 0..frameCount-1 onto 0..frameCount and InverseLerp
                    // brings that to 0..1, so the first frame reads the curve at 0 and the last at
                    // 1; with frameCount 5, i = 2 reads 0.5.
                    var remapedFrame = math.remap(0.0f, (float)frameCount - 1.0f, 0.0f, (float)frameCount, i);
                    var remapedEvalutor = Mathf.InverseLerp(0.0f, (float)frameCount, remapedFrame);
                    distribution[i] = animationCurve.Evaluate(remapedEvalutor);
                }
            }

            public void GenerateGradient(bool isHDR)
            {
                // frameCount 100 gives a width of 128, and the curve is sampled over that width
                // rather than frameCount.
                int width = Mathf.NextPowerOfTwo(frameCount);

                Debug.Log("Gradient width " + width);
                var distribution = new Texture2D(width, 1, isHDR ? TextureFormat.RGBAFloat : TextureFormat.RGBA32,
                    false);
                for (int i = 0; i < width; ++i)
                {
                    var remapedFrame = math.remap(0.0f, (float)width - 1.0f, 0.0f, (float)width, i);
                    var remapedEvalutor = Mathf.InverseLerp(0.0f, (float)width, remapedFrame);
                    var evaluatedColor = animationCurve.Evaluate(remapedEvalutor);
                    // The curve value fills R, G and B equally, and this Color constructor sets
                    // alpha to 1.
                    var temp = new Color(evaluatedColor, evaluatedColor, evaluatedColor);
                    distribution.SetPixel(i, 0, temp);
                }

                distribution.Apply();

                // HDR pairs RGBAFloat with EXR, which keeps float values outside 0..1; PNG stores
                // 8 bits per channel.
                byte[] bytes = isHDR ? distribution.EncodeToEXR(Texture2D.EXRFlags.CompressZIP) : distribution.EncodeToPNG();
                if (bytes == null)
                {
                    Debug.LogError("Can't encode to Byte");
                    return;
                }

                

            }
        }
        
        public List<StreamDefinition> streamDefinitions;
        


    }
}
