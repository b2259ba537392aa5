using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.CustomControls
{
    /// <summary>
    /// Label that carries a bindable string Tag, such as the id of the tip it shows.
    /// </summary>
    public class CustomLabel : Label
    {
        public static readonly BindableProperty TagProperty =
            BindableProperty.Create(nameof(Tag), typeof(string), typeof(CustomLabel));

        public string Tag
        {
            get => (string)GetValue(TagProperty);
            set => SetValue(TagProperty, value);
        }
    }
}
