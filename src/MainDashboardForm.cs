/*
 * Builds a fixed-layout dashboard where each row passes its input to another part of the program
 * and shows the result. The key row verifies the licence and shows plan, serial or error. The
 * target row normalises the push target and shows its channel and url. The checkbox toggles the
 * sleep guard. No state is kept between clicks: each handler reads its text box afresh.
 */
using System.Windows.Forms;

namespace TabPulseWin;

class MainDashboardForm : Form
{
    /// <summary>
    /// The fields are internal so that tests can set text and press buttons directly.
    /// </summary>
    internal readonly TextBox keyBox = new() { Location = new(12, 12), Width = 360 };
    internal readonly Button activateButton = new() { Text = "Activate", Location = new(380, 10) };
    internal readonly Label licenseLabel = new() { Location = new(12, 40), AutoSize = true };
    internal readonly TextBox targetBox = new() { Location = new(12, 72), Width = 360 };
    internal readonly Button checkButton = new() { Text = "Check", Location = new(380, 70) };
    internal readonly Label targetLabel = new() { Location = new(12, 100), AutoSize = true };
    internal readonly CheckBox preventSleepBox = new() { Text = "Prevent sleep", Location = new(12, 130), AutoSize = true };

    public MainDashboardForm()
    {
        Text = "TabPulse";
        ClientSize = new(470, 160);
        activateButton.Click += (_, _) =>
        {
            var r = LicenseCheck.Verify(keyBox.Text);
            var serial = r["serial"]?.GetValue<string>();
            // valid is read with !, so every result must carry it. A missing serial comes back
            // null and is left out. An invalid key shows, for example, "Plan: free (Signature
            // invalid)".
            licenseLabel.Text = "Plan: " + r["plan"] + (r["valid"]!.GetValue<bool>()
                ? (string.IsNullOrEmpty(serial) ? "" : ", serial " + serial)
                : " (" + r["error"] + ")");
        };
        checkButton.Click += (_, _) =>
        {
            var (url, channel, _) = PushTargetHelper.Normalize(targetBox.Text);
            targetLabel.Text = channel switch
            {
                "none" => "No push target set",
                "invalid" => "Push target refused",
                _ => channel + ": " + url
            };
        };
        // The sleep setting belongs to the calling thread, so it is applied on the UI thread.
        preventSleepBox.CheckedChanged += (_, _) => WinPowerKeeper.ApplyPreventSleep(preventSleepBox.Checked);
        Controls.AddRange(new Control[] { keyBox, activateButton, licenseLabel, targetBox, checkButton, targetLabel, preventSleepBox });
    }
}
