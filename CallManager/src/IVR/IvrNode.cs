using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using GlobalTypes.Call;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.IVR;
using GlobalTypes.Log;
using LaNet.TCP.TcpConsole;
using NAudio.Wave;

namespace CallManager.IVR
{
    /// <summary>
    /// A scenario node while a call runs it. It plays its message and then its PlayVariable
    /// actions, collects keys, runs the action the keys reach (an exit, a transfer, a recording)
    /// and, when it is done, reports in NodeExitPointer where the scenario goes on. Without a key
    /// within NodeKeyWaitTime after the message it leaves through its timer exit; keys that reach
    /// no action leave through its error exit, or are dropped when NodeIgnoreIncorrectDigit is
    /// set. A node with no exits of its own disconnects.
    /// </summary>
    public class IvrNode : IvrNodeBase
    {
        public IVR ivr;

        /// <summary>
        /// Set by the step when another node of it leads here.
        /// </summary>
        public bool IsMultiplyUse { get; set; }

        /// <summary>
        /// True while the keys collected so far can still grow into an action's sequence.
        /// </summary>
        public bool IsWaitMoreDigits { get; set; }

        /// <summary>
        /// True while a RecordMessageNow action records the caller.
        /// </summary>
        public bool IsRecordNow { get; set; }

        public IvrAction currentAction;

        /// <summary>
        /// The exit taken: workingExitPoint is where the scenario goes on and
        /// workinExitInstruction what the call manager does when that is outside the step.
        /// </summary>
        public ExitPointer NodeExitPointer { get; set; }

        public NodeActionsWithCollectedKeys ActionsWithCollectedKeys { get; set; }

        public event NodeCompleted EventeNodeCompleted;

        private readonly object locker = new object();
        private bool isCompleted = true;

        private PlayMessage player;
        private bool isPlayingNodeMessage;
        private Queue<IvrAction> variablesToPlay;
        private double messageTime;
        private int messagePackets;
        private bool isListenedReached;

        private bool isKeyWaitRunning;
        private DateTime keyWaitStart;
        private int keyWaitTime;

        private Transfer transfer;
        private AttendedXfr attendedXfr;
        private bool isTransferRunning;

        private WaveFileWriter customerMessageWriter;
        private Media.RTPManager customerMessageSource;

        public IvrNode()
        {
        }

        public IvrNode(IVR ivr, bool recordRequired, IvrNodePoint nodePoint, string messageFile, string ttsMessage, List<IvrAction> nodeActions, string nodeName,
            bool ignoreIncorrect, int keyWaitTime, double minimumListenedPercent, string language, ExitPointer exitPointers, bool useTTS, bool hasToRunTimerImmediately)
            : base(recordRequired, nodePoint, messageFile, ttsMessage, nodeActions, nodeName, ignoreIncorrect, keyWaitTime, null, null, minimumListenedPercent, language, exitPointers, useTTS)
        {
            this.ivr = ivr;
            HasToRunTimerImmediately = hasToRunTimerImmediately;
        }

        #region Start

