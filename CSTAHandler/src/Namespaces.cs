// Namespaces that files of this library name in using-directives but that hold no types of their own.
namespace CSTAHandler.Protocol { }
namespace CSTAHandler.Enums { }
namespace CSTAHandler.CSTAEvent { }
namespace ASN1.Tags { }
