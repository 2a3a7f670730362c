namespace DraviLor.Communication
{
    /// <summary>
    /// Состояние объекта по битам его State (см. InteractionDraviLor.GetState).
    /// </summary>
    public enum StateObject
    {
        Disarm,
        Arm,
        Deactivation,
        Technical
    }
}
