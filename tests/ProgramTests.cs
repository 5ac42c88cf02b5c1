/*
 * Exercises the program through its outward surfaces: the self-test entry point with console
 * output captured, the dashboard driven by typing text and clicking buttons, licence rejections,
 * push-target rules, and the sleep checkbox read back from the thread's execution state.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace TabPulseWin.Tests;

// One class, so that xunit runs these one at a time on one thread, as Mono's Windows Forms wants.
public class ProgramTests
{
    /// <summary>
    /// Returns the previous execution state of the calling thread. Calling it therefore reads what
    /// the form set, but also replaces it with the flags passed.
    /// </summary>
    [DllImport("kernel32.dll")]
    static extern uint SetThreadExecutionState(uint esFlags);

    [Fact]
    public void SelfTestPrintsOkAndExitsZero()
    {
        // Output is swapped for a buffer so that the printed pass marker can be checked. The
        // finally block restores the real writer even if the run throws.
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        try
        {
            // Runs the program's entry point in this process with the self-test flag, and its exit
            // code must be 0.
            Assert.Equal(0, AppDomain.CurrentDomain.ExecuteAssembly(typeof(LicenseCheck).Assembly.Location, new[] { "--self-test" }));
        }
        finally { Console.SetOut(stdout); }
        Assert.Contains("WIN_SELFTEST_OK", output.ToString());
    }

    [Fact]
    public void WindowShowsLicenceResult()
    {
        using var form = new MainDashboardForm();
        form.Show();
        // The key has the right prefix and three dot-separated parts, so it gets past the format
        // check and fails at the signature.
        form.keyBox.Text = "TP1.fake.fake";
        form.activateButton.PerformClick();
        Assert.Equal("Plan: free (Signature invalid)", form.licenseLabel.Text);
    }

    [Theory]
    [InlineData(null, "Invalid key format")]
    [InlineData("TP2.a.b", "Invalid key format")]
    [InlineData("TP1.QQ.QQ", "Signature invalid")]
    [InlineData("TP1.a.QQ", "Malformed license")]
    public void VerifyRejects(string? key, string error)
    {
        // A null key deliberately reaches the format check. Every rejection must still report
        // valid false and plan free along with its reason.
        var r = LicenseCheck.Verify(key!);
        Assert.False(r["valid"]!.GetValue<bool>());
        Assert.Equal("free", r["plan"]!.GetValue<string>());
        Assert.Equal(error, r["error"]!.GetValue<string>());
    }

    [Fact]
    public void WindowShowsPushTarget()
    {
        using var form = new MainDashboardForm();
        form.Show();
        foreach (var (input, shown) in new[] {
            ("ntfy://alerts", "ntfy: https://ntfy.sh/alerts"), (" ", "No push target set"), ("http://localhost/x", "Push target refused") })
        {
            form.targetBox.Text = input;
            form.checkButton.PerformClick();
            Assert.Equal(shown, form.targetLabel.Text);
        }
    }

    [Theory]
    [InlineData("a1b2c3d4e5f60718293a4b5c6d7e8f90", "pushplus", "https://www.pushplus.plus/send")]
    [InlineData("SCT123456abcdef7890", "serverchan", "https://sctapi.ftqq.com/SCT123456abcdef7890.send")]
    [InlineData("tg://123:abc@456", "telegram", "123:abc@456")]
    [InlineData("ntfy://alerts/", "ntfy", "https://ntfy.sh/alerts")]
    [InlineData("AbCdEfGhIjKlMnOpQrStUv", "bark", "https://api.day.app/AbCdEfGhIjKlMnOpQrStUv")]
    [InlineData("https://ntfy.sh/alerts", "ntfy")]
    [InlineData("https://www.pushplus.plus/send?token=x", "pushplus_url")]
    [InlineData("https://sctapi.ftqq.com/x.send", "serverchan")]
    [InlineData("https://api.day.app/key/", "bark", "https://api.day.app/key")]
    [InlineData("https://open.larksuite.com/hook", "feishu")]
    [InlineData("https://qyapi.weixin.qq.com/hook", "wecom")]
    [InlineData("https://oapi.dingtalk.com/hook", "dingtalk")]
    [InlineData("https://discord.com/api/webhooks/1/a", "discord")]
    [InlineData("https://discord.com/channels/1", "webhook")]
    [InlineData("http://172.32.0.1/hook", "webhook")]
    [InlineData("", "none")]
    [InlineData("ntfy://", "invalid", "")]
    [InlineData("TP1AbCdEfGhIjKlMnOpQrSt", "invalid", "")]
    [InlineData("ftp://example.com/hook", "invalid", "")]
    [InlineData("http://printer.local/hook", "invalid", "")]
    [InlineData("http://10.1.2.3/hook", "invalid", "")]
    [InlineData("http://172.20.0.1/hook", "invalid", "")]
    [InlineData("http://[fd00::1]/hook", "invalid", "")]
    [InlineData("http://[::ffff:10.0.0.1]/hook", "invalid", "")]
    public void NormalizeRules(string input, string channel, string? url = null)
    {
        var r = PushTargetHelper.Normalize(input);
        Assert.Equal((url ?? input, channel), (r.url, r.channel));
    }

    [Fact]
    public void PreventSleepSetsThreadExecutionState()
    {
        using var form = new MainDashboardForm();
        form.preventSleepBox.Checked = true;
        // 0x80000000 is ES_CONTINUOUS and 1 is ES_SYSTEM_REQUIRED. Checking the box must leave
        // both set on this thread, and after unchecking only ES_CONTINUOUS remains.
        Assert.Equal(0x80000001u, SetThreadExecutionState(0x80000000));
        form.preventSleepBox.Checked = false;
        Assert.Equal(0x80000000u, SetThreadExecutionState(0x80000000));
    }
}
