/*
 * Edits an IVR scenario as one flat list of nodes gathered from all its steps, with the actions of
 * the selected node in a second list. The action controls are bound two-way to SelectedAction
 * through converters, and the window turns the static events into changes of the selected action's
 * type or exit points. Node fields are written back when they lose focus. Save checks the name,
 * writes the .scn file and passes the configuration to ScenarioUpdate. Each window subscribes to
 * the static events in its constructor and unsubscribes in Window_Closing.
 */
using GlobalTypes;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.IVR;
using Microsoft.Win32;
using PrivoLor.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    /// <summary>
    /// Opens a scenario of Scenarios\*.scn (or starts a new one), edits its nodes and their actions, saves it and
    /// hands it to ScenarioUpdate, which sends it to the server or keeps it in Modified until the next connection.
    /// </summary>
    public partial class ScenarioWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the action converters when the user picks another action type or exit node.
        /// </summary>
        public static event ActionTypeChangedHandler EventActionTypeChanged;
        /// <summary>
        /// Carries the node picked in one of the three exit node boxes, and which exit it is for.
        /// </summary>
        public static event ActionExitPointSetHandler EventActionExitPointSet;

        /// <summary>
        /// The event is static, so code with no reference to a window can raise it, and every
        /// window still subscribed receives it.
        /// </summary>
        public static void OnEventActionTypeChanged(IvrActions actionType, int actionIndex)
        {
            EventActionTypeChanged?.Invoke(actionType, actionIndex);
        }

        /// <summary>
        /// exitMode: 0 success, 1 timer, 2 error.
        /// </summary>
        public static void OnEventActionExitPointSet(IvrNodeBase node, int exitMode)
        {
            EventActionExitPointSet?.Invoke(node, exitMode);
        }

        /// <summary>
        /// Raised only for SelectedAction, to make the bound controls re-read the selected action.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private MonitorUI monitorUI;
        private IvrConfiguration configuration;
        /// <summary>
        /// Holds the same node objects as the configuration's steps, so edits through it change the
        /// configuration. Adding a node must update both lists.
        /// </summary>
        private ObservableCollection<IvrNodeBase> nodes;
        /// <summary>
        /// Shows currentNode's actions. After an add or delete, NodeActions is replaced with a copy
        /// of this collection.
        /// </summary>
        private ObservableCollection<IvrAction> actions = new ObservableCollection<IvrAction>();
        private IvrNodeBase currentNode;

        /// <summary>
        /// The action the editing controls show. The converters change the action themselves; what they give
        /// back is not kept.
        /// </summary>
        public object SelectedAction
        {
            get { return lvActions.SelectedItem; }
            // A setter has to exist for the two-way bindings to write back.
            set { }
        }

        public ScenarioWindow(MonitorUI monitorUI, string scenarioName)
        {
            InitializeComponent();
            this.monitorUI = monitorUI;
            Owner = monitorUI;

            // A named scenario is read from its .scn file. When the result is not an
            // IvrConfiguration, the user is told and a new configuration is made below.
            if (!string.IsNullOrEmpty(scenarioName))
            {
                configuration = Serializaton.DeserializeXmlToObj(ScenarioFile(scenarioName)) as IvrConfiguration;
                if (configuration == null)
                {
                    MessageBox.Show(monitorUI, Utilities.GetLogMessage("ScnFileNotExists", true) + ": " + scenarioName, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // A configuration with no steps is replaced as well, since btnAddNode_Click adds nodes
            // to steps[0].
            if (configuration == null || configuration.steps == null || configuration.steps.Count == 0)
            {
                configuration = new IvrConfiguration().SetNew(scenarioName ?? string.Empty, PhoneKey.None, null, true);
            }
            // A null name becomes empty, so the name box and the trimming in Save get a string.
            configuration.ScenarioName = scenarioName ?? string.Empty;

            tbxScenarioName.Text = configuration.ScenarioName;
            chbxUseTts.IsChecked = configuration.UseTTS;
            // Steps with a null node list are skipped, and the nodes of all other steps appear in
            // one list in step order.
            nodes = new ObservableCollection<IvrNodeBase>(configuration.steps.Where(s => s.Nodes != null).SelectMany(s => s.Nodes));

            lbxNodes.ItemsSource = nodes;
            // The three exit node boxes share the observable node list, so a newly added node can
            // be picked as an exit at once.
            cmbxSuccessNode.ItemsSource = nodes;
            cmbxTimerNode.ItemsSource = nodes;
            cmbxErrorNode.ItemsSource = nodes;
            lvActions.ItemsSource = actions;
            // Enum.GetValues returns one entry per name, so Distinct drops names that share a
            // value.
            cmbxActionType.ItemsSource = Enum.GetValues(typeof(IvrActions)).Cast<IvrActions>().Distinct().ToList();
            List<ExitInstructions> instructions = Enum.GetValues(typeof(ExitInstructions)).Cast<ExitInstructions>().Distinct().ToList();
            cmbxSuccessInstruction.ItemsSource = instructions;
            cmbxTimerInstruction.ItemsSource = instructions;
            cmbxErrorInstruction.ItemsSource = instructions;

            // The parameter is the actions list view for the type, keys and instruction bindings,
            // and the exit node box itself for the three exit node bindings.
            BindToAction(cmbxActionType, ComboBox.SelectedItemProperty, new ActionToActionType(), lvActions);
            BindToAction(tbxActionKeys, TextBox.TextProperty, new ActionToActionKeysString(), lvActions);
            BindToAction(cmbxSuccessInstruction, ComboBox.SelectedItemProperty, new SuccessActionToInstruction(), lvActions);
            BindToAction(cmbxTimerInstruction, ComboBox.SelectedItemProperty, new TimerActionToInstruction(), lvActions);
            BindToAction(cmbxErrorInstruction, ComboBox.SelectedItemProperty, new ErrorActionToInstruction(), lvActions);
            BindToAction(cmbxSuccessNode, ComboBox.SelectedItemProperty, new SuccessActionExitPointToNode(), cmbxSuccessNode);
            BindToAction(cmbxTimerNode, ComboBox.SelectedItemProperty, new TimerActionExitPointToNode(), cmbxTimerNode);
            BindToAction(cmbxErrorNode, ComboBox.SelectedItemProperty, new ErrorActionExitPointToNode(), cmbxErrorNode);
            // The action wait time is not bound. It is shown on selection change and written back
            // when the box loses focus.
            tbxActionWaitTime.LostFocus += TbxActionWaitTime_LostFocus;

            // Static events keep a reference to this window until Window_Closing removes the
            // handlers.
            EventActionTypeChanged += ScenarioWindow_EventActionTypeChanged;
            EventActionExitPointSet += ScenarioWindow_EventActionExitPointSet;

            // Selecting the first node fills the node fields and its actions through
            // lbxNodes_SelectionChanged.
            if (nodes.Count > 0) lbxNodes.SelectedIndex = 0;
        }

        private static string ScenarioFile(string scenarioName)
        {
            // For example, the name "main" gives the file Scenarios\main.scn beside the program.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scenarios", scenarioName + ".scn");
        }

        private void BindToAction(FrameworkElement target, DependencyProperty property, IValueConverter converter, object parameter)
        {
            // The source is the window itself, so the PropertyChanged raised for SelectedAction
            // refreshes all eight bindings together.
            target.SetBinding(property, new Binding("SelectedAction") { Source = this, Mode = BindingMode.TwoWay, Converter = converter, ConverterParameter = parameter });
        }

        #region Nodes
        private void lbxNodes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no node selected, the node grid is disabled and the action list stays empty.
            currentNode = lbxNodes.SelectedItem as IvrNodeBase;
            grdNode.IsEnabled = currentNode != null;
            actions.Clear();
            if (currentNode == null) return;
            tbxNodeName.Text = currentNode.NodeName;
            tbxMessageFile.Text = currentNode.MessageFile;
            tbxTtsMessage.Text = currentNode.TtsMessage;
            tbxKeyWaitTime.Text = currentNode.NodeKeyWaitTime.ToString();
            // A null action list becomes an empty one, so the loop below and later adds have a
            // list to use.
            if (currentNode.NodeActions == null) currentNode.NodeActions = new List<IvrAction>();
            foreach (IvrAction action in currentNode.NodeActions) actions.Add(action);
            if (actions.Count > 0) lvActions.SelectedIndex = 0;
        }

        private void NodeField_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currentNode == null) return;
            // Every node field is written back, whichever box lost focus. A key wait time that is
            // not an integer is ignored and the old value kept.
            currentNode.NodeName = tbxNodeName.Text;
            currentNode.MessageFile = tbxMessageFile.Text;
            currentNode.TtsMessage = tbxTtsMessage.Text;
            int waitTime;
            if (int.TryParse(tbxKeyWaitTime.Text, out waitTime)) currentNode.NodeKeyWaitTime = waitTime;
            // Only a change of name refreshes the node list. BeginInvoke defers the refresh until
            // the focus change is finished.
            if (sender == tbxNodeName) Dispatcher.BeginInvoke(new Action(() => lbxNodes.Items.Refresh()));
        }

        private void btnAddNode_Click(object sender, RoutedEventArgs e)
        {
            // New nodes always go into the first step. Their number is the count before adding, so
            // the first node gets number 0 and the caption "1. NEW STEP".
            IvrStepBase step = configuration.steps[0];
            if (step.Nodes == null) step.Nodes = new List<IvrNodeBase>();
            int number = step.Nodes.Count;
            IvrNodeBase node = new IvrNodeBase(false, new IvrNodePoint(step.stepNumber, number, PhoneKey.None), string.Empty, string.Empty,
                new List<IvrAction>(), (number + 1) + ". NEW STEP", 5000, 0, NewExitPointer());
            step.Nodes.Add(node);
            // The step and the shown list are separate lists of the same nodes, so both get the
            // node.
            nodes.Add(node);
            lbxNodes.SelectedItem = node;
        }

        private void btnMessageFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = "Audio|" + string.Join(";", AudioExts.Exts.Select(x => "*." + x)),
                InitialDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds")
            };
            if (ofd.ShowDialog(this) != true) return;
            // A picked file keeps its own name when it is copied into Sounds.
            SetNodeSound(ofd.FileName, Path.GetFileName(ofd.FileName));
        }

        /// <summary>
        /// The text spoken by the voice chosen in the TTS window becomes the node's sound.
        /// </summary>
        private void btnTts_Click(object sender, RoutedEventArgs e)
        {
            TTS_Window ttsWindow = new TTS_Window(this);
            ttsWindow.ShowDialog();
            // The spoken result is read from TempWav\TTS\temp.wav. Nothing changes unless the TTS
            // window was applied, a node is selected and that file exists.
            string spoken = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TempWav", "TTS", "temp.wav");
            if (!ttsWindow.applied || currentNode == null || !File.Exists(spoken)) return;
            tbxTtsMessage.Text = ttsWindow.txblTestText.Text;
            currentNode.TtsMessage = tbxTtsMessage.Text;
            // For scenario "main" and node 2 the name is main_2.wav. An empty scenario name gives
            // scenario_2.wav, and a node with no point uses number 0.
            string name = (string.IsNullOrEmpty(tbxScenarioName.Text) ? "scenario" : tbxScenarioName.Text) + "_" + (currentNode.NodePoint?.NodeNumber ?? 0) + ".wav";
            SetNodeSound(spoken, name);
        }

        /// <summary>
        /// Copies the sound into Sounds (unless it is there) and names it in the node as the server expects: Sounds\name.
        /// </summary>
        private void SetNodeSound(string source, string name)
        {
            if (currentNode == null) return;
            string sounds = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds");
            Directory.CreateDirectory(sounds);
            string target = Path.Combine(sounds, name);
            // The copy is skipped when source and target are the same file, compared by full path
            // ignoring case, as with a file picked inside Sounds. Otherwise an existing target is
            // overwritten.
            if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                File.Copy(source, target, true);
            currentNode.MessageFile = "Sounds\\" + name;
            tbxMessageFile.Text = currentNode.MessageFile;
        }
        #endregion

        #region Actions
        private void lvActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IvrAction action = lvActions.SelectedItem as IvrAction;
            grdAction.IsEnabled = action != null;
            tbxActionWaitTime.Text = action?.ActionWaitTime.ToString() ?? string.Empty;
            // Each bound control re-reads the newly selected action through its converter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedAction"));
        }

        private void TbxActionWaitTime_LostFocus(object sender, RoutedEventArgs e)
        {
            IvrAction action = lvActions.SelectedItem as IvrAction;
            int waitTime;
            if (action != null && int.TryParse(tbxActionWaitTime.Text, out waitTime))
            {
                action.ActionWaitTime = waitTime;
                // The list is refreshed so the row shows the new wait time.
                RefreshActions();
            }
        }

        private void ScenarioWindow_EventActionTypeChanged(IvrActions actionType, int actionIndex)
        {
            // An index outside the shown actions is ignored.
            if (actionIndex < 0 || actionIndex >= actions.Count) return;
            actions[actionIndex].actionType = actionType;
            RefreshActions();
        }

        private void ScenarioWindow_EventActionExitPointSet(IvrNodeBase node, int exitMode)
        {
            IvrAction action = lvActions.SelectedItem as IvrAction;
            // Nothing happens unless an action is selected and the picked node has a point.
            if (action == null || node?.NodePoint == null) return;
            if (action.exitPointer == null) action.exitPointer = NewExitPointer();
            // The action gets its own point object with the node's step, node number and key,
            // instead of sharing the node's point.
            IvrNodePoint point = new IvrNodePoint(node.NodePoint.StepNumber, node.NodePoint.NodeNumber, node.NodePoint.ActionKey);
            // An exitMode other than 0, 1 or 2 leaves the exit points unchanged.
            switch (exitMode)
            {
                case 0: action.exitPointer.OnSuccessPoint = point; break;
                case 1: action.exitPointer.OnTimerPoint = point; break;
                case 2: action.exitPointer.OnErrorPoint = point; break;
            }
        }

        private void btnAddAction_Click(object sender, RoutedEventArgs e)
        {
            if (currentNode == null) return;
            // A new action starts as CheckSequence with no keys and PhoneKey.Hash. It belongs to
            // the current node, and its three exits are empty.
            IvrAction action = new IvrAction(string.Empty, new List<PhoneKey>(), IvrActions.CheckSequence, NewExitPointer(), PhoneKey.Hash, currentNode);
            actions.Add(action);
            // NodeActions is replaced with a copy of the shown list, so the node and the list hold
            // the same actions.
            currentNode.NodeActions = actions.ToList();
            lvActions.SelectedItem = action;
        }

        private void btnDeleteAction_Click(object sender, RoutedEventArgs e)
        {
            IvrAction action = lvActions.SelectedItem as IvrAction;
            if (currentNode == null || action == null) return;
            actions.Remove(action);
            currentNode.NodeActions = actions.ToList();
        }

        private void RefreshActions()
        {
            Dispatcher.BeginInvoke(new Action(() => lvActions.Items.Refresh()));
        }

        /// <summary>
        /// All three exits get the point (-1, -1, None) and the Cancel instruction.
        /// </summary>
        private static ExitPointer NewExitPointer()
        {
            return new ExitPointer(new IvrNodePoint(-1, -1, PhoneKey.None), new IvrNodePoint(-1, -1, PhoneKey.None), new IvrNodePoint(-1, -1, PhoneKey.None),
                ExitInstructions.Cancel, ExitInstructions.Cancel, ExitInstructions.Cancel);
        }
        #endregion

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string name = tbxScenarioName.Text.Trim();
            // The name becomes the file name, so a name that is empty after trimming, or that has
            // a character not allowed in file names, is refused.
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show(this, Utilities.GetLogMessage("IncorrectParams", true), Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The node fields are written back first, in case the focused field has not lost focus
            // yet.
            NodeField_LostFocus(null, null);
            configuration.ScenarioName = name;
            configuration.UseTTS = chbxUseTts.IsChecked == true;
            try
            {
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scenarios"));
                Serializaton.SerializeObjToXml(configuration, ScenarioFile(name));
                // The file is written before the hand-over, so it is on disk even if
                // ScenarioUpdate fails. Any exception shows its message and keeps the window open.
                new ScenarioUpdate(monitorUI).SyncronizeScenario(configuration);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Removing the handlers from the static events stops this window reacting to later
            // events and lets it be collected.
            EventActionTypeChanged -= ScenarioWindow_EventActionTypeChanged;
            EventActionExitPointSet -= ScenarioWindow_EventActionExitPointSet;
        }
    }
}
