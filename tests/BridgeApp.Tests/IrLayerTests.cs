using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BridgeApp.BLE;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using BridgeApp.Database;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using BridgeApp.Resources.Values.Remotes;
using BridgeApp.Utils;
using Xunit;

namespace BridgeApp.Tests
{
	/// <summary>The rules the remote jobs rest on: remote lookup, control keys, curve value, IR packing,
	/// the mended input slips, and the stored settings (ProjectParameterManager on the app's database).</summary>
	public class IrLayerTests
	{
		private static readonly Type[] Remotes = { typeof(PDiDali), typeof(PDiDaliC), typeof(PDiMDi), typeof(PDiMDiMic), typeof(PDiMDiFlat), typeof(PDiPlus),
			typeof(PDiUser), typeof(DaliPlus), typeof(MobilRci), typeof(MobilRciM), typeof(MobilIsabelle), typeof(XLightControlTW), typeof(XLightControl) };

		private static T Control<T>(RemoteBase remote, string key) => (T)remote.GetControlElements()[key];

		/// <summary>A placement that exists only as a relation id, as handleCommand sees it.</summary>
		private static Device Placement() => new Device { deviceRelationID = 1_000_000 + new Random().Next(1_000_000) };

		private static List<DeviceInputRelation> Stored(Device device, int count, Func<List<DeviceInputRelation>, bool> written = null)
		{
			List<DeviceInputRelation> rows = null;
			for (var i = 0; i < 100; i++)
			{
				rows = DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>()
					.Where(d => d.deviceId == device.deviceRelationID.Value).ToListAsync().Result;
				if (rows.Count == count && (written == null || written(rows)))
					break;
				System.Threading.Thread.Sleep(50);
			}
			return rows;
		}

		[Fact]
		public void RemoteHelper_FindsTheRemoteOfAListedProductAndNoneForAnUnknownOne()
		{
			App.Home();
			Type Find(string number) => RemoteHelper.GetRemoteType(new Device { attributes = { new ResultSV { identifier = "artikelnummer", value = number } } });
			Assert.Equal(typeof(DaliPlus), Find("EP10427619"));
			Assert.Equal(typeof(XLightControlTW), Find("EP10428111"));
			Assert.Equal(typeof(PDiPlus), Find("EP10427206"));
			Assert.Equal(typeof(PDiDali), Find("EP10425288"));
			Assert.Null(Find("EB10430848"));
		}

		[Fact]
		public void Remotes_KeyEachControlByItsCommandNameAndEveryKeyHasAText()
		{
			App.Home();
			foreach (var type in Remotes)
			{
				var remote = (IRemoteControls)Activator.CreateInstance(type);
				var controls = remote.GetControlElements();
				Assert.Same(controls, remote.GetControlElements());
				Assert.NotEmpty(controls);
				foreach (var control in controls)
				{
					Assert.Equal(control.Key, control.Value.commandName);
					Assert.False(string.IsNullOrEmpty(RemoteStrings.ResourceManager.GetString(control.Key)), type.Name + ": " + control.Key);
				}
			}
		}

		[Fact]
		public void Curve_ValueOfCityAndModeCarriesTheBrightnessOffAndCctOffBits()
		{
			App.Home();
			var curve = Control<BelriRelCurveSelection>(new XLightControlTW(), "SET_BELRIREL_MODE");
			curve._continent = "CONTINENT_EUROPE";
			curve._state = "STATE_GERMANY";
			curve._city = "CITY_BERLIN";
			curve._curveMode = BelriRelLocationHelper.BelriRelModes.VALUE_CIRCADIAN.ToString();
			Assert.Equal(BelriRelLocationHelper.locationMapping["CONTINENT_EUROPE"]["STATE_GERMANY"]["CITY_BERLIN"]["VALUE_CIRCADIAN"], curve.commandValue);
			Assert.Equal(28, curve.commandValue);
			curve._brightnessOff = true;
			Assert.Equal(28 | 64, curve.commandValue);
			curve._cctOff = true;
			Assert.Equal(28 | 64 | 128, curve.commandValue);
			curve._curveMode = BelriRelLocationHelper.BelriRelModes.VALUE_OFFICE.ToString();
			Assert.Equal(12 | 64 | 128, curve.commandValue);
		}

		[Fact]
		public void BuildCodeSequence_PacksOneElementPerBitIntoWordCountAndBytes()
		{
			App.Home();
			var build = typeof(BLEManager).GetMethod("BuildCodeSequence", BindingFlags.NonPublic | BindingFlags.Instance);
			var bits = IRManager.ToBits(new byte[] { 0xB0, 0x01 }).Concat(IRManager.DecimalToBinary(300, 16)).ToArray();
			Assert.Equal(new byte[] { 2, 0xB0, 0x01, 0x01, 0x2C }, (byte[])build.Invoke(BLEManager.GetInstance(), new object[] { bits }));
		}

