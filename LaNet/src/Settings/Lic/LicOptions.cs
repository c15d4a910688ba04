namespace LaNet.Settings.Lic
{
    /// <summary>
    /// The options of the last decoded licence. Decoding itself is the licence stand-in's
    /// (stubs/Licence).
    /// </summary>
    public partial class LicOptions
    {
        public static Options[] decodedOptionsArray = new Options[0];

        public LicOptions()
        {
        }
    }
}
