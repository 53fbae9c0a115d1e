/*
 * Hosts one content view on the bottom edge that the user drags sideways and that snaps to the
 * left, centre or right third on release. Touches reach the pan detector through the intercept
 * handler first, then through the touch handler until the touch ends. OnPan tracks the drag and
 * AlignContent animates the snap. An IME monitor slides the content mostly off the right edge
 * while the keyboard is shown, and restores the last snapped position when it closes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tizen.UI;
using Tizen.UI.Layouts;

namespace TaskBar
{
    internal class BottomPanel : AbsoluteLayout
    {
        private View _content;
        /// <summary>
        /// True from the moment the pan detector claims a touch until that touch's first point
        /// ends; while set, OnTouchEvent keeps feeding touches to the detector.
        /// </summary>
        private bool _isIntercepted;
        private PanGestureDetector _panGestureDetector = new PanGestureDetector();
        private Animation _animation = new Animation();
        private CancellationTokenSource? _cts;
        private ImeMonitor imeMonitor = new ImeMonitor();
        /// <summary>
        /// Set only when a pan starts with its X strictly between the content's left and right
        /// edges; only then do Continuing updates move the content.
        /// </summary>
        private bool _isGrabed;
        /// <summary>
        /// Proportional horizontal position of the content, 0 for left, 0.5 for centre and 1 for
        /// right; it starts at 1 to match the position the Content setter gives.
        /// </summary>
        private float _align = 1.0f;
        public BottomPanel()
        {
            this.TouchEvent += OnTouchEvent;
            this.InterceptTouchEvent += OnInterceptTouchEvent;
            _panGestureDetector.Detected += OnPan;
            _panGestureDetector.Direction = PanGestureDirection.Horizontal;
            // Every state change re-reads the IME state: Show or WillShow hides the content, and
            // any other state shows it again.
            imeMonitor.ImeStateChanged += (s, e) => 
            {
                if (imeMonitor.IsImeVisible)
                    HideContent();
                else
                    ShowContent();
            };
        }

        private async void OnPan(object? sender, PanGestureDetectedEventArgs e)
        {
            if (Content == null) return;

            if (e.Gesture.State == GestureState.Started)
            {
                _cts?.Cancel();
                (Content as TaskbarContent)?.ShowHandle(false);
                var bounds = Content.Bounds;
                if (bounds.Left < e.Gesture.Position.X)
                {
                    if (e.Gesture.Position.X < bounds.Right)
                    {
                        _isGrabed = true;
                        _animation.Clear();
                        _animation.AnimateTo(
                            Content,
                            AnimatablePropertyValue.CreateCornerRadiusValue(new CornerRadius(20.Dp(), 20.Dp(), 0, 0)),
                            0, 100);
                        _animation.Play();
                    }
                }
            }
            else if (_isGrabed && e.Gesture.State == GestureState.Continuing)
            {
                Content.X += e.Gesture.ScreenDisplacement.X;
                Content.X = Math.Max(Content.X, 0f);
                Content.X = Math.Min(Content.X, Width - Content.Width);
                var x = Content.Bounds.Center.X;
                // Divides the centre by a third of the width, truncates, and halves the index:
                // with Width 900, a centre at 450 gives 1.5, truncated to 1, so 0.5; a centre at
                // 200 gives 0, and one at 700 gives 2, so 1.
                _align= ((int)(x / (Width / 3)))*0.5f;
            }
            else
            {
                // Reached when the gesture finishes or is cancelled, and also for Continuing
                // updates of a drag that did not start over the content, each of which re-snaps.
                _isGrabed = false;
                AlignContent(_align);
                // With the keyboard still up, the snapped content stays for 3000 ms and is then
                // hidden, unless a new drag start cancels the wait or the keyboard has closed.
                if (imeMonitor.IsImeVisible)
                {
                    _cts = new CancellationTokenSource();
                    try
                    {
                        await Task.Delay(3000, _cts!.Token);
                        if (imeMonitor.IsImeVisible)
                            HideContent();
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            }
        }

        private void AlignContent(float align)
        {
            var position = Content!.X;
            // Applying the proportional bounds and forcing a layout leaves the target in
            // Content.X, and the input region is set to these final bounds before X is put back
            // and the slide begins.
            Content.LayoutBounds(align, 0.5f);
            UpdateLayout();
            UpdateInputRegion();

            var targetPosition = Content.X;
            _animation.Clear();
            // The corner facing the screen edge stays square: right alignment rounds only the
            // top-left corner, left alignment only the top-right, and centre both.
            CornerRadius cornerRadius = align switch
            {
                > 0.5f => new CornerRadius(20.Dp(), 0, 0, 0),
                < 0.5f => new CornerRadius(0, 20.Dp(), 0, 0),
                _ => new CornerRadius(20.Dp(), 20.Dp(), 0, 0),
            };

            _animation.AnimateTo(
                Content,
                AnimatablePropertyValue.CreateCornerRadiusValue(cornerRadius),
                0, 100);
            _animation.AnimateTo(
                Content,
                AnimatablePropertyValue.CreatePositionValue(targetPosition, 0),
                0, 100);

            Content.X = position;
            _animation.Play();
        }

        private void OnInterceptTouchEvent(object? sender, TouchEventArgs e)
        {
            _isIntercepted = _panGestureDetector.HandleEvent(this, e.Touch);
            if (_isIntercepted)
                _panGestureDetector.CancelOtherGestureDetectors();

            e.Handled = _isIntercepted;
        }

        private void OnTouchEvent(object? sender, TouchEventArgs e)
        {
            if (e.Handled) return;

            if (_isIntercepted)
            {
                _panGestureDetector.HandleEvent(sender as View, e.Touch);
                if (e.Touch[0].State == TouchState.Ended)
                    _isIntercepted = false;
            }
        }

        public void UpdateInputRegion()
        {
            var bounds = Content.ScreenScaledBounds();
            Window.Default.SetInputRegion(bounds);
        }

        public View? Content
        {
            get => _content;
            set
            {
                if (_content != null)
                    base.Remove(_content);
                _content = value;

                if (_content != null)
                {
                    _content.LayoutBounds(1, 0.5f).LayoutFlags(AbsoluteLayoutFlags.All);
                    base.Add(_content);
                }
            }
        }

        public void HideContent()
        {
            if (Content == null) return;
            // Leaves a quarter of the content on screen: with Width 1000 and a 400-wide content, X
            // is 1000 - 100 = 900.
            var position = Width - Content.Width / 4;
            Content.X = position;
            UpdateInputRegion();
            _animation.Clear();
            _animation.AnimateTo(
                Content,
                AnimatablePropertyValue.CreateCornerRadiusValue(new CornerRadius(20.Dp(), 20.Dp(), 0, 0)),
                0, 100);
            _animation.AnimateTo(
                Content,
                AnimatablePropertyValue.CreatePositionValue(position, 0),
                0, 100
                );
            _animation.Play();
            (Content as TaskbarContent)?.ShowHandle(true);
        }
        public void ShowContent()
        {
            if (Content == null) return;
            // Reuses the last snapped alignment, so the content returns to where the user left it.
            AlignContent(_align);
            (Content as TaskbarContent)?.ShowHandle(false);
        }
    }
}
