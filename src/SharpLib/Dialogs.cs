using Microsoft.Win32;

namespace SharpLib
{
    /// <summary>
    /// Стандартные окна выбора папки и файлов. Отказ пользователя - пустая строка.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>
        /// Shared by all SelectFolder calls and updated only after a folder is chosen.
        /// </summary>
        private static string _lastFolder = "";

        private static string GetFilter(DialogFileTyp typ)
        {
            switch (typ)
            {
                // Entries are "description|pattern" pairs; the first pair is selected when the
                // dialog opens.
                case DialogFileTyp.Backup: return "Резервные копии (*.backup)|*.backup|Все файлы (*.*)|*.*";
                default: return "Все файлы (*.*)|*.*";
            }
        }

        /// <summary>
        /// UseHistory - начать с папки, выбранной в прошлый раз.
        /// </summary>
        public static string SelectFolder(string title, bool UseHistory = true)
        {
            OpenFolderDialog dialog = new OpenFolderDialog();
            dialog.Title = title;
            // With UseHistory false the start folder is not set, but the choice is still
            // remembered below.
            if (UseHistory) dialog.InitialDirectory = _lastFolder;

            // ShowDialog returns bool?, and both false and null count as a refusal.
            if (dialog.ShowDialog() != true) return "";

            _lastFolder = dialog.FolderName;
            return dialog.FolderName;
        }

        public static string LoadFile(DialogFileTyp typ, string fileName = "", string folder = "")
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = GetFilter(typ);
            dialog.FileName = fileName;
            dialog.InitialDirectory = folder;

            return (dialog.ShowDialog() == true) ? dialog.FileName : "";
        }

        public static string SaveFile(DialogFileTyp typ, string fileName)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = GetFilter(typ);
            dialog.FileName = fileName;

            return (dialog.ShowDialog() == true) ? dialog.FileName : "";
        }
    }
}
