/*
 * Turns control elements into IR commands for the connected bridge. A remote that needs programming
 * is unlocked (enable command) before and locked (disable command) after its commands, unless
 * MultiProgramm keeps it unlocked; after a lock the device is not ready for the remote's DelayLock.
 * Every IR command is the descriptor's code bytes, followed by the value as 16 bits big-endian for
 * value commands, expanded to one element per bit for BLEManager.SendBridgeCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;

namespace BridgeApp.BLE
{
    public class CommandManager : INotifyPropertyChanged
    {
        private static CommandManager _instance;

        public static CommandManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CommandManager();
                }
                return _instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The remote that was unlocked and not locked since, or null.
        /// </summary>
        private IRemoteControls _unlockedRemote;
        private DateTime _readyAt = DateTime.Now;
        private bool _isReady = true;
        private bool _multiProgramm;
        private int _lockCount;

        private CommandManager()
        {
        }

        /// <summary>
        /// False while the device waits out DelayLock after a lock.
        /// </summary>
        public bool IsReady
        {
            get { return _isReady; }
            private set
            {
                if (_isReady != value)
                {
                    _isReady = value;
                    OnPropertyChanged(nameof(IsReady));
                }
            }
        }

        /// <summary>
        /// Time left until IsReady; zero when ready.
        /// </summary>
        public TimeSpan isReadyIn
        {
            get
            {
                var left = _readyAt - DateTime.Now;
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// While true the device stays unlocked between inputs; setting it back to false locks the
        /// remote that is still unlocked.
        /// </summary>
        public bool MultiProgramm
        {
            get { return _multiProgramm; }
            set
            {
                if (_multiProgramm != value)
                {
                    _multiProgramm = value;
                    OnPropertyChanged(nameof(MultiProgramm));
                    if (!value && _unlockedRemote != null)
                    {
                        _ = LockDevice(_unlockedRemote);
                    }
                }
            }
        }

        /// <summary>
        /// Sends one input. activeOnly true sends the active selector entry and command (a choice
        /// just made in a dialog); false sends every stored selection of the input (a sync).
        /// </summary>
        public async Task HandleInput(IRemoteControls remote, IInputType input, bool activeOnly)
        {
            await HandleInputList(remote, new List<IInputType>() { input }, activeOnly);
        }

        /// <summary>
        /// Unlocks once, sends each input and waits DelayCommandFinishLong after a trigger (resets,
        /// saves) or DelayCommandFinishShort after the others, then locks unless MultiProgramm.
        /// </summary>
        public async Task HandleInputList(IRemoteControls remote, List<IInputType> inputs, bool activeOnly)
        {
            if (_unlockedRemote != remote)
            {
                await UnlockDevice(remote);
            }
            foreach (IInputType input in inputs)
            {
                await SendInput(remote, input, activeOnly);
                await Task.Delay(input is TriggerInput ? remote.DelayCommandFinishLong : remote.DelayCommandFinishShort);
            }
            if (!MultiProgramm)
            {
                await LockDevice(remote);
            }
        }

        /// <summary>
        /// Sends the descriptor's code with value as 16 bits big-endian.
        /// </summary>
        public async Task SendValueCommand(IRemoteControls remote, CommandDescriptor descriptor, int value)
        {
            await SendCode(remote, descriptor.code, IRManager.DecimalToBinary(value, 16));
        }

        /// <summary>
        /// Sends ProgrammingCommandEnable (with ProgrammingCommandEnableValue appended when
        /// ProgrammingValueCommand) and waits DelayUnlock; does nothing unless ProgrammingRequired.
        /// </summary>
        public async Task UnlockDevice(IRemoteControls remote)
        {
            if (remote.ProgrammingRequired)
            {
                await SendCode(remote, remote.ProgrammingCommandEnable.code, IRManager.ToBits(remote.ProgrammingValueCommand ? remote.ProgrammingCommandEnableValue : new byte[0]));
                _unlockedRemote = remote;
                await Task.Delay(remote.DelayUnlock);
            }
        }

        /// <summary>
        /// Sends ProgrammingCommandDisable (with ProgrammingCommandDisableValue appended when
        /// ProgrammingValueCommand); IsReady is then false for DelayLock. Does nothing unless
        /// ProgrammingRequired.
        /// </summary>
        public async Task LockDevice(IRemoteControls remote)
        {
            if (remote.ProgrammingRequired)
            {
                _unlockedRemote = null;
                await SendCode(remote, remote.ProgrammingCommandDisable.code, IRManager.ToBits(remote.ProgrammingValueCommand ? remote.ProgrammingCommandDisableValue : new byte[0]));
                WaitUntilReady(remote.DelayLock);
            }
        }

        /// <summary>
        /// Sets the bridge clock: 1A 06 YY MM DD hh mm ss (YY = year - 2000).
        /// </summary>
        public async Task sendDate(DateTime dt)
        {
            byte[] code = { 0x1A, 0x06 };
            await BLEManager.GetInstance().SendCustomBridgeCommand(BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM),
                BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT), Concat(code, DateParts(dt)));
        }

        private async Task SendInput(IRemoteControls remote, IInputType input, bool activeOnly)
        {
            if (input is SceneEditorInput)
            {
                // its steps send their own commands
                return;
            }
            if (input is CalendarInput)
            {
                var calendar = (CalendarInput)input;
                byte[] parts = DateParts(calendar.DateTime);
                for (int i = 0; i < parts.Length; i++)
                {
                    await SendValueCommand(remote, calendar.Options[i], parts[i]);
                    if (i < parts.Length - 1)
                    {
                        await Task.Delay(remote.DelayCommandFinishShort);
                    }
                }
                return;
            }

            // MappingInput has no GetSelected: it is always sent with its active selector entry
            var commands = activeOnly || input is MappingInput
                ? new List<Tuple<CommandDescriptor, CommandDescriptor>>() { new Tuple<CommandDescriptor, CommandDescriptor>(input.Selector()?.GetActiveCommandDescriptor(), input.CommandDescriptor()) }
                : input.GetSelected();

            for (int i = 0; i < commands.Count; i++)
            {
                if (i > 0)
                {
                    await Task.Delay(remote.DelayCommandFinishShort);
                }
                if (commands[i].Item1 != null)
                {
                    await SendCode(remote, commands[i].Item1.code, new byte[0]);
                }
                int? value = Value(input, commands[i].Item2);
                if (value.HasValue)
                {
                    await SendValueCommand(remote, commands[i].Item2, value.Value);
                }
                else
                {
                    await SendCode(remote, commands[i].Item2.code, new byte[0]);
                }
            }
        }

        /// <summary>
        /// The value an input kind carries with its command, or null for a plain command.
        /// </summary>
        private static int? Value(IInputType input, CommandDescriptor command)
        {
            if (input is IntValueSliderInput || input is ValueToggleInput || input is ValueDropdownInput)
            {
                return command.range.def;
            }
            if (input is MappingInput)
            {
                return ((MappingInput)input).commandValue;
            }
            if (input is BelriRelCurveSelection)
            {
                return ((BelriRelCurveSelection)input).commandValue;
            }
            if (input is BitToggleInput)
            {
                return ((BitToggleInput)input).commandValue;
            }
            return null;
        }

        /// <summary>
        /// Writes code followed by the value bits as one IR frame with the remote's protocol id.
        /// </summary>
        private async Task SendCode(IRemoteControls remote, byte[] code, byte[] valueBits)
        {
            await BLEManager.GetInstance().SendBridgeCommand(BLEConstants.GetCustomUUID(BLEConstants.SERVICE_SELDEREN_COM),
                BLEConstants.GetCustomUUID(BLEConstants.CHARACTERISTICS_SELDEREN_INPUT), Concat(IRManager.ToBits(code), valueBits), remote.ProtocolIdentifier);
        }

        private static byte[] DateParts(DateTime dt)
        {
            return new byte[] { (byte)(dt.Year - 2000), (byte)dt.Month, (byte)dt.Day, (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second };
        }

        private static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] result = new byte[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }

        /// <summary>
        /// Only the wait started by the latest lock sets IsReady back.
        /// </summary>
        private async void WaitUntilReady(int delay)
        {
            int lockNumber = ++_lockCount;
            _readyAt = DateTime.Now.AddMilliseconds(delay);
            IsReady = false;
            await Task.Delay(delay);
            if (lockNumber == _lockCount)
            {
                IsReady = true;
            }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
