/*
 * Turns on visual styles and GDI text rendering, before any window is created.
 */
using System.Windows.Forms;

namespace TabPulseWin;

static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
