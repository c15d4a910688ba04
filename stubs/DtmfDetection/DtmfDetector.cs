// Stand-in for DtmfDetection (not available as a package): Goertzel filters on the eight DTMF frequencies, block by block.
using System;

namespace DtmfDetection
{
    /// <summary>Finds the key, if any, in one block of mono samples (-1..1). About 25 ms per block (205 samples at 8 kHz).</summary>
    internal class GoertzelBlockDetector
    {
        private const double MIN_POWER = 1e-5;          // mean square below this is silence (about -50 dBFS)
        private const double MIN_TONE_SHARE = 0.6;      // the two tones must carry this share of the block's energy
        private const double MAX_TWIST = 6.3;           // 8 dB either way between the two tones
        private const double MIN_GROUP_LEAD = 6.0;      // each tone stands this far above the others of its group

        private readonly double[] m_lowCoefficients;
        private readonly double[] m_highCoefficients;

        internal int BlockSize { get; private set; }

        internal GoertzelBlockDetector(int sampleRate)
        {
            BlockSize = (int)Math.Round(sampleRate * 205.0 / 8000.0);
            m_lowCoefficients = Coefficients(DtmfTone.LowFrequencies, sampleRate);
            m_highCoefficients = Coefficients(DtmfTone.HighFrequencies, sampleRate);
        }

        private double[] Coefficients(int[] frequencies, int sampleRate)
        {
            var c = new double[frequencies.Length];
            for (int i = 0; i < frequencies.Length; i++)
            {
                // The bin nearest the frequency for this block size.
                double k = Math.Round(BlockSize * (double)frequencies[i] / sampleRate);
                c[i] = 2 * Math.Cos(2 * Math.PI * k / BlockSize);
            }
            return c;
        }

        private static double Power(float[] samples, int count, double coefficient)
        {
            double s1 = 0, s2 = 0;
            for (int i = 0; i < count; i++)
            {
                double s0 = samples[i] + coefficient * s1 - s2;
                s2 = s1;
                s1 = s0;
            }
            return s1 * s1 + s2 * s2 - coefficient * s1 * s2;
        }

        /// <summary>The tone in the block, or null.</summary>
        internal DtmfTone Detect(float[] samples)
        {
            int n = BlockSize;
            double energy = 0;
            for (int i = 0; i < n; i++) energy += samples[i] * samples[i];
            if (energy / n < MIN_POWER) return null;

            int row, column;
            double rowPower = Strongest(samples, m_lowCoefficients, out row);
            double columnPower = Strongest(samples, m_highCoefficients, out column);
            if (row < 0 || column < 0) return null;

            // A pure tone of amplitude A gives a power of (A*N/2)^2 and an energy of N*A^2/2: scale by N/2 to compare.
            double share = (rowPower + columnPower) / (energy * n / 2);
            if (share < MIN_TONE_SHARE) return null;
            if (rowPower > columnPower * MAX_TWIST || columnPower > rowPower * MAX_TWIST) return null;
            return DtmfTone.FromIndexes(row, column);
        }

        private double Strongest(float[] samples, double[] coefficients, out int index)
        {
            var powers = new double[coefficients.Length];
            index = 0;
            for (int i = 0; i < coefficients.Length; i++)
            {
                powers[i] = Power(samples, BlockSize, coefficients[i]);
                if (powers[i] > powers[index]) index = i;
            }
            for (int i = 0; i < powers.Length; i++)
            {
                if (i != index && powers[i] * MIN_GROUP_LEAD > powers[index]) { index = -1; break; }
            }
            return index < 0 ? 0 : powers[index];
        }
    }

    /// <summary>Turns the key found in each block into tone starts and ends: two blocks in a row start a tone, two blocks
    /// without it end it.</summary>
    internal class DtmfToneTracker
    {
        private DtmfTone m_candidate;
        private int m_candidateBlocks;
        private DtmfTone m_current;
        private int m_missingBlocks;

        internal event Action<DtmfToneEnd> ToneStopped;

        internal void Next(DtmfTone detected)
        {
            if (m_current != null)
            {
                if (detected != null && detected.Key == m_current.Key)
                {
                    m_missingBlocks = 0;
                    return;
                }
                if (++m_missingBlocks < 2) return;
                DtmfTone ended = m_current;
                m_current = null;
                m_missingBlocks = 0;
                ToneStopped?.Invoke(new DtmfToneEnd(ended));
            }

            if (detected != null && m_candidate != null && detected.Key == m_candidate.Key) m_candidateBlocks++;
            else
            {
                m_candidate = detected;
                m_candidateBlocks = detected == null ? 0 : 1;
            }
            if (m_candidateBlocks >= 2)
            {
                m_current = m_candidate;
                m_candidate = null;
                m_candidateBlocks = 0;
            }
        }
    }
}
