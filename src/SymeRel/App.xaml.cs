/*
 * Application object whose constructor calls Program.Init when WPF creates it.
 */
using System.Windows;

using SharpLib;


namespace SymeRel
{
  public partial class App: Application
  {
    public App()
    {
      Program.Init();
    }
  }
}
