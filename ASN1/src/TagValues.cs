//Enumeration list for TagValues
//Only values from 0 to 30 are supported
public enum TagValues
{
    /// <summary>
    /// Members without an explicit value count up from zero, so inserting one here shifts every
    /// value up to SEQUENCE_SEQUENCE_OF.
    /// </summary>
    reserved_for_BER,                   //      0
    BOOLEAN,                            //      1 
    INTEGER,                            //      2 
    BIT_STRING,                         //      3 
    OCTET_STRING,                       //      4 
    NULL,                               //      5 
    OBJECT_IDENTIFIER,                  //      6    
    ObjectDescriptor,                   //      7 
    INSTANCE_OF_EXTERNAL,               //      8 
    REAL,                               //      9 
    ENUMERATED,                         //      10
    EMBEDDED_PDV,                       //      11
    UTF8String,                         //      12
    RELATIVE_OID,                       //      13    
    //reserved for future editions 14 - 15
    SEQUENCE_SEQUENCE_OF = 16,          //      16
    /// <summary>
    /// Follows the explicit 16, so it is 17, and later members keep counting up by one.
    /// </summary>
    SET_SET_OF,                         //      17
    NumericString,                      //      18
    PrintableString,                    //      19
    TeletexString_T61String,            //      20
    VideotexString,                     //      21
    /// <summary>
    /// EncodeIA5String casts this to tag its output.
    /// </summary>
    IA5String,                          //      22
    UTCTime,                            //      23
    /// <summary>
    /// GeneralizedTime casts this to int to tag its encoding.
    /// </summary>
    GeneralizedTime,                    //      24
    GraphicString,                      //      25
    VisibleString_ISO646String,         //      26
    GeneralString,                      //      27
    UniversalString,                    //      28
    CHARACTER_STRING,                   //      29
    /// <summary>
    /// 30 is the highest number EncodeTag writes in a single identifier octet; anything higher goes
    /// through its multi-octet branch.
    /// </summary>
    BMPString                           //      30
}
