/*
 * Edits the brightness, colour temperature and mapping mode of four lighting channels for numbered
 * scenes. The setters write the working dictionaries and at once send the per-channel power or CCT
 * command for ActiveChannel through CommandManager. OnAcceptStep packs all four channel modes into
 * one value and sends it with the mode descriptor. LoadScene copies a scene's saved dictionaries
 * into the working ones and StoreScene copies them back. Only the saved per-scene dictionaries and
 * the descriptors are serialized.
 */
using BridgeApp.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BridgeApp.BLE.IR.ControlElements.SceneEditor
{
    internal class SceneStepLightingInput : ISceneStep
    {
        /// <summary>
        /// Power descriptors keyed by zero-based channel; a channel with no entry gets no power
        /// command.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public Dictionary<int, CommandDescriptor> _lightpower;
        /// <summary>
        /// Null when the three-argument constructor is used, which makes HasCCT false and skips CCT
        /// sends.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public Dictionary<int, CommandDescriptor> _cctValue;
        [Newtonsoft.Json.JsonProperty]
        public CommandDescriptor _mode;
        [Newtonsoft.Json.JsonProperty]
        public IRemoteControls _remote;
        [Newtonsoft.Json.JsonIgnore]
        private int _activeChannel;

        [Newtonsoft.Json.JsonProperty]
        public Dictionary<int, Dictionary<int, int>> _lightPowerSceneValues;
        [Newtonsoft.Json.JsonProperty]
        public Dictionary<int, Dictionary<int, int>> _cctValueSceneValues;
        [Newtonsoft.Json.JsonProperty]
        public Dictionary<int, Dictionary<int, int>> _modeSceneValues;
        [Newtonsoft.Json.JsonIgnore]
        private Dictionary<int, int> _lightPowerValues;
        [Newtonsoft.Json.JsonIgnore]
        private Dictionary<int, int> _cctValueValues;
        /// <summary>
        /// Values are indexes into availableModes: 2 is MAPPING_NO_CHANGE (code 0), and
        /// ControllableMode 1 is MAPPING_OVERRIDE.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private Dictionary<int, int> _modeValues;

        public int ControllableMode { get { return 1; } }

        public List<KeyValuePair<string, int>> availableChannels = new List<KeyValuePair<string, int>>() {
            new KeyValuePair<string, int>(Resources.Values.Remotes.SelectorStrings.CHANNEL + " 1", 1),
            new KeyValuePair<string, int>(Resources.Values.Remotes.SelectorStrings.CHANNEL + " 2", 2),
            new KeyValuePair<string, int>(Resources.Values.Remotes.SelectorStrings.CHANNEL + " 3", 3),
            new KeyValuePair<string, int>(Resources.Values.Remotes.SelectorStrings.CHANNEL + " 4", 4)
        };

        /// <summary>
        /// Order matters: stored modes index into this list, and each Value is the 2-bit code that
        /// OnAcceptStep packs.
        /// </summary>
        public List<TranslateRemoteKeyValuePair<string, int>> availableModes =
            new List<TranslateRemoteKeyValuePair<string, int>>() {
                new TranslateRemoteKeyValuePair<string, int>( new KeyValuePair<string, int>("MAPPING_FOLLOW_OR_SYMBI", 3)),
                new TranslateRemoteKeyValuePair<string, int>( new KeyValuePair<string, int>("MAPPING_OVERRIDE", 1)),
                new TranslateRemoteKeyValuePair<string, int>( new KeyValuePair<string, int>("MAPPING_NO_CHANGE", 0))
            };

        public SceneStepLightingInput(IRemoteControls remote, Dictionary<int, CommandDescriptor> lightPower, CommandDescriptor mode)
        {
            _lightPowerSceneValues = new Dictionary<int, Dictionary<int, int>>();
            _cctValueSceneValues = new Dictionary<int, Dictionary<int, int>>();
            _modeSceneValues = new Dictionary<int, Dictionary<int, int>>();
            _lightPowerValues = new Dictionary<int, int>();
            _cctValueValues = new Dictionary<int, int>();
            _modeValues = new Dictionary<int, int>();
            _lightpower = lightPower;
            _mode = mode;
            _remote = remote;

            // All four channels start at index 2, so an untouched channel adds code 0 to the
            // mapping.
            for (int i = 0; i < availableChannels.Count; i++)
            {
                _modeValues[i] = 2;
            }
        }

        /// <summary>
        /// Json.NET builds instances through this overload, which runs the three-argument
        /// constructor and then adds the CCT descriptors.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public SceneStepLightingInput(IRemoteControls remote, Dictionary<int, CommandDescriptor> lightPower, Dictionary<int, CommandDescriptor> cctValue, CommandDescriptor mode) : this(remote, lightPower, mode)
        {
            _cctValue = cctValue;
        }

        [Newtonsoft.Json.JsonIgnore]
        public int ActiveChannel
        {
            get => _activeChannel;
            set => _activeChannel = value;
        }

        /// <summary>
        /// A channel that was never set reads as 100.
        /// </summary>
        public int getLightPowerValue(int channel)
        {
            return _lightPowerValues.ContainsKey(channel) ? _lightPowerValues[channel] : 100;
        }

        /// <summary>
        /// OnLightPowerChange sends for ActiveChannel, so callers set ActiveChannel to channel
        /// first; the same holds for setCCTValue.
        /// </summary>
        public void setLightPower(int channel, int value)
        {
            _lightPowerValues[channel] = value;
            OnLightPowerChange();
        }

        /// <summary>
        /// Values are in hundreds of kelvin, since the summaries multiply them by 100; an unset
        /// channel reads as 40.
        /// </summary>
        public int getCCTValue(int channel)
        {
            return _cctValueValues.ContainsKey(channel) ? _cctValueValues[channel] : 40;
        }

        public void setCCTValue(int channel, int value)
        {
            _cctValueValues[channel] = value;
            OnCCTValueChange();
        }

        public int getMode(int channel)
        {
            return _modeValues.ContainsKey(channel) ? _modeValues[channel] : 2;
        }

        public void setMode(int channel, int value)
        {
            _modeValues[channel] = value;
        }

        /// <summary>
        /// Builds one line for each channel that has any value, labelled 1 to 4; power and CCT
        /// appear only in ControllableMode. For example, power 80, CCT 30 and mode 1 give "80%,
        /// 3000 K, " plus the translated MAPPING_OVERRIDE key.
        /// </summary>
        public List<KeyValuePair<int, string>> GetChannelSummaries()
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>();

            for (int i = 0; i < 4; i++)
            {
                string summaryText = "";

                if (_lightPowerValues.ContainsKey(i) && _modeValues[i] == ControllableMode)
                {
                    summaryText += _lightPowerValues[i] + "%, ";
                }

                if (_cctValueValues.ContainsKey(i) && _modeValues[i] == ControllableMode)
                {
                    summaryText += (_cctValueValues[i] * 100) + " K, ";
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
            // StoreScene writes all three dictionaries together, so once the mode check passes,
            // the power and CCT dictionaries are indexed directly.
            if (_modeSceneValues.ContainsKey(scene))
            {

                for (int i = 0; i < 4; i++)
                {
                    string summaryText = "";

                    if (_lightPowerSceneValues[scene].ContainsKey(i) && _modeSceneValues[scene][i] == ControllableMode)
                    {
                        summaryText += _lightPowerSceneValues[scene][i] + "%, ";
                    }

                    if (_cctValueSceneValues[scene].ContainsKey(i) && _modeSceneValues[scene][i] == ControllableMode)
                    {
                        summaryText += (_cctValueSceneValues[scene][i] * 100) + " K, ";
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

        [Newtonsoft.Json.JsonIgnore]
        public bool HasCCT { get => _cctValue != null; }

        public void LoadScene(int scene)
        {
            _lightPowerValues = _lightPowerSceneValues.ContainsKey(scene) ? new Dictionary<int, int>(_lightPowerSceneValues[scene]) : new Dictionary<int, int>();
            _cctValueValues = _cctValueSceneValues.ContainsKey(scene) ? new Dictionary<int, int>(_cctValueSceneValues[scene]) : new Dictionary<int, int>();
            // A scene that was never stored gets empty power and CCT values and mode index 2 on
            // all four channels.
            _modeValues = _modeSceneValues.ContainsKey(scene) ? new Dictionary<int, int>(_modeSceneValues[scene]) : new Dictionary<int, int>() {
                { 0, 2 },
                { 1, 2 },
                { 2, 2 },
                { 3, 2 }
            };
        }

        public void StoreScene(int scene)
        {
            _lightPowerSceneValues[scene] = new Dictionary<int, int>(_lightPowerValues);
            _cctValueSceneValues[scene] = new Dictionary<int, int>(_cctValueValues);
            _modeSceneValues[scene] = new Dictionary<int, int>(_modeValues);
        }

        /// <summary>
        /// Because this is async void, setLightPower returns before the send completes; the short
        /// delay spaces the commands for the device.
        /// </summary>
        public async void OnLightPowerChange()
        {
            if (_lightpower.ContainsKey(_activeChannel))
            {
                await CommandManager.Instance.SendValueCommand(_remote, _lightpower[_activeChannel], _lightPowerValues[_activeChannel]);
                await Task.Delay(_remote.DelayCommandFinishShort);
            }
        }

        public async void OnCCTValueChange()
        {
            // Sends nothing when the remote has no CCT descriptors or has none for this channel.
            if (_cctValue != null && _cctValue.ContainsKey(_activeChannel))
            {
                await CommandManager.Instance.SendValueCommand(_remote, _cctValue[_activeChannel], _cctValueValues[_activeChannel]);
                await Task.Delay(_remote.DelayCommandFinishShort);
            }
        }

        /// <summary>
        /// Packs four 2-bit mode codes into a value from 0 to 255, channel i at bit 2*i; for
        /// example, index 1 (code 1) on channel 0 and index 0 (code 3) on channel 3 give 1 + (3
        /// &lt;&lt; 6) = 193.
        /// </summary>
        public async Task OnAcceptStep()
        {
            int mapping = 0;
            for (int i = 0; i < 4; i++)
            {
                if (_modeValues.ContainsKey(i))
                {
                    mapping += availableModes[_modeValues[i]].Value << 2 * i;
                }
            }

            await CommandManager.Instance.SendValueCommand(_remote, _mode, mapping);
            await Task.Delay(_remote.DelayCommandFinishShort);
        }
    }
}
