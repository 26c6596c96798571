// Stand-in for FluidKit's TransitionPresenter: shows one of its children at a time and switches
// between them by name (with a fade where a Transition is set), optionally looping.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LANTAVO.Desktop.Components.FluidKit
{
    public class TransitionPresenter : ItemsControl
    {
        private DispatcherTimer _loopTimer;

        static TransitionPresenter()
        {
            // Children are stacked in one cell; before the first transition the last one is on top.
            ItemsPanelProperty.OverrideMetadata(typeof(TransitionPresenter),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)))));
        }

        public TransitionPresenter()
        {
            RestDuration = new Duration(TimeSpan.FromSeconds(3));
            Loaded += (s, e) => StartLoop();
            Unloaded += (s, e) => StopLoop();
        }

        /// <summary>Pause between two automatic transitions when IsLooped.</summary>
        public Duration RestDuration { get; set; }

        /// <summary>True cycles through the children while the presenter is loaded.</summary>
        public bool IsLooped { get; set; }

        /// <summary>The effect used to bring a child in; null switches at once.</summary>
        public Transition Transition { get; set; }

        /// <summary>The child shown by the last transition.</summary>
        public FrameworkElement NextChild { get; private set; }

        public event EventHandler BeforeTransition;

        public event EventHandler TransitionCompleted;

        /// <summary>
        /// Shows the child named toName in place of the one named fromName (which may be empty).
        /// </summary>
        public void ApplyTransition(string fromName, string toName)
        {
            var to = Children().FirstOrDefault(c => c.Name == toName);
            if (to != null)
            {
                Show(to);
            }
        }

        private FrameworkElement[] Children()
        {
            return Items.OfType<FrameworkElement>().ToArray();
        }

        private void Show(FrameworkElement to)
        {
            var handler = BeforeTransition;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            foreach (var child in Children())
            {
                child.Visibility = child == to ? Visibility.Visible : Visibility.Collapsed;
            }
            NextChild = to;

            if (Transition == null)
            {
                OnTransitionCompleted();
                return;
            }
            var fade = new DoubleAnimation(0, 1, Transition.Duration);
            fade.Completed += (s, e) => OnTransitionCompleted();
            to.BeginAnimation(OpacityProperty, fade);
        }

        private void OnTransitionCompleted()
        {
            var handler = TransitionCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void StartLoop()
        {
            if (!IsLooped || !RestDuration.HasTimeSpan)
            {
                return;
            }
            StopLoop();
            _loopTimer = new DispatcherTimer { Interval = RestDuration.TimeSpan };
            _loopTimer.Tick += (s, e) =>
            {
                var children = Children();
                if (children.Length < 2)
                {
                    return;
                }
                int index = Array.IndexOf(children, NextChild);
                Show(children[(index + 1) % children.Length]);
            };
            _loopTimer.Start();
        }

        private void StopLoop()
        {
            if (_loopTimer != null)
            {
                _loopTimer.Stop();
                _loopTimer = null;
            }
        }
    }

    /// <summary>
    /// Base of the transition effects; Duration is how long the incoming child takes to appear.
    /// </summary>
    public abstract class Transition
    {
        protected Transition()
        {
            Duration = new Duration(TimeSpan.FromMilliseconds(500));
        }

        public Duration Duration { get; set; }
    }

    /// <summary>
    /// The cube effect, drawn by this stand-in as a fade; Rotation is the side it turns to.
    /// </summary>
    public class CubeTransition : Transition
    {
        public Direction Rotation { get; set; }
    }

    public enum Direction
    {
        Left,
        Right,
        Up,
        Down
    }
}