		[Fact]
		public void ToggleInput_GetSelectedSendsWhatCommandDescriptorSends()
		{
			App.Home();
			var toggle = Control<ToggleInput>(new DaliPlus(), "LIGHT_ON_OFF");
			toggle.Selector().SetActiveCommandDescriptor(1);
			foreach (var on in new[] { true, false })
			{
				toggle.IsActive = on;
				var selected = toggle.GetSelected().Single();
				Assert.Same(toggle.Selector().CommandDescriptors[1], selected.Item1);
				Assert.Same(toggle.CommandDescriptor(), selected.Item2);
				Assert.Equal(on ? "COMMAND_ON" : "COMMAND_OFF", selected.Item2.description);
			}
		}

		[Fact]
		public void ValueDropdownInput_IsStoredAndSendsTheChosenValueWithoutASelector()
		{
			App.Home();
			var dropdown = Control<ValueDropdownInput>(new PDiPlus(), "PIR_SENSITIVITY");
			Assert.Null(dropdown.Selector());
			dropdown.ActiveValue = 2;
			Assert.Equal(2, dropdown.CommandDescriptor().range.def);
			Assert.Equal(2, dropdown.GetSelected().Single().Item2.range.def);
			var placement = Placement();
			ProjectParameterManager.Instance.handleCommand(placement, dropdown);
			Assert.Equal(2, ((ValueDropdownInput)Stored(placement, 1).Single().controlElement).ActiveValue);
		}

		[Fact]
		public void SceneEditor_SaveCarriesTheSceneChosenInStepOne()
		{
			App.Home();
			var scene = Control<SceneEditorInput>(new DaliPlus(), "SCENE_EDITOR");
			scene.assignToSummary();
			scene.updateAfterLoad();
			((SceneStepSelectionInput)scene.step1).SelectedScene = 5;
			var lighting = (SceneStepLightingInput)scene.step2;
			lighting.setMode(0, 1);
			scene.SaveScene();
			Assert.Equal(5, typeof(SceneStepSummaryInput).GetField("_selectedScene", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene.step5));

			// scene 5 loaded again and changed but not saved keeps its stored values
			((SceneStepSelectionInput)scene.step1).SelectedScene = 5;
			lighting.setMode(0, 2);
			((SceneStepSelectionInput)scene.step1).SelectedScene = 6;
			((SceneStepSelectionInput)scene.step1).SelectedScene = 5;
			Assert.Equal(1, lighting.getMode(0));
		}

		[Fact]
		public void AdditionalLighting_StoresPowerOnlyForTheOverrideMode()
		{
			App.Home();
			var step = (SceneStepAdditionalLightingInput)Control<SceneEditorInput>(new DaliPlus(), "SCENE_EDITOR").step3;
			var overrideIndex = step.availableModes.FindIndex(m => m.Value == step.ControllableMode);
			Assert.Equal("MAPPING_OVERRIDE", step.availableModes[overrideIndex].Key);
			step.setMode(0, overrideIndex);
			step.setMode(1, step.availableModes.FindIndex(m => m.Key == "MAPPING_FOLLOW_LIGHT_CHANNEL"));
			step.ActiveChannel = 0;
			step.setLightPower(0, 40);
			step.ActiveChannel = 1;
			step.setLightPower(1, 70);
			var summaries = step.GetChannelSummaries();
			Assert.StartsWith("40%", summaries.Single(s => s.Key == 1).Value);
			Assert.DoesNotContain("%", summaries.Single(s => s.Key == 2).Value);
		}

		[Fact]
		public void ProjectParameterManager_KeepsOneRowPerPlacementAndCommandAndCopiesThemToAnother()
		{
			App.Home();
			var remote = new DaliPlus();
			var toggle = Control<ToggleInput>(remote, "LIGHT_ON_OFF");
			var slider = Control<IntValueSliderInput>(remote, "LIGHT_POWER");
			var placement = Placement();
			toggle.IsActive = true;
			ProjectParameterManager.Instance.handleCommand(placement, toggle);
			Assert.Single(Stored(placement, 1));
			toggle.IsActive = false;
			ProjectParameterManager.Instance.handleCommand(placement, toggle);
			slider.CommandDescriptor().range.def = 30;
			ProjectParameterManager.Instance.handleCommand(placement, slider);
			bool ToggleOff(List<DeviceInputRelation> r) => r.Any(x => x.controlElement is ToggleInput t && !t.IsActive);
			var rows = Stored(placement, 2, ToggleOff); // the saves run in the background
			Assert.Equal(new[] { "LIGHT_ON_OFF", "LIGHT_POWER" }, rows.Select(r => r.controlElement.commandName).OrderBy(n => n));
			Assert.False(((ToggleInput)rows.Single(r => r.controlElement is ToggleInput).controlElement).IsActive);

			var copy = Placement();
			ProjectParameterManager.Instance.CopyParameterInputs(placement, copy);
			var copied = Stored(copy, 2);
			Assert.Equal(30, ((IntValueSliderInput)copied.Single(r => r.controlElement is IntValueSliderInput).controlElement).CommandDescriptor().range.def);
			Assert.Equal(2, Stored(placement, 2).Count);
			ProjectParameterManager.Instance.handleCommand(new Device(), toggle);
		}

