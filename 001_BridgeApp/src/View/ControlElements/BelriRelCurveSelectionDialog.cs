/*
 * Shows a popup where the user picks a location (continent, state, city) from the nested mapping
 * supplied by the BelriRelCurveSelection input, a curve mode from the BelriRelModes enum, and two
 * on/off switches. The constructor builds the controls and then fills them from the input's
 * current values, correcting any value that is not in the mapping to the first entry. The three
 * location pickers cascade: changing one refills the pickers below it. The picker handlers detach
 * while a picker is refilled, so code-driven index changes do not run them. On OK the chosen
 * strings are copied into the input object and the callback receives it. The switches write into
 * the input as soon as they are toggled.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using BridgeApp.Resources.Values;
using Remotes = BridgeApp.Resources.Values.Remotes;
using Locations = BridgeApp.Resources.Values.Locations;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Utils;

namespace BridgeApp.View.ControlElements
{
    class BelriRelCurveSelectionDialog : PopupPage
    {

        BelriRelCurveSelection _input = null;
        string _title = null;
        ResourceProvider _resProvider = null;
        Picker _continentPicker, _statePicker, _cityPicker, _curveModePicker;
        Switch _brightnessSwitch, _cctSwitch;

        
        /// <summary>
        /// Nested lookup from continent to state to city to a string-keyed int table. Picker item
        /// positions follow this dictionary's key order, and the index lookups rely on that same
        /// order. The innermost level is not read here.
        /// </summary>
        Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, int>>>> locationMapping;

        IControlElementCallback _callback;

        /// <summary>
        /// Working copy of the selection. These four strings reach _input only in ApproveSelection,
        /// so Cancel discards them.
        /// </summary>
        private string _continent = "";
        private string _state = "";
        private string _city = "";
        private string _curveMode = "";

        
        /// <summary>
        /// Kept in fields so each Update method can detach and later reattach the same handler
        /// around its refill.
        /// </summary>
        EventHandler _continentChanged, _stateChanged, _cityChanged, _modeChanged;



        public BelriRelCurveSelectionDialog(string title, BelriRelCurveSelection input, IControlElementCallback callback) : base()
        {
            this._input = input;
            this._title = title;
            this._resProvider = ResourceProvider.GetInstance();
            this._callback = callback;

            // The mapping must be non-empty with at least one state and city per level, because
            // the Update methods fall back to the first entry at each level.
            locationMapping = _input.getLocationMapping();

            _continentChanged = ContinentChanged;
            _stateChanged = StateChanged;
            _cityChanged = CityChanged;
            _modeChanged = ModeChanged;

            // BuildLayout must run first because UpdateContent fills pickers that it creates.
            BuildLayout();
            UpdateContent();
        }

        private void BuildLayout()
        {
            Label titleLabel = new Label() {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = Remotes.RemoteStrings.ResourceManager.GetString(_title),
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                Margin = new Thickness(0, 0, 0, 16),
            };

            var brightnessLabel = new Label()
            {
                Text = Remotes.RemoteStrings.BELRIREL_MODE_BRIGHTNESS_OFF,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            var cctLabel = new Label()
            {
                Text = Remotes.RemoteStrings.BELRIREL_MODE_CCT_OFF,
                TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            Button okButton = new Button() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, Text = Strings.OK, TextColor = ResourceProvider.GetInstance().GetColor(Colors.OBDAVORed), BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite), WidthRequest=50 };
            // Closing and reporting happen only through ApproveSelection. Cancel below just pops
            // the page and leaves the input's location and mode untouched.
            okButton.Clicked += (s, e) => ApproveSelection();
            Button cancelButton = new Button() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, Text = Strings.Cancel, TextColor = ResourceProvider.GetInstance().GetColor(Colors.IconGray), BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite) };
            cancelButton.Clicked += (s, e) => { PopupNavigation.Instance.PopAsync(true); };
            
            // The switches start from the input's flags. Their Toggled handlers write straight
            // back to _input, so a toggle is kept even when the dialog is cancelled.
            this._brightnessSwitch = new Switch()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsToggled = _input._brightnessOff
            };

            this._cctSwitch = new Switch()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsToggled = _input._cctOff
            };

            this._brightnessSwitch.Toggled += BrightnessChanged;
            this._cctSwitch.Toggled += CCTChanged;

            this._continentPicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 0)
            };

            this._statePicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 0)
            };

            this._cityPicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 0)
            };

            this._curveModePicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 0)
            };

            Grid switchesGrid = new Grid()
            {
                Margin = new Thickness(5, 0, 0, 0)
            };
            switchesGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            switchesGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });


            switchesGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // With star widths 1 and 0.3, the label column gets about 1/1.3 ≈ 77% of the grid
            // width and the switch column the rest.
            switchesGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.3, GridUnitType.Star) });

            switchesGrid.Children.Add(brightnessLabel, 0, 0);
            switchesGrid.Children.Add(_brightnessSwitch, 1, 0);
            switchesGrid.Children.Add(cctLabel, 0, 1);
            switchesGrid.Children.Add(_cctSwitch, 1, 1);

            Frame myframe = new Frame
            {
                Padding = new Thickness(24, 24, 24, 0),
                WidthRequest = 200,
                OutlineColor = ResourceProvider.GetInstance().GetColor(Colors.FrameShadow),
                BackgroundColor = ResourceProvider.GetInstance().GetColor(Colors.AlmostWhite),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Children = {
                        titleLabel,
                        new Label() {
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = Remotes.RemoteStrings.BELRIREL_LOCATION_LABEL,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                            Margin = new Thickness(0, 0, 0, 0),
                        },
                        _continentPicker,
                        _statePicker,
                        _cityPicker,
                        new Label() {
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = Remotes.RemoteStrings.BELRIREL_CURVE_LABEL,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                            Margin = new Thickness(0, 10, 0, 0),
                        },
                        _curveModePicker,
                        new Label() {
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = Remotes.RemoteStrings.BELRIREL_OPTIONS_LABEL,
                            TextColor = ResourceProvider.GetInstance().GetColor(Colors.SolidBlack),
                            Margin = new Thickness(0, 10, 0, 0),
                        },
                        switchesGrid,
                        new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.End,
                            Children = { cancelButton, okButton }
                        }
                    }
                }

            };

            this.Content = myframe;
        }

        /// <summary>
        /// The four working strings are copied before the popup is popped and the callback runs, so
        /// the callback sees the updated input.
        /// </summary>
        private void ApproveSelection()
        {
            _input._continent = _continent;
            _input._state = _state;
            _input._city = _city;
            _input._curveMode = _curveMode;
            PopupNavigation.Instance.PopAsync(true);
            _callback.SelectionMade(_input);
        }

        private void UpdateContent()
        {

            // One item per enum name in GetNames order. An untranslated name shows as "Name not
            // Found" but still takes its slot, which keeps positions aligned with the enum.
            foreach (var location in Enum.GetNames(typeof(BelriRelLocationHelper.BelriRelModes)))
            {
                var result = Strings.ResourceManager.GetString(location);
                this._curveModePicker.Items.Add(result != null ? result : "Name not Found");
            }
            this._curveModePicker.SelectedIndex = 0;
            _curveMode = Enum.GetName(typeof(BelriRelLocationHelper.BelriRelModes), BelriRelLocationHelper.BelriRelModes.VALUE_OFFICE);
            // Attached before UpdateCurve runs, so its SelectedIndex change also goes through
            // ModeChanged, which resolves the index to the same enum name.
            this._curveModePicker.SelectedIndexChanged += this._modeChanged;

            // The input's values replace the defaults. The Update calls below then validate them
            // in order: continent, then state, then city. Each step's fallback indexes the mapping
            // with the value the step before it has just corrected.
            this._continent = _input._continent;
            this._state = _input._state;
            this._city = _input._city;
            this._curveMode = _input._curveMode;

            UpdateContinent();
            UpdateState();
            UpdateCity();
            UpdateCurve();
        }

        private void UpdateCurve()
        {
            if (_curveMode != "")
            {
                // IsDefined checks the name exactly, which keeps Enum.Parse from throwing on an
                // unknown string. The enum's numeric value is then used as the picker position.
                // That matches only while the values run 0, 1, 2… in GetNames order.
                int index = Enum.IsDefined(typeof(BelriRelLocationHelper.BelriRelModes), _curveMode) ? (int)Enum.Parse(typeof(BelriRelLocationHelper.BelriRelModes), _curveMode) : -1;
                if (index >= 0)
                {
                    this._curveModePicker.SelectedIndex = index;
                }
                else
                {
                    // An unknown or empty mode falls back to the first picker item and the
                    // VALUE_OFFICE name.
                    this._curveModePicker.SelectedIndex = 0;
                    _curveMode = Enum.GetName(typeof(BelriRelLocationHelper.BelriRelModes), BelriRelLocationHelper.BelriRelModes.VALUE_OFFICE);
                }
            }
            else
            {
                this._curveModePicker.SelectedIndex = 0;
                _curveMode = Enum.GetName(typeof(BelriRelLocationHelper.BelriRelModes), BelriRelLocationHelper.BelriRelModes.VALUE_OFFICE);
            }
        }

        private void UpdateContinent()
        {
            // The handler is detached first, because clearing the items and setting SelectedIndex
            // would otherwise fire ContinentChanged in the middle of the refill.
            this._continentPicker.SelectedIndexChanged -= this._continentChanged;
            this._continentPicker.Items.Clear();
            
            foreach (var location in locationMapping.Keys)
            {
                var result = Locations.Locations.ResourceManager.GetString(location);
                this._continentPicker.Items.Add(result != null ? result : "Name not Found");
            }

            if (_continent != "" && locationMapping.ContainsKey(_continent))
            {
                // The position in key order is the picker index. For example, with keys A, B, C
                // and _continent "B", the result is index 1.
                var index = locationMapping.Keys.ToList().IndexOf(_continent);
                this._continentPicker.SelectedIndex = index;
            } else
            {
                this._continentPicker.SelectedIndex = 0;
                // A continent that is missing or empty is replaced with the first key, so
                // UpdateState can index locationMapping[_continent] safely. An empty mapping
                // throws here.
                if (!locationMapping.ContainsKey(_continent))
                {
                    _continent = locationMapping.ToList()[0].Key;
                }
            }

            this._continentPicker.SelectedIndexChanged += this._continentChanged;
        }

        private void UpdateState()
        {
            this._statePicker.SelectedIndexChanged -= this._stateChanged;
            this._statePicker.Items.Clear();

            // The first continent's states are the default, and _continent normally already names
            // a valid key after UpdateContinent.
            var states = this.locationMapping.First().Value;
          
            if (_continent != "" && locationMapping.ContainsKey(_continent))
            {
                states = this.locationMapping[_continent];
            }

            foreach (var state in states.Keys)
            {
                var result = Locations.Locations.ResourceManager.GetString(state);
                this._statePicker.Items.Add(result != null ? result : "Name not Found");
            }

            if (_state != "" && states.ContainsKey(_state))
            {
                var index = states.Keys.ToList().IndexOf(_state);
                this._statePicker.SelectedIndex = index;
            } else
            {
                this._statePicker.SelectedIndex = 0;
                // An unknown state becomes the first state of the current continent, which
                // UpdateCity then relies on when it indexes [_continent][_state].
                _state = locationMapping[_continent].ToList()[0].Key;
            }

            this._statePicker.SelectedIndexChanged += this._stateChanged;
        }

        private void UpdateCity()
        {
            this._cityPicker.SelectedIndexChanged -= this._cityChanged;
            this._cityPicker.Items.Clear();

            // The lookup narrows to the current continent and state when both are valid. When only
            // the continent is valid, it uses that continent's first state.
            var cities = this.locationMapping.First().Value.First().Value;
            if (_continent != "" && locationMapping.ContainsKey(_continent)) {
                if (_state != "" && locationMapping[_continent].ContainsKey(_state))
                {
                    cities = this.locationMapping[_continent][_state];
                } else
                {
                    cities = locationMapping[_continent].First().Value;
                }
            }
            foreach (var city in cities.Keys)
            {
                var result = Locations.Locations.ResourceManager.GetString(city);
                this._cityPicker.Items.Add(result != null ? result : "Name not Found");
            }      

            if (_city != "" && cities.ContainsKey(_city))
            {
                var index = cities.Keys.ToList().IndexOf(_city);
                this._cityPicker.SelectedIndex = index;
            } else
            {
                this._cityPicker.SelectedIndex = 0;
                // An unknown city becomes the first city under the already-corrected continent and
                // state.
                _city = locationMapping[_continent][_state].ToList()[0].Key;
            }


            this._cityPicker.SelectedIndexChanged += this._cityChanged;
        }

        private void ContinentChanged(object sender, EventArgs e)
        {
            // The selected position maps back to a key through the same key order that filled the
            // picker.
            string continent = locationMapping.Keys.ToList()[this._continentPicker.SelectedIndex];
            this._continent = continent;
            // UpdateState keeps _state if the new continent also has it, otherwise it resets to
            // the first state. UpdateCity then rebuilds the cities for that result.
            UpdateState();
            UpdateCity();
        }

        private void StateChanged(object sender, EventArgs e)
        {
            // This assumes _continent matches the continent picker, which UpdateContinent and
            // ContinentChanged keep true.
            string state = locationMapping[this._continent].Keys.ToList()[this._statePicker.SelectedIndex];
            this._state = state;
            UpdateCity();
        }

        private void CityChanged(object sender, EventArgs e)
        {
            string city = locationMapping[this._continent][this._state].Keys.ToList()[this._cityPicker.SelectedIndex];
            this._city = city;
        }

        private void ModeChanged(object sender, EventArgs e)
        {
            // The picker index is cast to the enum and turned back into its name. This is the
            // reverse of the mapping in UpdateCurve and has the same 0-based value requirement.
            string curveMode = Enum.GetName(typeof(BelriRelLocationHelper.BelriRelModes), (BelriRelLocationHelper.BelriRelModes)this._curveModePicker.SelectedIndex);
            this._curveMode = curveMode;
        }

        void BrightnessChanged(object sender, EventArgs e)
        {
            _input._brightnessOff = this._brightnessSwitch.IsToggled;
        }

        void CCTChanged(object sender, EventArgs e)
        {
           _input._cctOff = this._cctSwitch.IsToggled;
        }

        /// <summary>
        /// Returning false stops a tap outside the frame from closing the popup, so it closes
        /// through OK or Cancel.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
