namespace LaNet.Settings.Lic
{
    /// <summary>
    /// One licensed option: its name, its value (a count or 0/1) and whether it is a trial.
    /// </summary>
    public class Options
    {
        public string name;
        public int value;
        public bool trial;

        public Options()
        {
        }

        public override bool Equals(object obj)
        {
            Options other = obj as Options;
            return other != null && other.name == name && other.value == value && other.trial == trial;
        }

        public override int GetHashCode()
        {
            return (name ?? string.Empty).GetHashCode() ^ value ^ (trial ? 1 : 0);
        }
    }
}
