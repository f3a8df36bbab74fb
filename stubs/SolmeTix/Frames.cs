// Stand-in for the SolmeTix framework: the frames a page and its items are made of.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SolmeTix
{
    /// <summary>
    /// A frame that controllers extend by parts, looked up by the type they were added under.
    /// </summary>
    public interface IExtendableFrame
    {
        void ExtendBy<T>(T part);
        bool Is<T>();
        T As<T>() where T : class;
        event Action<Type, object> Extended;
    }

    public class ExtendableFrame : IExtendableFrame
    {
        private readonly Dictionary<Type, object> _parts = new Dictionary<Type, object>();

        public event Action<Type, object> Extended;

        public void ExtendBy<T>(T part)
        {
            _parts[typeof(T)] = part;
            Extended?.Invoke(typeof(T), part);
        }

        public bool Is<T>() => _parts.ContainsKey(typeof(T));

        public T As<T>() where T : class => _parts.TryGetValue(typeof(T), out var part) ? (T)part : null;
    }

    public interface IPageVM : IExtendableFrame, INotifyPropertyChanged
    {
        bool Active { get; }
    }

    public class PageVM : ExtendableFrame, IPageVM
    {
        private bool _active;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Active
        {
            get => _active;
            set
            {
                if (_active == value)
                    return;
                _active = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Active)));
            }
        }
    }

    public class IndicatorFrame
    {
        public bool IsShown { get; private set; }

        public void ShowIndicator() => IsShown = true;

        public void HideIndicator() => IsShown = false;
    }

    /// <summary>
    /// A command the view shows as a button or a view; it stays hidden while any tag hides it.
    /// </summary>
    public class CommandFrame
    {
        private readonly HashSet<string> _hidingTags = new HashSet<string>();

        public Action Execute { get; set; }

        public bool IsVisible => _hidingTags.Count == 0;

        public void ShowAndEnable(string tag = "") => _hidingTags.Remove(tag);

        public void Hide(string tag = "") => _hidingTags.Add(tag);
    }

    public class ValueFrame<T>
    {
        private T _value;

        public event Action ValueChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                ValueChanged?.Invoke();
            }
        }
    }

    public class VirtuallyScrollableFrame
    {
        public bool Enabled { get; set; }

        public bool IsLoadingNextPage { get; private set; }

        public event Action NextPageRequested;

        /// <summary>
        /// Called by the view when the list is scrolled to its end.
        /// </summary>
        public void RequestNextPage()
        {
            IsLoadingNextPage = true;
            NextPageRequested?.Invoke();
        }

        public void CompleteLoadingNextPage(bool hasNewItems) => IsLoadingNextPage = false;
    }

    public class ListFrame<T> : ExtendableFrame
    {
        private const string EmptySourceTag = nameof(EmptySourceTag);
        private ObservableCollection<T> _dataSource = new ObservableCollection<T>();
        private CommandFrame _emptySourceFrame;

        public Func<T, string> GetItemStyleType { get; set; }

        public Action<T> ItemClick { get; set; }

        public ObservableCollection<T> DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource.CollectionChanged -= OnDataSourceChanged;
                _dataSource = value;
                _dataSource.CollectionChanged += OnDataSourceChanged;
                UpdateEmptySourceFrame();
            }
        }

        public ListFrame()
        {
            _dataSource.CollectionChanged += OnDataSourceChanged;
        }

        /// <summary>
        /// The frame is shown while the source is empty and hidden otherwise.
        /// </summary>
        public void AttachEmptySourceFrame(CommandFrame frame)
        {
            _emptySourceFrame = frame;
            UpdateEmptySourceFrame();
        }

        public ListFrame<T> WithVirtualScrolling()
        {
            if (!Is<VirtuallyScrollableFrame>())
                ExtendBy(new VirtuallyScrollableFrame());
            return this;
        }

        public VirtuallyScrollableFrame AsVirtuallyScrollable() => As<VirtuallyScrollableFrame>();

        private void OnDataSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateEmptySourceFrame();

        private void UpdateEmptySourceFrame()
        {
            if (_emptySourceFrame == null)
                return;
            if (_dataSource.Count == 0)
                _emptySourceFrame.ShowAndEnable(EmptySourceTag);
            else
                _emptySourceFrame.Hide(EmptySourceTag);
        }
    }
}
