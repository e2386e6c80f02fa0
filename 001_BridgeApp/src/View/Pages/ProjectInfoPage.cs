/*
 * Shows a read-only summary card for one project: its name and description in a header, then the
 * number of floors, rooms and device assignments stored for it. The constructor stores the project
 * before calling RunLifeCycle, InitializeComponents builds the header from that project, and
 * BuildView places the header and three count labels inside a white frame. The labels start at
 * "0". OnAppearing fills them in by walking the database from the project to its floors, from each
 * floor to its rooms, and from each room to its room-device relations, adding up the counts on the
 * way.
 */
using System;
using BridgeApp.Database;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using Xamarin.Forms;

namespace BridgeApp.View.Pages
{
    public class ProjectInfoPage : BaseContentPage
    {
        /// <summary>
        /// The project whose details are shown; its id drives the queries in OnAppearing, and its
        /// name and description fill the header.
        /// </summary>
        private readonly Project _project;
        
        /// <summary>
        /// Created in InitializeComponents, not BuildView; BuildView only places it, so it must
        /// already exist when BuildView runs or a null child would be added to the layout.
        /// </summary>
        private CardViewHeader _header;

        /// <summary>
        /// Count labels are kept as fields so OnAppearing can overwrite their text once the
        /// database counts arrive.
        /// </summary>
        private Label _floorCountLabel;
        private Label _roomCountLabel;
        private Label _deviceCountLabel;

        public ProjectInfoPage(Project project) : base(true)
        {
            // Assigned before RunLifeCycle because InitializeComponents reads _project.name and
            // _project.description.
            _project = project;
            RunLifeCycle();
        }
        
        protected override void BuildView()
        {
            _floorCountLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Text = "0",
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
            };
            _roomCountLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Text = "0",
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
            };
            _deviceCountLabel = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Text = "0",
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor)
            };

            // InputTransparent follows ResourceProvider.Android, so on Android the card ignores
            // touch input.
            var frame = new Frame
            {
                VerticalOptions =  LayoutOptions.Start,
                HasShadow = false,
                Padding = new Thickness(0),
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                CornerRadius = 0f,
                Margin = new Thickness(16, 48, 16, 0),
                InputTransparent = ResourceProvider.Android
            };

            // Layout order is the header, then three rows with a caption on the left and a count
            // on the right, each followed by a one-unit-high gray separator line.
            var container = new StackLayout
            {
                Margin = new Thickness(6),
                Spacing = 0,
                Children =
                {
                    _header,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 4,
                        Margin = new Thickness(16, 32),
                        Children =
                        {
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    new Label
                                    {
                                        // StartAndExpand lets the caption take the spare width,
                                        // which pushes the End-aligned count label to the right
                                        // edge.
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        Text = Strings.FloorCount,
                                        TextColor = _resProvider.GetColor(Colors.HeaderGray)
                                    },
                                    _floorCountLabel
                                }
                            },
                            new BoxView
                            {
                                BackgroundColor = _resProvider.GetColor(Colors.LightGray),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 1,
                                Margin = new Thickness(0, 8)
                            },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    new Label
                                    {
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        Text = Strings.RoomCount,
                                        TextColor = _resProvider.GetColor(Colors.HeaderGray)
                                    },
                                    _roomCountLabel
                                }
                                
                            },
                            new BoxView
                            {
                                BackgroundColor = _resProvider.GetColor(Colors.LightGray),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 1,
                                Margin = new Thickness(0, 8)
                            },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    new Label
                                    {
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        Text = Strings.DeviceCount,
                                        TextColor = _resProvider.GetColor(Colors.HeaderGray)
                                    },
                                    _deviceCountLabel
                                }
                            },
                            new BoxView
                            {
                                BackgroundColor = _resProvider.GetColor(Colors.LightGray),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 1,
                                Margin = new Thickness(0, 8)
                            }
                        }
                    }
                }
            };
            
            frame.Content = container;
            Content = WrapInViewContainer(frame, true);
        }

        /// <summary>
        /// Declared async void: the base OnAppearing runs first, then the counts are loaded and
        /// written to the labels when the awaits complete.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // Find all floors, all rooms, all devices that have this project.
            var pId = _project.id;
            // The queries run one after another: one for the project's floors, then one per floor
            // for its rooms, then one per room for its relations.
            var floors = await DBConnector<Floor>.GetInstance().Connection.Table<Floor>().Where(i => i.projectId == pId)?.ToListAsync();
            // Example: two floors holding three and two rooms, whose rooms have 1, 0, 4, 2 and 3
            // relations, give floors 2, rooms 5 and devices 10.
            var floorCount = floors.Count;
            var roomCount = 0;
            var deviceCount = 0;
            foreach (var floor in floors)
            {
                var fId = floor.id;
                var rooms = await DBConnector<Room>.GetInstance().Connection.Table<Room>().Where(i => i.floorId == fId)?.ToListAsync();
                roomCount += rooms.Count;

                foreach (var room in rooms)
                {
                    var rId = room.id;
                    var rdrs = await DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>()
                        .Where(r => r.roomId == rId)?.ToListAsync();
                    // This counts relation rows, not distinct devices, so a device linked to two
                    // rooms adds 2.
                    deviceCount += rdrs.Count;
                }
            }
            
            // Until this point the labels still show their initial "0".
            _floorCountLabel.Text = floorCount.ToString();
            _roomCountLabel.Text = roomCount.ToString();
            _deviceCountLabel.Text = deviceCount.ToString();
        }

        protected override string GetTitle()
        {
            return Strings.ProjectInfoTitle;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        protected override void InitializeComponents()
        {
            
            // Fills the header from the project passed to the constructor; HasOptionsMenu and
            // Editable are both turned off.
            _header = new CardViewHeader(false)
            {
                Title = _project.name,
                HasOptionsMenu = false,
                Editable = false,
                Description = _project.description
            };
        }
        
        protected override void InitializeGestureCallbacks()
        {
            
        }
    }
}
