using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace TabPulseWin;

static class PushTargetHelper
{
    /// <summary>Normalize pushTarget input. Returns (url, channel, keyId).</summary>
    public static (string url, string channel, string? keyId) Normalize(string? rawInput)
    {
        var t = (rawInput ?? "").Trim();
        // Empty or whitespace-only input gives channel none, not invalid.
        if (t.Length == 0) return ("", "none", "");

        // PushPlus raw key (32 hex)
        if (Regex.IsMatch(t, "^[a-fA-F0-9]{32}$"))
            return ("https://www.pushplus.plus/send", "pushplus", t);
        // ServerChan raw key SCT...
        if (Regex.IsMatch(t, "^SCT[a-zA-Z0-9]{10,64}$"))
            return ($"https://sctapi.ftqq.com/{t}.send", "serverchan", t);
        // Telegram tg://bot_token@chat_id
        if (t.StartsWith("tg://", StringComparison.OrdinalIgnoreCase) && t.Contains('@'))
            return (t[5..], "telegram", "");
        // ntfy://topic
        if (t.StartsWith("ntfy://", StringComparison.OrdinalIgnoreCase))
        {
            // A topic made only of slashes leaves nothing, falls through and ends as invalid at
            // the URI check below.
            var topic = t[7..].Trim('/');
            if (topic.Length > 0) return ($"https://ntfy.sh/{topic}", "ntfy", topic);
        }
        // Bark raw key ([A-Za-z0-9]{20,28}); strings that begin with "TP1" are not treated as Bark keys.
        if (Regex.IsMatch(t, "^[A-Za-z0-9]{20,28}$") && !t.StartsWith("TP1"))
            return ($"https://api.day.app/{t}", "bark", t);

        // Only absolute http and https URLs get past this point.
        if (!Uri.TryCreate(t, UriKind.Absolute, out var uri) ||
            (uri.Scheme != "http" && uri.Scheme != "https"))
            return ("", "invalid", "");

        // SSRF guard: refuse private/loopback/local hosts.
        var host = uri.Host.ToLowerInvariant();
        if (host == "localhost" || host == "0.0.0.0" || host == "::1" ||
            host.EndsWith(".local") ||
            host.StartsWith("127.") || host.StartsWith("10.") ||
            host.StartsWith("192.168.") || host.StartsWith("169.254."))
            return ("", "invalid", "");
        if (IPAddress.TryParse(uri.DnsSafeHost, out var ip) && IsLocalAddress(ip))
            return ("", "invalid", "");

        // The first match wins. Contains also matches subdomains and any host that merely includes
        // the text.
        if (host == "ntfy.sh") return (t, "ntfy", "");
        if (host.Contains("pushplus.plus")) return (t, "pushplus_url", "");
        if (host.Contains("sctapi.ftqq.com")) return (t, "serverchan", "");
        if (host.Contains("api.day.app")) return (t.TrimEnd('/'), "bark", "");
        if (host.Contains("feishu.cn") || host.Contains("larksuite.com")) return (t, "feishu", "");
        if (host.Contains("qyapi.weixin.qq.com")) return (t, "wecom", "");
        if (host.Contains("oapi.dingtalk.com")) return (t, "dingtalk", "");
        if (host.Contains("discord.com") && t.Contains("/api/webhooks/")) return (t, "discord", "");
        return (t, "webhook", "");
    }

    private static bool IsLocalAddress(IPAddress ip)
    {
        // Unwraps ::ffff:a.b.c.d so that the address faces the IPv4 range checks below.
        if (ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
        if (IPAddress.IsLoopback(ip) || ip.Equals(IPAddress.Any) || ip.Equals(IPAddress.IPv6Any)) return true;
        // Masking the first byte with 0xFE maps both 0xFC and 0xFD to 0xFC, which covers fc00::/7.
        if (ip.AddressFamily == AddressFamily.InterNetworkV6)
            return ip.IsIPv6LinkLocal || ip.IsIPv6SiteLocal || (ip.GetAddressBytes()[0] & 0xFE) == 0xFC;
        var b = ip.GetAddressBytes();
        return b[0] == 0 || b[0] == 10 || b[0] == 127 ||
               (b[0] == 169 && b[1] == 254) ||
               (b[0] == 172 && (b[1] & 0xF0) == 16) ||
               (b[0] == 192 && b[1] == 168);
    }
}
