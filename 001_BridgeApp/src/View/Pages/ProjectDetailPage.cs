/*
 * A project's detail screen lets the user walk its floors, rooms and device placements, edit them,
 * and bind the selected placement to a BLE bridge. Three linked drop-downs cascade: changing a
 * floor reloads rooms and devices, and changing a room reloads devices, all through
 * RefreshContent. Bindings are BridgeDeviceRelation rows keyed by a hash of project id and floor,
 * room and device names, so ToggleBridgeButton, checkBindActve and the connect flow all look up
 * bindings from the current selection. The scanning flag is shared between the toggle handler,
 * DeviceFound and OnDisappearing, and it decides when a found bridge is connected. The header menu
 * exports the whole project tree as JSON or PDF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BridgeApp.Database;
using BridgeApp.Model;
using Device = BridgeApp.Model.Device;
using BridgeApp.Model.RelationModel;
using BridgeApp.PDFExport;
using BridgeApp.Resources.Values;
using BridgeApp.Service;
using BridgeApp.Utils;
using BridgeApp.View.Controls;
using BridgeApp.View.DialogPages;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using ScnViewGestures;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BridgeApp.View.Pages
{
    /// <summary>
    /// Page for one project, built from a header card and floor, room and device drop-downs. Bridge
    /// events arrive through the overridden DeviceConnected, DeviceDisconnected and DeviceFound
    /// callbacks.
    /// </summary>
    public class ProjectDetailPage : BaseContentPage
    {
        /// <summary>
        /// The project being shown. Its name doubles as the page title and the stem of exported
        /// file names, and its id scopes every floor query.
        /// </summary>
        private Project _project;
        private CardViewHeader _header;
        private DropDownControl _floorControl, _roomControl, _deviceControl;
        private DeviceBridgeConnectControl _bridgeControl;
        /// <summary>
        /// Set only when a bound bridge must be found and the current connection is missing or
        /// different. DeviceFound connects only while this is true, and OnDisappearing clears it so
        /// leaving the page stops auto-connecting.
        /// </summary>
        bool scanning = false;

        /// <summary>
        /// Every tap handler sets this to false.
        /// </summary>
        private bool _showNotification;

        public ProjectDetailPage(Project project) : base(true)
        {
            // The project is stored before the lifecycle runs, because the title, header and
            // queries all read it.
            _project = project;
            RunLifeCycle();
        }

        protected override void BuildView()
        {
            // The card stacks the editable header above the three drop-downs with fixed margins.
            // The whole card is then wrapped by the base page container.
            var mainContent = new Frame
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                HasShadow = false,
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                CornerRadius = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(16, 48, 16, 0),
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout()
                {
                    Margin = new Thickness(6),
                    Spacing = 0,
                    Children =
                    {
                        _header,
                        new StackLayout()
                        {
                            Spacing = 4,
                            Margin = new Thickness(16, 12),
                            Children =
                            {
                                _floorControl,
                                _roomControl,
                                _deviceControl
                            }
                        }
                    }
                }
            };

            Content = WrapInViewContainer(mainContent, true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing the flag stops DeviceFound from connecting a bridge for this page once it
            // is off screen.
            scanning = false;
        }

        protected override string GetTitle()
        {
            return _project.name;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        /// <summary>
        /// The controls are created here rather than in BuildView, because BuildView only arranges
        /// them and the gesture callbacks attach to these same instances.
        /// </summary>
        protected override void InitializeComponents()
        {
            _header = new CardViewHeader(false)
            {
                Title = _project.name,
                HasOptionsMenu = true,
                Description = _project.description,
            };

            _header.OnNameChanged += OnNameChanged;
            _header.OnDescriptionChanged += OnDescriptionChanged;
            _floorControl = new DropDownControl(Strings.ChooseFloor, false);
            _roomControl = new DropDownControl(Strings.ChooseRoom, false);
            _deviceControl = new DropDownControl(Strings.ChooseDevice, true);

            // Each level's selection action refreshes only the levels below it and then recomputes
            // the bridge button. For example, picking a floor reloads rooms and, through the
            // cascade, devices as well.
            _floorControl.ElementAction = () =>
            {
                RefreshContent(ElementType.Room);
                ToggleBridgeButton();
            };

            _roomControl.ElementAction = () =>
            {
                RefreshContent(ElementType.Device);
                ToggleBridgeButton();
            };

            // A device change reloads no lists (ElementType.None), but the bridge binding still
            // depends on the selected device, so only the button state is refreshed.
            _deviceControl.ElementAction = () =>
            {
                RefreshContent(ElementType.None);
                ToggleBridgeButton();
            };

            // The bridge control starts with the current BLE state, shown as unbound and disabled.
            // ToggleBridgeButton enables it once a device is selected and swaps its bind handler.
            _bridgeControl = new DeviceBridgeConnectControl();
            _bridgeControl.bleChanged(_bleManager.bridge != null);
            _bridgeControl.bindingChanged(false);
            _bridgeControl.onBindButtonClicked += bindClicked;
            _bridgeControl.onBleToggleChanged += toggleChange;
            _bridgeControl.IsEnabled = false;


            // Initial load of all three levels. RefreshContent is async void, so this call returns
            // before the data arrives.
            RefreshContent(ElementType.All);
        }

        private void bindClicked()
        {
        }
        /// <summary>
        /// Handles the BLE toggle on the bridge control. Switching it on tries to reach the bridge
        /// bound to the selected device, and switching it off disconnects.
        /// </summary>
        private void toggleChange(bool state)
        {
            if (state)
            {
                //if is connected with any bridge for some reason, test that bridge and connect to new if need.

                connectWithBoundBridge();

            }
            else
            {
                // can send command to disconnect from Bridge or just disconnect physically as done here.

                _ = Task.Run(async () =>
                {
                    // A disconnect happens only when the connected bridge is the one bound to the
                    // current selection, so turning the toggle off for an unbound device leaves a
                    // foreign connection alone.
                    if (await checkBindActve())
                        _bleManager.Disconnect();
                });
            }
        }

        /// <summary>
        /// Starts the search for the bridge bound to the selected device. The connection itself
        /// happens later in DeviceFound, once a bridge with the matching guid is seen while
        /// scanning is true.
        /// </summary>
        private async void connectWithBoundBridge() {
            // get bound bridge if exists and start scanning for it
            BridgeDeviceRelation boundRelation = await getBoundBridge();
            // This Bridge object only carries the bound guid for comparison with the connected
            // bridge. It is never connected itself.
            Bridge bridge = new Bridge();
            if (boundRelation?.bridgeUUID != null)
            { 
                bridge.guid = boundRelation.bridgeUUID;
            

                // Nothing is done if the bound bridge is already the connected one. A different
                // connected bridge is dropped first, so DeviceFound's "no bridge connected" check
                // can pass.
                if (_bleManager.bridge == null || _bleManager.bridge.guid != bridge.guid)
                {
                    if (_bleManager.bridge != null)
                        _bleManager.Disconnect();

                    scanning = true;

                }
            }
        }
        /// <summary>
        /// Looks up the binding row for the current floor, room and device selection. It returns
        /// null when the table is empty or no row has the hash.
        /// </summary>
        private async Task<BridgeDeviceRelation> getBoundBridge()
        {
            Device device = _deviceControl.GetSelectedItem() as Device;
            Floor floor = _floorControl.GetSelectedItem() as Floor;
            Room room = _roomControl.GetSelectedItem() as Room;

            long hash = generateDeviceHash(_project, floor, room, device);

            // As a side effect, the bridge control is enabled only when a device is selected.
            // Every caller of this lookup therefore also updates that state.
            _bridgeControl.IsEnabled = _deviceControl.GetSelectedItem() != null;
            BridgeDeviceRelation relation;

            // The count check avoids querying an empty table and yields null directly in that
            // case.
            if (await DBConnector<BridgeDeviceRelation>.GetInstance().Connection.Table<BridgeDeviceRelation>().CountAsync() > 0)
            {
                relation = await DBConnector<BridgeDeviceRelation>.GetInstance().Connection.Table<BridgeDeviceRelation>().Where(bdr => bdr.relationHash == hash)?.FirstOrDefaultAsync();
            } else { relation = null; }

            return relation;
        }

        /// <summary>
        /// Header rename handler. Blank input restores the old title, an unchanged name is ignored,
        /// and anything else is cleaned and saved to the database.
        /// </summary>
        private async void OnNameChanged(string name)
        {
            if (name?.Length < 1)
            {
                _header.Title = _project.name;
                return;
            }

            // A null name yields false here and falls through, so only an exact match with the
            // current name skips the update.
            if (name?.Equals(_project.name) ?? false)
                return;

            name = name.Trim();
            // The name is made file-name legal because GetTitle returns it and the Share export
            // uses it as the JSON file name.
            name = StringHelper.LegalFileName(name);
            // If sanitizing removes every character, "..." is stored instead, so the project never
            // gets an empty name.
            _project.name = name != "" ? name : "...";

            await DBConnector<Project>.GetInstance().Connection.UpdateAsync(_project);
        }

        /// <summary>
        /// Same flow as OnNameChanged, but the description is only trimmed, with no file-name
        /// cleaning or fallback.
        /// </summary>
        private async void OnDescriptionChanged(string description)
        {
            if (description.Length < 1)
            {
                _header.Description = _project.description;
                return;
            }

            if (description?.Equals(_project.description) ?? false)
                return;

            description = description.Trim();
            _project.description = description;

            await DBConnector<Project>.GetInstance().Connection.UpdateAsync(_project);
        }
        /// <summary>
        /// A new connection changes whether the selected device's binding is active. The check runs
        /// off the UI thread, and the result is posted back to the main thread, because
        /// Xamarin.Forms views must be updated there.
        /// </summary>
        public override void DeviceConnected(Bridge bridge)
        {
            base.DeviceConnected(bridge);
            _bridgeControl.bleChanged(_bleManager.bridge != null);

            _ = Task.Run(async () => {
                var bindingActive = await checkBindActve();

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => _bridgeControl.bindingActive(bindingActive));
            });

        }
        /// <summary>
        /// Reconciles the bridge control with the stored binding. A bound selection gets the
        /// "remove" handler and its active state, and an unbound one gets the "add" handler.
        /// </summary>
        private async void ToggleBridgeButton()
        {
            _bridgeControl.IsEnabled = _deviceControl.GetSelectedItem() != null;
            BridgeDeviceRelation boundRelation = await getBoundBridge();

            if (boundRelation?.bridgeUUID != null)
            {
                _bridgeControl.bindingChanged(true);
                // Both handlers are removed before one is added, so exactly one handler stays
                // attached however often this runs. Removing a delegate that is not subscribed has
                // no effect.
                _bridgeControl.onBindButtonClicked -= RemoveBridgeFromDevice;
                _bridgeControl.onBindButtonClicked -= AddBridgeToDevice;
                _bridgeControl.onBindButtonClicked += RemoveBridgeFromDevice;

                var bindingActive = await checkBindActve();

                _bridgeControl.bindingActive(bindingActive);
            }
            else
            {
                // With no binding row, or a row whose UUID is null, the control shows as unbound
                // and the button will create a binding.
                _bridgeControl.bindingChanged(false);
                _bridgeControl.onBindButtonClicked -= RemoveBridgeFromDevice;
                _bridgeControl.onBindButtonClicked -= AddBridgeToDevice;
                _bridgeControl.onBindButtonClicked += AddBridgeToDevice;
            }
        }

        public override void DeviceDisconnected()
        {
            base.DeviceDisconnected();
            _bridgeControl.bleChanged(_bleManager.bridge != null);

            _ = Task.Run(async () => {
                var bindingActive = await checkBindActve();

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => _bridgeControl.bindingActive(bindingActive));
            });
        }

        /// <summary>
        /// True only when a bridge is connected and it is the bridge bound to the current
        /// selection.
        /// </summary>
        private async Task<Boolean> checkBindActve() {
            if (_bleManager.bridge != null)
            {
                BridgeDeviceRelation boundRelation = await getBoundBridge();

                // The connected bridge's guid is compared with the stored bridgeUUID. Any other
                // connected bridge counts as inactive.
                return boundRelation != null && boundRelation.bridgeUUID == _bleManager.bridge.guid;
            }
            return false;
        }

        /// <summary>
        /// Unbinds the current selection by deleting every binding row with its hash.
        /// </summary>
        private async void RemoveBridgeFromDevice()
        {
            Device device = _deviceControl.GetSelectedItem() as Device;
            Floor floor = _floorControl.GetSelectedItem() as Floor;
            Room room = _roomControl.GetSelectedItem() as Room;

            long hash = generateDeviceHash(_project, floor, room, device);

            // ContinueWith runs after the delete completes in any state. The button refresh is
            // posted to the main thread, because the continuation may run on a pool thread.
            await DBConnector<BridgeDeviceRelation>.GetInstance().Connection.Table<BridgeDeviceRelation>().DeleteAsync(bdr => bdr.relationHash == hash)
                .ContinueWith(i =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(ToggleBridgeButton);
                });
        }

        /// <summary>
        /// Binds the selected placement to the currently connected bridge and stores the relation
        /// under the selection hash.
        /// </summary>
        public async void AddBridgeToDevice()
        {

            Device device = _deviceControl.GetSelectedItem() as Device;
            Floor floor = _floorControl.GetSelectedItem() as Floor;
            Room room = _roomControl.GetSelectedItem() as Room;

            BridgeDeviceRelation relation = new BridgeDeviceRelation();
            relation.deviceId = device.id;
            // If no bridge is connected, the UUID is null. ToggleBridgeButton then treats the
            // stored row like no binding.
            relation.bridgeUUID = _bleManager.bridge?.guid;
            relation.relationHash = generateDeviceHash(_project, floor, room, device);

            // As in RemoveBridgeFromDevice, the UI refresh is posted to the main thread after the
            // insert.
            await DBConnector<BridgeDeviceRelation>.GetInstance().Connection.InsertAsync(relation)
                .ContinueWith(i =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(ToggleBridgeButton);
                });
        }

        /// <summary>
        /// Reloads the drop-downs from the given level downward and then refreshes the bridge
        /// state. elementType picks the start of the cascade: All or Floor reload all three levels,
        /// Room reloads rooms and devices, Device reloads only devices, and None reloads no list.
        /// </summary>
        private async void RefreshContent(int elementType)
        {
            //containers for content
            List<Floor> floors = new List<Floor>();
            List<Room> rooms = new List<Room>();
            List<Device> devices = new List<Device>();

            //selection
            long pId = _project.id;

            // Current selections serve as the parent ids. A level that gets reloaded below
            // replaces them with the id that SetItems returns.
            long fId = _floorControl.ActiveSelection() ? _floorControl.GetSelectedItem().id : BaseModel.NOID;
            long rId = _roomControl.ActiveSelection() ? _roomControl.GetSelectedItem().id : BaseModel.NOID;

            //count for contents
            int rdrCount = await DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().CountAsync();
            // Table counts let each query be skipped when its table is empty. Empty tables just
            // produce empty lists.
            int floorCount = await DBConnector<Floor>.GetInstance().Connection.Table<Floor>().CountAsync();
            int roomCount = await DBConnector<Room>.GetInstance().Connection.Table<Room>().CountAsync();
            int deviceCount = await DBConnector<Device>.GetInstance().Connection.Table<Device>().CountAsync();

            // Each flag includes the one above it, so a refresh at one level always refreshes
            // every level beneath it.
            bool refreshFloors = elementType == ElementType.All || elementType == ElementType.Floor;
            bool refreshRooms = refreshFloors || elementType == ElementType.Room;
            bool refreshDevices = refreshRooms || elementType == ElementType.Device;

            if (refreshFloors)
            {
                if (floorCount > 0)
                    floors = await DBConnector<Floor>.GetInstance().Connection
                        .Table<Floor>().Where(i => i.projectId == pId).ToListAsync();
                else floors = new List<Floor>();

                // The loaded floors are also kept on the project model.
                _project.floors = floors;

                // SetItems returns the id now selected in the floor list, and the room query below
                // uses it.
                fId = _floorControl.SetItems(floors);

                if (floors.Count > 0)
                    _floorControl.updateIcons(true, true, false);
                else _floorControl.updateIcons(true, false, false);
            }

            if (refreshRooms)
            {
                // Without a selected floor (fId not above NOID), the room list is emptied rather
                // than queried.
                if (roomCount > 0 && fId > BaseModel.NOID)
                    rooms = await DBConnector<Room>.GetInstance().Connection
                        .Table<Room>().Where(i => i.floorId == fId).ToListAsync();
                else rooms = new List<Room>();

                rId = _roomControl.SetItems(rooms);

                // Icon states cascade. Rooms get (true, true, false) when rooms exist, (true,
                // false, false) when only floors exist, and all false when the project has no
                // floors.
                if (rooms.Count > 0)
                    _roomControl.updateIcons(true, true, false);
                else
                {
                    // With no rooms, the floors are re-read so the room icons can tell "no rooms
                    // yet" from "no floors at all".
                    if (floorCount > 0)
                        floors = await DBConnector<Floor>.GetInstance().Connection
                            .Table<Floor>().Where(i => i.projectId == pId).ToListAsync();
                    else floors = new List<Floor>();

                    if (floors.Count > 0)
                        _roomControl.updateIcons(true, false, false);
                    else
                        _roomControl.updateIcons(false, false, false);
                }
            }

            if (refreshDevices)
            {
                List<RoomDeviceRelation> rdrs;

                // Relations are loaded only when a room is selected. All rows are fetched and then
                // filtered by room in memory below.
                if (rdrCount > 0 && rId > BaseModel.NOID)
                    rdrs = await DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().ToListAsync();
                else rdrs = new List<RoomDeviceRelation>();

                devices = new List<Device>();

                rdrs = rdrs.Where(r => r.roomId == rId).ToList();

                foreach (RoomDeviceRelation rdr in rdrs)
                {
                    // Each relation is one placement of a catalog device. The device row is
                    // fetched by id, and its name and relation id are overwritten, so the same
                    // device placed twice shows as two entries with their own names.
                    Device device = await DBConnector<Device>.GetInstance().Connection
                        .Table<Device>().Where(d => d.id == rdr.deviceId).FirstOrDefaultAsync();
                    device.name = rdr.definition;
                    device.deviceRelationID = rdr.id;
                    devices.Add(device);
                }

                _deviceControl.SetItems(devices);

                // Device icons are (true, true, true) when the room holds devices. Otherwise they
                // depend on whether the selected floor has rooms, following the same pattern as
                // the room level.
                if (rdrs.Count > 0)
                    _deviceControl.updateIcons(true, true, true);
                else
                {
                    if (roomCount > 0 && fId > BaseModel.NOID)
                        rooms = await DBConnector<Room>.GetInstance().Connection
                            .Table<Room>().Where(i => i.floorId == fId).ToListAsync();
                    else rooms = new List<Room>();

                    if (rooms.Count > 0)
                        _deviceControl.updateIcons(true, false, false);
                    else _deviceControl.updateIcons(false, false, false);
                }
            }

            // Runs after every refresh so the bridge button follows the new selection. Binding
            // activity is then checked and applied.
            ToggleBridgeButton();
            var bindingActive = await checkBindActve();

            _bridgeControl.bindingActive(bindingActive);
        }

        /// <summary>
        /// Builds the full project tree in memory (floors, rooms, device placements with
        /// attributes, bridge binding and stored inputs) and serializes it with Json.NET for the
        /// Share export.
        /// </summary>
        private async Task<string> BuildJsonObject()
        { 
            long pId = _project.id; 
            // The ids are copied into locals, and each query filters by that local value.
            _project.floors = await DBConnector<Floor>.GetInstance().Connection.Table<Floor>().Where(i => i.projectId == pId).ToListAsync();

            foreach (var floor in _project.floors)
            {
                long fId = floor.id;
                floor.rooms = await DBConnector<Room>.GetInstance().Connection.Table<Room>().Where(i => i.floorId == fId).ToListAsync();
                foreach (var room in floor.rooms)
                {
                    long rId = room.id;
                    var rdrs = await DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().Where(r => r.roomId == rId).ToListAsync();
                    var devices = new List<Device>();
                    foreach (RoomDeviceRelation rdr in rdrs)
                    {
                        var device = await DBConnector<Device>.GetInstance().Connection.Table<Device>().Where(d => d.id == rdr.deviceId).FirstOrDefaultAsync();
                        // As in RefreshContent, each placement's name comes from its relation
                        // definition. The binding hash below is therefore computed from that name.
                        device.name = rdr.definition;
                        device.deviceRelationID = rdr.id;
                        // Attribute links are read for the catalog device id, so every placement
                        // of the same device gets the same attributes.
                        var sdrs = await DBConnector<SVDeviceRelation>.GetInstance().Connection.Table<SVDeviceRelation>().ToListAsync();
                        sdrs = sdrs.Where(r => r.deviceId == device.id).ToList();
                        foreach (var sdr in sdrs)
                        {
                            var sv = await DBConnector<ResultSV>.GetInstance().Connection.Table<ResultSV>().Where(r => r.id == sdr.showValueId).FirstOrDefaultAsync();
                            device.attributes.Add(sv);
                        }
                        long hash = generateDeviceHash(_project, floor, room, device);
                        // The bound bridge is found by the same name-based hash used on screen,
                        // and it is null when none exists.
                        device.assignedBridge = (await DBConnector<BridgeDeviceRelation>.GetInstance().Connection.Table<BridgeDeviceRelation>().Where(bdr => bdr.relationHash == hash)?.FirstOrDefaultAsync())?.bridgeUUID;

                        // Stored inputs are keyed by the relation id, so each placement keeps its
                        // own inputs.
                        device.storedInputs = await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>()
                             .Where(d => d.deviceId == device.deviceRelationID).ToListAsync();
                        devices.Add(device);
                    }
                    room.devices = devices;
                }
            }

            // The whole project, with the nested lists filled in above, becomes the exported JSON.
            return JsonConvert.SerializeObject(_project);
        }
        /// <summary>
        /// Binding key for one placement. It hashes the project id and the floor, room and device
        /// names joined with slashes. For example, project 5, floor "EG", room "Kitchen" and device
        /// "Lamp" give "5/EG/Kitchen/Lamp". A null level adds an empty segment, and renaming any
        /// level changes the key.
        /// </summary>
        protected long generateDeviceHash(Project project, Floor floor, Room room, Device device)
        {
            return HashUtil.Hash(project.id + "/" + floor?.name + "/" + room?.name + "/" + device?.name);
        }
        /// <summary>
        /// Called for each bridge found while scanning. It connects only when no bridge is
        /// connected and connectWithBoundBridge has set scanning.
        /// </summary>
        public override void DeviceFound(Bridge bridge) {

            if ( _bleManager.bridge == null && scanning)
            {
                _ = Task.Run(async () =>
                {

                    var boundBridge = await getBoundBridge();

                    // The found bridge is connected only when its guid equals the bound UUID for
                    // the current selection. Clearing scanning afterwards keeps later finds from
                    // connecting again.
                    if (boundBridge.bridgeUUID == bridge.guid) {

                        _bleManager.Connect(bridge);

                        scanning = false;
                    }
                });
            }

        }

        protected void updateControlIcons()
        {

        }

        /// <summary>
        /// Suggests a name for a copied device. For example, "Lamp" becomes "Lamp Copy", "Lamp
        /// Copy" becomes "Lamp Copy1", and "Lamp Copy1" becomes "Lamp Copy2".
        /// </summary>
        private string CreateCopyName(string name)
        {
            // Trailing spaces are trimmed first, because both patterns are anchored at the end of
            // the string.
            string tname = name.TrimEnd();
            string result = "";
            string pattern = @"(?<=\s)Copy\d*$";
            Match match = Regex.Match(tname, pattern);

            // A failed Match has Index 0, and the lookbehind needs whitespace before "Copy", so a
            // real match always has Index above 0. That makes this test work as a success check.
            if (match.Index > 0)
            {
                string numberPattern = @"(?<=\sCopy)\d+$";
                Match numberMatch = Regex.Match(tname, numberPattern);

                if (numberMatch.Index > 0)
                {
                    // For "Lamp Copy1", the digits start at index 9. That gives "Lamp Copy" plus 1
                    // + 1, so the result is "Lamp Copy2".
                    result = tname.Substring(0, numberMatch.Index) + (int.Parse(numberMatch.Value) + 1);
                }
                else
                {
                    // A bare trailing "Copy" with no number is replaced by "Copy1", keeping the
                    // text and space before it.
                    result = tname.Substring(0, match.Index) + "Copy1";
                }
            }
            else
            {
                // With no "Copy" suffix, " Copy" is appended.
                result = tname + " Copy";
            }
            return result;
        }

        /// <summary>
        /// Wires the tap actions: the header options menu, plus remove, add and info taps on the
        /// drop-downs. Each action writes to the database and then refreshes the affected level.
        /// </summary>
        protected override void InitializeGestureCallbacks()
        {
            _header.SetOnTapListener(async _ =>
            {
                _showNotification = false;

                // DisplayActionSheet returns null when dismissed, so the null check below skips
                // all three actions.
                var selection = await DisplayActionSheet(
                       Strings.Options, Strings.Cancel, null,
                       new[] {
                            Strings.ProjectInfoTitle,
                            Strings.Share,
                            "PDF"
                       });

                if (selection != null)
                {
                    if (selection.Equals(Strings.ProjectInfoTitle))
                    {
                        _navigationListener.ChangePage(new ProjectInfoPage(_project), true);
                    }

                    if (selection.Equals(Strings.Share))
                    {
                        // The time stamp follows the pattern "_dd-MM-yy_HH-mm", so the file name
                        // is the project name, the stamp and ".json".
                        string date = DateTime.Now.ToString("_dd-MM-yy_HH-mm");
                        string filename = GetTitle() + date + ".json";

                        //store file with path

                        if (DependencyService.Get<IStoreFile>().storeStringInDocuments(filename, await BuildJsonObject()))
                        {
                            // The flag is enabled before the ShareFile request is built from the
                            // stored file's path.
                            ExperimentalFeatures.Enable("ShareFileRequest_Experimental");
                            // The file is shared from the path that IStoreFile reports as the
                            // documents folder, joined with the same file name it was stored
                            // under.
                            var shareFile = new ShareFile(DependencyService.Get<IStoreFile>().getPDFDocumentsPath() + "/" + filename);
                            shareFile.ContentType = "application/json";
                            await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest(GetTitle(), shareFile));
                        } else
                        {
                            await DisplayAlert(Strings.JSON_EXPORT_ERROR, Strings.JSON_EXPORT_ERROR_INFO, Strings.OK);
                        }
                    }

                    if (selection.Equals("PDF"))
                    {
                        // A loading popup covers the PDF generation and is popped once generatePDF
                        // returns.
                        await _navigationListener.DisplayModalDialog(new LoadingIndicator(Strings.GENERATING_PDF));
                        string filename = await PDFExportGenerator.Instance.generatePDF(_project);
                        await PopupNavigation.Instance.PopAsync(true);

                        // The file's existence is checked before opening it. A missing file shows
                        // the export error, and a failure to open shows a separate error.
                        if (DependencyService.Get<IStoreFile>().checkIfFileExists(filename)) {
                            try
                            {
                                DependencyService.Get<IOpenDocumentExternal>().OpenPdfFileByName(filename);
                            }
                            catch (Exception e)
                            {
                                await DisplayAlert(Strings.PDF_OPEN_ERROR, Strings.PDF_OPEN_ERROR_INFO, Strings.OK);
                            }
                        } else
                        {
                            await DisplayAlert(Strings.PDF_EXPORT_ERROR, Strings.PDF_EXPORT_ERROR_INFO, Strings.OK);
                        }
                    }
                }
            });

            _floorControl.OnTapRemove(new TapGestureRecognizer
            {
                Command = new Command(_ =>
                {
                    _showNotification = false;
                    if (_floorControl.ActiveSelection())
                    {
                        _navigationListener.DisplayModalDialog(new OkCancelDialog(_floorControl.GetSelectedItem().name + Strings.DeleteQuestion,
                            async () =>
                            {
                                // Only the floor row is deleted. RefreshContent(Floor) then
                                // reloads floors and, through the cascade, rooms and devices.
                                await DBConnector<Floor>.GetInstance().Connection.DeleteAsync(_floorControl.GetSelectedItem());

                                await PopupNavigation.Instance.PopAsync(true);

                                RefreshContent(ElementType.Floor);
                            },
                            () =>
                            {
                                PopupNavigation.Instance.PopAsync(true);
                            }));
                    }
                })
            });

            _roomControl.OnTapRemove(new TapGestureRecognizer
            {
                Command = new Command(_ =>
                {
                    _showNotification = false;
                    if (_roomControl.ActiveSelection())
                    {
                        _navigationListener.DisplayModalDialog(new OkCancelDialog(_roomControl.GetSelectedItem().name + Strings.DeleteQuestion,
                            async () =>
                            {
                                // Deletes the selected room row and then reloads rooms and
                                // devices.
                                await DBConnector<Room>.GetInstance().Connection.DeleteAsync(_roomControl.GetSelectedItem());

                                await PopupNavigation.Instance.PopAsync(true);

                                RefreshContent(ElementType.Room);
                            },
                            () =>
                            {
                                PopupNavigation.Instance.PopAsync(true);
                            }));
                    }
                })
            });

            _deviceControl.OnTapRemove(new TapGestureRecognizer
            {
                Command = new Command(_ =>
                {
                    _showNotification = false;
                    if (_deviceControl.ActiveSelection())
                    {
                        _navigationListener.DisplayModalDialog(new OkCancelDialog(_deviceControl.GetSelectedItem().name + Strings.DeleteQuestion,
                            async () =>
                            {
                                // Deleting a device removes only its placement (the
                                // RoomDeviceRelation), not the catalog Device row.
                                long dId = _deviceControl.GetSelectedItem().id;
                                long rId = _roomControl.GetSelectedItem().id;
                                var relation = ((Device)_deviceControl.GetSelectedItem()).deviceRelationID;
                                RoomDeviceRelation rdr;

                                // When the entry carries its relation id, that exact placement is
                                // matched. Otherwise the first relation for this device in this
                                // room is deleted.
                                if (relation != null)
                                    rdr = await DBConnector<RoomDeviceRelation>.GetInstance().Connection
                                       .Table<RoomDeviceRelation>().Where(r => r.deviceId == dId && r.roomId == rId && r.id == relation).FirstOrDefaultAsync();
                                else rdr = await DBConnector<RoomDeviceRelation>.GetInstance().Connection
                                    .Table<RoomDeviceRelation>().Where(r => r.deviceId == dId && r.roomId == rId).FirstOrDefaultAsync();
                                
                                await DBConnector<RoomDeviceRelation>.GetInstance().Connection.DeleteAsync(rdr);

                                await PopupNavigation.Instance.PopAsync(true);
                                RefreshContent(ElementType.Device);
                            },
                            () =>
                            {
                                PopupNavigation.Instance.PopAsync(true);
                            }));
                    }
                })
            });

            _floorControl.OnTapAdd(new TapGestureRecognizer
            {
                Command = new Command(_ =>
                {
                    _showNotification = false;
                    // New floors can be picked from floor presets and are tied to the current
                    // project.
                    _navigationListener.DisplayModalDialog(new AddDialog(Strings.AddFloor, async (o) =>
                    {
                        Floor floor = new Floor();
                        floor.name = o;
                        floor.projectId = _project.id;

                        await DBConnector<Floor>.GetInstance().Connection.InsertAsync(floor);

                        await PopupNavigation.Instance.PopAsync(true);
                        RefreshContent(ElementType.Floor);
                    },
                            () =>
                            {
                                PopupNavigation.Instance.PopAsync(true);
                            },
                    PresetManager.FloorPresets));
                })
            });

            _roomControl.OnTapAdd(new TapGestureRecognizer
            {
                Command = new Command(_ =>
                {
                    _showNotification = false;
                    // A room can be added only when a floor is selected, because it takes that
                    // floor's id.
                    if (_floorControl.ActiveSelection())
                    {
                        _navigationListener.DisplayModalDialog(new AddDialog(Strings.AddRoom, async (o) =>
                    {
                        Room room = new Room();
                        room.name = o;
                        room.floorId = _floorControl.GetSelectedItem().id;

                        await DBConnector<Room>.GetInstance().Connection.InsertAsync(room);

                        await PopupNavigation.Instance.PopAsync(true);
                        RefreshContent(ElementType.Room);
                    },
                            () =>
                            {
                                PopupNavigation.Instance.PopAsync(true);
                            },
                    null));
                    }
                })
            });

            _deviceControl.OnTapAdd(new TapGestureRecognizer
            {
                Command = new Command(async _ =>
                {
                    _showNotification = false;
                    // Devices are added only into a selected room. The user chooses between a new
                    // placement and a copy of an existing one.
                    if (_roomControl.ActiveSelection())
                    {
                        var selection = await DisplayActionSheet(
                           Strings.Options, Strings.Cancel, null,
                           new[] { Strings.NEW_DEVICE, Strings.COPY_DEVICE });

                        if (selection != null)
                        {
                            if (selection.Equals(Strings.NEW_DEVICE)) { 
                                // Bind Device

                                var dialog = new AddDeviceDialog(Strings.AddDevice,
                                    async (s, d) =>
                                    {
                                        // Bind device props
                                        RoomDeviceRelation rdr = new RoomDeviceRelation();
                                        // A new placement stores the entered definition as its
                                        // display name and links the chosen catalog device to the
                                        // selected room.
                                        rdr.definition = s;
                                        rdr.deviceId = d.id;
                                        rdr.roomId = _roomControl.GetSelectedItem().id;

                                        await DBConnector<RoomDeviceRelation>.GetInstance().Connection.InsertAsync(rdr);

                                        await PopupNavigation.Instance.PopAsync(true);
                                        RefreshContent(ElementType.Device);
                                    },
                                    () =>
                                    {
                                        PopupNavigation.Instance.PopAsync(true);
                                    });
                                dialog.SetNavigationListener(_navigationListener);
                                _navigationListener.DisplayModalDialog(dialog);
                            } else if (selection.Equals(Strings.COPY_DEVICE))
                            {
                                // The copy flow has two steps. The chooser returns a name and
                                // device, then a text dialog asks for the copy's name, prefilled
                                // by CreateCopyName.
                                var dialog = new ChooseDeviceDialog(Strings.COPY_DEVICE,
                                    async (s, d) =>
                                    {
                                        string copyName = CreateCopyName(s);
                                        var textViewDialog = new TextInputDialog(Strings.INSERT_NAME,
                                            async (name) =>
                                            {
                                                RoomDeviceRelation rdr = new RoomDeviceRelation();
                                                rdr.definition = name;
                                                rdr.deviceId = d.id;
                                                rdr.roomId = _roomControl.GetSelectedItem().id;
                                                // The new relation is inserted first, and its id
                                                // after the insert becomes the copy's
                                                // deviceRelationID. This lets the copied parameter
                                                // inputs attach to the new placement.
                                                await DBConnector<RoomDeviceRelation>.GetInstance().Connection.InsertAsync(rdr);

                                                Device deviceCopy = new Device(d);
                                                deviceCopy.deviceRelationID = rdr.id;

                                                // copy parameters
                                                ProjectParameterManager.Instance.CopyParameterInputs(d, deviceCopy);
                                                var relations = await DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().ToListAsync();

                                                await PopupNavigation.Instance.PopAsync(true);
                                                RefreshContent(ElementType.Device);

                                            },
                                            () =>
                                            {
                                                PopupNavigation.Instance.PopAsync(true);
                                            },
                                            copyName);

                                        // The chooser popup is closed before the name dialog
                                        // opens, so only one popup is open at a time.
                                        await PopupNavigation.Instance.PopAsync(true);
                                        textViewDialog.SetNavigationListener(_navigationListener);
                                        _navigationListener.DisplayModalDialog(textViewDialog);
                                    },
                                () =>
                                {
                                    PopupNavigation.Instance.PopAsync(true);
                                },
                                _project);
                                dialog.SetNavigationListener(_navigationListener);
                                _navigationListener.DisplayModalDialog(dialog);
                            }
                        }
                    }
                })
            });

            _deviceControl.OnTapInfo(new TapGestureRecognizer
            {
                Command = new Command(_ =>
                {
                    if (_deviceControl.ActiveSelection())
                    {
                        // Opens the detail page for the selected device entry, which carries its
                        // placement name and relation id.
                        _navigationListener.ChangePage(new DeviceDetailPage((Device)_deviceControl.GetSelectedItem()), true);
                    }
                })
            });
        }
    }
}
