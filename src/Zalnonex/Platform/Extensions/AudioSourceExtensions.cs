/*
 * Edits an AudioSource's clip data in place. Each public method reads the clip's interleaved
 * samples into a float array, runs private helpers over that buffer and writes it back with
 * SetData, so the clip asset itself changes. ChangeSpeed averages multichannel data into one
 * channel, pitch-shifts it through PitchShifter and spreads it back out, then sets the source's
 * pitch. Normalize chains peak normalization, a soft-knee compressor that first sums channels, a
 * second normalization and a final gain. The helpers step through the buffer frame by frame, where
 * a frame is one sample per channel.
 */
namespace Zalnonex.Platform.Extensions
{
    using System;
    using UnityEngine;
    using Utilities.DigitalSignalProcessing;

    public static class AudioSourceExtensions
    {
        /// <summary>
        /// timeFactor must be above zero, and 1 returns without touching the clip. Example: 2
        /// passes 0.5 to PitchShifter and then sets pitch to 2, so the data is shifted by the
        /// reciprocal of the playback pitch.
        /// </summary>
        public static void ChangeSpeed(this AudioSource instance, float timeFactor)
        {
            instance.ThrowIfNull(nameof(instance));

            if (timeFactor <= 0)
            {
                throw new ArgumentOutOfRangeException("timeFactor (" + timeFactor + ") must be greater than zero");
            }

            if (timeFactor == 1)
                return;

            int channels = instance.clip.channels;

            // Fix for 1D clips
            if (channels == 0 && instance.clip.length > 0)
            {
                channels = 1;
            }

            // The buffer holds one float per sample per channel, interleaved.
            float[] samples = new float[instance.clip.samples * channels];

            if (samples.Length > 0)
            {
                instance.clip.GetData(samples, 0);

                if (channels == 1)
                {
                    PitchShifter.PitchShift(1.0f / timeFactor, 1024, 4, instance.clip.frequency, samples);
                }
                else
                {
                    // Channels are averaged before shifting and copied back afterwards, so every
                    // channel ends up identical.
                    float[] monophonicSamples = ToMonophonic(samples, channels);
                    PitchShifter.PitchShift(1.0f / timeFactor, 1024, 4, instance.clip.frequency, monophonicSamples);
                    samples = ToPolyphonic(monophonicSamples, channels);
                }

                // The shifted data is written to the clip before the pitch changes, so the clip
                // stays altered even if the pitch is reset later.
                instance.clip.SetData(samples, 0);
                instance.pitch = timeFactor;
            }
        }

        /// <summary>
        /// Both normalization passes target 0.8, and the compressor uses threshold 0.8, ratio 3 and
        /// knee 0.25. attenuationFactor is applied last to every sample. A clip reporting zero
        /// channels gives an empty buffer and is left alone.
        /// </summary>
        public static void Normalize(this AudioSource instance, float attenuationFactor = 1.0f)
        {
            instance.ThrowIfNull(nameof(instance));

            int channels = instance.clip.channels;

            float[] samples = new float[instance.clip.samples * channels];

            if (samples.Length > 0)
            {
                instance.clip.GetData(samples, 0);

                NormalizeToPeak(samples, channels, 0.8f);
                Compress2(samples, channels, instance.clip.frequency, 0.8f, 3, 0.25f);
                NormalizeToPeak(samples, channels, 0.8f);
                ApplyGain(samples, channels, attenuationFactor);

                instance.clip.SetData(samples, 0);
            }
        }

        /// <summary>
        /// SumToMono runs first, so only the first sample of each frame is compressed and the
        /// result is copied to every channel. The magnitude is compressed and the sign restored
        /// afterwards.
        /// </summary>
        private static void Compress2(float[] samples, int channels, float sampleRate, float threshold = 0.8f, float compressionRatio = 3f, float kneeWidth = 0f)
        {
            // Knee width is limited to 0..2.
            kneeWidth = Mathf.Clamp(kneeWidth, 0, 2);
            SumToMono(samples, channels);

            for (int i = 0, l = samples.Length; i < l; i += channels)
            {
                float sample = samples[i];

                bool invertFinal;

                if (sample < 0f)
                {
                    invertFinal = true;
                    sample *= -1;
                }
                else
                {
                    invertFinal = false;
                }

                // With the values Normalize passes, magnitudes below 0.675 are unchanged. Between
                // 0.675 and 0.925 the quadratic knee applies, for example 0.8 becomes about 0.779.
                // Above 0.925 the hard ratio applies, for example 1.0 becomes 0.8 + 0.2/3 ≈ 0.867.
                if (sample >= (threshold - kneeWidth / 2))
                {
                    // The knee curve meets the hard-ratio line at threshold + kneeWidth/2. With
                    // the defaults both give about 0.842 at 0.925, so there is no jump.
                    if (sample > threshold + kneeWidth / 2f)
                        sample = threshold + (sample - threshold) / compressionRatio;
                    else
                        sample += ((1f / compressionRatio) - 1f) * Mathf.Pow(sample - threshold + kneeWidth / 2f, 2f) / (2f * kneeWidth);
                }

                if (invertFinal)
                    sample *= -1;

                for (int c = 0; c < channels; ++c)
                {
                    samples[i + c] = sample;
                }
            }
        }

