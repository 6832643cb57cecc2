// Local replacement for the RaltaBex app's REST backend: accounts, tokens, posts, media, reminders, all in memory.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration.Memory;

namespace RaltaBex.Server;

public static class BackendServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = ["--hostBuilder:reloadConfigOnChange=false", .. args],
        });
        builder.Configuration.Sources.Insert(0, new MemoryConfigurationSource
        {
            InitialData = new Dictionary<string, string?>
            {
                ["urls"] = "http://localhost:5080",
                ["TokenLifetimeSeconds"] = "3600",
                ["Logging:LogLevel:Default"] = "Warning",
                ["Logging:LogLevel:Microsoft.Hosting.Lifetime"] = "Information",
            },
        });
        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            try
            {
                await next(context);
            }
            catch (Exception ex) when (!context.Response.HasStarted)
            {
                app.Logger.LogError(ex, "Request failed");
                context.Response.Clear();
                await Backend.Err(500, "Server Error").ExecuteAsync(context);
            }
        });
        new Backend(app.Configuration.GetValue("TokenLifetimeSeconds", 3600)).Map(app);
        return app;
    }
}

sealed class Account
{
    public int Id;
    public string Name = "", Email = "", AppUsage = "Backend";
    public byte[] Salt = [], Hash = [];
    public string? NotificationToken;
    public MediaFile? Avatar;
    public List<string> Books = [];
    public readonly Dictionary<string, string?> Profile = [];
    public readonly List<Reminder> Reminders = [];
}

sealed class Reminder
{
    public int Id, Day;
    public string At = "";
}

sealed class MediaFile
{
    public int Id;
    public string Type = "", Mime = "", Name = "", Ext = "";
    public byte[] Bytes = [];
    public string Url => $"media/{Id}/{Name}.{Ext}";
}

sealed class PostRec
{
    public int Id, UserId;
    public DateTime CreatedAt, UpdatedAt;
    public JsonObject Data = [];
    public readonly List<MediaFile> Media = [];
    public List<JsonNode> ClientMedia = [];
}

sealed record Part(string Name, string FileName, byte[] Bytes);

sealed record Req(HttpContext Ctx, Account? User, IFormCollection Form, List<Part> Files, string Body)
{
    public Account Me => User!;

    public string? F(string key) => Form.TryGetValue(key, out var v) ? v.ToString() : null;

    public string? Q(string key) => Ctx.Request.Query.TryGetValue(key, out var v) && !string.IsNullOrEmpty(v) ? v.ToString() : null;

    public int Route(string key) => int.Parse((string)Ctx.Request.RouteValues[key]!, CultureInfo.InvariantCulture);
}

sealed class Backend
{
    const string DateFormat = "yyyy-MM-dd HH:mm:ss";
    static readonly string[] ProfileFields =
    {
        "name_meaning", "birth_text", "confession_text", "wedding_text", "other_text", "baptism_long", "personal",
        "family", "marriage", "your_city", "your_country", "israel", "world", "church",
    };
    static readonly string[] PostStrings =
    {
        "category", "title", "content", "teacher", "speaker", "sermon_name", "sermon_link", "through", "for", "where",
        "explanation", "label", "chapter", "type",
    };
    static readonly string[] AppUsages = { "Backend", "Local", "Online" };
    static readonly Regex EmailPattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly int tokenLifetime;
    readonly List<Account> accounts = [];
    readonly List<PostRec> posts = [];
    readonly Dictionary<string, (int UserId, DateTime Expires)> accessTokens = [];
    readonly Dictionary<string, int> refreshTokens = [];
    readonly List<(string Email, DateTime At)> resetRequests = [];
    readonly List<(int UserId, string Message)> feedback = [];
    int nextUser = 1, nextPost = 1, nextMedia = 1, nextReminder = 1;

    public Backend(int tokenLifetime)
    {
        this.tokenLifetime = tokenLifetime;
    }

