/*
 * Persists per-device settings to SQLite through DBConnectorNullable connections. handleCommand
 * sends an input marked for saving through a type switch to SaveParameterInput, which keeps at
 * most one input relation per device and command name by overwriting a match or creating a new
 * row. SaveParameter does the same for coded parameter values, keyed by device and parameter code.
 * CopyParameterInputs writes a new relation on the target device for every input stored on the
 * origin device. Each method skips devices without a deviceRelationID, and the async void methods
 * return to their callers before the database writes finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using BridgeApp.Database;

namespace BridgeApp.Utils
{
    /// <summary>
    /// Singleton: the private constructor forces all access through Instance, so the type switch is
    /// built only once.
    /// </summary>
    class ProjectParameterManager
    {
        private static ProjectParameterManager instance;

        /// <summary>
        /// Maps each supported input type to a handler that receives the device as a second
        /// argument.
        /// </summary>
        private InputTypeSwitch<Device> selectionSwitch;

        public static ProjectParameterManager Instance
        {
            get
            {
                // The first read of Instance creates the object, and later reads return that same
                // object.
                if (instance == null)
                {
                    instance = new ProjectParameterManager();
                }
                return instance;
            }
        }

        private ProjectParameterManager()
        {
            // Every case does the same work and hands the typed input to SaveParameterInput. The
            // handler returns true right away and does not wait for the save to finish.
            selectionSwitch = new InputTypeSwitch<Device>()
                .Case<ToggleInput>(async (ToggleInput t, Device device) => {
                            SaveParameterInput(device, t);
                            return true;
                        })
                .Case<TriggerInput>(async (TriggerInput t, Device device) => {
                            SaveParameterInput(device, t);
                            return true;
                        })
                .Case<SelectionInput>(async (SelectionInput s, Device device) => {
                            SaveParameterInput(device, s);
                            return true;
                        })
                .Case<CommandSliderInput>(async (CommandSliderInput c, Device device) => {
                            SaveParameterInput(device, c);
                            return true;
                        })
                .Case<IntValueSliderInput>(async (IntValueSliderInput i, Device device) => {
                            SaveParameterInput(device, i);
                            return true;
                        })
                .Case<ValueToggleInput>(async (ValueToggleInput v, Device device) => {
                            SaveParameterInput(device, v);
                            return true;
                        })
                .Case<SelectorValueToggleInput>(async (SelectorValueToggleInput s, Device device) => {
                            SaveParameterInput(device, s);
                            return true;
                        })
                .Case<ValueDropdownInput>(async (ValueDropdownInput v, Device device) => {
                            SaveParameterInput(device, v);
                            return true;
                        })
                .Case<BitToggleInput>   (async (BitToggleInput c, Device device) => {
                            SaveParameterInput(device, c);
                            return true;
                        })
                .Case<MappingInput>(async (MappingInput c, Device device) =>
                        {
                            SaveParameterInput(device, c);
                            return true;
                        })
                .Case<CalendarInput>(async (CalendarInput c, Device device) => {
                            SaveParameterInput(device, c);
                            return true;
                        })
                .Case<BelriRelCurveSelection>(async (BelriRelCurveSelection c, Device device) =>
                        {
                            SaveParameterInput(device, c);
                            return true;
                        })
                .Case<SceneEditorInput>(async (SceneEditorInput c, Device device) =>
                        {
                            SaveParameterInput(device, c);
                            return true;
                        });
        }

        /// <summary>
        /// Inputs whose Save flag is false are dropped here and are never written.
        /// </summary>
        public void handleCommand(Device device, IInputType input)
        {
            if (input.Save)
            {
                selectionSwitch.Switch(input, device);
            }
        }

        public async void SaveParameter(Device device, CommandDescriptor descriptor, int? value)
        {
            // deviceRelationID is nullable, and both tests check the same thing. A device without
            // an ID persists nothing.
            if (device.deviceRelationID != null && device.deviceRelationID.HasValue)
            {
                DeviceParameterRelation dpr = new DeviceParameterRelation();
                // Finds the first stored value for this device and descriptor code, or null when
                // there is none.
                DeviceParameterRelation dprPreExisting = await DBConnectorNullable<DeviceParameterRelation>.GetInstance().Connection
                .Table<DeviceParameterRelation>()
                .Where(d => d.deviceId == device.deviceRelationID && d.parameterCode == descriptor.code)
                .FirstOrDefaultAsync();

                // Reusing the loaded row lets InsertOrReplaceAsync overwrite that row instead of
                // adding a second entry for the same code.
                if (dprPreExisting != null)
                {
                    dpr = dprPreExisting;
                }
                else
                {
                    // The description is written only when the row is created, so an existing row
                    // keeps the description it was first saved with.
                    dpr.deviceId = device.deviceRelationID.Value;
                    dpr.parameterCode = descriptor.code;
                    dpr.parameterDescription = descriptor.description;
                }
                // A null value is stored as null and does not skip the write.
                dpr.value = value;

                await DBConnectorNullable<DeviceParameterRelation>.GetInstance().Connection.InsertOrReplaceAsync(dpr);
                var count = await DBConnectorNullable<DeviceParameterRelation>.GetInstance().Connection.Table<DeviceParameterRelation>().CountAsync();
            }
        }

        public async void SaveParameterInput(Device device, IInputType input)
        {
            if (device.deviceRelationID != null && device.deviceRelationID.HasValue)
            {
                DeviceInputRelation dpr = new DeviceInputRelation();
                // Only the device filter runs in the database. The commandName match runs in
                // memory on the loaded list, and rows with a null controlElement never match.
                DeviceInputRelation preExistingCommand = (await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection
                .Table<DeviceInputRelation>()
                .Where(d => d.deviceId == device.deviceRelationID)
                .ToListAsync())                
                .Where(d => d.controlElement != null && d.controlElement.commandName == input.commandName).FirstOrDefault();


                if (preExistingCommand != null)
                {
                    //override existing element
                    dpr = preExistingCommand;
                }
                else
                {
                    //create new relation
                    dpr.deviceId = device.deviceRelationID.Value;
                }
                // The whole stored element is replaced with the current input. For example, saving
                // the same command name twice leaves one row holding the second input.
                dpr.controlElement = input;

                await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.InsertOrReplaceAsync(dpr);
                var count = await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>().CountAsync();                
            }
        }

        public async void CopyParameterInputs(Device origin, Device target)
        {
            if (origin.deviceRelationID != null && origin.deviceRelationID.HasValue)
            {
                if (target.deviceRelationID != null && target.deviceRelationID.HasValue)
                {
                    List < DeviceInputRelation > preExistingCommands = await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection
                    .Table<DeviceInputRelation>()
                    .Where(d => d.deviceId == origin.deviceRelationID)
                    .ToListAsync();

                    // Each origin row becomes a new relation object for the target. No lookup of
                    // the target's existing rows is made first, unlike in SaveParameterInput.
                    foreach (DeviceInputRelation command in preExistingCommands) {
                        DeviceInputRelation dpr = new DeviceInputRelation();
                        dpr.deviceId = target.deviceRelationID.Value;
                        // The target relation is given the same element object that was loaded for
                        // the origin row.
                        dpr.controlElement = command.controlElement;
                        await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.InsertOrReplaceAsync(dpr);
                    }
                }                
            }
        }
    }
}
