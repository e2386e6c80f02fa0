/*
 * Lists all stored projects with a search bar, an empty-state label and a floating button for
 * adding a project. InitializeComponents creates the list, its item template and the button and
 * starts a first load, and BuildView then arranges them inside a frame. RefreshList reloads the
 * Project table into both _projects and the list. It runs when the page appears, after a project
 * is created and after one is deleted. Tapping an item opens its detail page, a long press asks
 * whether to delete it, and typing in the search bar filters the list by name through OnFilter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BridgeApp.Database;
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.View.Controls;
using BridgeApp.View.DialogPages;
using BridgeApp.View.ItemTemplates;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridgeApp.View.Pages
{
    // Displays the available projects
    public class ProjectListPage : BaseContentPage
    {
        private ListView _projectsList;
        private Label _emptyView;
        private FloatingActionButton _fab;

        private CustomSearchBar _searchBar;

        /// <summary>
        /// Holds the result of the last RefreshList and stays null until the first load finishes.
        /// OnFilter replaces the list's ItemsSource without touching this field, so the field keeps
        /// the last unfiltered load.
        /// </summary>
        private List<Project> _projects;

        /// <summary>
        /// Its Connection serves every query, insert and delete on this page.
        /// </summary>
        private DBConnector<Project> connector = DBConnector<Project>.GetInstance();

        public ProjectListPage() : base(false)
        {
        }

        protected override void BuildView()
        {
            // Three equal star columns; the button goes into the third, so it sits in the right
            // third of the bottom row.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                }
            };
            
            grid.Children.Add(_fab, 2, 0);
            ScrollViewEnabled = false;

            // On iOS the frame has no margin; elsewhere it is inset 16 on both sides and 48 from
            // the top. InputTransparent is true only on Android.
            var frame = new Frame
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasShadow = false,
                Padding = Padding = new Thickness(0),
                BackgroundColor = _resProvider.GetColor(Colors.SolidWhite),
                OutlineColor = _resProvider.GetColor(Colors.FrameShadow),
                CornerRadius = 0f,
                Margin = ResourceProvider.iOS ? new Thickness(0) : new Thickness(16, 48, 16, 0),
                InputTransparent = ResourceProvider.Android
            };

            frame.Content = new StackLayout
            {
                Spacing = 0,
                Margin = 1,
                Children =
                {
                    new Grid
                    {
                        // The list and the empty label share one grid cell, so the label is drawn
                        // over the list whenever it is visible.
                        Children =
                        {
                            _projectsList,
                            _emptyView
                        }
                    },
                    grid
                }
            };

            Content = WrapInViewContainer(frame, scroll: true);
        }

        protected override string GetTitle()
        {
            return Strings.Projects;
        }

        protected override void InitializeBottomBar()
        {
            DefaultBottomBarInitialization();
        }

        protected override void InitializeOptionsMenu()
        {
            _searchBar = new CustomSearchBar();
            _actionBar.AddActionBarItem(_searchBar);
            _searchBar.OnFilter += OnFilter;
        }

        private void OnFilter(object sender, TextChangedEventArgs e)
        {
            // The work is posted to the main thread because it changes the list view. The lambda
            // is async, so the table queries are awaited rather than blocking.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                _projectsList.BeginRefresh();
                // Example: "b" lists every project, while "Br" lists projects whose name contains
                // "br" in any letter case, because both the name and the typed text are
                // lowercased.
                if (e.NewTextValue.Length < 2) // If only one letter has been typed, show all
                {
                    _projectsList.ItemsSource =  await connector.Connection.Table<Project>().ToListAsync();
                }
                else
                {
                    _projectsList.ItemsSource =  await connector.Connection.Table<Project>().Where(p => p.name.ToLower().Contains(e.NewTextValue.ToLower()))
                        .ToListAsync();
                }
               _projectsList.EndRefresh();
            });
        }

        /// <summary>
        /// Pressing back while the search bar is open closes the search bar and returns true, so
        /// the page stays; otherwise the base class handles back.
        /// </summary>
        public override bool OnNavigateBack(bool callHome = false)
        {
            if (_searchBar.IsActive)
            {
                _searchBar.ToggleSearchBar();
                return true;
            }
            return base.OnNavigateBack(callHome);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reloads without the refresh indicator each time the page appears, so changes made on
            // other pages show up here.
            await RefreshList(false);
        }

        protected override void InitializeComponents()
        {
            // Example: with a screen height of 800 and an action bar of 56, the list requests 800
            // - 192 - 56 = 552.
            _projectsList = new DefaultListView(ListViewCachingStrategy.RecycleElement)
            {
                HeightRequest = _resProvider.ScreenHeight - 192 - _resProvider.GetDimen(Dimensions.ActionBarHeight)
            };
            var itemTemplate = new ProjectItemTemplate(false);
            itemTemplate.OnTap += OnProjectSelected;
            itemTemplate.OnLongPress += OnDeleteProject;
            _projectsList.ItemTemplate = itemTemplate.GetTemplate();
            
            // Both item events run the same check on whether the empty label should show.
            _projectsList.ItemAppearing += CollectionChanged;
            _projectsList.ItemDisappearing += CollectionChanged;
            // Not awaited. _projectsList is already assigned, which RefreshList needs, and
            // indicate is false, so no refresh indicator appears.
            RefreshList(false);

            _emptyView = new Label
            {
                Text = string.Format(Strings.EmptyText, Strings.Projects),
                TextColor = _resProvider.GetColor(Colors.PrimaryTextColor),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 8)
            };

            _fab = new FloatingActionButton
            {
                Title = Strings.ADD_PROJECT,
                Icon = _resProvider.GetSvgImageFromRes("ic_fab_add.svg")
            };

            // Creates a project and, when CreateProject returns true, opens the detail page for
            // the last entry of the reloaded _projects list.
            _fab.SetOnTapListener(new OnTapListener(async () =>
            {
                if (await CreateProject())
                {
                    lock (_navigationListener)
                    {
                        _navigationListener.ChangePage(new ProjectDetailPage(_projects[_projects.Count - 1]), true);
                    }
                }
            }));
        }
        
        private void CollectionChanged(object sender, ItemVisibilityEventArgs e)
        {
            // Reads _projects rather than the list's ItemsSource, so a search that finds no
            // projects leaves the label unchanged.
            if(_projects.Count == 0)
                _emptyView.IsVisible = true;
            else
            {
                _emptyView.IsVisible = false;
            }
        }

        private async Task<bool> CreateProject()
        {
            var newProject = new Project
            {
                name = Strings.NewProject,
                description = Strings.ProjectDescription
            };
            // The list is reloaded before returning, so _projects already contains the new row
            // when the caller reads it. Success means InsertAsync returned zero or more.
            int id = await connector.Connection.InsertAsync(newProject);
            await RefreshList(true);
            return id >= 0;
        }

        /// <summary>
        /// indicate chooses whether the list shows its refresh indicator while the Project table is
        /// read; the method returns true on every path.
        /// </summary>
        private async Task<bool> RefreshList(bool indicate = true)
        {
            if (indicate)
                _projectsList.BeginRefresh();
            _projects = await connector.Connection.Table<Project>().ToListAsync();
            _projectsList.ItemsSource = _projects;
            if (indicate)
                _projectsList.EndRefresh();
            return true;
        }
        
        private async void OnProjectSelected(object cell)
        {
            // A cell whose binding context is not a Project yields NOID. Taps are ignored for a
            // negative id and while any popup is open.
            var id = (cell as ViewCell)?.BindingContext is Project project ? project.id : BaseModel.NOID; // null check
            if (id < 0 || PopupNavigation.Instance.PopupStack.Count > 0)
                return;
            // Loads the project again by id, so the detail page gets the stored row rather than
            // the item bound to the list.
            var storedProject = await connector.Connection.GetAsync<Project>(id);
            lock (_navigationListener)
            {
                _navigationListener.ChangePage(new ProjectDetailPage(storedProject), true);
            }
        }
        
        private void OnDeleteProject(object cell)
        {
            var id = (cell as ViewCell)?.BindingContext is Project project ? project.id : BaseModel.NOID; // null check
            // The name falls back to an empty string when the cell holds no Project.
            var name = (cell as ViewCell)?.BindingContext is Project p ? p.name : string.Empty; // null check
            if (id < 0 || PopupNavigation.Instance.PopupStack.Count > 0)
                return;
            lock (_navigationListener)
            {
                // If the text contains "[project]", the name replaces that placeholder; otherwise
                // the name is put in front. Example: "Delete [project]?" with "Bridge A" gives
                // "Delete Bridge A?".
                var question = name + Strings.ProjectDeleteQuestion;
                if (Strings.ProjectDeleteQuestion.Contains("[project]"))
                {
                    question = Strings.ProjectDeleteQuestion.Replace("[project]", name);
                }
                // Confirming deletes the row, reloads the list and closes the popup; cancelling
                // only closes the popup.
                _navigationListener.DisplayModalDialog(
                    new OkCancelDialog(question, async () =>
                    {
                        await connector.Connection.DeleteAsync<Project>(id);
                        await RefreshList(true);
                        await PopupNavigation.Instance.PopAsync();
                    }, async () =>
                    {
                        await PopupNavigation.Instance.PopAsync();
                    })
                );
            } 
        }

        protected override void InitializeGestureCallbacks()
        {
            
        }
    }
}