    public void Map(WebApplication app)
    {
        var api = app.MapGroup("/api");
        void Route(string method, string pattern, bool auth, Func<Req, IResult> handler) =>
            api.MapMethods(pattern, [method], (Func<HttpContext, Task<IResult>>)(c => Handle(c, auth, handler)));

        Route("POST", "oauth/token", false, Token);
        Route("POST", "registration/register", false, Register);
        Route("POST", "auth/reset-password", false, ResetPassword);
        Route("GET", "me", true, r => Ok(("user", UserJson(r.Me))));
        Route("POST", "user/update", true, UpdateUser);
        Route("POST", "user/notification_token", true, NotificationToken);
        Route("POST", "feedback", true, Feedback);
        Route("POST", "user/subscriptions/validate", true, _ => Err(402, "Purchase could not be validated"));
        Route("POST", "user/dayreminders/mutate", true, MutateReminder);
        Route("GET", "user/dayreminders/delete/{id:int}", true, DeleteReminder);
        Route("DELETE", "users/{id:int}", true, DeleteAccount);
        Route("POST", "user/media", true, Download);
        Route("GET", "posts", true, ListPosts);
        Route("GET", "posts/offline", true, r => Ok(("posts", Arr(Ordered(Mine(r.Me)).Select(PostJson)))));
        Route("GET", "posts/deleteAll", true, r => Ok(("deleted", posts.RemoveAll(p => p.UserId == r.Me.Id))));
        Route("POST", "posts", true, CreatePost);
        Route("GET", "posts/{id:int}", true, r => Find(r) is { } p ? Ok(("post", PostJson(p))) : PostNotFound());
        Route("PATCH", "posts/{id:int}", true, UpdatePost);
        Route("DELETE", "posts/{id:int}", true, r => Find(r) is { } p && posts.Remove(p) ? Ok() : PostNotFound());
        Route("POST", "posts/delete", true, DeletePosts);
        Route("POST", "posts/{id:int}/media", true, AddMedia);
        Route("DELETE", "posts/{id:int}/media/{mediaId:int}", true, DeleteMedia);
        Route("GET", "postsummaries", true, Summaries);
        app.MapFallback(() => Err(404, "Not Found."));
    }

    async Task<IResult> Handle(HttpContext c, bool auth, Func<Req, IResult> handler)
    {
        IFormCollection form = FormCollection.Empty;
        var files = new List<Part>();
        var body = "";
        try
        {
            if (c.Request.HasFormContentType)
            {
                form = await c.Request.ReadFormAsync();
                foreach (var file in form.Files)
                {
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    files.Add(new Part(file.Name, file.FileName, ms.ToArray()));
                }
            }
            else
            {
                body = await new StreamReader(c.Request.Body).ReadToEndAsync();
            }
        }
        catch (InvalidDataException)
        {
            return Err(400, "Malformed request body.");
        }
        lock (this)
        {
            var user = Authenticate(c);
            if (auth && user == null)
            {
                return Err(401, "Unauthenticated.");
            }
            return handler(new Req(c, user, form, files, body));
        }
    }

    // ---- envelope ----

    static IResult Json(int status, JsonObject o) =>
        Results.Content(o.ToJsonString(JsonOptions), "application/json", Encoding.UTF8, status);

    static IResult Ok(params (string Key, JsonNode? Value)[] data)
    {
        var o = new JsonObject { ["success"] = true };
        foreach (var (key, value) in data)
        {
            o[key] = value;
        }
        return Json(200, o);
    }

    public static IResult Err(int status, string text, JsonObject? errors = null)
    {
        var o = new JsonObject { ["success"] = false, ["status"] = status, ["error"] = text, ["message"] = text };
        if (errors != null)
        {
            o["errors"] = errors;
        }
        return Json(status, o);
    }

    static IResult Invalid(JsonObject errors) => Err(422, "The given data was invalid.", errors);

    static IResult Invalid(string field, string message) => Invalid(AddError([], field, message));

    static IResult PostNotFound() => Err(404, "Post not found.");

    static JsonObject AddError(JsonObject errors, string field, string message)
    {
        if (errors[field] is not JsonArray list)
        {
            errors[field] = list = [];
        }
        list.Add(message);
        return errors;
    }

    static JsonArray Arr(IEnumerable<JsonNode?> items) => new(items.ToArray());

    static string Fmt(DateTime d) => d.ToString(DateFormat, CultureInfo.InvariantCulture);

    static DateTime Now()
    {
        var now = DateTime.Now;
        return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
    }

