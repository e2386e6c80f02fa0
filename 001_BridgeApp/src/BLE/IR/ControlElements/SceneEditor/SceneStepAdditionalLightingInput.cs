/*
 * Edits one scene step's settings for four lighting channels: a power percentage and a mode for
 * each channel. The working values live in _lightPowerValues and _modeValues, keyed by channel
 * 0-3. StoreScene copies them into the serialized per-scene dictionaries, and LoadScene copies a
 * scene back out, so edits persist only once StoreScene is called. setLightPower sends the new
 * power for ActiveChannel at once through CommandManager, while OnAcceptStep packs all four modes
 * into one value and sends it with the _mode descriptor.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Utils;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace BridgeApp.BLE.IR.ControlElements.SceneEditor
{
    class SceneStepAdditionalLightingInput : ISceneStep
    {
        [JsonProperty]
        public CommandDescriptor _mode;

        [JsonProperty]
        public Dictionary<int, CommandDescriptor> _lightPower;

        [JsonProperty]
        IRemoteControls _remote;

        [JsonIgnore]
        private int _activeChannel;

        /// <summary>
        /// Maps scene number to channel to value. These are the only per-scene values that are
        /// serialized.
        /// </summary>
        [JsonProperty]
        public Dictionary<int, Dictionary<int, int>> _lightPowerSceneValues;
        [JsonProperty]
        public Dictionary<int, Dictionary<int, int>> _modeSceneValues;

        [JsonIgnore]
        private Dictionary<int, int> _lightPowerValues;
        [JsonIgnore]
        private Dictionary<int, int> _modeValues;


        /// <summary>
        /// The mode value, not the list index, for which a channel's power is shown. 1 is the value
        /// of the MAPPING_OVERRIDE entry.
        /// </summary>
        public int ControllableMode
        {
            get {
                return 1;
            }
        }

        /// <summary>
        /// The per-channel mode values are indices into this list, and the int is what gets sent.
        /// Index 0 maps to 3, 1 to 2, 2 to 1 and 3 to 0, so index 3 (MAPPING_NO_CHANGE) sends 0.
        /// </summary>
        public List<TranslateRemoteKeyValuePair<string, int>> availableModes = new List<TranslateRemoteKeyValuePair<string, int>>() {
            new TranslateRemoteKeyValuePair<string, int>(new KeyValuePair<string,int>("MAPPING_FORCE_REGULATION", 3)),
            new TranslateRemoteKeyValuePair<string, int>(new KeyValuePair<string,int>("MAPPING_FOLLOW_LIGHT_CHANNEL", 2)),
            new TranslateRemoteKeyValuePair<string, int>(new KeyValuePair<string,int>("MAPPING_OVERRIDE", 1)),
            new TranslateRemoteKeyValuePair<string, int>(new KeyValuePair<string,int>("MAPPING_NO_CHANGE", 0))
        };

        /// <summary>
        /// The labels are numbered 1-4 while the channel keys used elsewhere run 0-3, and the
        /// summaries convert with i + 1.
        /// </summary>
        public List<KeyValuePair<string, int>> availableChannels = new List<KeyValuePair<string, int>>() {
            new KeyValuePair<string, int>(SelectorStrings.DALI_CHANNEL + " 1", 1),
            new KeyValuePair<string, int>(SelectorStrings.DALI_CHANNEL + " 2", 2),
            new KeyValuePair<string, int>(SelectorStrings.DALI_CHANNEL + " 3", 3),
            new KeyValuePair<string, int>(SelectorStrings.DALI_CHANNEL + " 4", 4)
        };

        public SceneStepAdditionalLightingInput(IRemoteControls remote, Dictionary<int, CommandDescriptor> lightPower, CommandDescriptor mode)
        {
            _lightPowerSceneValues = new Dictionary<int, Dictionary<int, int>>();
            _modeSceneValues = new Dictionary<int, Dictionary<int, int>>();
            _lightPowerValues = new Dictionary<int, int>();
            _modeValues = new Dictionary<int, int>();

            this._remote = remote;
            this._lightPower = lightPower;
            this._mode = mode;

            // Every channel starts at mode index 3, the MAPPING_NO_CHANGE entry.
            for (var i = 0; i < availableChannels.Count; i++)
            {
                _modeValues[i] = 3;
            }


        }

        [JsonIgnore]
        public int ActiveChannel
        {
            get
            {
                return _activeChannel;
            }
            set
            {
                _activeChannel = value;
            }
        }



        /// <summary>
        /// Reads only the working values, not the scene snapshots, and returns 100 for a channel
        /// whose power has not been set.
        /// </summary>
        public int getLightPowerValue(int channel)
        {
            if (_lightPowerValues.ContainsKey(channel))
            {
                return _lightPowerValues[channel];
            }
            else
            {
                return 100;
            }
        }

        public void setLightPower(int channel, int value)
        {
            _lightPowerValues[channel] = value;
            // Sends right away, but only for ActiveChannel. OnLightPowerChange is async void, so
            // this returns before the send finishes.
            OnLightPowerChange();
        }

        public int getMode(int channel)
        {
            if (_modeValues.ContainsKey(channel))
            {
                return _modeValues[channel];
            }
            else
            {
                return 4;
            }
        }

        public void setMode(int channel, int value)
        {
            _modeValues[channel] = value;
        }

        public void LoadScene(int scene)
        {

            // Copies are taken so that later edits leave the stored snapshot alone until
            // StoreScene. A scene that was never stored gets no power values and mode index 3 on
            // all four channels.
            _lightPowerValues = (_lightPowerSceneValues.ContainsKey(scene)) ? new Dictionary<int, int>(_lightPowerSceneValues[scene]) : new Dictionary<int, int>();
            _modeValues = (_modeSceneValues.ContainsKey(scene)) ? new Dictionary<int, int>(_modeSceneValues[scene]) : new Dictionary<int, int> { { 0, 3 }, { 1, 3 }, { 2, 3 }, { 3, 3 } };
        }

        public void StoreScene(int scene)
        {
            // Both dictionaries are always written together, as copies, so further edits do not
            // change this snapshot.
            _lightPowerSceneValues[scene] = new Dictionary<int, int>(_lightPowerValues);
            _modeSceneValues[scene] = new Dictionary<int, int>(_modeValues);
        }

        public List<KeyValuePair<int, string>> GetChannelSummaries()
        {
            var summaries = new List<KeyValuePair<int, string>>();
            for (var i = 0; i < 4; i++)
            {
                string summaryString = "";
                // Power is listed only when the channel's mode index maps to ControllableMode.
                // Example: power 40 with mode index 2 gives "40%, " followed by the translated
                // override label, reported as channel 1 for i = 0.
                if (_lightPowerValues.ContainsKey(i) && availableModes[_modeValues[i]].Value == ControllableMode)
                {
                    summaryString += _lightPowerValues[i] + "%, ";
                }

                if (_modeValues.ContainsKey(i))
                {
                    summaryString += availableModes[_modeValues[i]].GetTranslatedKey;
                }

                if (summaryString != "")
                {
                    summaries.Add(new KeyValuePair<int, string>(i + 1, summaryString));
                }
            }

            return summaries;
        }

        public List<KeyValuePair<int, string>> GetChannelSummariesScene(int scene)
        {
            var summaries = new List<KeyValuePair<int, string>>();
            // Only scenes stored through StoreScene produce summaries, and any other scene gives
            // an empty list.
            if (_modeSceneValues.ContainsKey(scene))
            {
                for (var i = 0; i < 4; i++)
                {
                    string summaryString = "";
                    if (_lightPowerSceneValues[scene].ContainsKey(i) && availableModes[_modeSceneValues[scene][i]].Value == ControllableMode)
                    {
                        summaryString += _lightPowerSceneValues[scene][i] + "%, ";
                    }

                    if (_modeSceneValues[scene].ContainsKey(i))
                    {
                        summaryString += availableModes[_modeSceneValues[scene][i]].GetTranslatedKey;
                    }

                    if (summaryString != "")
                    {
                        summaries.Add(new KeyValuePair<int, string>(i + 1, summaryString));
                    }
                }
            }
            return summaries;
        }

        public async void OnLightPowerChange()
        {
            // Channels without a power descriptor send nothing. After a send, it waits the
            // remote's short finish delay.
            if (_lightPower.ContainsKey(_activeChannel))
            {
                await CommandManager.Instance.SendValueCommand(_remote, _lightPower[_activeChannel], _lightPowerValues[_activeChannel]);
                await Task.Delay(_remote.DelayCommandFinishShort);
            }
        }

        public async Task OnAcceptStep()
        {
            int value = 0;
            for (var i = 0; i < 4; i++)
            {
                if (_modeValues.ContainsKey(i))
                {
                    // Each channel takes two bits, channel i at bits 2i and 2i+1, holding the
                    // mode's int value (0-3). Example: channel 0 at override (1) and channel 2 at
                    // force regulation (3), others at no change (0), give 1 + (3 << 4) = 49.
                    value += availableModes[_modeValues[i]].Value << 2 * i;
                }
            }
            await CommandManager.Instance.SendValueCommand(_remote, _mode, value);
            await Task.Delay(_remote.DelayCommandFinishShort);
        }

    }
}
