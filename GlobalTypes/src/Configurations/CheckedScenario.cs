namespace GlobalTypes.Configurations
{
    /// <summary>
    /// Checked in the file scenario 
    /// Проверяемый сценарий в файле
    /// </summary>
    class CheckedScenario
    {
        /// <summary>
        /// Checked scenario name 
        /// Имя проверяемого сценария
        /// </summary>
        public string ScenarioName { get; set; }
        /// <summary>
        /// Checked scenario errors 
        /// Ошибки проверяемого сценария
        /// </summary>
        public string ScenarioErrorsDescription { get; set; }
        /// <summary>
        /// Constructor    
        /// Конструктор
        /// </summary>
        /// <param name="scnName">Scenario Name  Имя сценария</param>
        /// <param name="scnErrors">Scenario errors  Ошибки сценария</param>
        internal CheckedScenario( string scnName, string scnErrors)
        {
            // Both values are stored as given, with no null or empty check; the public setters let
            // them change after construction.
            ScenarioName = scnName;
            ScenarioErrorsDescription = scnErrors;
        }
    }
}
