/*
 * Builds a detail page for one device inside a single card. The card holds a header with an
 * options menu and collapsible sections for the device's attributes and its downloadable
 * documents. The attributes are loaded from the local database when the device has none, and the
 * documents are fetched online by the device's GTIN. The header menu leads to remote configuration
 * (Parameters) or a parameter sync (Sync). Both paths rely on GetRemoteType, which uses the stored
 * remote type or else matches the device's "artikelnummer" attribute against each known remote
 * class. Controls are created in InitializeComponents and must exist before BuildView arranges
 * them.
 */
using BridgeApp.BLE;
using BridgeApp.BLE.IR;
using BridgeApp.BLE.IR.ControlElements;
using BridgeApp.Database;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using BridgeApp.PIMService;
using BridgeApp.Resources.Values;
using BridgeApp.Utils;
using BridgeApp.View.Controls;
using BridgeApp.View.DialogPages;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace BridgeApp.View.Pages
{
    /// <summary>
    /// Card-style page for one device. InitializeComponents creates the controls and fills them,
    /// mostly asynchronously. BuildView only places those controls, so it depends on
    /// InitializeComponents having set the fields it reads.
    /// </summary>
    public class DeviceDetailPage : BaseContentPage
    {
        /// <summary>
        /// Device shown by the page. The page reads its name and attributes, and
        /// ChooseRemoteForDevice writes remoteType and storedInputs back onto this same object.
        /// </summary>
        private BridgeApp.Model.Device _device;

        /// <summary>
        /// Shared singleton. SynchroniseParameters checks IsReady and sends the input list through
        /// it, and BuildDelayString reads isReadyIn from it.
        /// </summary>
        private CommandManager _commandManager = CommandManager.Instance;

        /// <summary>
        /// Header with title and options button. Its tap listener opens the Parameters/Sync action
        /// sheet.
        /// </summary>
        private CardViewHeader _header;
        /// <summary>
        /// Tappable row (label plus icon) that opens or closes _contentContainer.
        /// </summary>
        private StackLayout _documentToggle;
        /// <summary>
        /// Tappable row for _lightProfileContainer. Opening it closes the other sections like the
        /// other toggles do.
        /// </summary>
        private StackLayout _lightProfileToggle;
        /// <summary>
        /// Tappable row that opens or closes _attributeList.
        /// </summary>
        private StackLayout _attributeListToggle;
        /// <summary>
        /// Holds the document rows. It starts hidden and shows a spinner until
        /// AddDownloadableContent or the offline branch clears it.
        /// </summary>
        private StackLayout _contentContainer;
        /// <summary>
        /// Section with three fixed text entries separated by lines. It is hidden at start.
        /// </summary>
        private StackLayout _lightProfileContainer;
        /// <summary>
        /// Section listing product identifier, number and group. It is the only section not created
        /// with IsVisible = false, which matches its toggle starting with the red close icon.
        /// </summary>
        private StackLayout _attributeList;

        /// <summary>
        /// Filled at the end of InitializeComponents from the attribute whose type is
        /// "web_product_title".
        /// </summary>
        private Label _productNameLabel;
        private Label _productNumberLabel;
        private Label _productGroupLabel;

        private Boolean _editMode = false;

        /// <summary>
        /// Stores the device before RunLifeCycle so that the overridden build and initialize
        /// methods can read _device.
        /// </summary>
        public DeviceDetailPage(BridgeApp.Model.Device device) : base(true)
        {
            _device = device;
            RunLifeCycle();
        }

        /// <summary>
        /// Arranges controls created in InitializeComponents. The header, toggles and containers
        /// must already be assigned, or null children would be added.
        /// </summary>
        protected override void BuildView()
        {
            // The height is fixed rather than measured: screen height minus 96 minus the action
            // bar height. For example, 800 − 96 − 56 gives 648.
            Frame cardFrame = new Frame
            {
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                CornerRadius = 0f,
                Margin = new Thickness(16, 48, 16, 0),
                HasShadow = false,
                InputTransparent = ResourceProvider.Android,
                HeightRequest = _resProvider.ScreenHeight - 96 - _resProvider.GetDimen(Dimensions.ActionBarHeight),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 0
            };

            StackLayout rootContainer = new StackLayout
            {
                Margin = 6,
                Spacing = 0
            };
            // Order in the card: header, attribute toggle and list, a divider, document toggle and
            // documents, then a closing divider.
            rootContainer.Children.Add(_header);      // add Header View

            // add attribute list and documents         
            rootContainer.Children.Add(new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                Children = {
                    _attributeListToggle,
                    _attributeList,
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = _resProvider.GetColor(Colors.LightGray)
                    },
                    _documentToggle,
                    _contentContainer,
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = _resProvider.GetColor(Colors.LightGray)
                    }
                }
            });

            // finally add the rootContainer to the display
            cardFrame.Content = rootContainer;

            // The card is the page content instead of being placed in the base scroll view;
            // InitializeComponents turns ScrollViewEnabled off.
            Content = WrapInViewContainer(cardFrame, true);
        }

        protected override string GetTitle()
        {
            // The title is the device name, the same text used for the header title.
            return _device.name;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        /// <summary>
        /// Reassigns the header's options arrow every time the page appears, not only when the
        /// header is created.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            _header.OptionsImage = _resProvider.GetSvgImageFromRes("ic_arrow_right_white.svg");
        }

        /// <summary>
        /// Everything the layout needs is assigned before the first await (the database read or the
        /// network call). Attribute loading, document fetching and label filling continue later as
        /// async void, so exceptions here are not seen by the caller.
        /// </summary>
        protected override async void InitializeComponents()
        {
            // Turns off the base page scrolling; the card has its own fixed height in BuildView.
            ScrollViewEnabled = false;

            _header = new CardViewHeader(false)
            {
                Title = _device.name,
                HasOptionsMenu = true,
                OptionsImage = _resProvider.GetSvgImageFromRes("ic_arrow_right_white.svg"),
                Editable = false
            };

            // Label strip for the documents toggle. InputTransparent lets taps reach the gesture
            // recognizer on the parent _documentToggle row.
            StackLayout documentToggleText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = _resProvider.GetColor(Colors.ToggleGray),
                Padding = new Thickness(16, 0, 0, 0),
                InputTransparent = true,
                Children = {
                    new Label
                    {
                        Text = Strings.Documents.ToUpper(),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 16,
                        TextColor = _resProvider.GetColor(Colors.SolidWhite)
                    },
                }
            };

            StackLayout lightProfileToggleText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = _resProvider.GetColor(Colors.ToggleGray),
                Padding = new Thickness(16, 0, 0, 0),
                InputTransparent = true,
                Children = {
                    new Label
                    {
                        Text = Strings.LightProfiles.ToUpper(),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 16,
                        TextColor = _resProvider.GetColor(Colors.SolidWhite)
                    },
                }
            };

            // Starts red, unlike the other two strips, because the attribute list is the section
            // that is open at first.
            StackLayout attributeListToggleText = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed),
                Padding = new Thickness(16, 0, 0, 0),
                InputTransparent = true,
                Children = {
                    new Label
                    {
                        Text = Strings.AttributeList.ToUpper(),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        FontSize = 16,
                        TextColor = _resProvider.GetColor(Colors.SolidWhite)
                    },
                }
            };

            SvgCachedImage documentToggleIcon = new SvgCachedImage()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconAccordion),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconAccordion)
            };

            SvgCachedImage lightProfileToggleIcon = new SvgCachedImage()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconAccordion),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconAccordion)
            };

            // Starts as the close icon to match the initially visible attribute list.
            SvgCachedImage attributeListToggleIcon = new SvgCachedImage()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg"),
                HeightRequest = _resProvider.GetDimen(Dimensions.IconAccordion),
                WidthRequest = _resProvider.GetDimen(Dimensions.IconAccordion)
            };

            _documentToggle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 4),
                Children = {
                    documentToggleText,
                    documentToggleIcon
                }
            };

            _contentContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(16, 0, 0, 0),
                IsVisible = false
            };

            // Accordion behaviour: closing only hides this section, while opening also hides the
            // light profile and attribute sections and resets their strips to gray and open icons.
            // At most one section ends up open after a tap.
            _documentToggle.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (_contentContainer.IsVisible)
                    {
                        _contentContainer.IsVisible = false;
                        documentToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        documentToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                    }
                    else
                    {
                        _contentContainer.IsVisible = true;
                        documentToggleText.BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed);
                        documentToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg");
                        _lightProfileContainer.IsVisible = false;
                        _attributeList.IsVisible = false;
                        lightProfileToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        lightProfileToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                        attributeListToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        attributeListToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                    }
                })
            });

            _lightProfileToggle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 4),
                Children = {
                    lightProfileToggleText,
                    lightProfileToggleIcon
                }
            };

            // Fixed content: three labels, each followed by a divider. Nothing here depends on the
            // device.
            _lightProfileContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(16, 0, 16, 16),
                IsVisible = false,
                Children = {
                    new Label
                    {
                        Text = "Büro",
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = _resProvider.GetColor(Colors.LightGray)
                    },
                    new Label
                    {
                        Text = "Krankenhaus",
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = _resProvider.GetColor(Colors.LightGray)
                    },
                    new Label
                    {
                        Text = "Schule",
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = _resProvider.GetColor(Colors.LightGray)
                    },
                }
            };

            // Same exclusive open/close pattern as the documents toggle, hiding documents and
            // attributes when opened.
            _lightProfileToggle.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (_lightProfileContainer.IsVisible)
                    {
                        _lightProfileContainer.IsVisible = false;
                        lightProfileToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        lightProfileToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                    }
                    else
                    {
                        _lightProfileContainer.IsVisible = true;
                        lightProfileToggleText.BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed);
                        lightProfileToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg");
                        _contentContainer.IsVisible = false;
                        _attributeList.IsVisible = false;
                        documentToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        documentToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                        attributeListToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        attributeListToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                    }
                })
            });

            // The Sync option is offered only when a bridge connection exists and the device has a
            // deviceRelationID. Otherwise only Parameters appears. Any other result, such as
            // cancel, does nothing.
            _header.SetOnTapListener(async (val) =>
            {
                String action;
                // Both conditions are also what SynchroniseParameters needs to find stored inputs
                // and, when the command manager is not ready, to show the delay message.
                if (_bleManager.bridge != null && _device.deviceRelationID != null)
                {
                    action = await DisplayActionSheet(Strings.Options, Strings.Cancel, null, Strings.Parameters, Strings.Sync);
                }
                else
                {
                    action = await DisplayActionSheet(Strings.Options, Strings.Cancel, null, Strings.Parameters);
                }

                if (action != null)
                {
                    if (action.Equals(Strings.Parameters))
                    {
                        // Opens configuration for the known or detected remote, or asks the user
                        // to choose one.
                        ChooseRemoteForDevice();
                    }
                    else if (action.Equals(Strings.Sync))
                    {
                        SynchroniseParameters();
                    }
                }
            });

            _attributeListToggle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 4),
                Children = {
                    attributeListToggleText,
                    attributeListToggleIcon
                }
            };
            // Opening the attribute list hides documents and light profiles and resets both of
            // their strips and icons.
            _attributeListToggle.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (_attributeList.IsVisible)
                    {
                        _attributeList.IsVisible = false;
                        attributeListToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        attributeListToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                    }
                    else
                    {
                        _attributeList.IsVisible = true;
                        attributeListToggleText.BackgroundColor = _resProvider.GetColor(Colors.OBDAVORed);
                        attributeListToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_close_red.svg");

                        _lightProfileContainer.IsVisible = false;
                        _contentContainer.IsVisible = false;
                        documentToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        lightProfileToggleText.BackgroundColor = _resProvider.GetColor(Colors.ToggleGray);
                        documentToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                        lightProfileToggleIcon.Source = _resProvider.GetSvgImageFromRes("ic_open_gray.svg");
                    }
                })
            });

            // Created empty and filled from attributes only after the asynchronous loading below
            // finishes.
            _productNameLabel = new Label { Text = "" };
            _productNumberLabel = new Label { Text = "" };
            _productGroupLabel = new Label { Text = "" };

            // Three label pairs (bold caption plus value), separated by dividers, with no divider
            // after the last pair.
            _attributeList = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(16, 0, 16, 0),
                Children = {
                    new StackLayout
                    {
                        Margin = new Thickness(0, 0, 0, 8),
                        Children = {
                            new Label {
                                Text = Strings.ProductIdentifier,
                                FontAttributes = FontAttributes.Bold
                            },
                            _productNameLabel
                        }
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = _resProvider.GetColor(Colors.LightGray)
                    },
                    new StackLayout
                    {
                        Margin = new Thickness(0, 0, 0, 8),
                        Children = {
                            new Label {
                                Text = Strings.ProductNumber,
                                FontAttributes = FontAttributes.Bold
                            },
                            _productNumberLabel
                        }
                    },
                    new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = _resProvider.GetColor(Colors.LightGray)
                    },
                    new StackLayout
                    {
                        Margin = new Thickness(0, 0, 0, 8),
                        Children = {
                            new Label {
                                Text = Strings.ProductGroup,
                                FontAttributes = FontAttributes.Bold
                            },
                            _productGroupLabel
                        }
                    }
                }
            };

            // start build content container for documents
            _contentContainer.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    new ActivityIndicator
                    {
                        // Spinner shown while documents load. It is removed by the Clear in
                        // AddDownloadableContent or in the offline branch.
                        Color = _resProvider.GetColor(Colors.OBDAVORed),
                        IsRunning = true
                    }
                }
            });

            // Attributes are read from the database only when the device arrives with none. Each
            // relation row for this device points through showValueId to one ResultSV, which is
            // appended to _device.attributes.
            if (_device.attributes.Count == 0)
            {
                // Loads every relation row and then filters in memory by device id, rather than
                // filtering in the query.
                List<SVDeviceRelation> devRelations = await DBConnector<SVDeviceRelation>.GetInstance().Connection.Table<SVDeviceRelation>().ToListAsync();
                devRelations = devRelations.Where(r => r.deviceId == _device.id).ToList();

                foreach (var sdr in devRelations)
                {
                    var showValue = await DBConnector<ResultSV>.GetInstance().Connection.Table<ResultSV>().Where(r => r.id == sdr.showValueId).FirstOrDefaultAsync();
                    _device.attributes.Add(showValue);
                }
            }

            // The GTIN is matched on the identifier field, while the three labels below are
            // matched on the type field.
            string gtin = _device.attributes.Find(a => a.identifier.Equals("gtin")).value;
            // Documents are fetched only when a connection is reported. Offline, the spinner is
            // cleared and an alert explains that documents need a connection, leaving the section
            // empty.
            if (CrossConnectivity.Current.IsConnected)
            {
                // The request runs on a worker thread, and its callback may arrive off the UI
                // thread. That is why AddDownloadableContent moves its work to the main thread.
                await Task.Run(() => ProductRequest.RequestProductDownloadsFromGTIN(gtin, (items) => {
                    AddDownloadableContent(items);
                }));
            }
            else
            {
                _contentContainer.Children.Clear();
                await DisplayAlert(
                    Strings.NoInternetConnection,
                    Strings.ConnectionRequiredDocuments,
                    Strings.OK);
            }
            // end building container for documents

            _productNameLabel.Text = _device.attributes.Find(atr => atr.type == "web_product_title").value;
            // Product number label, looked up by attribute type like the name and group labels.
            _productNumberLabel.Text = _device.attributes.Find(atr => atr.type == "web_product_order_number").value;
            _productGroupLabel.Text = _device.attributes.Find(atr => atr.type == "web_series_group_title").value;
        }

        /// <summary>
        /// Sends the device's stored inputs to the bridge through the command manager. If it is not
        /// ready but a bridge exists, shows how long until it is. With no bridge and not ready,
        /// nothing happens.
        /// </summary>
        private async void SynchroniseParameters()
        {
            // A product that no remote supports has no remote until one is picked under Parameters.
            if (GetRemoteType() == null)
                return;
            if (_commandManager.IsReady)
            {
                // Stored inputs are keyed by deviceRelationID, not by the device id.
                List<DeviceInputRelation> storedInputs = await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>().Where(d => d.deviceId == _device.deviceRelationID).ToListAsync();
                List<IInputType> controlElementList = new List<IInputType>();
                foreach (DeviceInputRelation input in storedInputs)
                {
                    controlElementList.Add(input.controlElement);
                }
                // A fresh instance of the remote type is passed along with the stored control
                // elements. The type found here is not written back to _device.remoteType, unlike
                // in ChooseRemoteForDevice.
                _commandManager.HandleInputList((IRemoteControls)Activator.CreateInstance(GetRemoteType()), controlElementList, false);
            }
            else if (_bleManager.bridge != null)
            {
                await DisplayAlert(Strings.DelayTitle, BuildDelayString(), Strings.OK);
            }
        }

        /// <summary>
        /// Builds the wait text from isReadyIn in the order hours, minutes, seconds. Each unit is
        /// appended only when non-zero and uses the plural word when above 1. For 1 h 0 min 30 s,
        /// the hour part uses Strings.Hour, minutes are skipped, and seconds use Strings.Seconds.
        /// The result is placed into Strings.DelayMessage.
        /// </summary>
        private String BuildDelayString()
        {
            String delayMessage = "";
            var timeSpan = _commandManager.isReadyIn;
            if (timeSpan.Hours > 0)
            {
                delayMessage = $"{delayMessage}{timeSpan.Hours} {(timeSpan.Hours > 1 ? Strings.Hours : Strings.Hour)}";
            }
            if (timeSpan.Minutes > 0)
            {
                delayMessage = $"{delayMessage}{timeSpan.Minutes} {(timeSpan.Minutes > 1 ? Strings.Minutes : Strings.Minute)}";
            }
            if (timeSpan.Seconds > 0)
            {
                delayMessage = $"{delayMessage}{timeSpan.Seconds} {(timeSpan.Seconds > 1 ? Strings.Seconds : Strings.Second)}";
            }

            return String.Format(Strings.DelayMessage, delayMessage);
        }

        /// <summary>
        /// Fills the documents section with one tappable row per download, each followed by a
        /// divider. The work runs on the main thread because it is called from the background
        /// request callback.
        /// </summary>
        private void AddDownloadableContent(List<DownloadItem> downloads)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing first removes the loading spinner, and also any rows from an earlier
                // call.
                _contentContainer.Children.Clear();
                // With no downloads, the whole documents toggle is hidden, not just emptied.
                if (downloads == null || downloads.Count == 0)
                {
                    _documentToggle.IsVisible = false;
                    return;
                }
                foreach (DownloadItem item in downloads)
                {
                    // The displayed type comes from the URL's extension without the dot. For
                    // example, "manual.pdf" gives ".pdf", then "pdf", then "PDF". A URL without an
                    // extension gives an empty label.
                    String extension = System.IO.Path.GetExtension(item.Url);
                    String extText = extension.Length > 1 ? extension.Substring(1, extension.Length - 1) : extension;

                    Label title = new Label
                    {
                        Text = item.Name,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    };

                    Label fileExt = new Label
                    {
                        Text = extText.ToUpper(),
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        MinimumWidthRequest = 40,
                        TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                    };

                    // varies depending on document kind
                    String documentIcon = "ic_download_red.svg";
                    // The first two REQUIRED_DOCUMENTS ids keep the download icon, and the third
                    // gets the plus icon. Ids matching none of them keep the download icon set
                    // just above.
                    if (item.ID.Equals(ProductRequest.REQUIRED_DOCUMENTS[0]))
                    {
                        documentIcon = "ic_download_red.svg";
                    }
                    else if (item.ID.Equals(ProductRequest.REQUIRED_DOCUMENTS[1]))
                    {
                        documentIcon = "ic_download_red.svg";
                    }
                    else if (item.ID.Equals(ProductRequest.REQUIRED_DOCUMENTS[2]))
                    {
                        documentIcon = "ic_plus_small.svg";
                    }

                    CachedImage downloadBtn = new SvgCachedImage()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        Source = _resProvider.GetSvgImageFromRes(documentIcon),
                        HeightRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                        WidthRequest = _resProvider.GetDimen(Dimensions.IconSizeMedium),
                        BackgroundColor = _resProvider.GetColor(Colors.OBDAVOGreenAccent),
                        Margin = new Thickness(3, 3, 3, 3)
                    };

                    StackLayout contentItem = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Spacing = 20,
                        Children = {
                            title,
                            fileExt,
                            downloadBtn
                        }
                    };

                    // PDFs open through the system with Device.OpenUri (the comparison ignores
                    // case). All other items open inside the app in a WebContentPage.
                    if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        contentItem.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command(() => Xamarin.Forms.Device.OpenUri(new Uri(HttpConstants.BuildContentUrl(item.Url))))
                        });
                    }
                    else
                    {
                        // A local copy is taken so the lambda captures the rewritten URL, not
                        // item.Url.
                        var itemUrl = item.Url;
                        if (item.ID.Equals(ProductRequest.REQUIRED_DOCUMENTS[2])) //yt id
                        {
                            itemUrl = itemUrl.Replace("youtube.com/watch?v=", "youtube-nocookie.com/embed/");
                            itemUrl = itemUrl.Replace("/youtu.be/", "/www.youtube-nocookie.com/embed/");
                        }

                        contentItem.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command(() => _navigationListener.ChangePage(new WebContentPage(item.Name, HttpConstants.BuildContentUrl(itemUrl)), true))
                        });
                    }

                    _contentContainer.Children.Add(contentItem);
                    _contentContainer.Children.Add(new BoxView
                    {
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = _resProvider.GetColor(Colors.LightGray)
                    });
                }
            });
        }

        /// <summary>
        /// With a known or detected remote type, saves it on the device and opens DeviceConfigPage
        /// prefilled with stored inputs. Otherwise a chooser popup lists the 13 supported remote
        /// classes.
        /// </summary>
        private async void ChooseRemoteForDevice()
        {
            Type deviceType = GetRemoteType();
            if (deviceType != null)
            {
                _device.remoteType = deviceType;
                IRemoteControls remote = (IRemoteControls)Activator.CreateInstance(deviceType);

                // Stored inputs are also kept on _device.storedInputs so DeviceConfigPage receives
                // them with the device.
                List<DeviceInputRelation> storedInputs = await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>().Where(d => d.deviceId == _device.deviceRelationID).ToListAsync();
                _device.storedInputs = storedInputs;
                foreach (DeviceInputRelation input in storedInputs)
                {
                    // Finds the remote's control element whose commandName matches the stored one
                    // and replaces it with the saved element. This way the configuration page
                    // shows the saved values rather than the defaults.
                    String key = remote.GetControlElements().Where(e => e.Value.commandName == input.controlElement.commandName).First().Key;
                    remote.GetControlElements()[key] = DeviceHelper.GetControlElement(_device, input);
                }

                _navigationListener.ChangePage(new DeviceConfigPage(remote, _device), true);
            }
            else
            {
                // Picking a type stores it on the device, opens the config page with a fresh
                // remote, and closes the popup. Cancel only closes the popup. This path does not
                // load stored inputs.
                await _navigationListener.DisplayModalDialog(new ChooserDialog<Type>(Strings.ChooseRemote, new List<Type>{ typeof(PDiDali), typeof(PDiDaliC), typeof(PDiMDi), typeof(PDiMDiFlat), typeof(PDiMDiMic), typeof(PDiPlus), typeof(PDiUser), typeof(DaliPlus), typeof(MobilRci), typeof(MobilRciM), typeof(MobilIsabelle), typeof(XLightControlTW), typeof(XLightControl) },
                    t =>
                    {
                        _device.remoteType = t;
                        _navigationListener.ChangePage(new DeviceConfigPage((IRemoteControls)Activator.CreateInstance(t), _device), true);
                        PopupNavigation.Instance.PopAsync(true);
                    },
                    () => PopupNavigation.Instance.PopAsync(true)));
            } 
        }

        /// <summary>
        /// Returns the device's stored remote type when one is set. Otherwise it tries each remote
        /// class's IsSupported with the "artikelnummer" attribute value, in the fixed order below,
        /// and the first match wins. If none match, it returns null. Nothing is stored on the
        /// device here.
        /// </summary>
        private Type GetRemoteType()
        {
            Type deviceType = _device.remoteType;

            if (deviceType == null)
            {
                // Order matters if an article number is supported by more than one class. For
                // example, PDiMDiMic is tried before PDiMDiFlat, although the chooser lists them
                // the other way round.
                if (PDiDali.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(PDiDali);
                }
                else if (PDiDaliC.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(PDiDaliC);
                }
                else if (PDiMDi.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(PDiMDi);
                }
                else if (PDiMDiMic.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(PDiMDiMic);
                }
                else if (PDiMDiFlat.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(PDiMDiFlat);
                }
                else if (PDiPlus.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(PDiPlus);
                }
                else if (PDiUser.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(PDiUser);
                }
                else if (DaliPlus.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(DaliPlus);
                }
                else if (MobilRci.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(MobilRci);
                }
                else if (MobilRciM.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(MobilRciM);
                }
                else if (MobilIsabelle.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(MobilIsabelle);
                }
                else if (XLightControlTW.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(XLightControlTW);
                }
                else if (XLightControl.IsSupported(_device.attributes.Where(a => a.identifier.Equals("artikelnummer")).FirstOrDefault().value))
                {
                    deviceType = typeof(XLightControl);
                }
            }

            return deviceType;
        }

        /// <summary>
        /// Left empty: every tap handler on this page is attached in InitializeComponents.
        /// </summary>
        protected override void InitializeGestureCallbacks()
        {
            
        }
    }
}
