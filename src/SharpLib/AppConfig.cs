using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using SymeRel;
using System.Windows;

namespace SharpLib
{
    // SW_Start Application.xml
    // рабочае настройки программы, считывается из XML файла
    [XmlRoot("Application")]
    public class AppConfig
    {
        // Уровень отладки
        public int Debug;

        // Доменный адрес/имя сервера для подключения
        public string Host;

        // Администратор для входа в М5
        public string AdminLogin;

        // Пароль Администратора М5
        public string AdminPassword;

        // Порт сервера, к которому производиться подключение для проверки событий
        public int Port;

        // Порт сервера, к которому производиться подключение для проверки клиентов
        public int PortCli;

        // Начальный номер контроллеров при старте теста
        public int TestSerial;

        // Количество пользователей
        public uint AmountOfUsers;

        // Количество групп объектов
        public uint AmountOfGroups;

        // Количество объектов
        public uint AmountOfDevices;

        // Количество разделов
        public uint AmountOfPartitions;

        // Номер стартового объекта для автоматического создания групп
        public uint StartNumberOfGroups;

        // Номер стартового объекта для автоматического создания объектов
        public uint StartNumberOfObjects;

        // Номер стартового объекта для автоматического создания датчиков
        public uint StartNumberOfDevices;

        /// <summary>
        /// The constructor does not set Version; it holds the value read from the file, or null,
        /// until Init runs.
        /// </summary>
        public string Version { get; set; }

        public ObservableCollection<EventSeqModel> BenchEventSeq { get; set; }
        public ObservableCollection<ClientSeqModel> BenchClientSeq { get; set; }

        /// <summary>
        /// XmlSerializer calls this parameterless constructor before reading the file, so any
        /// element the XML leaves out keeps the default set here.
        /// </summary>
        public AppConfig()
        {
            // The sequences are created up front so they are never null, even when the file has no
            // sequence elements.
            BenchEventSeq = new ObservableCollection<EventSeqModel>();
            BenchClientSeq = new ObservableCollection<ClientSeqModel>();
            
            Host = "localhost";
            AdminLogin = "admin";
            AdminPassword = "admin";
            Port = 14005; // стандартный порт для работы с М5 - 14005
            PortCli = 5000;
            TestSerial = 19800000;
            AmountOfUsers = 1;
            AmountOfGroups = 1;
            AmountOfDevices = 5000;
            AmountOfPartitions = 1;
            // Начало создания групп объектов
            StartNumberOfGroups = 1000;
            // Начало создания объектов
            StartNumberOfObjects = 100000;
            // Начало создания устройств (ключи, брелоки, прочее)
            StartNumberOfDevices = 10000;
        }
        /// <summary>
        /// Init overwrites Version with "1.0" whatever the file held, so call it only after loading
        /// if that value should win.
        /// </summary>
        public void Init()
        {
            Version = "1.0";
        }
    }
}
// SW_End Application.xml
