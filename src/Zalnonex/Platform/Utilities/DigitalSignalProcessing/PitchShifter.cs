using System;

namespace Zalnonex.Platform.Utilities.DigitalSignalProcessing
{
	/// <summary>
	/// Shifts the pitch of a mono signal in place without changing its length (a phase vocoder).
	/// The signal is cut into Hann-windowed frames of fftSize samples, osamp frames overlapping each sample.
	/// Each frame's spectrum gives every bin's magnitude and true frequency (from how far its phase moved since
	/// the previous frame); the bins are moved to ratio times their frequency, a frame is built again from them
	/// with phases advanced at the new frequencies, windowed and added back at its place.
	/// </summary>
	public static class PitchShifter
	{
		public static void PitchShift(float ratio, long fftSize, long osamp, float sampleRate, float[] data)
		{
			int size = (int)fftSize;
			int half = size / 2;
			int hop = size / (int)osamp;
			int length = data.Length;

			double[] window = new double[size];
			for (int i = 0; i < size; i++)
			{
				window[i] = 0.5 - 0.5 * Math.Cos(2.0 * Math.PI * i / size);
			}

			double[] re = new double[size];
			double[] im = new double[size];
			double[] previousPhase = new double[half + 1];
			double[] synthesisPhase = new double[half + 1];
			double[] magnitude = new double[half + 1];
			double[] frequency = new double[half + 1];
			double[] shiftedMagnitude = new double[half + 1];
			double[] shiftedFrequency = new double[half + 1];
			double[] output = new double[length];
			double[] weight = new double[length];

			double hertzPerBin = sampleRate / (double)size;
			double expectedAdvancePerBin = 2.0 * Math.PI * hop / size;

			for (long start = -(size - hop); start < length; start += hop)
			{
				for (int i = 0; i < size; i++)
				{
					long index = start + i;
					re[i] = (index >= 0 && index < length) ? data[index] * window[i] : 0.0;
					im[i] = 0.0;
				}

				Transform(re, im, -1);

				// Analysis: magnitude and true frequency of every bin.
				for (int k = 0; k <= half; k++)
				{
					double phase = Math.Atan2(im[k], re[k]);
					double deviation = phase - previousPhase[k] - k * expectedAdvancePerBin;
					previousPhase[k] = phase;
					deviation -= 2.0 * Math.PI * Math.Round(deviation / (2.0 * Math.PI));

					magnitude[k] = Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
					frequency[k] = (k + deviation / expectedAdvancePerBin) * hertzPerBin;
				}

				// Shift: move each bin to ratio times its place and frequency.
				Array.Clear(shiftedMagnitude, 0, shiftedMagnitude.Length);
				Array.Clear(shiftedFrequency, 0, shiftedFrequency.Length);
				for (int k = 0; k <= half; k++)
				{
					int target = (int)(k * ratio);
					if (target <= half)
					{
						shiftedMagnitude[target] += magnitude[k];
						shiftedFrequency[target] = frequency[k] * ratio;
					}
				}

				// Synthesis: advance each bin's phase at its new frequency and build the (mirrored) spectrum.
				for (int k = 0; k <= half; k++)
				{
					synthesisPhase[k] += 2.0 * Math.PI * hop * shiftedFrequency[k] / sampleRate;
					re[k] = shiftedMagnitude[k] * Math.Cos(synthesisPhase[k]);
					im[k] = shiftedMagnitude[k] * Math.Sin(synthesisPhase[k]);
				}
				for (int k = 1; k < half; k++)
				{
					re[size - k] = re[k];
					im[size - k] = -im[k];
				}

				Transform(re, im, 1);

				for (int i = 0; i < size; i++)
				{
					long index = start + i;
					if (index >= 0 && index < length)
					{
						output[index] += window[i] * re[i] / size;
						weight[index] += window[i] * window[i];
					}
				}
			}

			for (int i = 0; i < length; i++)
			{
				data[i] = weight[i] > 1e-9 ? (float)(output[i] / weight[i]) : 0f;
			}
		}

		// In-place radix-2 Fourier transform of (re, im); sign -1 forward, +1 inverse (unscaled).
		private static void Transform(double[] re, double[] im, int sign)
		{
			int n = re.Length;

			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1)
				{
					j ^= bit;
				}
				j |= bit;
				if (i < j)
				{
					double t = re[i]; re[i] = re[j]; re[j] = t;
					t = im[i]; im[i] = im[j]; im[j] = t;
				}
			}

			for (int length = 2; length <= n; length <<= 1)
			{
				double angle = sign * 2.0 * Math.PI / length;
				double stepRe = Math.Cos(angle);
				double stepIm = Math.Sin(angle);
				for (int start = 0; start < n; start += length)
				{
					double wRe = 1.0;
					double wIm = 0.0;
					for (int k = 0; k < length / 2; k++)
					{
						int a = start + k;
						int b = a + length / 2;
						double tRe = re[b] * wRe - im[b] * wIm;
						double tIm = re[b] * wIm + im[b] * wRe;
						re[b] = re[a] - tRe;
						im[b] = im[a] - tIm;
						re[a] += tRe;
						im[a] += tIm;
						double nextRe = wRe * stepRe - wIm * stepIm;
						wIm = wRe * stepIm + wIm * stepRe;
						wRe = nextRe;
					}
				}
			}
		}
	}
}
