/*
 * Edits the on/off state and mapping mode of two switch channels for numbered scenes. The setters
 * and summaries work on _stateValues and _modeValues. LoadScene copies a scene's saved values into
 * these working dictionaries and StoreScene copies them back, so edits stay apart from the saved
 * scene until it is stored. Changing a state sends the matching toggle command at once through
 * CommandManager. OnAcceptStep packs every channel's mode into one value and sends it with the
 * mapping descriptor. Only the per-scene dictionaries and the descriptors are serialized.
 */
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BridgeApp.BLE.IR.ControlElements.SceneEditor
{
    internal class SceneStepDaliSwitchInput : ISceneStep
    {
        [Newtonsoft.Json.JsonProperty]
        private IRemoteControls _remote;
        [Newtonsoft.Json.JsonProperty]
        public CommandDescriptor _mapping;
        [Newtonsoft.Json.JsonProperty]
        public CommandDescriptor _stateToggleOn;
        [Newtonsoft.Json.JsonProperty]
        public CommandDescriptor _stateToggleOff;
        [Newtonsoft.Json.JsonIgnore]
        private int _activeChannel;

        /// <summary>
        /// Saved states keyed by scene number, then by zero-based channel; StoreScene writes this
        /// together with _modeSceneValues.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public Dictionary<int, Dictionary<int, bool>> _stateSceneValues;
        [Newtonsoft.Json.JsonProperty]
        public Dictionary<int, Dictionary<int, int>> _modeSceneValues;

        /// <summary>
        /// Values are indexes into availableModes, not the codes that are sent: 2 selects
        /// MAPPING_NO_CHANGE (code 0), and ControllableMode 1 selects MAPPING_OVERRIDE.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private Dictionary<int, int> _modeValues;
        [Newtonsoft.Json.JsonIgnore]
        private Dictionary<int, bool> _stateValues;
        public int ControllableMode { get { return 1; } }

        /// <summary>
        /// Channel values here are 1-based, while the state and mode dictionaries are keyed
        /// 0-based.
        /// </summary>
        public List<KeyValuePair<string, int>> availableChannels =
            new List<KeyValuePair<string, int>>() {
                new KeyValuePair<string, int>(SelectorStrings.SWITCH_CHANNEL + " 1", 1),
                new KeyValuePair<string, int>(SelectorStrings.SWITCH_CHANNEL + " 2", 2)
            };

        /// <summary>
        /// Order matters: stored modes index into this list, and each Value is the 2-bit code that
        /// OnAcceptStep sends.
        /// </summary>
        public List<TranslateRemoteKeyValuePair<string, int>> availableModes =
            new List<TranslateRemoteKeyValuePair<string, int>>() {
                new TranslateRemoteKeyValuePair<string, int>( new KeyValuePair<string, int>("MAPPING_FORCE_REGULATION", 3)),
                new TranslateRemoteKeyValuePair<string, int>( new KeyValuePair<string, int>("MAPPING_OVERRIDE", 1)),
                new TranslateRemoteKeyValuePair<string, int>( new KeyValuePair<string, int>("MAPPING_NO_CHANGE", 0))
            };

        public SceneStepDaliSwitchInput(IRemoteControls remote, CommandDescriptor stateToggleOn, CommandDescriptor stateToggleOff, CommandDescriptor mapping)
        {
            _stateSceneValues = new Dictionary<int, Dictionary<int, bool>>();
            _modeSceneValues = new Dictionary<int, Dictionary<int, int>>();
            _modeValues = new Dictionary<int, int>();
            _stateValues = new Dictionary<int, bool>();
            _remote = remote;

            _stateToggleOn = stateToggleOn;
            _stateToggleOff = stateToggleOff;
            _mapping = mapping;

            // Both channels start at index 2, so an untouched channel adds code 0 to the mapping.
            for (int i = 0; i < availableChannels.Count; i++)
            {
                _modeValues[i] = 2;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public int ActiveChannel
        {
            get => _activeChannel;
            set => _activeChannel = value;
        }

        /// <summary>
        /// A channel that was never set reads as off.
        /// </summary>
        public bool getState(int channel)
        {
            return _stateValues.ContainsKey(channel) ? _stateValues[channel] : false;
        }

        /// <summary>
        /// OnStateChange acts on ActiveChannel rather than on channel, so callers set ActiveChannel
        /// to the same channel first.
        /// </summary>
        public void setState(int channel, bool state)
        {
            _stateValues[channel] = state;
            OnStateChange();
        }

        public int getMode(int channel)
        {
            return _modeValues.ContainsKey(channel) ? _modeValues[channel] : 3;
        }

        public void setMode(int channel, int value)
        {
            _modeValues[channel] = value;
        }

        public void LoadScene(int scene)
        {
            _stateValues = _stateSceneValues.ContainsKey(scene) ? new Dictionary<int, bool>(_stateSceneValues[scene]) : new Dictionary<int, bool>();
            // A scene that was never stored gets no states, so every channel reads as off, and
            // mode index 2 on every key.
            _modeValues = _modeSceneValues.ContainsKey(scene) ? new Dictionary<int, int>(_modeSceneValues[scene]) : new Dictionary<int, int>() {
                { 0, 2 },
                { 1, 2 },
                { 2, 2 },
                { 3, 2 }
            };
        }

        public void StoreScene(int scene)
        {
            _stateSceneValues[scene] = new Dictionary<int, bool>(_stateValues);
            _modeSceneValues[scene] = new Dictionary<int, int>(_modeValues);
        }

        /// <summary>
        /// Builds one line for each channel that has any value, labelled 1 or 2. On/off text
        /// appears only in ControllableMode; for example, state true with mode 1 gives COMMAND_ON +
        /// ", " followed by the translated MAPPING_OVERRIDE key.
        /// </summary>
        public List<KeyValuePair<int, string>> GetChannelSummaries()
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>();

            for (int i = 0; i < 2; i++)
            {
                string summaryText = "";

                if (_stateValues.ContainsKey(i) && _modeValues[i] == ControllableMode)
                {
                    summaryText += _stateValues[i] ? RemoteStrings.COMMAND_ON + ", " : RemoteStrings.COMMAND_OFF + ", ";
                }

                if (_modeValues.ContainsKey(i))
                {
                    summaryText += availableModes[_modeValues[i]].GetTranslatedKey;
                }

                if (summaryText != "")
                {
                    result.Add(new KeyValuePair<int, string>(i + 1, summaryText));
                }
            }

            return result;
        }

        public List<KeyValuePair<int, string>> GetChannelSummariesScene(int scene)
        {
            var result = new List<KeyValuePair<int, string>>();
            // A scene counts as stored once it has mode values; StoreScene writes its state
            // dictionary at the same time, so that dictionary is indexed directly.
            if (_modeSceneValues.ContainsKey(scene))
            {

                for (int i = 0; i < 2; i++)
                {
                    string summaryText = "";

                    if (_stateSceneValues[scene].ContainsKey(i) && _modeSceneValues[scene][i] == ControllableMode)
                    {
                        summaryText += _stateSceneValues[scene][i] ? RemoteStrings.COMMAND_ON + ", " : RemoteStrings.COMMAND_OFF + ", ";
                    }

                    if (_modeSceneValues[scene].ContainsKey(i))
                    {
                        summaryText += availableModes[_modeSceneValues[scene][i]].GetTranslatedKey;
                    }

                    if (summaryText != "")
                    {
                        result.Add(new KeyValuePair<int, string>(i + 1, summaryText));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The toggle descriptor carries the channel number as its value, and the short delay lets
        /// the device finish before the next command.
        /// </summary>
        public async void OnStateChange()
        {
            if (_stateValues[_activeChannel] == true)
            {
                await CommandManager.Instance.SendValueCommand(_remote, _stateToggleOn, _activeChannel);
                await Task.Delay(_remote.DelayCommandFinishShort);
            }
            else
            {
                await CommandManager.Instance.SendValueCommand(_remote, _stateToggleOff, _activeChannel);
                await Task.Delay(_remote.DelayCommandFinishShort);
            }
        }

        /// <summary>
        /// Packs each channel's mode code into two bits, channel i at bit 2*i; for example, index 0
        /// (code 3) on channel 0 and index 1 (code 1) on channel 1 give 3 + (1 &lt;&lt; 2) = 7.
        /// </summary>
        public async Task OnAcceptStep()
        {
            var mapping = 0;
            for (int i = 0; i < 2; i++)
            {
                if (_modeValues.ContainsKey(i))
                {
                    mapping += availableModes[_modeValues[i]].Value << 2 * i;
                }
            }

            await CommandManager.Instance.SendValueCommand(_remote, _mapping, mapping);
            await Task.Delay(_remote.DelayCommandFinishShort);
        }
    }
}