    static DateTime? ParseDate(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            return null;
        }
        s = s.Trim();
        s = (s.Length > 19 ? s[..19] : s).Replace('T', ' ');
        string[] formats = { DateFormat, "yyyy-MM-dd HH:mm", "yyyy-MM-dd" };
        return DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    }

    static bool Same(string? a, string? b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

    static bool Has(string? text, string part) => text?.Contains(part, StringComparison.OrdinalIgnoreCase) == true;

    static string? NullIfEmpty(string? s) => string.IsNullOrEmpty(s) ? null : s;

    // ---- accounts and tokens ----

    static byte[] HashPassword(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, 100_000, HashAlgorithmName.SHA256, 32);

    static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

    Account? Authenticate(HttpContext c)
    {
        var header = c.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        var token = header[7..].Trim();
        if (!accessTokens.TryGetValue(token, out var entry))
        {
            return null;
        }
        if (entry.Expires <= DateTime.UtcNow)
        {
            accessTokens.Remove(token);
            return null;
        }
        return accounts.Find(a => a.Id == entry.UserId);
    }

    IResult Token(Req r)
    {
        Account? account;
        switch (r.F("grant_type"))
        {
            case "password":
                account = accounts.Find(a => Same(a.Email, r.F("username")));
                if (account == null || !CryptographicOperations.FixedTimeEquals(account.Hash, HashPassword(r.F("password") ?? "", account.Salt)))
                {
                    return Err(401, "invalid_credentials");
                }
                break;
            case "refresh_token":
                var old = r.F("refresh_token") ?? "";
                if (!refreshTokens.Remove(old, out var userId) || (account = accounts.Find(a => a.Id == userId)) == null)
                {
                    return Err(401, "invalid_grant");
                }
                break;
            default:
                return Err(400, "unsupported_grant_type");
        }
        var access = NewToken();
        var refresh = NewToken();
        accessTokens[access] = (account.Id, DateTime.UtcNow.AddSeconds(tokenLifetime));
        refreshTokens[refresh] = account.Id;
        return Ok(("token_type", "Bearer"), ("expires_in", tokenLifetime), ("access_token", access), ("refresh_token", refresh));
    }

    JsonObject ValidateEmail(JsonObject errors, string? email, Account? self)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return AddError(errors, "email", "The email field is required.");
        }
        // Reserved domains (.example, .invalid) take no mail, so no account is made for them.
        if (!EmailPattern.IsMatch(email.Trim()) || Regex.IsMatch(email.Trim(), @"\.(example|invalid)$", RegexOptions.IgnoreCase))
        {
            return AddError(errors, "email", "The email must be a valid email address.");
        }
        if (accounts.Any(a => a != self && Same(a.Email, email)))
        {
            return AddError(errors, "email", "The email has already been taken.");
        }
        return errors;
    }

    IResult Register(Req r)
    {
        var email = r.F("email")?.Trim();
        var password = r.F("password") ?? "";
        var errors = ValidateEmail([], email, null);
        if (password.Length == 0)
        {
            AddError(errors, "password", "The password field is required.");
        }
        // What the app's message for a refused password states: 8 characters or more, a small letter, a capital, a number.
        else if (password.Length < 8 || !password.Any(char.IsLower) || !password.Any(char.IsUpper) || !password.Any(char.IsDigit))
        {
            AddError(errors, "password", "The password must be at least 8 characters and contain a lowercase letter, an uppercase letter and a number.");
        }
        if (r.F("terms")?.ToLowerInvariant() is not ("1" or "true" or "on" or "yes"))
        {
            AddError(errors, "terms", "The terms must be accepted.");
        }
        if (errors.Count > 0)
        {
            return Invalid(errors);
        }
        var account = new Account { Id = nextUser++, Email = email!, Name = NullIfEmpty(r.F("name")?.Trim()) ?? email!, Salt = RandomNumberGenerator.GetBytes(16) };
        account.Hash = HashPassword(password, account.Salt);
        accounts.Add(account);
        return Ok();
    }

    IResult ResetPassword(Req r)
    {
        var email = r.F("email")?.Trim();
        if (!accounts.Any(a => Same(a.Email, email)))
        {
            return Invalid("email", "We can't find a user with that email address.");
        }
        resetRequests.Add((email!, DateTime.Now));
        return Ok();
    }

    JsonObject UserJson(Account a)
    {
        var o = new JsonObject { ["id"] = a.Id, ["name"] = a.Name, ["email"] = a.Email, ["notification_token"] = a.NotificationToken };
        foreach (var field in ProfileFields)
        {
            o[field] = a.Profile.GetValueOrDefault(field);
        }
        var goal = Mine(a).Where(p => Same(Str(p, "category"), "goals"))
            .OrderBy(IsDraft).ThenByDescending(p => p.CreatedAt).ThenByDescending(p => p.Id).FirstOrDefault();
        o["avatar_id"] = a.Avatar?.Id ?? 0;
        o["avatar_url"] = a.Avatar?.Url;
        o["receipt_data"] = null;
        o["posts_count"] = Mine(a).Count();
        o["unread_prayer"] = 0;
        o["unread_proclamation"] = 0;
        o["unread_total"] = 0;
        o["active_subscription"] = null;
        o["books"] = Arr(a.Books.Select(b => (JsonNode?)b));
        o["goals"] = goal == null ? null : PostJson(goal);
        o["app_usage"] = a.AppUsage;
        o["day_reminders"] = Arr(a.Reminders.OrderBy(d => d.Day).Select(d => (JsonNode?)ReminderJson(d)));
        return o;
    }

    static JsonObject ReminderJson(Reminder d) =>
        new() { ["id"] = d.Id, ["day"] = d.Day, ["reminder_at"] = $"2000-01-01 {d.At}:00" };

    IResult UpdateUser(Req r)
    {
        var u = r.Me;
        var email = r.F("email")?.Trim();
        var usage = r.F("app_usage");
        var avatar = r.Files.Find(f => f.Name == "avatar");
        var errors = string.IsNullOrEmpty(email) ? [] : ValidateEmail([], email, u);
        if (!string.IsNullOrEmpty(usage) && !AppUsages.Contains(usage, StringComparer.OrdinalIgnoreCase))
        {
            AddError(errors, "app_usage", "The selected app usage is invalid.");
        }
        if (avatar != null && avatar.Bytes.Length == 0)
        {
            AddError(errors, "avatar", "The avatar failed to upload.");
        }
        if (errors.Count > 0)
        {
            return Invalid(errors);
        }
        if (!string.IsNullOrEmpty(email))
        {
            u.Email = email;
        }
        u.Name = NullIfEmpty(r.F("name")?.Trim()) ?? u.Name;
        u.AppUsage = NullIfEmpty(usage) ?? u.AppUsage;
        foreach (var field in ProfileFields.Where(r.Form.ContainsKey))
        {
            u.Profile[field] = NullIfEmpty(r.F(field));
        }
        // The profile form always carries email; with no books[] it means "no books".
        if (r.Form.ContainsKey("books[]") || r.Form.ContainsKey("email"))
        {
            u.Books = r.Form["books[]"].Where(b => !string.IsNullOrWhiteSpace(b)).Select(b => b!).ToList();
        }
        if (avatar != null)
        {
            u.Avatar = NewMedia("image", avatar.Bytes);
        }
        return Ok(("user", UserJson(u)));
    }

    IResult NotificationToken(Req r)
    {
        r.Me.NotificationToken = NullIfEmpty(r.F("notification_token"));
        return Ok();
    }

    IResult Feedback(Req r)
    {
        var message = r.F("message")?.Trim();
        if (string.IsNullOrEmpty(message))
        {
            return Invalid("message", "The message field is required.");
        }
        feedback.Add((r.Me.Id, message));
        return Ok();
    }

    IResult MutateReminder(Req r)
    {
        var u = r.Me;
        var errors = new JsonObject();
        if (!int.TryParse(r.F("day"), out var day) || day < -1 || day > 7)
        {
            AddError(errors, "day", "The day must be between -1 and 7.");
        }
        if (!TimeOnly.TryParseExact(r.F("reminder_at")?.Trim(), new[] { "H:mm", "H:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var at))
        {
            AddError(errors, "reminder_at", "The reminder at does not match the format H:i.");
        }
        int.TryParse(r.F("id"), out var id);
        if (errors.Count > 0)
        {
            return Invalid(errors);
        }
        var reminder = id != 0 ? u.Reminders.Find(d => d.Id == id) : u.Reminders.Find(d => d.Day == day);
        if (reminder == null && id != 0)
        {
            return Err(404, "Reminder not found.");
        }
        if (reminder == null)
        {
            u.Reminders.Add(reminder = new Reminder { Id = nextReminder++ });
        }
        reminder.Day = day;
        reminder.At = at.ToString("HH:mm", CultureInfo.InvariantCulture);
        return Ok(("day_reminder", ReminderJson(reminder)));
    }

    IResult DeleteReminder(Req r)
    {
        var id = r.Route("id");
        return r.Me.Reminders.RemoveAll(d => d.Id == id) > 0 ? Ok() : Err(404, "Reminder not found.");
    }

    IResult DeleteAccount(Req r)
    {
        var u = r.Me;
        if (r.Route("id") != u.Id)
        {
            return Err(403, "This action is unauthorized.");
        }
        accounts.Remove(u);
        posts.RemoveAll(p => p.UserId == u.Id);
        foreach (var t in accessTokens.Where(t => t.Value.UserId == u.Id).ToList())
        {
            accessTokens.Remove(t.Key);
        }
        foreach (var t in refreshTokens.Where(t => t.Value == u.Id).ToList())
        {
            refreshTokens.Remove(t.Key);
        }
        return Ok();
    }

    // ---- media ----

    MediaFile NewMedia(string type, byte[] bytes)
    {
        var (mime, ext) = bytes switch
        {
            [0x89, 0x50, 0x4E, 0x47, ..] => ("image/png", "png"),
            [0xFF, 0xD8, ..] => ("image/jpeg", "jpg"),
            [0x47, 0x49, 0x46, ..] => ("image/gif", "gif"),
            [_, _, _, _, 0x66, 0x74, 0x79, 0x70, ..] => (type == "audio" ? "audio/mp4" : "video/mp4", "m4a"),
            _ => type == "audio" ? ("audio/aac", "aac") : ("image/png", "png"),
        };
        var id = nextMedia++;
        return new MediaFile { Id = id, Type = type, Mime = mime, Ext = ext, Name = $"{type}-{id}", Bytes = bytes };
    }

    static JsonObject MediaJson(MediaFile m)
    {
        JsonNode Conversion(string size) => $"media/{m.Id}/conversions/{m.Name}-{size}.{m.Ext}";
        return new JsonObject
        {
            ["id"] = m.Id,
            ["type"] = m.Type,
            ["mimetype"] = m.Mime,
            ["url"] = m.Url,
            ["conversions"] = new JsonObject { ["thumb"] = Conversion("thumb"), ["standard"] = Conversion("standard"), ["full"] = Conversion("full") },
        };
    }

    IResult AddMedia(Req r)
    {
        if (Find(r) is not { } post)
        {
            return PostNotFound();
        }
        if (r.Files.Count != 1)
        {
            return Invalid("media", "Exactly one file is required.");
        }
        var file = r.Files[0];
        var type = file.Name.ToLowerInvariant() switch
        {
            "picture" or "image" or "photo" => "image",
            "audio" => "audio",
            _ => null,
        };
        if (type == null || file.Bytes.Length == 0)
        {
            return Invalid("media", "The media must be a non-empty image or audio file.");
        }
        post.Media.Add(NewMedia(type, file.Bytes));
        post.UpdatedAt = Now();
        return Ok(("post", PostJson(post)));
    }

    IResult DeleteMedia(Req r)
    {
        if (Find(r) is not { } post)
        {
            return PostNotFound();
        }
        var id = r.Route("mediaId");
        if (post.Media.RemoveAll(m => m.Id == id) + post.ClientMedia.RemoveAll(n => IntOf(n["id"]) == id) == 0)
        {
            return Err(404, "Media not found.");
        }
        post.UpdatedAt = Now();
        return Ok(("post", PostJson(post)));
    }

    IResult Download(Req r)
    {
        int.TryParse(r.F("item_id"), out var id);
        var media = Mine(r.Me).SelectMany(p => p.Media).FirstOrDefault(m => m.Id == id)
            ?? (r.Me.Avatar?.Id == id ? r.Me.Avatar : null);
        return media == null ? Err(404, "Media not found.") : Results.Bytes(media.Bytes, media.Mime);
    }

    // ---- posts ----

    IEnumerable<PostRec> Mine(Account u) => posts.Where(p => p.UserId == u.Id);

    PostRec? Find(Req r)
    {
        var id = r.Route("id");
        return posts.Find(p => p.Id == id && p.UserId == r.Me.Id);
    }

    static IEnumerable<PostRec> Ordered(IEnumerable<PostRec> list) =>
        list.OrderByDescending(IsDraft).ThenByDescending(p => p.CreatedAt).ThenByDescending(p => p.Id);

    static string? Str(PostRec p, string key) => p.Data[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    static bool IsDraft(PostRec p) => p.Data["is_draft"] is JsonValue v && v.TryGetValue<bool>(out var b) && b;

    static int? IntOf(JsonNode? n) => n is JsonValue v && v.TryGetValue<int>(out var i) ? i : null;

    static IEnumerable<string> Tags(PostRec p) =>
        p.Data["tags"] is JsonArray a ? a.Select(t => t?.ToString() ?? "") : [];

    static bool HasAudio(PostRec p) =>
        p.Media.Any(m => m.Type == "audio")
        || p.ClientMedia.Any(n => Same((n["type"] ?? n["Type"])?.ToString(), "audio"));

    JsonObject PostJson(PostRec p)
    {
        var o = new JsonObject
        {
            ["id"] = p.Id,
            ["user_id"] = p.UserId,
            ["created_at"] = Fmt(p.CreatedAt),
            ["updated_at"] = Fmt(p.UpdatedAt),
        };
        foreach (var (key, value) in p.Data)
        {
            o[key] = value?.DeepClone();
        }
        o["mediaUrls"] = Arr(p.Media.Select(m => (JsonNode?)MediaJson(m)).Concat(p.ClientMedia.Select(n => n.DeepClone())));
        return o;
    }

    IResult ListPosts(Req r)
    {
        var list = Mine(r.Me);
        foreach (var key in new[] { "from", "to" })
        {
            if (r.Q(key) is not { } text)
            {
                continue;
            }
            if (ParseDate(text) is not { } date)
            {
                return Invalid(key, $"The {key} is not a valid date.");
            }
            list = key == "from" ? list.Where(p => p.CreatedAt >= date) : list.Where(p => p.CreatedAt <= date);
        }
        if (r.Q("category") is { } category)
        {
            list = Same(category, "voice recordings") ? list.Where(HasAudio) : list.Where(p => Same(Str(p, "category"), category));
        }
        if (r.Q("selected_book") is { } book)
        {
            list = list.Where(p => Has(Str(p, "title"), book));
        }
        if (r.Q("title") is { } title)
        {
            list = list.Where(p => Has(Str(p, "title"), title) || Tags(p).Any(t => Has(t, title)));
        }
        if (r.Q("tags") is { } tagList)
        {
            var wanted = tagList.Split(',', StringSplitOptions.RemoveEmptyEntries);
            list = list.Where(p => Tags(p).Any(wanted.Contains));
        }
        if (int.TryParse(r.Q("day"), out var day))
        {
            list = list.Where(p => IntOf(p.Data["remindEvery"]) is { } every && (every == day || (every == 7 && day != -1)));
        }
        list = Ordered(list);
        if (int.TryParse(r.Q("skip"), out var skip) && skip > 0)
        {
            list = list.Skip(skip);
        }
        if (int.TryParse(r.Q("max"), out var max) && max > 0)
        {
            list = list.Take(max);
        }
        return Ok(("posts", Arr(list.Select(PostJson))));
    }

    // Validates a Post body (Post.ToJson()) and applies it only when it is valid; returns the error result otherwise.
    IResult? Fill(PostRec post, string body, bool isNew)
    {
        JsonObject? input;
        try
        {
            input = JsonNode.Parse(body) as JsonObject;
        }
        catch (JsonException)
        {
            input = null;
        }
        if (input == null)
        {
            return Err(400, "The request body must be a JSON object.");
        }
        var set = new JsonObject();
        var errors = new JsonObject();
        DateTime? created = null;
        foreach (var (key, value) in input)
        {
            var text = value is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
            switch (key)
            {
                case "created_at":
                    created = ParseDate(text);
                    if (created == null)
                    {
                        AddError(errors, key, $"The {key} is not a valid date.");
                    }
                    break;
                case "nextReminder" or "finished_on":
                    if (value != null && ParseDate(text) == null)
                    {
                        AddError(errors, key, $"The {key} is not a valid date.");
                    }
                    set[key] = ParseDate(text) is { } d ? Fmt(d) : null;
                    break;
                case "remindEvery":
                    if (IntOf(value) is { } i)
                    {
                        set[key] = i;
                    }
                    else
                    {
                        AddError(errors, key, $"The {key} must be an integer.");
                    }
                    break;
                case "finished" or "is_draft":
                    if (value is JsonValue b && b.TryGetValue<bool>(out var flag))
                    {
                        set[key] = flag;
                    }
                    else
                    {
                        AddError(errors, key, $"The {key} field must be true or false.");
                    }
                    break;
                case "tags":
                    if (value is JsonArray tags && tags.All(t => t is JsonValue tv && tv.TryGetValue<string>(out _)))
                    {
                        set[key] = tags.DeepClone();
                    }
                    else if (value == null)
                    {
                        set[key] = new JsonArray();
                    }
                    else
                    {
                        AddError(errors, key, $"The {key} must be an array of strings.");
                    }
                    break;
                case "prayerPoints":
                    if (value is null or JsonArray)
                    {
                        set[key] = value?.DeepClone();
                    }
                    else
                    {
                        AddError(errors, key, $"The {key} must be an array.");
                    }
                    break;
                default:
                    if (!PostStrings.Contains(key))
                    {
                        break;
                    }
                    if (value is JsonObject or JsonArray)
                    {
                        AddError(errors, key, $"The {key} must be a string.");
                    }
                    set[key] = value == null ? null : text ?? value.ToJsonString();
                    break;
            }
        }
        if (isNew && string.IsNullOrWhiteSpace(set["category"]?.ToString()))
        {
            AddError(errors, "category", "The category field is required.");
        }
        if (errors.Count > 0)
        {
            return Invalid(errors);
        }
        foreach (var (key, value) in set)
        {
            post.Data[key] = value?.DeepClone();
        }
        post.CreatedAt = created ?? post.CreatedAt;
        post.UpdatedAt = Now();
        // The server owns its media (added and removed through posts/{id}/media); other entries are the client's own.
        if (input["mediaUrls"] is JsonArray media)
        {
            post.ClientMedia = media.OfType<JsonObject>()
                .Where(m => !post.Media.Any(own => own.Id == IntOf(m["id"])))
                .Select(m =>
                {
                    var copy = m.DeepClone().AsObject();
                    copy.Remove("ConversionsBlobbed");
                    return (JsonNode)copy;
                })
                .ToList();
        }
        return null;
    }

    IResult CreatePost(Req r)
    {
        var post = new PostRec { UserId = r.Me.Id, CreatedAt = Now() };
        post.Data["remindEvery"] = -2;
        post.Data["finished"] = false;
        post.Data["is_draft"] = false;
        post.Data["tags"] = new JsonArray();
        if (Fill(post, r.Body, true) is { } error)
        {
            return error;
        }
        post.Id = nextPost++;
        posts.Add(post);
        KeepBook(r.Me, post);
        return Ok(("post", PostJson(post)));
    }

    // A book's title joins the user's shelf, as the app does on its side.
    static void KeepBook(Account me, PostRec post)
    {
        var title = post.Data["title"]?.ToString();
        if (Same(post.Data["category"]?.ToString(), "books") && !string.IsNullOrWhiteSpace(title) && !me.Books.Contains(title))
        {
            me.Books.Add(title);
        }
    }

    IResult UpdatePost(Req r)
    {
        if (Find(r) is not { } post)
        {
            return PostNotFound();
        }
        if (Fill(post, r.Body, false) is { } error)
        {
            return error;
        }
        KeepBook(r.Me, post);
        return Ok(("post", PostJson(post)));
    }

    IResult DeletePosts(Req r)
    {
        var ids = r.Form["id[]"].Select(s => int.TryParse(s, out var i) ? i : 0).ToHashSet();
        return Ok(("deleted", posts.RemoveAll(p => p.UserId == r.Me.Id && ids.Contains(p.Id))));
    }

    IResult Summaries(Req r)
    {
        // The months of the posts, drafts aside: the timeline lists the drafts with the current month.
        var months = Mine(r.Me).Where(p => !Same(Str(p, "category"), "dayprayer") && !IsDraft(p))
            .GroupBy(p => new DateTime(p.CreatedAt.Year, p.CreatedAt.Month, 1))
            .OrderByDescending(g => g.Key)
            .Select(g => (JsonNode?)new JsonObject
            {
                ["id"] = g.Key.Year * 100 + g.Key.Month,
                ["from"] = Fmt(g.Key),
                ["to"] = Fmt(g.Key.AddMonths(1)),
                ["count"] = g.Count(),
            });
        return Ok(("postsummaries", Arr(months)));
    }
}
