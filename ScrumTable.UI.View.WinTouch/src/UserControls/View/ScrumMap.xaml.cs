/*
 * Code-behind for the navigation map page. Unity injects the container and the view model through
 * the [Dependency] properties after construction. Navigation buttons are matched to a
 * NavigationTarget by their element name and passed to the view model's navigation controller. The
 * log-out button and the radio button disconnect the scrum data. The logo handlers open web pages
 * in an external process. On every scroll change the scroll viewer gets a new horizontal opacity
 * mask, so its faded edges follow the scroll position.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Unity;
using Microsoft.Surface.Presentation.Controls;
using ScrumTable.UI.ViewModel.Controller;
using ScrumTable.UI.ViewModel.View;

namespace ScrumTable.UI.View.WinTouch.UserControls.View
{
    /// <summary>
    /// A page that displays the navigation map to the scrum views
    /// </summary>
    public partial class ScrumMap
    {
        #region ---------- Properties ----------

        /// <summary>
        /// Filled by Unity property injection, so it is still null inside the constructor.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public ScrumMapViewModel Model
        {
            // The typed view over the base ViewModel; the cast throws if ViewModel was set to an
            // object of another type.
            get { return (ScrumMapViewModel)ViewModel; }
            set { ViewModel = value; }
        }

        #endregion




        #region ---------- Construtor ----------

        /// <summary>
        /// Constructor ScrumMap
        /// </summary>
        public ScrumMap()
        {
            InitializeComponent();
        }

        #endregion




        #region ---------- Eventhandler ----------

        private void OnSurfaceRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // Checking this radio button disconnects the scrum data with the same call that the
            // log-out button makes.
            this.Model.ScrumData.Disconnect(true);
        }


        /// <summary>
        /// fades out the edges of the scroll viewer depending on the scroll position
        /// </summary>
        private void SurfaceScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Handlers wired to anything other than a SurfaceScrollViewer do nothing.
            SurfaceScrollViewer surfaceScrollViewer = sender as SurfaceScrollViewer;
            if (surfaceScrollViewer == null)
            {
                return;
            }

            // Slack for floating-point offsets: the left edge counts as reached when the offset is
            // within 0.1 of zero.
            var tollerance4Scroller = 0.1;
            var distanceForScroller = 4.0;

            bool isAtTheLeft = Math.Abs(surfaceScrollViewer.HorizontalOffset - 0.0) <
                                        tollerance4Scroller;
            bool isAtTheRight = surfaceScrollViewer.ExtentWidth
                - surfaceScrollViewer.HorizontalOffset - distanceForScroller
                <= surfaceScrollViewer.ScrollableWidth;

            // Without a visible horizontal scroll bar there is nothing to fade, so the mask is
            // removed and the content is fully opaque.
            if (surfaceScrollViewer.ComputedHorizontalScrollBarVisibility !=
                Visibility.Visible)
            {
                surfaceScrollViewer.OpacityMask = null;
            }
            else if (isAtTheLeft && isAtTheRight)
            {
                // Stops at 0.0 and 1.0 give no fade band, so both edges stay fully visible.
                surfaceScrollViewer.OpacityMask = GetBrush(0.0, 1.0);
            }
            else if (isAtTheLeft)
            {
                // Only the right edge fades over the last 5% of the width, while the left edge
                // stays sharp.
                surfaceScrollViewer.OpacityMask = GetBrush(0.0, 0.95);
            }
            else if (isAtTheRight)
            {
                surfaceScrollViewer.OpacityMask = GetBrush(0.05, 1.0);
            }
            else
            {
                surfaceScrollViewer.OpacityMask = GetBrush(0.05, 0.95);
            }
        }

        /// <summary>
        /// Builds a left-to-right mask. It is transparent at both ends and opaque black from
        /// firstOffset to lastOffset, and only the alpha values matter for an opacity mask. For
        /// example, (0.05, 0.95) fades the outer 5% on each side, and an offset at the end (0.0 or
        /// 1.0) removes that side's fade.
        /// </summary>
        private static LinearGradientBrush GetBrush(double firstOffset = 0.05, double lastOffset = 0.95)
        {
            var result = new LinearGradientBrush
                             {
                                 StartPoint = new Point(0, 0.5),
                                 EndPoint = new Point(1, 0.5),
                             };
            result.GradientStops.Add(new GradientStop
                                         {
                                             Color = Colors.Transparent,
                                             Offset = 0.0
                                         });
            result.GradientStops.Add(new GradientStop
                                         {
                                             Color = Colors.Black,
                                             Offset = firstOffset
                                         });
            result.GradientStops.Add(new GradientStop
                                         {
                                             Color = Colors.Black,
                                             Offset = 0.5
                                         });
            result.GradientStops.Add(new GradientStop
                                         {
                                             Color = Colors.Black,
                                             Offset = lastOffset
                                         });
            result.GradientStops.Add(new GradientStop
                                         {
                                             Color = Colors.Transparent,
                                             Offset = 1.0
                                         });
            return result;
        }

        /// <summary>
        /// Is called if one of the buttons wich are used as main navigation are clicked
        /// </summary>
        private void OnGoToButtonClick(object sender, RoutedEventArgs e)
        {
            NavigationTarget navTarget;
            // The sender's Name is parsed without regard to case. A name that matches no
            // NavigationTarget member is silently ignored, and a sender that is not a
            // FrameworkElement makes the cast throw.
            if (Enum.TryParse(((FrameworkElement)sender).Name, true, out navTarget))
            {
                this.Model.NaviController.GoTo(navTarget);
            }
        }

        /// <summary>
        /// Is called if the log out button was clicked
        /// </summary>
        private void OnLogOutClicked(object sender, RoutedEventArgs e)
        {
            this.Model.ScrumData.Disconnect(true);
        }

        /// <summary>
        /// Is called if the university logo is pressed and opens the university website
        /// </summary>
        private void NavigateTelmelinWebsite(object sender, RoutedEventArgs e)
        {
            // The shell opens the address in the default handler. Marking the event handled stops
            // it from bubbling further up the visual tree.
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://www.university.example"));
            e.Handled = true;
        }

        /// <summary>
        /// Is called if the institute logo is pressed and opens the institute website
        /// </summary>
        private void NavigateIfsWebsite(object sender, RoutedEventArgs e)
        {
            // Same pattern as the other logo: open the page externally and keep the routed event
            // from reaching parent handlers.
            System.Diagnostics.Process.Start(new ProcessStartInfo("http://institute.university.example/ScrumTable"));
            e.Handled = true;
        }

        #endregion
    }
}