        /// <summary>
        /// Makes this the IVR's current node with no keys collected, resolves its GetVariableValue
        /// actions, then plays its message (when playMessage is set) and its variables.
        /// </summary>
        public void StartNode(bool playMessage)
        {
            lock (locker)
            {
                ivr.CurrentNode = this;
                isCompleted = false;
                NodeCollectedKeys = new List<PhoneKey>();
                ActionsWithCollectedKeys = new NodeActionsWithCollectedKeys(NodePoint.NodeNumber, NodeName);
                NodeExitPointer = null;
                currentAction = null;
                IsWaitMoreDigits = false;
                IsRecordNow = false;
                isListenedReached = false;
                messagePackets = 0;
                messageTime = 0;

                if (GlobalTypes.AppData.RegistrationData.LogLevel > 4 || GlobalTypes.AppData.RegistrationData.LogCategories.Contains(LogCategory.IVR))
                    TcpConsole.WriteLine("IVR NODE " + NodePoint.StepNumber + ":" + NodePoint.NodeNumber + " " + NodeName + " started. Callee: " + ivr.call.Phone);

                List<IvrAction> actions = NodeActions ?? new List<IvrAction>();
                foreach (IvrAction action in actions.Where(a => a.actionType == IvrActions.GetVariableValue))
                {
                    new GetVariableValue(this, action);
                }

                variablesToPlay = new Queue<IvrAction>(actions.Where(a => a.actionType == IvrActions.PlayVariable));
                if (variablesToPlay.Count > 0)
                {
                    new CombineVariableMessages(this, ivr.call.VariableString, ivr.LocalVariable, ivr.LocalVariables);
                }

                if (HasToRunTimerImmediately)
                {
                    StartKeyWait(NodeKeyWaitTime);
                }

                if (playMessage)
                {
                    isPlayingNodeMessage = true;
                    Play(GetMessageStream());
                }
                else
                {
                    PlayNextVariable();
                }
            }
        }

        /// <summary>
        /// The message as 8 kHz 16-bit audio: the node's WAV files, or its TTS text with the call's
        /// %N variables put in. Null when there is nothing to play. The audio is kept in
        /// NodesMemoryStreamsCollection for the next call of the queue.
        /// </summary>
        private MemoryStream GetMessageStream()
        {
            string text = UseTTS ? NodeMessageVariablesReplacement.ReplaceVariableWithValue(ivr, TtsMessage ?? string.Empty, language) : MessageFile;
            if (string.IsNullOrEmpty(text))
                return null;

            if (NodesMemoryStreamsCollection.ByteArrayCollection == null)
            {
                NodesMemoryStreamsCollection.ByteArrayCollection = new ConcurrentDictionary<string, byte[]>();
            }

            string key = ivr.call.IvrScenario + "|" + (UseTTS ? "tts|" : "wav|") + language + "|" + text;
            byte[] audio;
            if (!NodesMemoryStreamsCollection.ByteArrayCollection.TryGetValue(key, out audio))
            {
                using (NodeMessageMemoryStream nodeMessage = new NodeMessageMemoryStream(MessageFile, text, UseTTS, language, ivr.callManager.settings))
                {
                    audio = nodeMessage.ms.ToArray();
                }
                NodesMemoryStreamsCollection.ByteArrayCollection.TryAdd(key, audio);
            }
            return audio.Length > 0 ? new MemoryStream(audio) : null;
        }

        /// <summary>
        /// A PlayVariable action's audio as the combiners left it: speech of its text, or the WAV
        /// they assembled.
        /// </summary>
        private MemoryStream GetVariableStream(IvrAction action)
        {
            if (action.UseTts)
            {
                if (string.IsNullOrEmpty(action.messTtsText))
                    return null;
                using (NodeMessageMemoryStream variableMessage = new NodeMessageMemoryStream(null, action.messTtsText, true, language, ivr.callManager.settings))
                {
                    return variableMessage.ms.Length > 0 ? new MemoryStream(variableMessage.ms.ToArray()) : null;
                }
            }
            return action.VariableMemoryStream != null ? new MemoryStream(action.VariableMemoryStream.ToArray()) : null;
        }

        #endregion

        #region Play

        private void Play(MemoryStream audio)
        {
            if (audio == null)
            {
                MessagePlayed();
                return;
            }
            player = new PlayMessage(false, ivr.callManager.settings);
            player.EventMessageSampleReady += MessageSampleReady;
            player.EventMessageTimeCalculated += MessageTimeCalculated;
            player.EventMessagePlayComplete += MessagePlayComplete;
            player.PlayMessageStreamFromMemory(audio, null, language, !isPlayingNodeMessage);
        }

        private void MessageTimeCalculated(double time)
        {
            if (isPlayingNodeMessage)
                messageTime = time;
        }

