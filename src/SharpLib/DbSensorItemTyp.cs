/*
 * Lists sensor item kinds; values are implicit, starting at zero with Undefine.
 */
namespace SharpLib
{
  public enum DbSensorItemTyp
  {
    Undefine,
    GuardArea_1,
    GuardArea_2,
    Fire,
    AlarmButton,
    Tech,
    FireHeat,
    FireButton,
    Entrance,
    Curtain,
    Glass,
  }
}
