//specifies the form of the value
public enum TagForm
{
    Primitive,       //indicates a primitive value encoding
    Constructed,     //indicates a corstructed value encoding
    PRIMITIVE = Primitive, CONSTRUCTED = Constructed, constructed = Constructed, Intrinsid = Constructed //spellings used by CSTAHandler
}
