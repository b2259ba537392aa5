/*
 * Draws a 20-by-20 pair of stacked images to the left of a text label, and reports taps without
 * changing its own state. A tap anywhere on the view only raises OnRadioButtonClicked, so the
 * handler has to set IsChecked on this button and clear it on the others. IsChecked and the three
 * image-name setters each call UpdateImages. They can therefore be set in any order, and the
 * images always match the latest values.
 */
using System;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Controls
{
    /// <summary>
    /// An image with a title beside it; tapping it raises OnRadioButtonClicked and the owner
    /// decides which button of the group is checked. The images follow IsChecked.
    /// </summary>
    public class RadioButton : ContentView
    {
        private readonly Image backgroundImage = new Image { Aspect = Aspect.AspectFit };
        private readonly Image foregroundImage = new Image { Aspect = Aspect.AspectFit };
        private readonly Label titleLabel = new Label { VerticalOptions = LayoutOptions.Center };
        private bool isChecked;
        private string uncheckedForegroundImageSource;
        private string checkedForegroundImageSource;
        private string checkedBackgroundImageSource;

        public event EventHandler OnRadioButtonClicked;

        public RadioButton()
        {
            var images = new Grid { WidthRequest = 20, HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
            // The background goes in first so that the foreground image, added after it in the
            // same grid cell, is drawn on top of it.
            images.Children.Add(backgroundImage);
            images.Children.Add(foregroundImage);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { images, titleLabel }
            };

            // The recognizer is on the ContentView itself, so taps on the label raise the event as
            // well as taps on the images.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnRadioButtonClicked?.Invoke(this, EventArgs.Empty))
            });
        }

        public string Title
        {
            get => titleLabel.Text;
            set => titleLabel.Text = value;
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                UpdateImages();
            }
        }

        public string UncheckedForegroundImageSource
        {
            get => uncheckedForegroundImageSource;
            set
            {
                uncheckedForegroundImageSource = value;
                UpdateImages();
            }
        }

        public string CheckedForegroundImageSource
        {
            get => checkedForegroundImageSource;
            set
            {
                checkedForegroundImageSource = value;
                UpdateImages();
            }
        }

        public string CheckedBackgroundImageSource
        {
            get => checkedBackgroundImageSource;
            set
            {
                checkedBackgroundImageSource = value;
                UpdateImages();
            }
        }

        /// <summary>
        /// A blank image name shows no image.
        /// </summary>
        private void UpdateImages()
        {
            foregroundImage.Source = ToImageSource(isChecked ? checkedForegroundImageSource : uncheckedForegroundImageSource);
            // An unchecked button has no background image at all: there is no unchecked background
            // property, so null clears it.
            backgroundImage.Source = ToImageSource(isChecked ? checkedBackgroundImageSource : null);
        }

        private static ImageSource ToImageSource(string file) => string.IsNullOrEmpty(file) ? null : ImageSource.FromFile(file);
    }
}
