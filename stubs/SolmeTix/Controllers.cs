// Stand-in for the SolmeTix framework: controllers, modules and the host's composition that binds
// them to a page.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using SolmeTix.SystemExtensions;

namespace SolmeTix
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class RunsBeforeAllAttribute : Attribute
    {
    }

    public abstract class Controller
    {
        internal abstract bool Fits(IPageVM page);
        internal abstract bool TryBind(IPageVM page);
        internal abstract void DoUnbind();
    }

    public abstract class FrameController<VM> : Controller
    {
        private readonly List<Action> _unsubscribers = new List<Action>();
        private CancellationTokenSource _tokenSource;

        public VM Frame { get; private set; }

        protected CancellationToken Token => _tokenSource?.Token ?? CancellationToken.None;

        protected virtual bool CanBind => true;

        internal virtual bool HasPart => true;

        protected virtual void Bind()
        {
        }

        protected virtual void Unbind()
        {
            foreach (var unsubscribe in _unsubscribers)
                unsubscribe();
            _unsubscribers.Clear();
            _tokenSource?.Cancel();
        }

        /// <summary>
        /// Cancels the token it replaces.
        /// </summary>
        protected void RecreateToken() => _tokenSource = _tokenSource.Recreate();

        protected void RunOnUIThread(Action action) => UIThread.Post(action);

        protected void SubscribeOnPropertyChanged(INotifyPropertyChanged source, string propertyName, Action action)
        {
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (e.PropertyName == propertyName)
                    action();
            };
            source.PropertyChanged += handler;
            _unsubscribers.Add(() => source.PropertyChanged -= handler);
        }

        protected void SubscribeOnValueChanged<T>(ValueFrame<T> frame, Action action)
        {
            frame.ValueChanged += action;
            _unsubscribers.Add(() => frame.ValueChanged -= action);
        }

        /// <summary>
        /// Runs the action each time the frame is later extended by a part of type T.
        /// </summary>
        protected void DoWhenFrameWillExtendedBy<T>(IExtendableFrame frame, Action<T> action) where T : class
        {
            Action<Type, object> handler = (type, part) =>
            {
                if (type == typeof(T))
                    action((T)part);
            };
            frame.Extended += handler;
            _unsubscribers.Add(() => frame.Extended -= handler);
        }

        internal override bool Fits(IPageVM page) => page is VM;

        internal override bool TryBind(IPageVM page)
        {
            Frame = (VM)page;
            if (!HasPart || !CanBind)
                return false;
            Bind();
            return true;
        }

        internal override void DoUnbind() => Unbind();
    }

    /// <summary>
    /// A controller that works on a part the page was extended by; it does not bind without it.
    /// </summary>
    public abstract class PartController<VM, PART> : FrameController<VM>
        where VM : IPageVM
        where PART : class
    {
        protected PART Part => Frame.As<PART>();

        internal override bool HasPart => Part != null;
    }

    public abstract class PartBindingController<VIEW, VM, PART> : PartController<VM, PART>
        where VIEW : class
        where VM : IPageVM
        where PART : class
    {
    }

    public interface ICompositionBatch
    {
        void RegisterController<T>(Func<T> factory) where T : Controller;
    }

    public abstract class Module
    {
        public abstract void RegisterServices(ICompositionBatch batch);
    }

    /// <summary>
    /// The host's part: binds the registered controllers to one page, [RunsBeforeAll] ones first,
    /// the rest in registration order.
    /// </summary>
    public class Composition : ICompositionBatch
    {
        private readonly List<Func<Controller>> _factories = new List<Func<Controller>>();
        private readonly List<Controller> _bound = new List<Controller>();

        public void RegisterController<T>(Func<T> factory) where T : Controller => _factories.Add(() => factory());

        public void Bind(IPageVM page)
        {
            // OrderBy is stable, so each group keeps the registration order.
            var controllers = _factories.Select(create => create()).Where(controller => controller.Fits(page))
                .OrderBy(controller => !controller.GetType().IsDefined(typeof(RunsBeforeAllAttribute), true)).ToList();
            foreach (var controller in controllers)
            {
                if (controller.TryBind(page))
                    _bound.Add(controller);
            }
        }

        public void Unbind()
        {
            foreach (var controller in _bound)
                controller.DoUnbind();
            _bound.Clear();
        }
    }
}
