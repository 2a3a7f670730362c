/*
 * Lists image format kinds, with Unknow as the zero default.
 */
namespace SharpLib
{
  public enum ImageTyp
  {
    Unknow,
    Png,
    Bmp, 
    Tif,
    Jpg,
    Gif
  }
}
