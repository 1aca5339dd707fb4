// Stand-in for the game's own server: answers, on 127.0.0.1, what src/ObdaRo and TextParser call, from what it holds in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

/// <summary>
/// Keeps accounts, users, patients, params, sessions and results in memory. It sends no e-mail (it
/// prints what it would send) and grants no licence, trial or purchase.
/// </summary>
public class GameServer
{
    /// <summary>The ports APIServerAddrs gives a typed host: user data, images, memo upload, VISC result image, VISC result e-mail.</summary>
    public static readonly int[] DefaultPorts = { 8000, 5000, 8002, 8003, 8005 };
    private static readonly string[] Roles = { "user", "image", "memo", "viscimage", "viscmail" };
    /// <summary>Days a new account may log in before its e-mail address is confirmed ($EMAIL_CONFIRM_GRACE_DAYS; a test may set it).</summary>
    public static int GraceDaysWithoutEmailConfirm = int.TryParse(Environment.GetEnvironmentVariable("EMAIL_CONFIRM_GRACE_DAYS"), out int days) ? days : 2;

    private class Account
    {
        public string UserID, PatientID = "", ShortID, TherapistID = "", PassHash = "", PassSasl = "", SelfTrainingToken;
        public JsonObject User, Patient;
        public DateTime EmailConfirmDeadline;
        public string Email => (string)User["UserEmail"] ?? "";
    }

    private class Session
    {
        public string SessionID, PatientID, Module;
        public int AdditionalGamePoints;
        public List<JsonObject> Results = new List<JsonObject>();
        public int GamePoints => AdditionalGamePoints + Results.Sum(r => Int(r, "GamePoints"));
        public DateTime Start => Results.Min(r => Date(r, "StartDT"));
        public DateTime End => Results.Max(r => Date(r, "EndDT"));
    }

    private class Pending
    {
        public Challenge Challenge;
        public string Email, Pass, PassSasl, LoginID, TherapistToken;
    }

    private Listeners listeners;
    private readonly object gate = new object();
    private readonly Random random = new Random();
    private int nextId = 1;
    private readonly List<Account> accounts = new List<Account>();
    private readonly Dictionary<string, Account> loginTokens = new Dictionary<string, Account>();
    private readonly Dictionary<string, Pending> pending = new Dictionary<string, Pending>();
    private readonly Dictionary<string, JsonObject> parameters = new Dictionary<string, JsonObject>();
    private readonly List<Session> sessions = new List<Session>();
    private readonly List<(string PatientID, string Screening, JsonObject Result)> screeningResults = new List<(string, string, JsonObject)>();
    private readonly Dictionary<string, string> reportTokens = new Dictionary<string, string>();
    private readonly HashSet<string> imageTokens = new HashSet<string>();
    private readonly HashSet<string> logoUploadTokens = new HashSet<string>();
    private readonly Dictionary<string, byte[]> clinicLogos = new Dictionary<string, byte[]>();
    private string replyToken;
    /// <summary>The dictionary the crossword's words are looked up in: Debian's wamerican word list.</summary>
    private static readonly Lazy<HashSet<string>> EnglishWords = new Lazy<HashSet<string>>(() =>
        new HashSet<string>(File.ReadLines("/usr/share/dict/american-english"), StringComparer.OrdinalIgnoreCase));

    public static GameServer Start(params int[] ports) => Start("127.0.0.1", ports);

    /// <summary>On another loopback address (tests use 127.0.0.2), so that a server the Player uses can run beside it.</summary>
    public static GameServer Start(string host, params int[] ports)
    {
        var server = new GameServer();
        if (ports.Length == 0)
            ports = DefaultPorts;
        server.listeners = new Listeners(host, ports, (i, context) => server.Answer(context, Roles[i], $"http://{host}:{ports[i]}/"));
        return server;
    }

    public void Stop() => listeners.Stop();

    private void Answer(HttpListenerContext context, string role, string baseUrl)
    {
        try
        {
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            var bytes = new MemoryStream();
            context.Request.InputStream.CopyTo(bytes);
            string text = Encoding.UTF8.GetString(bytes.ToArray());
            Console.WriteLine($"{context.Request.LocalEndPoint.Port} {context.Request.HttpMethod} /{path}");
            (int status, byte[] body, string type) reply;
            lock (gate)
            {
                replyToken = null;
                reply = path == "api/uploadClinicLogo" && role == "user" ? UploadClinicLogo(context.Request.ContentType, bytes.ToArray())
                    : Handle(role, baseUrl, path, string.IsNullOrWhiteSpace(text) ? new JsonObject() : Parse(text));
            }
            context.Response.StatusCode = reply.status;
            context.Response.ContentType = reply.type;
            if (reply.body.Length > 0)
                context.Response.OutputStream.Write(reply.body);
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
            context.Response.StatusCode = 400;
        }
    }

