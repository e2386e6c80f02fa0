using System.Collections.Generic;
using System.Linq;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Resources.Values.Remotes;

namespace BridgeApp.BLE.IR
{
    /// <summary>
    /// Four-channel DALI controller with two switch channels: scene editor, per-channel light,
    /// power and dimming, switch inputs and their follow-up, automatic channels and orientation
    /// light (afterglow) settings.
    /// </summary>
    public class DaliPlus : RemoteBase
    {
        /// <summary>
        /// DeviceHelper's products with 4 light and 2 control channels
        /// </summary>
        static readonly HashSet<string> Products = new HashSet<string> { "EP10427602", "EP10427619" };

        static readonly CommandIdentifier[] Intensity = { CommandIdentifier.CH1_LIGHT_INTENSITY, CommandIdentifier.CH2_LIGHT_INTENSITY, CommandIdentifier.CH3_LIGHT_INTENSITY, CommandIdentifier.CH4_LIGHT_INTENSITY };

        public DaliPlus() : base(BLEConstants.SOLDALIO_PROTOCOL_IDENTIFIER, 4, 2)
        {
        }

        public static bool IsSupported(string productNr)
        {
            return Products.Contains(productNr);
        }

        private protected override void AddControls()
        {
            // per-channel dictionaries are keyed 0-3, the value commands of channels 1-4
            var scene = Add(new SceneEditorInput("SCENE_EDITOR", this, Mode.User)
            {
                NewGroup = true,
                loadScene = Val("SCENE_LOAD", CommandIdentifier.SCENE_CALL, Mode.User, 0, 15, 0),
                lightPowers = Enumerable.Range(0, 4).ToDictionary(i => i, i => Val("SCENE_EDITOR_LIGHT_POWER", Intensity[i], Mode.User, 0, 100, 100)),
                cctValues = Enumerable.Range(0, 4).ToDictionary(i => i, i => Val("SCENE_EDITOR_CCT_VALUE", CommandIdentifier.TUNABLE_WHITE_PANEL, Mode.User, 27, 65, 40, i + 1)),
                lightMapping = Val("SET_SCENE_LV_OVERWRITE_MODE", CommandIdentifier.DALI_CH1_MAP, Mode.User, 0, 255, 0),
                daliOverwriteValues = Enumerable.Range(0, 4).ToDictionary(i => i, i => Val("SAVE_DALI_VALUE", CommandIdentifier.LIGHT_VALUE, Mode.User, 0, 100, 100, i + 1)),
                daliMapping = Val("SET_SCENE_DALI_VALUE_OVERWRITE_MODE", CommandIdentifier.DALI_CH2_MAP, Mode.User, 0, 255, 0),
                daliOn = Val("COMMAND_ON", CommandIdentifier.SWITCH_ON, Mode.User, 0, 1, 0),
                daliOff = Val("COMMAND_OFF", CommandIdentifier.SWITCH_OFF, Mode.User, 0, 1, 0),
                switchMode = Val("SET_SCENE_SWITCH_OVERWRITE_MODE", CommandIdentifier.MODE_SWITCH_CH1, Mode.User, 0, 255, 0),
                saveScene = Val("SCENE_SAVE", CommandIdentifier.SCENE_SAVE, Mode.User, 0, 15, 0)
            });
            scene.InitSteps();

            Toggle("LIGHT_ON_OFF", Mode.User, Channels(true, false), "COMMAND_ON", "COMMAND_OFF",
                CommandIdentifier.CH1_ON, CommandIdentifier.CH1_OFF, CommandIdentifier.CH2_ON, CommandIdentifier.CH2_OFF,
                CommandIdentifier.CH3_ON, CommandIdentifier.CH3_OFF, CommandIdentifier.CH4_ON, CommandIdentifier.CH4_OFF).NewGroup = true;
            IntSlider("LIGHT_POWER", Mode.User, Channels(true, false), new UnitConversion(1, "%"), 0, 100, 100, Intensity);
            Toggle("DIM_START_STOP", Mode.User, Channels(true, false), "START", "STOP",
                CommandIdentifier.CH1_DIM, CommandIdentifier.CH1_DIM_STOP, CommandIdentifier.CH2_DIM, CommandIdentifier.CH2_DIM_STOP,
                CommandIdentifier.CH3_DIM, CommandIdentifier.CH3_DIM_STOP, CommandIdentifier.CH4_DIM, CommandIdentifier.CH4_DIM_STOP);
            Toggle("LIGHT_4H_ON_OFF", Mode.User, null, "COMMAND_ON", "COMMAND_OFF", CommandIdentifier.CH1_TO_CH4_H4_ON, CommandIdentifier.CH1_TO_CH4_H4_OFF);

            Add(new SelectorValueToggleInput("DALI_SWITCH_CONNECTED", new List<CommandDescriptor>()
            {
                Cmd("SWITCH_CONNECTED", CommandIdentifier.SWITCH_ENABLE, Mode.Advanced), Cmd("SWITCH_NOT_CONNECTED", CommandIdentifier.SWITCH_DISABLE, Mode.Advanced)
            }, Channels(false, true), Mode.Advanced) { NewGroup = true });
            IntSlider("FOLLOW_UP_TIME", Mode.Advanced, Channels(false, true), new UnitConversion(1, "min"), 0, 60, 5, CommandIdentifier.FOLLOWUP_SWITCH1, CommandIdentifier.FOLLOWUP_SWITCH2);
            Add(new BitToggleInput("CHANNEL_AUTOMATION_MODE", Cmd("CHANNEL_AUTOMATION_MODE", CommandIdentifier.FOLLOWUP_CH1_TO_CH4, Mode.Advanced), null, Mode.Advanced,
                Enumerable.Range(1, 4).Select(i => new BitToggleOption(SelectorStrings.CHANNEL + " " + i, i - 1)).ToArray()));

            // afterglow mode of each channel in two bits, then the orientation light power
            var modes = new[] { new SelectionOption(RemoteStrings.OL_MODE_0, 0), new SelectionOption(RemoteStrings.OL_MODE_1, 1), new SelectionOption(RemoteStrings.OL_MODE_2, 2) };
            var options = Enumerable.Range(1, 4).Select(i => (MappingInputOption)new SelectionMappingOption(SelectorStrings.CHANNEL + " " + i, 2 * i - 2, 2 * i - 1, modes)).ToList();
            options.Add(new SliderMappingOption(RemoteStrings.ORIENTATION_LIGHT_POWER, 8, 14, 0, 100, 10));
            Add(new MappingInput("SET_ORIENT_LIGHT_MODE", Cmd("SET_ORIENT_LIGHT_MODE", CommandIdentifier.MODE_AFTERGLOW1_TO_AFTERGLOW4, Mode.Advanced), null, Mode.Advanced, options.ToArray()) { NewGroup = true });
            IntSlider("SAVE_ORIENT_LIGHT_TO_HOUR", Mode.Advanced, null, new UnitConversion(1, "h"), 0, 23, 6, CommandIdentifier.AFTERGLOW_TO_HOUR);
            IntSlider("SAVE_ORIENT_LIGHT_DELAYTIME_ALL", Mode.Advanced, null, new UnitConversion(1, "min"), 0, 60, 10, CommandIdentifier.FOLLOWUP_CH1_TO_CH4_ORIENTATION_LIGHT);
            Trigger("TESTMODE", Mode.Advanced, CommandIdentifier.TEST);
            AddResets();
        }
    }
}