        /// <summary>
        /// Passes each 20 ms packet to the call and counts how much of the message was heard.
        /// </summary>
        private void MessageSampleReady(object sender, WaveInEventArgs e, int payloadType = -1)
        {
            ivr.PassActionAudioSample(sender, e, payloadType);

            if (isPlayingNodeMessage && messageTime > 0)
            {
                messagePackets++;
                CheckListenedPercent(messagePackets * 0.02 / messageTime * 100);
            }
        }

        /// <summary>
        /// Hearing MinimumListenedPercent of the message makes the call a success (-1 switches
        /// this off; 1000 is never reached, so only keys can confirm).
        /// </summary>
        private void CheckListenedPercent(double percent)
        {
            if (!isListenedReached && MinimumListenedPercent >= 0 && percent >= MinimumListenedPercent)
            {
                isListenedReached = true;
                ivr.call.CallResult = CallResults.Success;
                if (GlobalTypes.AppData.RegistrationData.LogLevel > 4 || GlobalTypes.AppData.RegistrationData.LogCategories.Contains(LogCategory.IVR))
                    TcpConsole.WriteLine("IVR NODE " + NodeName + ": " + MinimumListenedPercent + "% of the message listened. Callee: " + ivr.call.Phone);
            }
        }

        private void MessagePlayComplete(PlayMessage pm)
        {
            lock (locker)
            {
                if (pm != player || isCompleted)
                    return;
                StopPlay();
                if (isPlayingNodeMessage)
                {
                    isPlayingNodeMessage = false;
                    if (messageTime > 0)
                        CheckListenedPercent(100);
                }
                PlayNextVariable();
            }
        }

        private void PlayNextVariable()
        {
            isPlayingNodeMessage = false;
            while (variablesToPlay != null && variablesToPlay.Count > 0)
            {
                IvrAction action = variablesToPlay.Dequeue();
                MemoryStream audio = GetVariableStream(action);
                if (audio != null)
                {
                    action.IsVariablePlayed = true;
                    Play(audio);
                    return;
                }
            }
            MessagePlayed();
        }

        /// <summary>
        /// Everything is played: the wait for keys begins, unless it already runs.
        /// </summary>
        private void MessagePlayed()
        {
            if (isPlayingNodeMessage)
            {
                isPlayingNodeMessage = false;
                PlayNextVariable();
                return;
            }
            if (!isKeyWaitRunning && !isTransferRunning && !IsRecordNow)
            {
                StartKeyWait(NodeKeyWaitTime);
            }
        }

        private void StopPlay()
        {
            if (player != null)
            {
                player.EventMessageSampleReady -= MessageSampleReady;
                player.EventMessageTimeCalculated -= MessageTimeCalculated;
                player.EventMessagePlayComplete -= MessagePlayComplete;
                player.Close();
                player = null;
            }
        }

        #endregion

        #region Keys

        private void StartKeyWait(int milliseconds)
        {
            keyWaitTime = milliseconds;
            keyWaitStart = DateTime.Now;
            if (!isKeyWaitRunning)
            {
                isKeyWaitRunning = true;
                GlobalEvents.EventKeyWaitTimerTick += KeyWaitTimerTick;
            }
        }

        private void StopKeyWait()
        {
            if (isKeyWaitRunning)
            {
                isKeyWaitRunning = false;
                GlobalEvents.EventKeyWaitTimerTick -= KeyWaitTimerTick;
            }
        }

        /// <summary>
        /// Runs on the program's key wait timer. When the wait is over, a recording ends through
        /// its action's success exit and anything else through the node's timer exit.
        /// </summary>
        private void KeyWaitTimerTick(object sender, ElapsedEventArgs e)
        {
            ExitPointer exits = NodeExitPointers;
            ExitModes exitMode = ExitModes.OnTimer;
            lock (locker)
            {
                if (!isKeyWaitRunning || isCompleted || (DateTime.Now - keyWaitStart).TotalMilliseconds < keyWaitTime)
                    return;
                StopKeyWait();
                if (IsRecordNow)
                {
                    StopRecording();
                    IsRecordNow = false;
                    exits = currentAction.exitPointer;
                    exitMode = ExitModes.OnSuccess;
                }
            }
            Complete(exits, exitMode);
        }

