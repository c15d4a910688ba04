/*
 * Builds a request for a system data revision of one chosen type and picks the revision details
 * out of the reply. The constructor encodes the revision type as an enumerated value and wraps it
 * under context-specific tag 8 as the request arguments. getResult copies the revision entity from
 * the result before passing the message on to the base class.
 */
using ASN1;
using CSTAHandler.SolbetorSpecificPrivateData.SolbetorEvents;

namespace CSTAHandler.SolbetorSpecificPrivateData.SolbetorSystemData
{
    public class SolbetorGetSystemDataRevision : SolbetorSystemData
    {
        internal byte[] SolbetorSystemDataRevision
        {
            get;
            private set;
        }

        private byte[] Args;
        private SolbetorRevisionType RevisionType;

        public SolbetorSystemDataRevisionEntity solbetorSystemDataRevisonEntity { get; private set; }

        public SolbetorGetSystemDataRevision(SolbetorRevisionType _RevisionType, ConnectionHandler ch) : base(ch)
        {
            RevisionType = _RevisionType;
            Args = UniversalTypes.EncodeEnum((byte)_RevisionType);
            // Args must be set before this call, because SetSolbetorSystemDataArgs wraps Args.
            SetSolbetorSystemDataArgs();
        }

        internal override void SetSolbetorSystemDataArgs()
        {
            SolbetorSystemDataArgs = UniversalTypes.EncodeTLV(Args, TagClass.ContextSpecific, TagForm.Intrinsid, 8);
        }

        internal override void getResult(Message message)
        {
            // The message must be an EscapeServiceResult; with any other type the as-cast yields
            // null, and reading the entity then throws.
            solbetorSystemDataRevisonEntity = (message as EscapeServiceResult).solbetorSystemDataRevisionEntity;
            base.getResult(message);
        }

        #region Printing

        public override string GetSentMessageDescription()
        {
            return string.Format(base.GetSentMessageDescription() + "\n GetSystemDataRevision:" + RevisionType.ToString());
        }
        #endregion

    }
}
