namespace GlobalTypes.Configurations
{
    /// <summary>
    /// Описание ошибки полей в Csv файле
    /// </summary>
    public class CsvErrorDescriiption
    {
        /// <summary>
        /// No range check; zero and negative values are accepted.
        /// </summary>
        public int RowNr { get; set; }
        public string MissMatchedField { get; set; }
    }
}