        /// <summary>
        /// Takes one key: it is added to the node's keys and RecievedKeyProcessing decides whether
        /// to wait for more, run the action reached, or leave through the error exit. A key stops
        /// the message unless ContinuePlayOnDigitReceived is set. While a recording runs, only its
        /// end key counts; while a transfer runs, keys are ignored.
        /// </summary>
        public void ProcessPhoneKeySequence(PhoneKey phoneKey)
        {
            ActionResult result;
            lock (locker)
            {
                if (isCompleted || isTransferRunning)
                    return;

                if (IsRecordNow)
                {
                    if (phoneKey != currentAction.sequenceEndKey)
                        return;
                    StopKeyWait();
                    StopRecording();
                    IsRecordNow = false;
                    result = null;
                }
                else
                {
                    if (!ContinuePlayOnDigitReceived)
                    {
                        StopPlay();
                        isPlayingNodeMessage = false;
                        variablesToPlay?.Clear();
                    }

                    NodeCollectedKeys.Add(phoneKey);
                    StartKeyWait(NodeKeyWaitTime);

                    result = new RecievedKeyProcessing(this, phoneKey).GetActionResult();
                    IsWaitMoreDigits = result.ExitMode == ExitModes.Continue;

                    if (result.ExitMode == ExitModes.Continue)
                        return;

                    if (result.ExitMode == ExitModes.OnError && NodeIgnoreIncorrectDigit)
                    {
                        if (GlobalTypes.AppData.RegistrationData.LogLevel > 4 || GlobalTypes.AppData.RegistrationData.LogCategories.Contains(LogCategory.IVR))
                            TcpConsole.WriteLine("IVR NODE " + NodeName + ": keys " + PhoneKeyConvertor.GetKeysString(NodeCollectedKeys) + " ignored.");
                        NodeCollectedKeys.Clear();
                        return;
                    }

                    if (result.ExitMode == ExitModes.OnSuccess)
                    {
                        currentAction = result.Action;
                        ActionsWithCollectedKeys.NodeActionCollectedKeys.Add(new ActionCollectedKeys()
                        {
                            ActionNumber = NodeActions.IndexOf(result.Action),
                            CollectedKeys = result.CollectedKeys
                        });
                        result.Action.ActionCollectedKeys = new List<PhoneKey>(NodeCollectedKeys);
                        SaveToLocalVariable(result.Action);
                    }
                }
            }

            if (result == null)
                Complete(currentAction.exitPointer, ExitModes.OnSuccess);
            else if (result.ExitMode == ExitModes.OnSuccess)
                RunAction(result.Action);
            else
                Complete(NodeExitPointers, result.ExitMode);
        }