        /// <summary>
        /// The peak is taken only from the first sample of each frame. The gain is 1/peak capped at
        /// 4, or 1 when the peak is below 0.05 so that near-silence is not boosted, then multiplied
        /// by gainAttenuationFactor and applied to every sample. Examples at 0.8: peak 0.5 gives
        /// 1.6, peak 0.1 gives 3.2 (capped), peak 0.02 gives 0.8.
        /// </summary>
        private static void NormalizeToPeak(float[] samples, int channels, float gainAttenuationFactor = 1f)
        {
            float peak = 0f;

            for (int i = 0, l = samples.Length; i < l; i += channels)
            {
                float sample = samples[i];

                if (sample < 0)
                    sample *= -1;

                if (sample > peak)
                    peak = sample;
            }

            // Replaced by one of the branches below. A silent buffer with peak 0 takes the first
            // branch, so the gain stays finite.
            float postProcessGain = 1 / peak;

            if (peak < 0.05f)
            {
                postProcessGain = 1;
            }
            else
            {
                postProcessGain = Mathf.Min(1/peak, 4);
            }

            postProcessGain *= gainAttenuationFactor;

            for (int i = 0, l = samples.Length; i < l; i += channels)
            {
                samples[i] = samples[i] * postProcessGain;

                for (int c = 1; c < channels; ++c)
                {
                    samples[i + c] = samples[i + c] * postProcessGain;
                }
            }
        }

        /// <summary>
        /// Adds the channels rather than averaging them and writes the sum into every channel of
        /// the frame. If any summed magnitude exceeds 1, the buffer is renormalized. Example:
        /// stereo (0.6, 0.7) gives 1.3 in both, and the gain 0.8/1.3 ≈ 0.615 brings it back to 0.8.
        /// </summary>
        private static void SumToMono(float[] samples, int channels)
        {
            if (channels <= 1)
                return;

            float peak = 0;

            for (int i = 0, l = samples.Length; i < l; i += channels)
            {
                float sum = 0;

                for (int c = 0; c < channels; ++c)
                {
                    sum += samples[i + c];
                }

                peak = Mathf.Max(peak, Mathf.Abs(sum));

                for (int c = 0; c < channels; ++c)
                {
                    samples[i + c] = sum;
                }
            }

            if (peak > 1f)
            {
                NormalizeToPeak(samples, channels, 0.8f);
            }
        }

        /// <summary>
        /// Returns one averaged sample per frame, summed in double. Example: (0.6, 0.7) gives 0.65.
        /// channels must be at least 1 because it is the divisor.
        /// </summary>
        private static float[] MixToMono(float[] samples, int channels)
        {
            var monoSamples = new float[samples.Length / channels];

            if (channels == 1)
            {
                Array.Copy(samples, monoSamples, monoSamples.Length);
            }
            else
            {
                for (int i = 0; i < monoSamples.Length; ++i)
                {
                    double sum = 0;

                    for (int c = 0; c < channels; ++c)
                    {
                        sum += samples[i * channels + c];
                    }

                    monoSamples[i] = (float)(sum / channels);
                }
            }

            return monoSamples;
        }

        /// <summary>
        /// Scales every element directly, without stepping by frame. A gain of 1 returns early.
        /// </summary>
        private static void ApplyGain(float[] samples, int channels, float gain)
        {
            if (gain == 1f)
                return;

            for (int i = 0, l = samples.Length; i < l; ++i)
            {
                samples[i] = samples[i] * gain;
            }
        }

        private static float[] ToMonophonic(float[] samples, int channels)
        {
            return MixToMono(samples, channels);
        }

        /// <summary>
        /// Writes each mono sample into channels consecutive slots to form interleaved frames. The
        /// output length equals the original buffer length, because that length is a multiple of
        /// channels.
        /// </summary>
        private static float[] ToPolyphonic(float[] samples, int channels)
        {
            float[] outSamples = new float[samples.Length * channels];

            for (int i = 0; i < samples.Length; ++i)
            {
                for (int c = 0; c < channels; ++c)
                {
                    outSamples[i * channels + c] = samples[i];
                }
            }

            return outSamples;
        }
    }
}
