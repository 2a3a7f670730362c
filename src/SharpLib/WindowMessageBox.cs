/*
 * Shows modal message boxes that all share one fixed title and use an icon for each kind of
 * message. ShowQuestion offers Yes and No and returns true only for Yes.
 */
using System.Windows;

namespace SharpLib
{
    /// <summary>
    /// Сообщения и вопросы пользователю.
    /// </summary>
    public static class WindowMessageBox
    {
        /// <summary>
        /// Caption shared by every box shown here.
        /// </summary>
        private const string TITLE = "MS Bench";

        public static bool ShowQuestion(string text)
        {
            return MessageBox.Show(text, TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public static void ShowError(string text)
        {
            MessageBox.Show(text, TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarning(string text)
        {
            MessageBox.Show(text, TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowInformation(string text)
        {
            MessageBox.Show(text, TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
