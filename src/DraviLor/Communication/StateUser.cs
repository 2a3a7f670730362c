namespace DraviLor.Communication
{
    /// <summary>
    /// Роль пользователя сервера (поле Role).
    /// </summary>
    public enum StateUser : byte
    {
        Operator = 1,
        Viewer = 2
    }
}
