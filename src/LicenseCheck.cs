/*
 * Checks a license key shaped TP1.body.signature. The body and signature are base64url-decoded,
 * the signature is verified with Ed25519 against the embedded public key, and only then is the
 * body read as JSON for plan, expiry and serial. Every outcome, including every failure, is
 * returned as a JsonObject carrying valid and plan.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace TabPulseWin;

static class LicenseCheck
{
    const string PubKeyHex = "7953c20694277c090b5a4d3e7544a478223fa1bad98c5d1ff0dd6ca6a1f00244";

    /// <summary>
    /// Maps base64url to standard base64 and restores padding; a 6-character segment gets "==". A
    /// length of 1 mod 4 gets no padding, so FromBase64String throws, and Verify catches that.
    /// </summary>
    static byte[] Base64UrlDecode(string s)
    {
        var t = s.Replace('-', '+').Replace('_', '/');
        switch (t.Length % 4)
        {
            case 2: t += "=="; break;
            case 3: t += "="; break;
        }
        return Convert.FromBase64String(t);
    }

    public static JsonObject Verify(string rawKey)
    {
        var parts = (rawKey ?? "").Trim().Split('.');
        if (parts.Length != 3 || parts[0] != "TP1")
            return new JsonObject { ["valid"] = false, ["plan"] = "free", ["error"] = "Invalid key format" };

        try
        {
            var body = Base64UrlDecode(parts[1]);
            var sig  = Base64UrlDecode(parts[2]);
            var pub  = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(PubKeyHex);
            var v    = new Ed25519Signer();
            v.Init(false, new Ed25519PublicKeyParameters(pub, 0));
            v.BlockUpdate(body, 0, body.Length);
            var sigOk = v.VerifySignature(sig);
            if (!sigOk)
                return new JsonObject { ["valid"] = false, ["plan"] = "free", ["error"] = "Signature invalid" };

            var payload = JsonNode.Parse(Encoding.UTF8.GetString(body))?.AsObject();
            // A missing "p" means lifetime, and a missing or unparsable "e" skips the expiry
            // check.
            var plan = payload?["p"]?.GetValue<string>() ?? "lifetime";
            var exp  = payload?["e"]?.GetValue<string>();
            if (!string.IsNullOrEmpty(exp) && DateTime.TryParse(exp, out var expDt))
            {
                // This allows one day of grace, so a key fails only once its date is more than a
                // day before now in UTC.
                if (expDt < DateTime.UtcNow.AddDays(-1))
                    return new JsonObject { ["valid"] = false, ["plan"] = "free", ["expired"] = true, ["error"] = "Expired " + exp };
            }
            return new JsonObject
            {
                ["valid"]  = true,
                ["plan"]   = plan,
                ["serial"] = payload?["s"]?.GetValue<string>() ?? ""
            };
        }
        catch
        {
            // Decode errors, JSON parse errors and GetValue on a non-string field all end here.
            return new JsonObject { ["valid"] = false, ["plan"] = "free", ["error"] = "Malformed license" };
        }
    }
}
