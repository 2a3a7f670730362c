/*
 * Lists interface languages, Unknow first as the zero default value.
 */
namespace SharpLib
{
  public enum LocaleLanguage
  {
    Unknow,
    Russian,
    English,
    French, 
    German,
    Kazakh, 
    Ukrain, 
  }
}
