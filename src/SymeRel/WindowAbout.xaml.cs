/*
 * About window owned by the current main window; it shows the configured program version.
 */
using SharpLib;

namespace SymeRel
{
    public partial class WindowAbout
    {
        public WindowAbout()
        {
            InitializeComponent();

            Owner = Program.CurrentWindow;
            PART_textBlockVersion.Text = "Версия " + Program.Config.Version;
        }
    }
}
