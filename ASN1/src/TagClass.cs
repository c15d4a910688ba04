//tag classes, applicable to the ASN.1 notation and the identifier octets
public enum TagClass
{
    UNIVERSAL,           //Indidcates that the type is native to ASN.1
    APPLICATION,         //Indicates that the type is usefull only in a specified application
    ContextSpecific,             //Indicates that the meaning os a type depends on the context (such as within a sequence, set or choice type)
    PRIVATE,             //Indicates that the dtype if application specific and will be defined in private specifications
    /// <summary>
    /// These aliases share values with the names above, so switches and comparisons treat both
    /// spellings alike; Enum.ToString may show either name.
    /// </summary>
    Universal = UNIVERSAL, Application = APPLICATION, CONTEXT_SPECIFIC = ContextSpecific, CONTEXT = ContextSpecific //spellings used by CSTAHandler
};
