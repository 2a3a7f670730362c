namespace SharpLib
{
  /// <summary>Тип файла</summary>
  public enum DialogFileTyp
  {
    /// <summary>Любой</summary>
    All = 0,

    /// <summary>Описание - файл в формате xml</summary>
    Xml = 1,

    /// <summary>Описание - файл в формате txt</summary>
    Txt = 2,

    /// <summary>Описание - файл в формате log</summary>
    Log = 3,

    /// <summary>Описание - файл в формате hex</summary>
    Hex = 4,

    /// <summary>Описание - файл в формате sbin</summary>
    Sbin = 5,
    /// <summary>
    /// Values from Exe onward have no description; numbering stays contiguous up to 15.
    /// </summary>
    Exe = 6,
    Dll = 7,
    PcadLib = 8,
    Images = 9,
    File = 10,
    Backup = 11,
    Cpp_Source = 12,
    Cpp_Headers = 13,
    Cpp_Files = 14,
    Asm_Files = 15,

    /// <summary>Описание - файл в формате wxml</summary>
    Wxml = 20,

    /// <summary>Описание - файл в формате pxml</summary>
    Pxml = 21,
  }
}
