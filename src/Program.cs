/*
 * Starts the program: with the --self-test argument it runs license and push-target checks and
 * exits, returning a distinct code from 2 to 5 for the first failing check, otherwise it opens the
 * dashboard window.
 */
using System.Windows.Forms;

namespace TabPulseWin;
internal static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // A missing "valid" entry counts as valid, so the fake token passes only when reported
        // invalid.
        if (args.Contains("--self-test")) { if ((LicenseCheck.Verify("TP1.fake.fake")["valid"]?.GetValue<bool>() ?? true)) return 2; if (PushTargetHelper.Normalize("a1b2c3d4e5f60718293a4b5c6d7e8f90").channel != "pushplus") return 3; if (PushTargetHelper.Normalize("SCT123456abcdef7890").channel != "serverchan") return 4; if (PushTargetHelper.Normalize("AbCdEfGhIjKlMnOpQrStUv").channel != "bark") return 5; Console.WriteLine("WIN_SELFTEST_OK"); return 0; }
        ApplicationConfiguration.Initialize();
        Application.Run(new MainDashboardForm());
        return 0;
    }
}
