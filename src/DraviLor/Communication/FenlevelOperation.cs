namespace DraviLor.Communication
{
    /// <summary>
    /// Коды запросов fenlevel_IOCtrl, которые программа передает по имени: чтение до 100
    /// (создание 1xx, изменение 2xx, удаление 3xx и привязка 400 передаются числом).
    /// </summary>
    public enum FenlevelOperation
    {
        /// <summary>Тип клиента: 4 байта, первый - тип</summary>
        SetTypClient = 1,

        /// <summary>Список id объектов (по 4 байта)</summary>
        GetIDObjects = 2,

        /// <summary>Объект по id (4 байта), ответ objectlist</summary>
        GetObject = 3,

        /// <summary>Список id групп (по 4 байта)</summary>
        GetIDGroups = 14,

        /// <summary>Группа по id (4 байта), ответ objectgrouplist</summary>
        GetGroup = 15,

        /// <summary>Пользователи, ответ userlist</summary>
        GetUsers = 21,

        /// <summary>Объекты пользователя по его id (4 байта), ответ - id объектов</summary>
        GetUserLinks = 22
    }
}
