/*
 * Shows a picker with add, remove and info icons beside it, and keeps a list of BaseModel objects
 * whose order matches the picker's name strings, so one SelectedIndex addresses both. SetItems
 * replaces both lists and selects the last entry, while AddItem and RemoveItem change both
 * together. The OnTap methods attach a colour-fade tap recognizer and the caller's recognizer to
 * an icon container. The picker's width is capped near half the screen, and it is enabled only
 * while it holds items.
 */
using BridgeApp.Model;
using BridgeApp.Resources.Values;
using BridgeApp.Transformations;
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BridgeApp.View.Controls
{
    public partial class DropDownControl : ContentView
    {
        /// <summary>
        /// Runs on every selection change, including the one SetItems makes when it selects the
        /// last item.
        /// </summary>
        public Action ElementAction;
        /// <summary>
        /// Set in OnChildMeasureInvalidated and read by LimitPickerWidth as the width cap.
        /// </summary>
        private double _pickerWidth;
        /// <summary>
        /// Must stay index-aligned with ItemPicker.Items, because GetSelectedItem reads it by the
        /// picker's SelectedIndex.
        /// </summary>
        private List<BaseModel> _items = new List<BaseModel>();

        public DropDownControl(string name, bool hasInfo)
        {
            InitializeComponent();

            AddIcon.Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_circle_add.svg");
            RemIcon.Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_circle_rem.svg");
            InfoIcon.Source = ResourceProvider.GetInstance().GetSvgImageFromRes("ic_info.svg");

            // Opacity 0 hides the info icon but leaves it in the layout.
            InfoIcon.Opacity = hasInfo ? 1 : 0;
            // Stays disabled until SetItems or AddItem supplies entries.
            ItemPicker.IsEnabled = false;

            ItemPicker.Title = name;
            ItemPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
            ItemPicker.PropertyChanged += LimitPickerWidth;
            ItemPicker.SelectedIndexChanged += SelectedIndexChanged;

            LimitPickerWidth(this, new PropertyChangedEventArgs(Picker.SelectedIndexProperty.PropertyName));
        }

        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            ElementAction?.Invoke();

            // Sets the enabled state again from the picker's own entry count after each selection
            // change.
            if (ItemPicker.Items?.Count > 0)
                ItemPicker.IsEnabled = true;
            else
                ItemPicker.IsEnabled = false;
        }

        /// <summary>
        /// Each flag only picks between the normal and the disabled SVG; the tap recognizers are
        /// left as they are.
        /// </summary>
        public void updateIcons(bool isAddEnabled, bool isRemoveEnabled, bool isInfoEnabled)
        {
            ResourceProvider resProvider = ResourceProvider.GetInstance();

            AddIcon.Source = isAddEnabled ? resProvider.GetSvgImageFromRes("ic_circle_add.svg") : resProvider.GetSvgImageFromRes("ic_circle_add_disabled.svg");
            RemIcon.Source = isRemoveEnabled ? resProvider.GetSvgImageFromRes("ic_circle_rem.svg") : resProvider.GetSvgImageFromRes("ic_circle_rem_disabled.svg");
            InfoIcon.Source = isInfoEnabled ? resProvider.GetSvgImageFromRes("ic_info.svg") : resProvider.GetSvgImageFromRes("ic_info_disabled.svg");
        }

        protected override void OnChildMeasureInvalidated()
        {
            // For example, a screen width of 400 gives a cap of 400 / 2 - 48 = 152.
            _pickerWidth = ResourceProvider.GetInstance().ScreenWidth / 2 - 48;
            ItemPicker.WidthRequest = _pickerWidth;
            base.OnChildMeasureInvalidated();
        }

        private void LimitPickerWidth(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(Picker.WidthProperty.PropertyName))
            {
                // Only shrinks a measured width that is too large; a narrower picker is left
                // unchanged.
                if (ItemPicker.Width > _pickerWidth)
                    ItemPicker.WidthRequest = _pickerWidth;
            }
            else if (e.PropertyName.Equals(Picker.ItemsSourceProperty.PropertyName))
            {
                ItemPicker.IsEnabled = _items.Count > 0;
            }
        }

        public bool ActiveSelection()
        {
            // SelectedIndex is -1 when nothing is selected, so both an empty list and no selection
            // give false.
            return (_items?.Count ?? 0) > 0 && ItemPicker.SelectedIndex > -1;
        }

        public BaseModel GetSelectedItem()
        {
            if (ItemPicker.SelectedIndex > -1)
                return _items[ItemPicker.SelectedIndex];
            return null;
        }

        public void OnTapAdd(TapGestureRecognizer action)
        {
            // Clearing first keeps repeated calls from stacking handlers; the fade recognizer is
            // added before the caller's.
            AddContainer.GestureRecognizers.Clear();
            AddContainer.GestureRecognizers.Add(AddTouchEffect(AddIcon, Colors.IconGray, Colors.OBDAVORed));
            AddContainer.GestureRecognizers.Add(action);
        }

        public void OnTapRemove(TapGestureRecognizer action)
        {
            RemContainer.GestureRecognizers.Clear();
            RemContainer.GestureRecognizers.Add(AddTouchEffect(RemIcon, Colors.IconGray, Colors.OBDAVORed));
            RemContainer.GestureRecognizers.Add(action);
        }

        public void OnTapInfo(TapGestureRecognizer action)
        {
            InfoContainer.GestureRecognizers.Clear();
            InfoContainer.GestureRecognizers.Add(AddTouchEffect(InfoIcon, Colors.OBDAVORed, Colors.HeaderGray));
            InfoContainer.GestureRecognizers.Add(action);
        }

        private TapGestureRecognizer AddTouchEffect(SvgCachedImage image, String from, String to, bool hightlight = false)
        {
            return new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Each tap builds a new transformation, passing the highlight flag through
                    // unchanged.
                    ColorFadeTransformation transformation = new ColorFadeTransformation(image, from, to, hightlight);
                    transformation.Start();
                })
            };
        }

        public long SetItems<T>(List<T> items) where T : BaseModel
        {
            long last = BaseModel.NOID;
            // Copies the caller's list, so later changes to that list do not reach the control.
            _items = new List<T>(items).Cast<BaseModel>().ToList();

            lock (ItemPicker.Items)
            {
                // Detaching the handler while clearing keeps ElementAction from firing for the
                // emptied picker.
                ItemPicker.SelectedIndexChanged -= SelectedIndexChanged;
                ItemPicker.Items.Clear();
                ItemPicker.SelectedIndexChanged += SelectedIndexChanged;
            }

            lock (ItemPicker.Items)
            {
                foreach (BaseModel item in _items)
                {
                    ItemPicker.Items.Add(item.name);
                }

                if (ItemPicker.Items.Count > 0)
                {
                    // With three items the index becomes 2 and the third item's id is returned;
                    // with none, NOID is returned.
                    ItemPicker.SelectedItem = ItemPicker.Items.Last();
                    ItemPicker.SelectedIndex = ItemPicker.Items.Count() - 1;
                    last = _items.ElementAt(ItemPicker.SelectedIndex).id;
                }
            }

            ItemPicker.IsEnabled = _items.Count > 0;
            return last;
        }

        public void AddItem(BaseModel item)
        {
            _items?.Add(item);
            // Adds the name to the picker even when _items is null.
            ItemPicker.Items.Add(item.name);
            ItemPicker.IsEnabled = true;
        }

        public void RemoveItem(BaseModel item)
        {
            _items?.Remove(item);

            // Entries are matched by name text, not by position, so with duplicate names the first
            // matching entry is the one removed.
            if (ItemPicker.Items.Contains(item.name))
                ItemPicker.Items.Remove(item.name);

            ItemPicker.IsEnabled = _items.Count > 0;
        }

        public List<BaseModel> GetItems()
        {
            // Returns the live list, so changes made through it are not reflected in the picker.
            return _items;
        }

        public BaseModel GetItem(long id)
        {
            // Find returns null when no item has the id.
            return _items.Find(m => m.id == id);
        }
    }
}