    // ---------------------------------------------------------------- JSON helpers

    /// <summary>Reads a request body; a key written twice keeps its last value (the client writes one twice).</summary>
    private static JsonNode Parse(string text)
    {
        using var doc = JsonDocument.Parse(text);
        return ToNode(doc.RootElement);
    }

    private static JsonNode ToNode(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var o = new JsonObject();
                foreach (var p in e.EnumerateObject())
                    o[p.Name] = ToNode(p.Value);
                return o;
            case JsonValueKind.Array:
                return new JsonArray(e.EnumerateArray().Select(ToNode).ToArray());
            case JsonValueKind.Null:
                return null;
            default:
                return JsonNode.Parse(e.GetRawText());
        }
    }

    private static string Str(JsonNode n, string key) => n?[key] is JsonValue v && v.TryGetValue(out string s) ? s : "";

    private static int Int(JsonNode n, string key) => n?[key] is JsonValue v ? (v.TryGetValue(out int i) ? i : v.TryGetValue(out double d) ? (int)Math.Round(d) : 0) : 0;

    private static double Num(JsonNode n, string key) => n?[key] is JsonValue v && v.TryGetValue(out double d) ? d : 0;

    private static DateTime Date(JsonNode n, string key) =>
        DateTime.TryParse(Str(n, key), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.MinValue;

    /// <summary>ISO 8601 with seven fraction digits and Z, the form JSON.GetDateTime reads.</summary>
    private static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);

    private static (int, byte[], string) Status(int status) => (status, Array.Empty<byte>(), "text/plain");

    /// <summary>A JSON reply; an authenticated request gets its LoginToken back in it.</summary>
    private (int, byte[], string) Ok(JsonObject reply)
    {
        if (replyToken != null && !reply.ContainsKey("LoginToken"))
            reply["LoginToken"] = replyToken;
        return (200, Encoding.UTF8.GetBytes(reply.ToJsonString()), "application/json");
    }

    private string NewId(string prefix) => prefix + nextId++;

    private string NewToken() => Convert.ToHexStringLower(Guid.NewGuid().ToByteArray());

    // ---------------------------------------------------------------- accounts

    private Account Actor(JsonNode body)
    {
        string token = Str(body, "LoginToken");
        if (token != "" && loginTokens.TryGetValue(token, out var account))
        {
            replyToken = token;
            return account;
        }
        return null;
    }

    private static bool CanAccess(Account actor, Account target) => target != null && (actor == target || target.TherapistID == actor.UserID);

    private Account ByUserID(string id) => accounts.FirstOrDefault(a => a.UserID == id);

    private Account ByPatientID(string id) => accounts.FirstOrDefault(a => a.PatientID != "" && a.PatientID == id);

    private Account ByEmail(string email) => email == "" ? null : accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

    /// <summary>The user as the client reads it, with the fields it saved (MaxPatientCount too); licence fields are the server's own: no licence, no subscription.</summary>
    private JsonObject UserJson(Account a)
    {
        var user = (JsonObject)a.User.DeepClone();
        user["UserID"] = a.UserID;
        user["PatientID"] = a.PatientID;
        user["ShortUserIDOverride"] = a.ShortID;
        user["UserEmailConfirmDate"] = Iso(a.EmailConfirmDeadline);
        user["MorePatientsLicensePurchaseNeededUntil"] = Iso(DateTime.MinValue);
        user["UserSubscriptionManager"] = "NoSubscription";
        user["TherapistLicenseCoversHomeUsage"] = false;
        user["SubscriptionCoverage"] = "PatientAtClinic";
        user["UserHasHadSubscriptionsBefore"] = false;
        user["HasAutoRenewingSubscription"] = false;
        user.Remove("UserPassword");
        user.Remove("UserPasswordSASL");
        user.Remove("ModuleGroupLicenses");
        return user;
    }

    private (int, byte[], string) Upsert(JsonNode body)
    {
        var userIn = (JsonObject)body["User"].DeepClone();
        var patientIn = body["Patient"] as JsonObject;
        Account actor = Actor(body);
        string userId = Str(userIn, "UserID"), email = Str(userIn, "UserEmail");
        Account account;
        if (userId == "")
        {
            if (actor == null)
            {
                string preToken = Str(body, "PreCreateUserToken");
                if (!pending.Remove(preToken, out var p) || !p.Challenge.IsAnsweredBy(body["PreCreateUserChallengeResp"]))
                    return Status(403);
            }
            if (ByEmail(email) != null)
                return Status(409);
            account = new Account { UserID = NewId("U"), EmailConfirmDeadline = DateTime.UtcNow.AddDays(GraceDaysWithoutEmailConfirm) };
            // four hex digits, as the login scene's self-training ID field takes them
            do account.ShortID = new string(Enumerable.Range(0, 4).Select(_ => "0123456789ABCDEF"[random.Next(16)]).ToArray());
            while (accounts.Any(a => a.ShortID == account.ShortID));
            string therapistId = Str(body, "TherapistID");
            if (therapistId != "")
            {
                if (actor == null || actor.UserID != therapistId)
                    return Status(403);
                account.TherapistID = therapistId;
            }
            accounts.Add(account);
            if (email != "")
                Console.WriteLine($"e-mail not sent (stand-in): address verification to {email}");
        }
        else
        {
            account = ByUserID(userId);
            if (actor == null || !CanAccess(actor, account))
                return Status(403);
            var holder = ByEmail(email);
            if (holder != null && holder != account)
                return Status(409);
        }
        if (Str(userIn, "UserPassword") != "")
        {
            account.PassHash = Str(userIn, "UserPassword");
            account.PassSasl = Str(userIn, "UserPasswordSASL");
        }
        account.User = userIn;
        var reply = new JsonObject { ["UserID"] = account.UserID };
        if (patientIn != null)
        {
            if (account.PatientID == "")
                account.PatientID = NewId("P");
            account.Patient = (JsonObject)patientIn.DeepClone();
            account.Patient["PatientID"] = account.PatientID;
            account.Patient["ParentUserID"] = account.UserID;
            reply["PatientID"] = account.PatientID;
        }
        return Ok(reply);
    }

    /// <summary>A pending registration or login gets a challenge; the reply names its token under tokenKey.</summary>
    private JsonObject NewChallenge(Pending p, string tokenKey)
    {
        p.Challenge = new Challenge(random);
        string token = NewToken();
        pending[token] = p;
        return new JsonObject { ["Challenge"] = p.Challenge.ToJson(), [tokenKey] = token };
    }

    private (int, byte[], string) PreLogin(string baseUrl, Pending p) => WithConfig(baseUrl, NewChallenge(p, "PreLoginToken"));

    /// <summary>A reply the client reads its config from (pre-login, pre-register, readUser): where the clinic logos are served.</summary>
    private (int, byte[], string) WithConfig(string baseUrl, JsonObject reply)
    {
        reply["ClinicLogoBaseURL"] = baseUrl + "clinicLogo/";
        return Ok(reply);
    }

    /// <summary>A clinic logo sent as a form (UploadToken, ClinicLogoFile) with a token from api/getClinicLogoUploadToken; kept under a new file name.</summary>
    private (int, byte[], string) UploadClinicLogo(string contentType, byte[] body)
    {
        string boundary = "--" + contentType.Substring(contentType.IndexOf("boundary=") + "boundary=".Length).Trim('"');
        var fields = new Dictionary<string, string>();
        foreach (string part in Encoding.Latin1.GetString(body).Split(boundary))
        {
            int headerEnd = part.IndexOf("\r\n\r\n");
            int name = part.IndexOf("name=\"");
            if (headerEnd < 0 || name < 0)
                continue;
            name += "name=\"".Length;
            fields[part.Substring(name, part.IndexOf('"', name) - name)] = part.Substring(headerEnd + 4, part.Length - headerEnd - 6);
        }
        if (!fields.TryGetValue("UploadToken", out string token) || !logoUploadTokens.Remove(token) || !fields.ContainsKey("ClinicLogoFile"))
            return Status(403);
        string fileName = NewToken() + ".png";
        clinicLogos[fileName] = Encoding.Latin1.GetBytes(fields["ClinicLogoFile"]);
        return Ok(new JsonObject { ["Filename"] = fileName });
    }

    private JsonObject Login(Account account)
    {
        string token = NewToken();
        loginTokens[token] = account;
        return new JsonObject { ["LoginToken"] = token, ["UserID"] = account.UserID };
    }

    // ---------------------------------------------------------------- requests

    private (int, byte[], string) Handle(string role, string baseUrl, string path, JsonNode body)
    {
        switch (role)
        {
            case "image": return HandleImage(baseUrl, path, body);
            case "viscimage":
                if (path != "api/visc/results_image" || !reportTokens.ContainsKey(Str(body, "ViscScreeningReportToken")))
                    return Status(404);
                return (200, Images.Png("VISC " + reportTokens[Str(body, "ViscScreeningReportToken")], 800, 600), "image/png");   // a report page's size
            case "viscmail":
                if (path != "api/visc/send_results_email" || !reportTokens.ContainsKey(Str(body, "ViscScreeningReportToken")))
                    return Status(404);
                Console.WriteLine($"e-mail not sent (stand-in): screening results to {Str(body, "DstEMail")}");
                return Status(204);
            case "user": break;
            default: return Status(404);
        }

        if (path.StartsWith("clinicLogo/"))
            return clinicLogos.TryGetValue(path.Substring("clinicLogo/".Length), out byte[] logo) ? (200, logo, "image/png") : Status(404);
        if (path.StartsWith("seasonalLogo/"))   // the logos the global texts name (HeadAppLogoLargeURL, HeadAppIconSmallURL): blank
            return (200, Images.Png(path), "image/png");
        switch (path)
        {
            case "api/preCreateUser":
                return WithConfig(baseUrl, NewChallenge(new Pending { Email = Str(body, "UserEmail") }, "PreCreateUserToken"));
            case "api/upsertUser":
            case "api/upsertUserAndPatient":
                return Upsert(body);
            case "api/preLogin":
                return PreLogin(baseUrl, new Pending { Email = Str(body, "UserEmail"), Pass = Str(body, "UserPass"), PassSasl = Str(body, "UserPassSASL") });
            case "api/loginUser":
            {
                if (!pending.Remove(Str(body, "PreLoginToken"), out var p) || p.Email == null || !p.Challenge.IsAnsweredBy(body["PreLoginChallengeResp"]))
                    return Status(400);
                var account = ByEmail(p.Email);
                if (account == null)
                    return Status(404);
                bool passOk = account.PassHash != "" && (account.PassHash == p.Pass || (p.PassSasl != "" && account.PassSasl == p.PassSasl));
                return passOk ? Ok(Login(account)) : Status(403);
            }
            case "api/preSelfTrainingLogin":
                return PreLogin(baseUrl, new Pending { LoginID = Str(body, "SelfTrainingLoginID"), TherapistToken = Str(body, "SelfTrainingTherapistToken") });
            case "api/selfTrainingLoginUser":
            {
                if (!pending.Remove(Str(body, "PreLoginToken"), out var p) || p.LoginID == null || !p.Challenge.IsAnsweredBy(body["PreLoginChallengeResp"]))
                    return Status(400);
                var account = accounts.FirstOrDefault(a => a.Patient != null && string.Equals(a.ShortID, p.LoginID, StringComparison.OrdinalIgnoreCase)
                                                         && ByUserID(a.TherapistID)?.SelfTrainingToken == p.TherapistToken);
                if (account == null)
                    return Status(404);
                var reply = Login(account);
                reply["SelfTrainingTherapistToken"] = p.TherapistToken;
                return Ok(reply);
            }
            case "api/sendPasswordResetToken":
            {
                var account = ByEmail(Str(body, "UserEmail"));
                if (account == null)
                    return Status(404);
                Console.WriteLine($"e-mail not sent (stand-in): password reset to {account.Email}");
                return Ok(new JsonObject { ["DoDisplayCustomTxtMsg"] = false, ["CustomTxtMsg"] = "", ["OpenBrowser"] = false, ["URL"] = "" });
            }
            case "api/readSelfUpdateUrl":
                return Ok(new JsonObject());
            case "api/getI18n":
                return Status(204);
        }
        if (path.StartsWith("totals/"))
        {
            string patientId = reportTokens.GetValueOrDefault(path.Substring("totals/".Length));
            if (patientId == null)
                return Status(404);
            var text = string.Join("\n", sessions.Where(s => s.PatientID == patientId).GroupBy(s => s.Module)
                .Select(g => $"{g.Key}: {g.Count()} sessions, {g.Sum(s => s.GamePoints)} points"));
            return (200, Encoding.UTF8.GetBytes(text), "text/plain");
        }

        // Everything below needs a login.
        Account actor = Actor(body);
        if (actor == null)
            return Status(401);
        switch (path)
        {
            case "api/readUser":
            {
                var target = Str(body, "UserID") == "" ? actor : ByUserID(Str(body, "UserID"));
                if (!CanAccess(actor, target))
                    return Status(403);
                return WithConfig(baseUrl, new JsonObject { ["User"] = UserJson(target) });
            }
            case "api/readPatient":
            {
                var target = ByPatientID(Str(body, "PatientID"));
                if (!CanAccess(actor, target))
                    return Status(403);
                return Ok(new JsonObject { ["Patient"] = target.Patient.DeepClone() });
            }
            case "api/readClientsOfLoggedInTherapist":
                return Ok(new JsonObject
                {
                    ["List"] = new JsonArray(accounts.Where(a => a.TherapistID == actor.UserID && a.Patient != null)
                        .Select(a => (JsonNode)new JsonObject { ["User"] = UserJson(a), ["Patient"] = a.Patient.DeepClone() }).ToArray())
                });
            case "api/associateClientWithTherapist":
            {
                string email = Str(body, "ClientUserEmail"), shortId = Str(body, "ClientShortUserID");
                var client = accounts.FirstOrDefault(a => a.Patient != null && a != actor && ((email != "" && a == ByEmail(email)) ||
                                                          (shortId != "" && string.Equals(a.ShortID, shortId, StringComparison.OrdinalIgnoreCase))));
                if (client == null || Str(body, "TherapistID") != actor.UserID)
                    return Status(404);
                client.TherapistID = actor.UserID;
                return Ok(new JsonObject { ["ClientUserID"] = client.UserID });
            }
            case "api/disassociateClientFromTherapist":
            {
                var client = ByUserID(Str(body, "ClientUserID"));
                if (client == null || client.TherapistID != actor.UserID)
                    return Status(404);
                client.TherapistID = "";
                return Ok(new JsonObject());
            }
            case "api/convertPat2Thera":
                if (actor.TherapistID != "")
                    return Status(409);
                actor.User["UserKind"] = "ukTherapist";
                actor.PatientID = "";
                actor.Patient = null;
                return Ok(new JsonObject());
            case "api/getSelfTrainingTherapistToken":
                actor.SelfTrainingToken ??= NewToken();
                return Ok(new JsonObject { ["SelfTrainingTherapistToken"] = actor.SelfTrainingToken });
            case "api/sendEMailVerificationMsg":
                Console.WriteLine($"e-mail not sent (stand-in): address verification to {Str(body, "to")}");
                return Ok(new JsonObject());
            case "api/inviteTherapist":
                Console.WriteLine($"e-mail not sent (stand-in): invitation to {Str(body, "TheraEMail")}");
                return Ok(new JsonObject());
            case "api/getPatientsTherapistEmail":
            {
                var therapist = ByUserID(actor.TherapistID);
                return therapist == null ? Status(404) : Ok(new JsonObject { ["TherapistEmail"] = therapist.Email });
            }
            case "api/getTotalsReportToken":
            {
                var target = ByPatientID(Str(body, "PatientPatID"));
                if (!CanAccess(actor, target))
                    return Status(403);
                string token = NewToken();
                reportTokens[token] = target.PatientID;
                return Ok(new JsonObject { ["URI"] = baseUrl + "totals/" + token });
            }
            case "api/getClinicLogoUploadToken":
            {
                string token = NewToken();
                logoUploadTokens.Add(token);
                return Ok(new JsonObject { ["UploadToken"] = token });
            }
            case "api/readHighscores":
                return Ok(new JsonObject { ["HighscoreLists"] = Highscores(body["Trainings"], Str(body, "PatientID")) });
            case "api/predictGamePointsForPat":
            {
                var target = ByPatientID(Str(body, "PatientID"));
                if (!CanAccess(actor, target))
                    return Status(403);
                return Ok(Predictions(target.PatientID));
            }
            case "api/getTrainingRecommendations":
            {
                var target = ByPatientID(Str(body, "PatientID"));
                if (!CanAccess(actor, target))
                    return Status(403);
                var done = screeningResults.Where(r => r.PatientID == target.PatientID).Select(r => r.Screening).Distinct();
                return Ok(new JsonObject { ["ScreeningsDoneByPat"] = new JsonArray(done.Select(s => (JsonNode)s).ToArray()) });
            }
            case "api/dictionaryLookupVISP":
                return Ok(new JsonObject
                {
                    ["WordsAreValid"] = new JsonArray(body["Words"].AsArray().Select(w => (JsonNode)EnglishWords.Value.Contains((string)w)).ToArray())
                });
            // Purchases and licence codes: the stand-in sells nothing and grants nothing.
            case "api/readPaymentCountries":
                return Ok(new JsonObject { ["List"] = new JsonArray() });
            case "api/readSubscriptionPlansAndHomePrices":
                return Ok(new JsonObject { ["Subscriptions"] = new JsonArray(), ["SinglePurchasePrices"] = new JsonObject(), ["SinglePurchaseManualInvoiceFees"] = new JsonObject() });
            case "api/getModuleGroupPurchaseURL":
            case "api/getModuleGroupSubscriptionURL":
            case "api/purchaseOnce":
            case "api/announceSubscription":
                return Status(402);
            case "api/requestManualPurchaseInvoice":
                Console.WriteLine($"e-mail not sent (stand-in): invoice for {string.Join(", ", body["ToBuy"].AsArray())} to {actor.Email}");
                return Ok(new JsonObject());
            case "api/cashInOnlineLicenseCode":
                return Status(403);
            case "api/screening/getVISCSessionsOverview":
                return ScreeningOverview(actor, body);
            case "api/screening/getVISCScreeningReportToken":
            {
                var target = ByPatientID(Str(body, "PatientID"));
                if (!CanAccess(actor, target))
                    return Status(403);
                string token = NewToken();
                reportTokens[token] = target.PatientID;
                return Ok(new JsonObject { ["URL"] = baseUrl + "totals/" + token, ["VISCScreeningReportToken"] = token });
            }
        }
        var training = Regex.Match(path, @"^api/(?:screening/)?(saveNew|startNew|save|get)(\w+?)(Param|Session|Result|SessionsOverview|TrainingContinueData|ScreeningContinueData)$");
        if (training.Success)
            return Training(actor, body, training.Groups[1].Value + training.Groups[3].Value, training.Groups[2].Value);
        return Status(404);
    }

    // ---------------------------------------------------------------- trainings

    private (int, byte[], string) Training(Account actor, JsonNode body, string call, string module)
    {
        if (call == "saveParam")
        {
            var param = (JsonObject)body["Param"].DeepClone();
            if (Str(param, "ParamID") == "")
                param["ParamID"] = NewId("PA");
            parameters[Str(param, "ParamID")] = param;
            return Ok(new JsonObject { ["ParamID"] = Str(param, "ParamID") });
        }
        var patient = ByPatientID(Str(body, "PatientID"));
        if (!CanAccess(actor, patient))
            return Status(403);
        // The four APHA modules share the name APHA; a request or its result names the module (APH0..APH3).
        if (module == "APHA")
            module = body["Module"] != null ? Str(body, "Module") : Str(body["Result"], "Module");
        var ofPatient = sessions.Where(s => s.PatientID == patient.PatientID && s.Module == module).ToList();
        switch (call)
        {
            case "saveResult" when module.StartsWith("VISC"):
            {
                var result = (JsonObject)body["Result"].DeepClone();
                result["ResultID"] = NewId("R");
                screeningResults.Add((patient.PatientID, module.Substring("VISC".Length), result));
                return Ok(new JsonObject { ["ResultID"] = Str(result, "ResultID") });
            }
            case "startNewSession":
            case "saveNewResult":
            {
                var result = (JsonObject)body["Result"].DeepClone();
                Session session;
                if (call == "startNewSession")
                {
                    session = new Session { SessionID = NewId("S"), PatientID = patient.PatientID, Module = module, AdditionalGamePoints = Int(body, "AdditionalSessionGamePoints") };
                    sessions.Add(session);
                }
                else
                {
                    session = ofPatient.FirstOrDefault(s => s.SessionID == Str(result, "SessionID"));
                    if (session == null)
                        return Status(404);
                }
                result["SessionID"] = session.SessionID;
                result["ResultID"] = NewId("R");
                session.Results.Add(result);
                patient.Patient["LatestTherapySessionAt"] = Iso(Date(result, "EndDT"));
                var reply = new JsonObject { ["ResultID"] = Str(result, "ResultID"), ["BadParallelSession"] = sessions.Last(s => s.PatientID == patient.PatientID && s.Module == module) != session };
                if (call == "startNewSession")
                    reply["SessionID"] = session.SessionID;
                return Ok(reply);
            }
            case "getSessionsOverview":
            {
                var page = ofPatient.Where(s => s.Results.Count > 0).OrderByDescending(s => s.Start).ToList();
                return Ok(new JsonObject
                {
                    ["Sessions"] = new JsonArray(page.Skip(Int(body, "SkipSessions")).Take(Int(body, "NumSessions")).Select(s => (JsonNode)Overview(s)).ToArray()),
                    ["ClientMustSort"] = false,
                    ["NumSessions"] = page.Count,
                });
            }
            case "getTrainingContinueData":
            case "getScreeningContinueData":
            {
                var latest = module == "VISC"
                    ? screeningResults.LastOrDefault(r => r.PatientID == patient.PatientID).Result
                    : ofPatient.SelectMany(s => s.Results).LastOrDefault();
                if (latest == null)
                    return Status(404);
                var reply = new JsonObject
                {
                    ["GamePoints"] = ofPatient.Sum(s => s.GamePoints),
                    ["Param"] = parameters.GetValueOrDefault(Str(latest, "ParamID"))?.DeepClone() ?? new JsonObject { ["ParamID"] = Str(latest, "ParamID") },
                };
                foreach (var key in new[] { "LevelAvailable", "PuzzleLevelStars", "FinishedLevel", "Group", "Exercise" })
                    if (latest.ContainsKey(key))
                        reply[key] = latest[key].DeepClone();
                return Ok(reply);
            }
        }
        return Status(404);
    }

    /// <summary>Fraction (0..1) of a result done right, from the counters each module's result holds.</summary>
    private static double CorrectFraction(string module, JsonObject r)
    {
        double Ratio(double bad, double all) => all > 0 ? Math.Clamp(1 - bad / all, 0, 1) : 0;
        switch (module)
        {
            case "VIME": return Ratio(Num(r, "NumErrorsCategoryMatch") + Num(r, "NumErrorsSecondChoice") + Num(r, "NumErrorsPlaceholder"), Num(r, "NumRotates"));
            case "VIAT": return Ratio(Num(r, "NumErrorsWrongChoice") + Num(r, "NumErrorsItemMissed"), Num(r, "NumItems"));
            case "VIPL": return Ratio(Num(r, "NumWrongTimeErrors") + Num(r, "NumWrongDurationErrors") + Num(r, "NumWrongConnectionErrors"), Num(r, "NumDates"));
            case "VISP": return Ratio(Num(r, "NumWrongGroupErrors") + Num(r, "NumMissedGroupErrors") + Num(r, "NumWrongWords"), Num(r, "NumItems"));
            case "VISA": return Ratio(Num(r, "NumWrongInsertedCards") + Num(r, "NumWrongRotatedCards"), Num(r, "NumCardsToInsert"));
            case "SMEM": case "CMEM": return Ratio(Num(r, "NumWrongTurns"), Num(r, "NumTurns"));
            case "EYEW": return Ratio(Num(r, "NumQuestionsSeen") - Num(r, "NumCorrectAnswers"), Num(r, "NumQuestionsSeen"));
            case "MEMO": return Ratio(Num(r, "NumSolvedTasks") - Num(r, "NumCorrectSolvedTasks"), Num(r, "NumSolvedTasks"));
            default: return r.ContainsKey("CorrectPercent") ? Num(r, "CorrectPercent") / 100 : 0;
        }
    }

    private static int Level(string module, JsonObject r)
    {
        if (r.ContainsKey("Level")) return Int(r, "Level");
        if (module == "SMEM" || module == "CMEM") return Int(r, "CurrentDifficulty") * 8 + Int(r, "CurrentLevel");
        if (r.ContainsKey("CurrentLevel")) return Int(r, "CurrentLevel");
        return Int(r, "CurrentDifficulty");
    }

    private static JsonObject Overview(Session s)
    {
        var last = s.Results.Last();
        var o = new JsonObject
        {
            ["GamePoints"] = s.GamePoints,
            ["StartDT"] = Iso(s.Start),
            ["EndDT"] = Iso(s.End),
            ["NumResultsOfSession"] = s.Results.Count,
            ["SumCorrectPercent"] = s.Results.Sum(r => CorrectFraction(s.Module, r)),
            ["Level"] = Level(s.Module, last),
        };
        if (s.Results.All(r => r.ContainsKey("MedianReactionTime")))
            o["SumMedianReactionTime"] = s.Results.Sum(r => Int(r, "MedianReactionTime"));
        if (last.ContainsKey("TaskID"))
        {
            o["TaskID"] = Str(last, "TaskID");
            o["TaskName"] = Str(last, "TaskName");
        }
        return o;
    }

    /// <summary>Per module, every other patient's summed game points, highest first (the asking patient's own the client adds); a name index stands for the patient.</summary>
    private JsonObject Highscores(JsonNode trainings, string askingPatientId)
    {
        var lists = new JsonObject();
        foreach (string module in trainings.AsArray().Select(t => (string)t))
        {
            var best = sessions.Where(s => s.Module == module && s.PatientID != askingPatientId).GroupBy(s => s.PatientID)
                .Select(g => (Points: g.Sum(s => s.GamePoints), Index: accounts.FindIndex(a => a.PatientID == g.Key)))
                .OrderByDescending(x => x.Points).Take(10).ToList();
            lists[module] = new JsonObject
            {
                ["Points"] = new JsonArray(best.Select(x => (JsonNode)x.Points).ToArray()),
                ["NameIndices"] = new JsonArray(best.Select(x => (JsonNode)x.Index).ToArray()),
            };
        }
        return lists;
    }

    /// <summary>Per module the patient trained: the mean points of the last three sessions as the prediction, the highest, the count and the latest date.</summary>
    private JsonObject Predictions(string patientId)
    {
        var predictions = new JsonObject();
        foreach (var g in sessions.Where(s => s.PatientID == patientId && s.Results.Count > 0).GroupBy(s => s.Module))
        {
            var list = g.OrderBy(s => s.Start).ToList();
            predictions[g.Key] = new JsonObject
            {
                ["Prediction"] = (int)Math.Round(list.TakeLast(3).Average(s => s.GamePoints)),
                ["Highest"] = list.Max(s => s.GamePoints),
                ["NumSessions"] = list.Count,
                ["LatestTraining"] = Iso(list.Max(s => s.End)),
            };
        }
        return new JsonObject { ["Predictions"] = predictions, ["NumSessionsThreshold"] = 3, ["SessionDurationThreshold"] = 10 };
    }

    private (int, byte[], string) ScreeningOverview(Account actor, JsonNode body)
    {
        var patient = ByPatientID(Str(body, "PatientID"));
        if (!CanAccess(actor, patient))
            return Status(403);
        var results = new JsonObject();
        var normNames = new JsonObject();
        foreach (var g in screeningResults.Where(r => r.PatientID == patient.PatientID).GroupBy(r => r.Screening))
        {
            results[g.Key] = new JsonArray(g.Select((r, i) => (JsonNode)new JsonObject
            {
                ["StartDT"] = Iso(Date(r.Result, "StartDT")),
                ["EndDT"] = Iso(Date(r.Result, "EndDT")),
                ["Repetition"] = i,
                ["PercentageRanks"] = new JsonArray(),
            }).ToArray());
            normNames[g.Key] = new JsonArray();
        }
        return Ok(new JsonObject { ["ClientMustSort"] = true, ["Results"] = results, ["NormNames"] = normNames });
    }

    // ---------------------------------------------------------------- images

    private (int, byte[], string) HandleImage(string baseUrl, string path, JsonNode body)
    {
        if (path == "hello")
        {
            string token = NewToken();
            imageTokens.Add(token);
            return (200, Encoding.UTF8.GetBytes(token), "text/plain");
        }
        var tile = Regex.Match(path, @"^tile/(\w+)/(\d+)\.png$");
        if (tile.Success && Images.WordOf(tile.Groups[1].Value) is string word)
            return (200, Images.Png(word + " " + tile.Groups[2].Value), "image/png");
        switch (path)
        {
            case "api/setImgDiffi":
            case "api/markImgCritical":
            case "api/doNotUseImgForAPHA":
                Console.WriteLine($"image note kept out (stand-in): {body.ToJsonString()}");
                return Ok(new JsonObject());
        }
        if (!imageTokens.Contains(Str(body, "at")))
            return Status(403);
        switch (path)
        {
            case "api/imgList":
                return Ok(Images.ImgList(Str(body, "training"), body["contentCats"]));
            case "api/imgListAPHA":
                return Ok(Images.ImgListAPHA(body["words"]));
            case "api/getImg":
            {
                return Images.WordOf(Str(body, "id")) == null ? Status(404) : Ok(Images.GetImg(baseUrl, Str(body, "id"), Str(body, "training"), body["tiles"]));
            }
            case "api/getPauseImgs":
                return Ok(new JsonObject { ["CatNames"] = new JsonArray("Bilder"), ["Cats"] = new JsonObject { ["Bilder"] = new JsonArray(Images.Words.Select(w => (JsonNode)w).ToArray()) } });
            case "api/getPauseImgUrl":
            {
                int index = Array.IndexOf(Images.Words, Str(body, "ImgName"));
                return index < 0 ? Status(404) : Ok(new JsonObject { ["URL"] = $"{baseUrl}tile/{Images.IdOf(index)}/0.png" });
            }
        }
        return Status(404);
    }
}
