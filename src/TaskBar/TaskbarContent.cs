/*
 * Builds the taskbar's visible panel: a half-transparent black box holding a hidden handle image
 * and a horizontal row with a back button and a home button. BottomPanel shows the handle while
 * the panel is pushed aside and hides it otherwise.
 */
using System;
using Tizen.Applications;
using Tizen.NUI.WindowSystem;
using Tizen.UI;
using Tizen.UI.Layouts;

namespace TaskBar
{
    internal class TaskbarContent : AbsoluteLayout
    {
        /// <summary>
        /// Keyboard-type generator used to inject the back key.
        /// </summary>
        private InputGenerator _inputGenerator;
        private ImageView _handle;
        public TaskbarContent()
        {
            _inputGenerator = new InputGenerator(InputGenerator.DeviceType.Keyboard);
            // Only the top-left corner is rounded, matching the right-hand position BottomPanel
            // gives new content; BottomPanel animates the corners whenever the panel moves.
            CornerRadius = new CornerRadius(20.Dp(), 0, 0, 0);
            BackgroundColor = Color.Black.WithAlpha(0.5f);
            // The handle starts hidden, and Self stores the image in _handle so that ShowHandle
            // can toggle it later.
            Add(new ImageView()
            {
                DesiredHeight = 35.Dp(),
                DesiredWidth = 35.Dp(),
                ResourceUrl = "images/dark/more.png",
                SynchronousLoading = true,
                IsVisible=false
            }.Margin(10.Dp(),10.Dp()).Self(out _handle));

            var linearLayout = new HStack()
            {
                Spacing = 20.Dp(),
                Children =
                {
                    new IconButton(new ImageView()
                    {
                        DesiredHeight = 35.Dp(),
                        DesiredWidth = 35.Dp(),
                        ResourceUrl = "images/dark/back.png",
                        SynchronousLoading = true,
                    }.Margin(4.Dp(),4.Dp()))
                    {
                        CornerRadius = 20.Dp(),
                        ClickedCommand = (_, _) =>
                        {
                            // Back sends the XF86Back key through the keyboard-type generator
                            // rather than acting on any application directly.
                            _inputGenerator.GenerateKey("XF86Back", 1);
                            _inputGenerator.GenerateKey("XF86Back", 0);
                        }
                    },
                    new IconButton(new ImageView()
                    {
                        DesiredHeight = 35.Dp(),
                        DesiredWidth = 35.Dp(),
                        ResourceUrl = "images/dark/home.png",
                        SynchronousLoading = true,
                    }.Margin(4.Dp(),4.Dp()))
                    {
                        CornerRadius = 20.Dp(),
                        ClickedCommand = (_, _) =>
                        {
                            // Home asks the platform to launch the home-screen application with
                            // the main operation.
                            AppControl appControl = new AppControl()
                            {
                                ApplicationId = "org.tizen.homescreen",
                                Operation = AppControlOperations.Main,
                            };
                            try
                            {
                                AppControl.SendLaunchRequest(appControl);
                            }
                            catch (Exception ex)
                            {
                                // Launch failures are logged and swallowed, so a failed request
                                // never escapes the click handler.
                                Tizen.Log.Error("TaskBar", $"Home Error : {ex.Message}");
                            }
                        }
                    },
                }
            };
            // Side margins of 10 dp inset the button row from the panel's edges.
            this.Add(linearLayout.LayoutFlags().LayoutBounds().Margin(10.Dp(), 0, 10.Dp(), 0));
        }

        public void ShowHandle(bool isVisible)
        {
            _handle.IsVisible = isVisible;
        }
    }
}
