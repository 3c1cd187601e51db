// Stand-in for the CarouselView.FormsPlugin control (not served here): a Forms view that shows the item at
// Position, made from ItemTemplate with that item as its BindingContext, and follows the bound collection.
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation { Horizontal, Vertical }

    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowPosition());
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnPositionChanged());
        /// <summary>
        /// Orientation and the arrow and indicator settings below are only stored in this stub and
        /// change nothing on screen, unlike the plugin's control, which swipes along Orientation
        /// and draws arrows and page indicators when they are turned on.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal);
        public static readonly BindableProperty ShowArrowsProperty = BindableProperty.Create(nameof(ShowArrows), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty ArrowsTintColorProperty = BindableProperty.Create(nameof(ArrowsTintColor), typeof(Color), typeof(CarouselViewControl), Color.Default);
        public static readonly BindableProperty ArrowsBackgroundColorProperty = BindableProperty.Create(nameof(ArrowsBackgroundColor), typeof(Color), typeof(CarouselViewControl), Color.Default);

        object shownItem;

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public CarouselViewOrientation Orientation { get => (CarouselViewOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public bool ShowArrows { get => (bool)GetValue(ShowArrowsProperty); set => SetValue(ShowArrowsProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public Color ArrowsTintColor { get => (Color)GetValue(ArrowsTintColorProperty); set => SetValue(ArrowsTintColorProperty, value); }
        public Color ArrowsBackgroundColor { get => (Color)GetValue(ArrowsBackgroundColorProperty); set => SetValue(ArrowsBackgroundColorProperty, value); }

        public int Count
        {
            get
            {
                var count = 0;
                if (ItemsSource != null)
                    foreach (var _ in ItemsSource) count++;
                return count;
            }
        }

        object ItemAt(int index)
        {
            var i = 0;
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                    if (i++ == index) return item;
            return null;
        }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += OnCollectionChanged;
            ShowPosition();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                shownItem = null;
                Position = 0;
            }
            // Items inserted before the shown one move it to a higher index: the position follows the item.
            var index = 0;
            foreach (var item in ItemsSource)
            {
                if (Equals(item, shownItem) && index != Position)
                {
                    Position = index;
                    return;
                }
                index++;
            }
            ShowPosition();
        }

        void OnPositionChanged()
        {
            ShowPosition();
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = Position });
        }

        /// <summary>
        /// Only one view exists, for the item at Position, and it is rebuilt from ItemTemplate when
        /// that item changes. This stub has no swiping, so Position moves only when code or a
        /// binding sets it, while the plugin's control also changes it on a swipe.
        /// </summary>
        void ShowPosition()
        {
            var item = ItemAt(Position);
            if (item != null && Equals(item, shownItem) && Content != null)
                return;
            shownItem = item;
            if (item == null || ItemTemplate == null)
            {
                Content = null;
                return;
            }
            var view = (View)ItemTemplate.CreateContent();
            view.BindingContext = item;
            Content = view;
        }
    }
}
