using Xamarin.Essentials;

namespace WelsaLin.Com.Q2A.Settings
{
    /// <summary>
    /// Every setting is a Xamarin.Essentials preference keyed by its own property name, so renaming
    /// a property orphans the stored value and the old default comes back.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Starts at 0 on a fresh install; the App constructor counts each start.
        /// </summary>
        public static int AppRunTimesCount
        {
            get => Preferences.Get(nameof(AppSettings.AppRunTimesCount), 0);
            set => Preferences.Set(nameof(AppSettings.AppRunTimesCount), value);
        }

        /// <summary>
        /// The Oromo user interface is the default; the English one needs a coupon (see
        /// IsEngUiCouponEnabled).
        /// </summary>
        public static bool IsOromoUserInterface
        {
            get => Preferences.Get(nameof(AppSettings.IsOromoUserInterface), true);
            set => Preferences.Set(nameof(AppSettings.IsOromoUserInterface), value);
        }

        public static bool IsAppInDarkTheme
        {
            get => Preferences.Get(nameof(AppSettings.IsAppInDarkTheme), false);
            set => Preferences.Set(nameof(AppSettings.IsAppInDarkTheme), value);
        }

        /// <summary>
        /// Index into MainPageViewModel.EditorFontSizeList (0 to 5); 2 is font size 16.
        /// </summary>
        public static int EditorFontSizeIndex
        {
            get => Preferences.Get(nameof(AppSettings.EditorFontSizeIndex), 2);
            set => Preferences.Set(nameof(AppSettings.EditorFontSizeIndex), value);
        }

        /// <summary>
        /// Id of the default document (the one the main page edits); empty when there is none.
        /// TextDoc keeps it up to date.
        /// </summary>
        public static string CurrentBackupId
        {
            get => Preferences.Get(nameof(AppSettings.CurrentBackupId), string.Empty);
            set => Preferences.Set(nameof(AppSettings.CurrentBackupId), value);
        }

        public static bool IsEngUiCouponEnabled
        {
            get => Preferences.Get(nameof(AppSettings.IsEngUiCouponEnabled), false);
            set => Preferences.Set(nameof(AppSettings.IsEngUiCouponEnabled), value);
        }

        public static string ValidationCode
        {
            get => Preferences.Get(nameof(AppSettings.ValidationCode), string.Empty);
            set => Preferences.Set(nameof(AppSettings.ValidationCode), value);
        }

        public static bool IsAddNewDocTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsAddNewDocTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsAddNewDocTipMessageShown), value);
        }

        public static bool IsDefaultDocTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsDefaultDocTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsDefaultDocTipMessageShown), value);
        }

        public static bool IsRenameDocTipMessageShown
        {
            get => Preferences.Get(nameof(AppSettings.IsRenameDocTipMessageShown), false);
            set => Preferences.Set(nameof(AppSettings.IsRenameDocTipMessageShown), value);
        }
    }
}
