/*
 * A clickable wrapper around an icon image whose transparent background fades to half-opaque white
 * while pressed and back to transparent on release.
 */
using Tizen.UI;
using Tizen.UI.Components;
using Tizen.UI.Layouts;

namespace TaskBar
{
    internal class IconButton : Clickable
    {
        private Animation _animation;

        public IconButton(ImageView icon)
        {
            _animation = new Animation();
            BackgroundColor = Color.White.WithAlpha(0);
            Body = new AbsoluteLayout()
            {
                Children =
                {
                    icon.LayoutBounds().LayoutFlags()
                }
            };
        }

        protected override bool OnPressed(KeyDeviceClass device)
        {
            // Clearing first stops a fade still running from the previous press or release, so
            // only one fade runs at a time.
            _animation.Clear();
            _animation.AnimateTo(this, AnimatablePropertyValue.CreateBackgroundColorValue(Color.White.WithAlpha(0.5f)), 0, 100);
            _animation.Play();
            // The base handler still runs, so click handling is unchanged by the highlight.
            return base.OnPressed(device);
        }

        protected override bool OnReleased(KeyDeviceClass device)
        {
            _animation.Clear();
            _animation.AnimateTo(this, AnimatablePropertyValue.CreateBackgroundColorValue(Color.White.WithAlpha(0)), 0, 100);
            _animation.Play();
            return base.OnReleased(device);
        }
    }
}
