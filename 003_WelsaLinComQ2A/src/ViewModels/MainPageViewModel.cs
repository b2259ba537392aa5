/*
 * Exposes the main page's system info list, a bindable app command and the editor font size.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelsaLin.Com.QUAVITO.Mvvm;
using WelsaLin.Com.Q2A.Models;
using WelsaLin.Com.Q2A.Settings;
using Xamarin.Forms;

namespace WelsaLin.Com.Q2A.ViewModels
{
    public class MainPageViewModel : BindableBase
    {
        /// <summary>
        /// These are the font size choices. EditorFontSize reads the entry at the stored index, so
        /// index 2 gives 16, and an index outside 0 to 5 throws.
        /// </summary>
        public List<int> EditorFontSizeList = new List<int> { 12, 14, 16, 18, 20, 24 };
        private double _editorFontSize = 16;

        public MainPageViewModel()
        {
        }

        public ObservableCollection<SysInfoItem> SysInfoItems { get; set; }

        public Command AppCommand
        {
            // Backed by the property registered as AppCommandProperty.
            get => (Command)GetValue(AppCommandProperty);
            set => SetValue(AppCommandProperty, value);
        }

        /// <summary>
        /// Registered on MainPageViewModel with no default value, so AppCommand reads null until
        /// one is set.
        /// </summary>
        public static readonly BindableProperty AppCommandProperty = BindableProperty.Create("AppCommand", typeof(Command), typeof(MainPageViewModel));

        public double EditorFontSize
        {
            get => this.EditorFontSizeList[AppSettings.EditorFontSizeIndex];
            set => Set(ref _editorFontSize, value);
        }
    }
}
