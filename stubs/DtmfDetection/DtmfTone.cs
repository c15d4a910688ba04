// Stand-in for DtmfDetection (not available as a package): the tones a detector reports.
namespace DtmfDetection
{
    /// <summary>The sixteen keypad keys, numbered like GlobalTypes.IVR.PhoneKey (0-9, Star 10, Hash 11, A-D 12-15, None 16),
    /// so a cast carries a key across. Named apart from PhoneKey so that files importing both namespaces stay unambiguous.</summary>
    public enum DtmfKey { Zero = 0, One = 1, Two = 2, Three = 3, Four = 4, Five = 5, Six = 6, Seven = 7, Eight = 8, Nine = 9, Star = 10, Hash = 11, A = 12, B = 13, C = 14, D = 15, None = 16 }

    public class DtmfTone
    {
        public DtmfKey Key { get; private set; }
        internal int LowFrequency { get; private set; }
        internal int HighFrequency { get; private set; }

        internal DtmfTone(DtmfKey key, int lowFrequency, int highFrequency)
        {
            Key = key;
            LowFrequency = lowFrequency;
            HighFrequency = highFrequency;
        }

        internal static readonly int[] LowFrequencies = { 697, 770, 852, 941 };
        internal static readonly int[] HighFrequencies = { 1209, 1336, 1477, 1633 };

        private static readonly DtmfKey[,] m_keys =
        {
            { DtmfKey.One, DtmfKey.Two, DtmfKey.Three, DtmfKey.A },
            { DtmfKey.Four, DtmfKey.Five, DtmfKey.Six, DtmfKey.B },
            { DtmfKey.Seven, DtmfKey.Eight, DtmfKey.Nine, DtmfKey.C },
            { DtmfKey.Star, DtmfKey.Zero, DtmfKey.Hash, DtmfKey.D },
        };

        internal static DtmfTone FromIndexes(int row, int column)
        {
            return new DtmfTone(m_keys[row, column], LowFrequencies[row], HighFrequencies[column]);
        }

        public override string ToString()
        {
            return Key + " (" + LowFrequency + " Hz + " + HighFrequency + " Hz)";
        }
    }

    /// <summary>A tone that has just ended.</summary>
    public class DtmfToneEnd
    {
        public DtmfTone DtmfTone { get; private set; }

        internal DtmfToneEnd(DtmfTone tone)
        {
            DtmfTone = tone;
        }

        public override string ToString()
        {
            return DtmfTone + " stopped";
        }
    }
}
