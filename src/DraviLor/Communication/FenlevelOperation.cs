namespace DraviLor.Communication
{
    /// <summary>
    /// Коды запросов fenlevel_IOCtrl: чтение до 100, создание 1xx, изменение 2xx, удаление 3xx,
    /// привязка устройства 400.
    /// </summary>
    public enum FenlevelOperation
    {
        /// <summary>Тип клиента: 4 байта, первый - тип</summary>
        SetTypClient = 1,

        /// <summary>Список id объектов (по 4 байта)</summary>
        GetIDObjects = 2,

        /// <summary>Объект по id (4 байта), ответ objectlist</summary>
        GetObject = 3,

        /// <summary>Устройство по номеру (4 байта), ответ devicelist</summary>
        GetDeviceByNumber = 6,

        /// <summary>Список id групп (по 4 байта)</summary>
        GetIDGroups = 14,

        /// <summary>Группа по id (4 байта), ответ objectgrouplist</summary>
        GetGroup = 15,

        /// <summary>Группа по номеру (4 байта), ответ objectgrouplist</summary>
        GetGroupByNumber = 16,

        /// <summary>Пользователи, ответ userlist</summary>
        GetUsers = 21,

        /// <summary>Объекты пользователя по его id (4 байта), ответ - id объектов</summary>
        GetUserLinks = 22,

        /// <summary>Создание (objectlist, devicelist, objectgrouplist, userlist), ответ - id</summary>
        CreateObject = 100,
        CreateDevice = 101,
        CreateGroup = 105,
        CreateUser = 106,

        /// <summary>Изменение пользователя (userlist с его id)</summary>
        ChangeUser = 206,

        /// <summary>Объекты пользователя: id пользователя и id объектов по 4 байта</summary>
        SetUserLinks = 207,

        /// <summary>Удаление (список с id записи); группа удаляется вместе с ее объектами</summary>
        DeleteDevice = 301,
        DeleteGroup = 305,
        DeleteUser = 306,

        /// <summary>Привязка устройства: id объекта, id устройства, раздел по 4 байта</summary>
        AttachDevice = 400
    }
}
