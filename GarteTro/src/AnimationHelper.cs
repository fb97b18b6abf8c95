/*
 * Runs the app's WPF entrance and exit effects by starting DoubleAnimations on an element's
 * Opacity and on a render transform that each call creates fresh. Slide moves an element sideways
 * and pairs the motion with a fade by calling Fade itself. Fade and Zoom can also be used alone.
 * Slide and Zoom replace the element's RenderTransform on every call, so a new effect on the same
 * element discards the previous transform. Slide and fade exits collapse the element when they
 * end, and callers can chain further work through the optional onCompleted handler.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GarteTro
{
    internal static class AnimationHelper
    {
        // Animation Durations
        static readonly Duration SLIDE_ANIMATION_TIME = new Duration(TimeSpan.FromMilliseconds(500));
        /// <summary>
        /// Fades default to half the slide time; Slide does not use these and passes its own 500 ms
        /// to Fade.
        /// </summary>
        static readonly Duration FADE_IN_ANIMATION_TIME = new Duration(TimeSpan.FromMilliseconds(250));
        static readonly Duration FADE_OUT_ANIMATION_TIME = new Duration(TimeSpan.FromMilliseconds(250));
        static readonly Duration ZOOM_ANIMATION_TIME = new Duration(TimeSpan.FromMilliseconds(500));
        public static readonly Duration NEXT_PREV_BUTTON_FADE_TIME = new Duration(TimeSpan.FromMilliseconds(333));
        public static readonly Duration DISCOVERY_LIST_EXPANDER_TIME = new Duration(TimeSpan.FromMilliseconds(650));

        // Animation Easings
        const int SLIDE_ANIMATION_EXPONENT = 5;

        /// <summary>
        /// Builds a new ExponentialEase on every read, so each caller gets its own instance;
        /// exponent 5 with EaseOut packs most of the movement into the start and settles slowly at
        /// the end.
        /// </summary>
        public static IEasingFunction DISCOVERY_EXPANDER_EASING
        {
            get
            {
                var ease = new ExponentialEase();
                ease.Exponent = SLIDE_ANIMATION_EXPONENT;
                ease.EasingMode = EasingMode.EaseOut;
                return ease;
            }
        }

        // Slide, Fade, and Zoom
        private const double ZOOM_ANIMATION_ENDING_SCALE = 0.20;

        // Standard Slide animation
        public static void Slide(FrameworkElement ele, FrameworkElement container, EnumSlideTransitions transition, EventHandler onCompleted = null)
        {
            // If the transition matches no case, both stay 0 and the element does not move, though
            // it still fades.
            double slideFromX = 0.0;
            double slideToX = 0.0;

            // Make the slide 3/4 (0.75) of the container.
            switch (transition)
            {
                case EnumSlideTransitions.SlideInFromRight:
                    // With a container 800 wide, the element starts 600 to the right and ends at
                    // its layout position 0; a container not yet laid out has ActualWidth 0 and
                    // gives no movement.
                    slideFromX = container.ActualWidth * 0.75;
                    slideToX = 0;
                    break;
                case EnumSlideTransitions.SlideInFromLeft:
                    slideFromX = -1.0 * container.ActualWidth * 0.75;
                    slideToX = 0;
                    break;
                case EnumSlideTransitions.SlideOutToLeft:
                    slideFromX = 0;
                    slideToX = -1.0 * container.ActualWidth * 0.75;
                    break;
                case EnumSlideTransitions.SlideOutToRight:
                    slideFromX = 0;
                    slideToX = container.ActualWidth * 0.75;
                    break;
            }

            // Setup the slide
            DoubleAnimation slideAnimation = new DoubleAnimation(slideFromX, slideToX, SLIDE_ANIMATION_TIME);
            var ease = new SineEase();
            ease.EasingMode = EasingMode.EaseOut;
            slideAnimation.EasingFunction = ease;
            // The collapse handler is added before onCompleted, so the caller's handler runs with
            // the element already collapsed.
            if (transition == EnumSlideTransitions.SlideOutToLeft || transition == EnumSlideTransitions.SlideOutToRight)
            {
                // Hide element after slide completes if we are sliding out
                slideAnimation.Completed += (sender, e) => { ele.Visibility = Visibility.Collapsed; };
            }
            if (onCompleted != null) slideAnimation.Completed += onCompleted;

            // Create a new transform and add it to the given element
            var t = new TranslateTransform();
            // Replaces any existing RenderTransform, including a ScaleTransform left by Zoom; the
            // slide keeps its default HoldEnd fill, so the final offset stays applied.
            ele.RenderTransform = t;

            ele.RenderTransform.BeginAnimation(TranslateTransform.XProperty, slideAnimation);

            // Slide with fade in both directions
            EnumFadeTypes fadeType = EnumFadeTypes.FadeIn;
            if (transition == EnumSlideTransitions.SlideOutToLeft || transition == EnumSlideTransitions.SlideOutToRight)
            {
                fadeType = EnumFadeTypes.FadeOut;
            }
            // Lock fade timer to 500 ms for slide transitions
            AnimationHelper.Fade(ele, fadeType, null, 500);
        }

        // Standard Fade animation
        public static void Fade(FrameworkElement ele, EnumFadeTypes fadeType, EventHandler onCompleted = null, int overrideDurationMs = 0)
        {
            double fadeFromOpacity = 0.0;
            double fadeToOpacity = 0.0;
            // An override of 0 means "use the default for this fade type", chosen in the switch
            // below.
            Duration fadeDuration = new Duration(TimeSpan.FromMilliseconds(overrideDurationMs));

            switch (fadeType)
            {
                case EnumFadeTypes.FadeIn:
                    if (overrideDurationMs == 0)
                        fadeDuration = FADE_IN_ANIMATION_TIME;
                    fadeFromOpacity = 0;
                    fadeToOpacity = 1;
                    break;
                case EnumFadeTypes.FadeOut:
                    if (overrideDurationMs == 0)
                        fadeDuration = FADE_OUT_ANIMATION_TIME;
                    fadeFromOpacity = 1;
                    fadeToOpacity = 0;
                    break;
            }

            // Made visible even for a fade out, so a collapsed element shows while it fades.
            ele.Visibility = Visibility.Visible;

            // Setup the fade
            DoubleAnimation fadeAnimation = new DoubleAnimation(fadeFromOpacity, fadeToOpacity, fadeDuration);
            // With Stop, Opacity goes back to its base value when the animation ends instead of
            // holding the last animated value.
            fadeAnimation.FillBehavior = FillBehavior.Stop;
            if (fadeType == EnumFadeTypes.FadeOut)
            {
                // Collapse visual after fade completes if we are fading out
                fadeAnimation.Completed += (sender, e) =>
                {
                    ele.Visibility = Visibility.Collapsed;
                    // Resets the base Opacity to 1, so a later Fade in or a plain show starts
                    // fully opaque.
                    ele.Opacity = 1;
                };
            }
            if (onCompleted != null) fadeAnimation.Completed += onCompleted;

            ele.BeginAnimation(UIElement.OpacityProperty, fadeAnimation);
        }

        // Standard Zoom animation
        public static void Zoom(FrameworkElement ele, Point origin, EnumZoomDirections zoomDirection, EventHandler onCompleted = null)
        {
            // ZoomIn grows from 0.20 to 1.0. ZoomOut shrinks from 1.0 to 0.20.
            double startScaleFactor = 0, endScaleFactor = 0;
            if (zoomDirection == EnumZoomDirections.ZoomIn)
            {
                startScaleFactor = ZOOM_ANIMATION_ENDING_SCALE;
                endScaleFactor = 1.0;
            }
            else
            {
                startScaleFactor = 1.0;
                endScaleFactor = ZOOM_ANIMATION_ENDING_SCALE;
            }
            Duration timeline = ZOOM_ANIMATION_TIME;

            ele.Visibility = Visibility.Visible;

            // Setup the zoom animations
            var scaleTransform = new ScaleTransform(1.0, 1.0, origin.X, origin.Y);
            ele.RenderTransform = scaleTransform;
            DoubleAnimation scaleXAnimation = new DoubleAnimation(startScaleFactor, endScaleFactor, timeline);
            DoubleAnimation scaleYAnimation = new DoubleAnimation(startScaleFactor, endScaleFactor, timeline);
            var ease = new SineEase();
            ease.EasingMode = EasingMode.EaseOut;
            scaleXAnimation.EasingFunction = ease;
            scaleYAnimation.EasingFunction = ease;
            // Only the X animation reports completion; both share the same duration and ease, so
            // they finish together. A ZoomOut does not collapse the element, which stays visible
            // at 0.20 scale.
            if (onCompleted != null) scaleXAnimation.Completed += onCompleted;
            scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnimation);
            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYAnimation);
        }
    }
}