		[Fact]
		public void StoredInputs_OfEachKindComeBackWithTheirState()
		{
			App.Home();
			var dali = new DaliPlus();
			var pdi = new PDiPlus();
			var tw = new XLightControlTW();
			var placement = Placement();
			var checks = new List<Func<IInputType, object>>();
			var inputs = new List<IInputType>();
			void Keep<T>(T input, Func<T, object> state) where T : IInputType
			{
				inputs.Add(input);
				checks.Add(i => state((T)i));
				Assert.NotNull(state(input));
			}

			var toggle = Control<ToggleInput>(dali, "LIGHT_ON_OFF");
			toggle.Selector().SetActiveCommandDescriptor(2);
			toggle.IsActive = true;
			Keep(toggle, t => string.Join(",", t.GetSelected().Select(s => s.Item1.description + s.Item2.description)));
			var trigger = Control<TriggerInput>(dali, "RESET_PARAMS");
			trigger.TriggerCommand();
			Keep(trigger, t => t.GetSelected().Count + t.InfoText);
			var slider = Control<IntValueSliderInput>(dali, "LIGHT_POWER");
			slider.Selector().SetActiveCommandDescriptor(1);
			slider.CommandDescriptor().range.def = 35;
			slider.SetActive(1);
			Keep(slider, s => s.Selector().GetActiveCommandDescriptorIndex() + ":" + s.CommandDescriptor().range.def);
			var perChannel = Control<SelectorValueToggleInput>(dali, "DALI_SWITCH_CONNECTED");
			perChannel.Selector().SetActiveCommandDescriptor(1);
			perChannel.IsActive = true;
			Keep(perChannel, p => p.IsActive + p.CommandDescriptor().description);
			var bits = Control<BitToggleInput>(dali, "CHANNEL_AUTOMATION_MODE");
			bits.options[1].state = bits.options[3].state = true;
			Keep(bits, b => b.commandValue);
			var mapping = Control<MappingInput>(dali, "SET_ORIENT_LIGHT_MODE");
			((SelectionMappingOption)mapping.options[2]).activeOption = 2;
			((SliderMappingOption)mapping.options[4]).def = 55;
			Keep(mapping, m => m.commandValue);
			var scene = Control<SceneEditorInput>(dali, "SCENE_EDITOR");
			var lighting = (SceneStepLightingInput)scene.step2;
			lighting.ActiveChannel = 1;
			lighting.setLightPower(1, 65);
			scene.SaveScene();
			Keep(scene, s =>
			{
				s.step2.LoadScene(0);
				return ((SceneStepLightingInput)s.step2).getLightPowerValue(1);
			});
			var commandSlider = Control<CommandSliderInput>(pdi, "FOLLOW_UP_TIME");
			commandSlider.ActiveDescriptor = 3;
			Keep(commandSlider, c => c.CommandDescriptor().description);
			var valueToggle = Control<ValueToggleInput>(pdi, "MOVEMENT_DETECTION");
			valueToggle.ActiveValue = 1;
			Keep(valueToggle, v => v.ActiveValue);
			var dropdown = Control<ValueDropdownInput>(pdi, "PIR_SENSITIVITY");
			dropdown.ActiveValue = 3;
			Keep(dropdown, d => d.CommandDescriptor().range.def);
			var calendar = Control<CalendarInput>(tw, "CALENDAR");
			calendar.DateTime = new DateTime(2031, 5, 17, 8, 9, 10);
			Keep(calendar, c => c.DateTime);
			var curve = Control<BelriRelCurveSelection>(tw, "SET_BELRIREL_MODE");
			curve._continent = "CONTINENT_EUROPE";
			curve._state = "STATE_GERMANY";
			curve._city = "CITY_HAMBURG";
			curve._curveMode = "VALUE_OFFICE";
			curve._cctOff = true;
			Keep(curve, c => c.commandValue);

			var expected = inputs.Select((input, i) => checks[i](input)).ToList();
			foreach (var input in inputs)
				ProjectParameterManager.Instance.handleCommand(placement, input);
			var rows = Stored(placement, inputs.Count);
			Assert.Equal(inputs.Count, rows.Count);
			for (var i = 0; i < inputs.Count; i++)
			{
				var back = rows.Single(r => r.controlElement.commandName == inputs[i].commandName && r.controlElement.GetType() == inputs[i].GetType()).controlElement;
				Assert.NotSame(inputs[i], back);
				Assert.Equal(expected[i], checks[i](back));
			}
		}
	}
}
