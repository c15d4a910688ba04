/*
 * Queue error codes; ok is zero, so an unset ErrorCodes reads ok.
 */
using System.Collections.Generic;

namespace GlobalTypes
{
    namespace Queue
    {
        public enum ErrorCodes { ok = 0, unresolvedCallState, unresolvedItemState }
    }
}
