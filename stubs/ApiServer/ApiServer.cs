// Stand-in for the vendor's web API and desktop app: one HttpListener server on 127.0.0.1 for GlassHopper's calls.
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GlassHopper.Definitions;
using GlassHopper.Definitions.Apps;
using GlassHopper.Definitions.Apps.Users;
using Galreren.Model.JsonConverter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stj = System.Text.Json;

namespace GlassHopper.Stubs;

public class ApiServer
{
    static readonly Stj.JsonSerializerOptions CamelCase = new() { PropertyNamingPolicy = Stj.JsonNamingPolicy.CamelCase };

    readonly HttpListener _listener = new();
    readonly int _desktopPort;
    readonly StubData _data = StubData.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(ApiServer).Assembly.CodeBase).LocalPath), "data.json"));
    static readonly object _gate = new();
    static readonly Dictionary<string, Guid> _tokens = new(); // bearer token -> user id (shared: the desktop app and the web API accept the same tokens)
    readonly Dictionary<Guid, CreateJobRequest> _jobs = new();
    readonly Dictionary<Guid, (GlassAnalysisInput Input, GlassAnalysisOutput Output)> _analyses = new(); // by job id
    string _desktopToken = ""; // nobody is signed in to the desktop app
    PlanLimitsDto _planLimits;

    ApiServer(int apiPort, int desktopPort)
    {
        _desktopPort = desktopPort;
        _planLimits = _data.FreePlanLimits;
        foreach (var port in desktopPort == 0 ? new[] { apiPort } : new[] { apiPort, desktopPort })
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add($"http://localhost:{port}/");
        }
        _listener.Start();
        new Thread(Listen) { IsBackground = true, Name = "ApiServer" }.Start();
    }

    /// <summary>Serves the web API on <paramref name="apiPort"/> and, unless it is 0, the desktop app on <paramref name="desktopPort"/>.</summary>
    public static ApiServer Start(int apiPort, int desktopPort) => new(apiPort, desktopPort);

    public void Stop() => _listener.Close();

    /// <summary>Tests only: signs the first user in to the desktop app, whose /api-token then answers that user's token.</summary>
    public string SignInDesktopApp() => _desktopToken = Issue(_data.Users[0].Id);

    /// <summary>Args: api port (5088), desktop app port (3888; 0 = none). Runs until Enter or until killed.</summary>
    public static void Main(string[] args)
    {
        var apiPort = args.Length > 0 ? int.Parse(args[0]) : 5088;
        var desktopPort = args.Length > 1 ? int.Parse(args[1]) : 3888;
        var server = Start(apiPort, desktopPort);
        Console.WriteLine($"GlassHopper API stand-in: http://127.0.0.1:{apiPort}/api/, desktop app port {desktopPort}. Enter stops it.");
        if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite); // no console: run until killed
        server.Stop();
    }

    void Listen()
    {
        while (_listener.IsListening)
        {
            try
            {
                var context = _listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
            catch (Exception) { } // stopped, or a request that broke off
        }
    }

    void Serve(HttpListenerContext context)
    {
        Reply reply;
        try { reply = Route(context.Request); }
        catch (ModelException e) { reply = Error(400, "InvalidModel", e.Message); }
        catch (Exception e) when (e is JsonException or Stj.JsonException or FormatException) { reply = Error(400, "InvalidBody", e.Message); }
        catch (Exception e) { reply = Error(500, "ServerError", e.Message); }
        try
        {
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = reply.Body.Length;
            context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            context.Response.Close();
        }
        catch (Exception) { } // the client went away
    }

    Reply Route(HttpListenerRequest request)
    {
        var route = request.HttpMethod + " " + request.Url.AbsolutePath.Trim('/');
        if (request.LocalEndPoint.Port == _desktopPort)
            return Matches(route, "GET api-token", out _) ? Text(200, _desktopToken) : Error(404, "NotFound", "The desktop app answers only GET /api-token.");
        if (Matches(route, "POST api/auth/login", out _))
            return Login(Body(request));

        var authorization = request.Headers["Authorization"] ?? "";
        var token = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(7).Trim() : "";
        Guid user;
        lock (_gate)
            if (!_tokens.TryGetValue(token, out user))
                return Error(401, "Unauthorized", "Sign in first: a bearer token issued by api/auth/login or the desktop app is required.");

        if (route == "GET api/users/me/organizations") return Organizations(user);
        if (Matches(route, "GET api/organization/*/plan-limits", out var ids))
            lock (_gate) return Organization(ids[0]) == null ? NotFound("Organization", ids[0]) : Json(200, _planLimits);
        if (Matches(route, "PUT api/test/plan-limits", out _)) // tests only: sets the plan that plan-limits answers
            lock (_gate) return Json(200, _planLimits = JsonConvert.DeserializeObject<PlanLimitsDto>(Body(request)) ?? _data.FreePlanLimits);
        if (Matches(route, "GET api/organization/*/folders", out ids)) return Folders(ids[0], null);
        if (Matches(route, "GET api/organization/*/folders/*", out ids)) return Folders(ids[0], ids[1]);
        if (Matches(route, "GET api/materials/interlayers", out _)) return Interlayers(string.Equals(request.QueryString["includeLoadModules"], "true", StringComparison.OrdinalIgnoreCase));
        if (Matches(route, "GET api/materials/silicones", out _)) return Json(200, _data.Silicones);
        if (Matches(route, "POST api/GlassChecker/jobs", out _)) return CreateJob(Stj.JsonSerializer.Deserialize<CreateJobRequest>(Body(request)));
        if (Matches(route, "GET api/GlassChecker/jobs/*", out ids)) return GetJob(ids[0]);
        if (Matches(route, "PUT api/GlassChecker/jobs/*", out ids)) return UpdateJob(ids[0], Stj.JsonSerializer.Deserialize<UpdateJobRequestDto>(Body(request)));
        if (Matches(route, "POST api/GlassChecker/analysis", out _)) return Analysis(GlassAnalysisInput.FromJson(Body(request)));
        if (Matches(route, "GET api/GlassChecker/report/*", out ids)) return Report(ids[0]);
        return Error(404, "NotFound", $"No endpoint {route}.");
    }

    /// <summary>"GET api/jobs/*" matches "GET api/jobs/{guid}" (case-insensitive); the guids come out in order.</summary>
    static bool Matches(string route, string pattern, out Guid[] ids)
    {
        string[] r = route.Split('/'), p = pattern.Split('/');
        var found = new List<Guid>();
        ids = null;
        if (r.Length != p.Length) return false;
        for (var i = 0; i < p.Length; i++)
        {
            if (p[i] != "*") { if (!string.Equals(p[i], r[i], StringComparison.OrdinalIgnoreCase)) return false; }
            else if (Guid.TryParse(r[i], out var id)) found.Add(id);
            else return false;
        }
        ids = found.ToArray();
        return true;
    }

    Reply Login(string body)
    {
        var login = JsonConvert.DeserializeObject<LoginUserRequest>(body) ?? new(); // Newtonsoft binds "Email" and "email" alike
        var user = _data.Users.FirstOrDefault(u => string.Equals(u.Email, login.Email, StringComparison.OrdinalIgnoreCase) && u.Password == login.Password);
        if (user == null) return Json(401, new LoginResponseDto { IsSuccess = false, ErrorMessage = "Invalid email or password." });
        return Json(200, new LoginResponseDto { IsSuccess = true, UserId = user.Id, AccessToken = Issue(user.Id), RefreshToken = Guid.NewGuid().ToString("N") });
    }

    string Issue(Guid userId)
    {
        var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
        lock (_gate) _tokens[token] = userId;
        return token;
    }

    Reply Organizations(Guid userId)
    {
        return Json(200, _data.Users.First(u => u.Id == userId).Organizations.Select(m => new UserOrganizationDto
        {
            Organization = new OrganizationDto { Id = m.OrganizationId, CompanyName = Organization(m.OrganizationId)?.Name },
            Role = m.Role,
            IsAdmin = m.IsAdmin
        }).ToArray());
    }

    StubOrganization Organization(Guid id) => _data.Organizations.FirstOrDefault(o => o.Id == id);

    Reply Folders(Guid organizationId, Guid? parentId)
    {
        var organization = Organization(organizationId);
        if (organization == null) return NotFound("Organization", organizationId);
        var level = parentId == null ? organization.Folders : organization.Find(parentId.Value)?.Children;
        if (level == null) return NotFound("Folder", parentId.Value);
        return Json(200, level.Select(f => new OrganizationFolderDto { Id = f.Id, OrganizationId = organizationId, ParentId = parentId, Name = f.Name }).ToArray());
    }

    Reply Interlayers(bool includeLoadModules)
    {
        var materials = (JArray)_data.Interlayers.DeepClone();
        if (!includeLoadModules)
            foreach (var material in materials.Cast<JObject>())
            {
                material.Remove("shearLoadModules");
                material.Remove("youngLoadModules");
            }
        return JsonText(200, materials.ToString(Formatting.None));
    }

    Reply CreateJob(CreateJobRequest job)
    {
        if (job == null || job.Id == Guid.Empty || string.IsNullOrWhiteSpace(job.Name))
            return Error(400, "InvalidJob", "A job needs an Id and a Name.");
        if (job.FolderId == Guid.Empty) job.FolderId = null;
        if (FolderError(job.OrganizationId, job.FolderId) is { } error) return error;
        lock (_gate)
        {
            if (_jobs.ContainsKey(job.Id)) return Error(400, "JobExists", $"Job {job.Id} exists already.");
            _jobs[job.Id] = job;
            return JobReply(201, job);
        }
    }

    Reply GetJob(Guid id)
    {
        lock (_gate) return _jobs.TryGetValue(id, out var job) ? JobReply(200, job) : NotFound("Job", id);
    }

    Reply UpdateJob(Guid id, UpdateJobRequestDto update)
    {
        if (update == null || string.IsNullOrWhiteSpace(update.Name)) return Error(400, "InvalidJob", "A job needs a Name.");
        var folderId = update.FolderId == Guid.Empty ? null : update.FolderId; // Guid.Empty = no folder
        lock (_gate)
        {
            if (!_jobs.TryGetValue(id, out var job)) return NotFound("Job", id);
            if (FolderError(job.OrganizationId, folderId) is { } error) return error;
            (job.Name, job.Description, job.FolderId) = (update.Name, update.Description, folderId);
            return JobReply(200, job);
        }
    }

    Reply FolderError(Guid organizationId, Guid? folderId) =>
        folderId == null || Organization(organizationId)?.Find(folderId.Value) != null ? null
            : Error(400, "InvalidFolder", $"Folder {folderId} is not a folder of organization {organizationId}.");

    /// <summary>The job as the plug-in reads it: camelCase ("organizationId").</summary>
    static Reply JobReply(int status, CreateJobRequest job) => JsonText(status, Stj.JsonSerializer.Serialize(job, CamelCase));

    Reply Analysis(GlassAnalysisInput input)
    {
        var output = PlateAnalysis.Run(input);
        lock (_gate) _analyses[input.JobId] = (input, output);
        var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        settings.Converters.Add(new ResultDisplacementJsonConverter<float>());
        settings.Converters.Add(new ResultTensor3DJsonConverter<float>());
        return JsonText(200, JsonConvert.SerializeObject(output, settings));
    }

    Reply Report(Guid jobId)
    {
        lock (_gate)
        {
            if (!_jobs.TryGetValue(jobId, out var job)) return NotFound("Job", jobId);
            var organization = Organization(job.OrganizationId);
            var folder = job.FolderId == null ? null : organization?.Path(job.FolderId.Value);
            _analyses.TryGetValue(jobId, out var analysis);
            var pdf = PdfReport.Write(PdfReport.Lines(job, organization?.Name, folder, analysis.Input, analysis.Output));
            return new Reply(200, "application/pdf", pdf);
        }
    }

    static string Body(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    sealed class Reply(int status, string contentType, byte[] body)
    {
        public int Status => status;
        public string ContentType => contentType;
        public byte[] Body => body;
    }

    static Reply Text(int status, string text) => new(status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));

    static Reply JsonText(int status, string json) => new(status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));

    /// <summary>Newtonsoft with the DTOs' own (PascalCase) names, which both Newtonsoft and System.Text.Json bind.</summary>
    static Reply Json(int status, object value) => JsonText(status, JsonConvert.SerializeObject(value));

    /// <summary>Errors as the plug-in reads them: a List&lt;ErrorInRequest&gt; (System.Text.Json, PascalCase).</summary>
    static Reply Error(int status, string code, string message) =>
        JsonText(status, Stj.JsonSerializer.Serialize(new List<ErrorInRequest> { new() { Code = code, Message = message } }));

    static Reply NotFound(string what, Guid id) => Error(404, "NotFound", $"{what} {id} not found.");
}
