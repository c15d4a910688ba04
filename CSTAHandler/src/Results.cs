/*
 * Every class here follows the same one-line pattern: an internal constructor that hands the
 * decoded TLV list straight to Result.Populate and adds no members of its own. Because the
 * constructors are internal, only this assembly can create these results, and code outside it
 * receives them already built. A caller tells them apart only by runtime type, for example by
 * testing a returned Result with is AnswerCallResult, and their fields hold whatever Populate
 * extracts.
 */
using ASN1;
using System.Collections.Generic;

namespace CSTAHandler
{
    /// <summary>
    /// Results of services this library has no request class for; Result.Decode picks them by
    /// opcode and they carry the fields base.Populate reads.
    /// </summary>
    public class AlternateCallResult : Result { internal AlternateCallResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    /// <summary>
    /// Populate receives the whole list, so every element of the reply is read by the shared code;
    /// a field that belongs to one service alone would need a new member in that class.
    /// </summary>
    public class AnswerCallResult : Result { internal AnswerCallResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class ClearConnectionResult : Result { internal ClearConnectionResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class ConferenceCallResult : Result { internal ConferenceCallResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class ConsutationCallResult : Result { internal ConsutationCallResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class HoldCallResult : Result { internal HoldCallResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class GetSwithcingFunctionDevicesResult : Result { internal GetSwithcingFunctionDevicesResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class CallBackCallRelatedResult : Result { internal CallBackCallRelatedResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class CallBackMessageResult : Result { internal CallBackMessageResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class DeflectCallResult : Result { internal DeflectCallResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class DialDigitsResult : Result { internal DialDigitsResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class DirectPickupCallResult : Result { internal DirectPickupCallResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class IntrudeCallResult : Result { internal IntrudeCallResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class ButtonPressResult : Result { internal ButtonPressResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class GetMessageWaitingIndicatorResult : Result { internal GetMessageWaitingIndicatorResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class GetMicrophoneMuteResult : Result { internal GetMicrophoneMuteResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class GetSpeakerVolumeResult : Result { internal GetSpeakerVolumeResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class SetCallBackMessageResult : Result { internal SetCallBackMessageResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class CancelCallBackResult : Result { internal CancelCallBackResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class CancelCallBackMessageResult : Result { internal CancelCallBackMessageResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    /// <summary>
    /// Like the rest, the get-style results (agent state, auto answer, forwarding) add no
    /// accessors, so any value they report is reachable only through what Result exposes.
    /// </summary>
    public class GetAgentStateResult : Result { internal GetAgentStateResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class GetAutoAnswerResult : Result { internal GetAutoAnswerResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    public class GetAutoWorkModeResult : Result { internal GetAutoWorkModeResult(List<TLV> tlvList) { base.Populate(tlvList); } }
    /// <summary>
    /// A new result type follows the same pattern and also needs its opcode case where
    /// Result.Decode makes the choice.
    /// </summary>
    public class GetForwardingResult : Result { internal GetForwardingResult(List<TLV> tlvList) { base.Populate(tlvList); } }
}