        /// <summary>
        /// An action that keeps its keys (HasToSaveToLocalVariable) stores them, without its end
        /// key and prefixed with the type letter of its variable ("N1234" for "N101"), as that
        /// local variable of the IVR, where PlayVariable actions find it.
        /// </summary>
        private void SaveToLocalVariable(IvrAction action)
        {
            if (!action.HasToSaveToLocalVariable || string.IsNullOrEmpty(action.ActionVariable))
                return;

            List<PhoneKey> keys = new List<PhoneKey>(NodeCollectedKeys);
            if (keys.Count > 0 && keys.Last() == action.sequenceEndKey && action.actionType != IvrActions.COLLECT_KEYS)
                keys.RemoveAt(keys.Count - 1);

            string value = action.ActionVariable.Substring(0, 1) + string.Concat(keys.Select(k => PhoneKeyConvertor.PhoneKeyToString(k)));
            action.ActionVariableValue = value;
            ivr.LocalVariables[action.ActionVariable] = value;
            ivr.LocalVariable = value;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Transfer hands the call over by REFER (attended with Replaces in AttendedXfr mode,
        /// blind otherwise), TransferTo by a consultation call, RecordMessageNow records the
        /// caller; any other action leaves through its success exit.
        /// </summary>
        private void RunAction(IvrAction action)
        {
            switch (action.actionType)
            {
                case IvrActions.Transfer:
                    if (ivr.callManager.sipAccount.TransferMode == TransferMode.AttendedXfr)
                    {
                        lock (locker)
                        {
                            StopKeyWait();
                            isTransferRunning = true;
                            ivr.callManager.isTransfering = true;
                            attendedXfr = new AttendedXfr(this, action.TransferAttempts);
                            attendedXfr.EventTransferCompleted += Transfer_EventTransferCompleted;
                        }
                        attendedXfr.StartTransfer();
                    }
                    else
                    {
                        BlindXfr blindXfr;
                        lock (locker)
                        {
                            StartKeyWait(NodeKeyWaitTime);
                            blindXfr = new BlindXfr(this, action.TransferAttempts);
                            blindXfr.EventTransferCompleted += Transfer_EventTransferCompleted;
                        }
                        blindXfr.StartTransfer();
                    }
                    break;

                case IvrActions.TransferTo:
                    lock (locker)
                    {
                        StopKeyWait();
                        isTransferRunning = true;
                        ivr.callManager.isTransfering = true;
                        transfer = new Transfer(this, action.TransferAttempts);
                        transfer.EventTransferCompleted += Transfer_EventTransferCompleted;
                    }
                    transfer.StartTransfer();
                    break;

                case IvrActions.RecordMessageNow:
                    lock (locker)
                    {
                        StartRecording(action);
                    }
                    break;

                default:
                    Complete(action.exitPointer, ExitModes.OnSuccess);
                    break;
            }
        }

        /// <summary>
        /// A transfer module's result: the node leaves through the transfer action's exit of that
        /// kind (success, timer for no answer, error for busy).
        /// </summary>
        public void Transfer_EventTransferCompleted(ExitModes exitMode, object parameter = null)
        {
            lock (locker)
            {
                isTransferRunning = false;
                transfer = null;
                attendedXfr = null;
            }
            Complete(currentAction?.exitPointer, exitMode);
        }

        /// <summary>
        /// A GetVariableValue result: the value becomes the IVR's local variable named by the
        /// action; a failure leaves through the action's exit of that kind.
        /// </summary>
        public void GetVariableCompleted(ExitModes exitMode, object parameter = null)
        {
            IvrAction action = parameter as IvrAction;
            if (exitMode == ExitModes.OnSuccess && action != null)
            {
                if (!string.IsNullOrEmpty(action.ActionVariable))
                    ivr.LocalVariables[action.ActionVariable] = action.ActionVariableValue;
                ivr.LocalVariable = action.ActionVariableValue;
            }
            else
            {
                Complete(action != null ? action.exitPointer : NodeExitPointers, exitMode);
            }
        }

        /// <summary>
        /// Records what the caller says into the call's CustomerMessageFileName (made under the
        /// records folder when empty) until the action's end key or its ActionWaitTime.
        /// </summary>
        private void StartRecording(IvrAction action)
        {
            IsRecordNow = true;
            StopKeyWait();

            if (string.IsNullOrEmpty(ivr.call.CustomerMessageFileName))
            {
                string folder = Path.Combine(ivr.callManager.settings.RecordsPath, ivr.callManager.queueName);
                Directory.CreateDirectory(folder);
                ivr.call.CustomerMessageFileName = Path.Combine(folder, Regex.Replace(ivr.call.Phone ?? string.Empty, "[^0-9A-Za-z+]", "_") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_message.wav");
            }
            customerMessageWriter = new WaveFileWriter(ivr.call.CustomerMessageFileName, new WaveFormat(8000, 16, 1));

            Signaling.SipConnection connection;
            if (ivr.callManager.sipClient.sipConnections.TryGetValue(ivr.call.SipCallId, out connection) && connection.mediaManager != null)
            {
                customerMessageSource = connection.mediaManager._rtpManager;
                customerMessageSource.OnRemoteAudioSampleReady += CustomerMessageSampleReceived;
            }

            StartKeyWait(action.ActionWaitTime);
        }

        private void CustomerMessageSampleReceived(byte[] sample)
        {
            lock (locker)
            {
                customerMessageWriter?.Write(sample, 0, sample.Length);
            }
        }

        private void StopRecording()
        {
            if (customerMessageSource != null)
            {
                customerMessageSource.OnRemoteAudioSampleReady -= CustomerMessageSampleReceived;
                customerMessageSource = null;
            }
            if (customerMessageWriter != null)
            {
                customerMessageWriter.Dispose();
                customerMessageWriter = null;
            }
        }

        #endregion

        #region Exit

        /// <summary>
        /// Leaves the node once through the given exits: the point and instruction of that kind
        /// become NodeExitPointer's working ones, and EventeNodeCompleted tells the step. Without
        /// exits the node disconnects.
        /// </summary>
        private void Complete(ExitPointer exits, ExitModes exitMode)
        {
            lock (locker)
            {
                if (isCompleted)
                    return;
                isCompleted = true;
                IsWaitMoreDigits = false;
                StopKeyWait();
                StopPlay();

                IvrNodePoint point = null;
                ExitInstructions instruction = ExitInstructions.Disconnect;
                if (exits != null)
                {
                    switch (exitMode)
                    {
                        case ExitModes.OnTimer:
                            point = exits.OnTimerPoint;
                            instruction = exits.TimerExitInstruction;
                            break;
                        case ExitModes.OnError:
                            point = exits.OnErrorPoint;
                            instruction = exits.ErrorExitInstruction;
                            break;
                        default:
                            point = exits.OnSuccessPoint;
                            instruction = exits.SuccessExitInstruction;
                            break;
                    }
                }
                if (point == null)
                {
                    point = new IvrNodePoint(-1, -1, PhoneKey.None);
                }

                NodeExitPointer = new ExitPointer()
                {
                    OnSuccessPoint = exits?.OnSuccessPoint,
                    OnTimerPoint = exits?.OnTimerPoint,
                    OnErrorPoint = exits?.OnErrorPoint,
                    SuccessExitInstruction = instruction,
                    TimerExitInstruction = exits != null ? exits.TimerExitInstruction : instruction,
                    ErrorExitInstruction = exits != null ? exits.ErrorExitInstruction : instruction,
                    workingExitPoint = new IvrNodePoint(point.StepNumber, point.NodeNumber, point.ActionKey),
                    workinExitInstruction = instruction
                };
            }

            if (GlobalTypes.AppData.RegistrationData.LogLevel > 4 || GlobalTypes.AppData.RegistrationData.LogCategories.Contains(LogCategory.IVR))
                TcpConsole.WriteLine("IVR NODE " + NodeName + " left " + exitMode + " to " + NodeExitPointer.workingExitPoint.StepNumber + ":" + NodeExitPointer.workingExitPoint.NodeNumber + " (" + NodeExitPointer.workinExitInstruction + "). Keys: " + PhoneKeyConvertor.GetKeysString(NodeCollectedKeys));

            EventeNodeCompleted?.Invoke(this);
        }

        /// <summary>
        /// Stops the node's playback, key wait and recording. Stopping the whole step
        /// (stopAll) also ends a transfer the node started.
        /// </summary>
        public void Close(bool stopAll)
        {
            Transfer runningTransfer;
            AttendedXfr runningAttendedXfr;
            lock (locker)
            {
                isCompleted = true;
                IsWaitMoreDigits = false;
                StopKeyWait();
                StopPlay();
                variablesToPlay?.Clear();
                StopRecording();

                runningTransfer = stopAll ? transfer : null;
                runningAttendedXfr = stopAll ? attendedXfr : null;
                if (stopAll)
                {
                    transfer = null;
                    attendedXfr = null;
                    isTransferRunning = false;
                }
            }
            runningTransfer?.Close();
            runningAttendedXfr?.Close();
        }

        #endregion
    }
}
