/*
 * Holds process-wide application state: Init reads settings from Application.xml in the program
 * folder by XML deserialization, or creates defaults when the file is missing, and then calls the
 * config's own Init; SaveConfig writes the same file back. Init must run before Config is used,
 * since Config is null until then. BindingLang fills a dependency property once from a Russian
 * menu text table by key, and HelpCommand lazily creates a command that shows a fixed help text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Приложение: настройки (файл Application.xml в папке программы), текущее окно, тексты
    /// меню и справка.
    /// </summary>
    public static class Program
    {
        #region Private fields

        private const string CONFIG_FILE = "Application.xml";

        private const string HELP_TEXT =
            "MS Bench - стенд нагрузочного тестирования сервера мониторинга.\r\n\r\n" +
            "Эмулятор, Каналы, События - обмен одного прибора с портом приборов сервера (МСРВ).\r\n" +
            "Объекты - тестовая конфигурация в базе сервера и стенд приборов (контекстное меню).\r\n" +
            "Файл - автотест, Настройки - адрес и порты сервера, параметры автотеста.";

        private static AppConfig _config;

        private static ICommand _helpCommand;

        // Тексты меню (русский язык)
        private static readonly Dictionary<string, string> _lang = new Dictionary<string, string>
        {
            { "MainMenu/File", "Файл" },
            { "MainMenu/Config", "Настройки" },
            { "MainMenu/Exit", "Выход" },
            { "MainMenu/AutotestStart", "Запустить автотест" },
            { "MainMenu/AutotestStop", "Остановить автотест" },
            { "MainMenu/Help", "Помощь" },
            { "MainMenu/Context", "Справка" },
            { "MainMenu/About", "О программе" }
        };

        #endregion

        #region Properties

        public static AppConfig Config
        {
            get { return _config; }
        }

        /// <summary>
        /// Папка программы (без завершающего разделителя).
        /// </summary>
        public static string DirName
        {
            // BaseDirectory usually ends with a separator; TrimEnd removes trailing ones, and
            // Path.Combine in Init and SaveConfig puts one back.
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// Активное окно программы, иначе главное.
        /// </summary>
        public static Window CurrentWindow
        {
            get
            {
                // Scans every open window and returns the first active one; when none is active,
                // such as while the application is in the background, it falls back to the main
                // window.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.IsActive) return window;
                }
                return Application.Current.MainWindow;
            }
        }

        public static ICommand HelpCommand
        {
            get
            {
                // Created on the first read and reused afterwards.
                if (_helpCommand == null) _helpCommand = new HelpCommandImpl();
                return _helpCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Чтение настроек; без файла - настройки по умолчанию.
        /// </summary>
        public static void Init()
        {
            string path = Path.Combine(DirName, CONFIG_FILE);

            if (File.Exists(path))
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    // The file must deserialize as AppConfig; a malformed file throws from
                    // Deserialize, and Init then leaves _config as it was.
                    _config = (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(stream);
                }
            }
            else
            {
                _config = new AppConfig();
            }

            // Runs on both paths, so defaults and loaded settings get the same post-load setup.
            _config.Init();
        }

        public static void SaveConfig()
        {
            // File.Create overwrites any existing file.
            using (FileStream stream = File.Create(Path.Combine(DirName, CONFIG_FILE)))
            {
                new XmlSerializer(typeof(AppConfig)).Serialize(stream, _config);
            }
        }

        /// <summary>
        /// Привязка свойства элемента к тексту языковой таблицы по ключу.
        /// </summary>
        public static void BindingLang(DependencyObject target, DependencyProperty property, string key)
        {
            Binding binding = new Binding();
            // An unknown key throws KeyNotFoundException; the source is the string itself, so a
            // OneTime binding copies it once.
            binding.Source = _lang[key];
            binding.Mode = BindingMode.OneTime;

            BindingOperations.SetBinding(target, property, binding);
        }

        #endregion

        #region Help

        private class HelpCommandImpl : ICommand
        {
            /// <summary>
            /// CanExecute is always true, so the event never needs to fire and its accessors store
            /// nothing.
            /// </summary>
            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                WindowMessageBox.ShowInformation(HELP_TEXT);
            }
        }

        #endregion
    }
}
