namespace DraviLor.Communication
{
    /// <summary>
    /// Роль пользователя сервера (поле Role).
    /// </summary>
    public enum StateUser : byte
    {
        Administrator = 0,
        Operator = 1,
        Viewer = 2
    }
}
