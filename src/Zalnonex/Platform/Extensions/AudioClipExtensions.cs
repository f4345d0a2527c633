/*
 * Copies an AudioClip by reading all its interleaved samples into a float array and writing them
 * into a new non-streamed clip with the same name, sample count, channel count and frequency.
 */
namespace Zalnonex.Platform.Extensions
{
    using UnityEngine;

    public static class AudioClipExtensions
    {
        public static AudioClip Clone(this AudioClip instance)
        {
            instance.ThrowIfNull(nameof(instance));
            float[] samples = new float[instance.samples * instance.channels];

            AudioClip clonedClip;

            if (samples.Length > 0)
            {
                instance.GetData(samples, 0);
                clonedClip = AudioClip.Create(instance.name, instance.samples, instance.channels, instance.frequency, false);
                clonedClip.SetData(samples, 0);
            }
            else
            {
                // A source with no samples gets a one-sample mono placeholder clip instead.
                clonedClip = AudioClip.Create("empty", 1, 1, 22050, false);
            }

            return clonedClip;
        }
    }
}
