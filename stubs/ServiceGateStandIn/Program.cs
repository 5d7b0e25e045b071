// Stand-in for the ServiceGate gateway (the host business system, not rebuilt): offers databases and languages, checks logons and answers the function with the forms in Forms/.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Xml.Linq;

// Serves four JSON endpoints: info lists the configured database profiles and languages, logon
// checks the database and the user name and password from configuration and keeps a new in-memory
// session, logoff drops it, and run answers one event. Run reads the DT$Event_Params and
// DT$Form_Controls tables, moves the session's form (counter 0 resets to the start form, F2 steps
// back or ends the session, a target naming a file in Forms opens it), and replies with
// Event_Counter plus one and that form's XML, refilled with the received control values and the
// echoed event.
const string StartForm = "start";

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();

var gateway = app.Configuration.GetSection("Gateway");
var databases = gateway.GetSection("Databases").Get<string[]>() ?? [];
var languages = gateway.GetSection("Languages").Get<string[]>() ?? [];
var users = gateway.GetSection("Users").GetChildren().ToDictionary(u => u["Username"]!, u => u["Password"]!, StringComparer.OrdinalIgnoreCase);
var formsDir = Path.Combine(AppContext.BaseDirectory, "Forms");
var forms = Directory.GetFiles(formsDir, "*.xml").Select(Path.GetFileNameWithoutExtension).ToHashSet(StringComparer.OrdinalIgnoreCase);
var sessions = new ConcurrentDictionary<string, Session>();

app.MapGet("/servicegate/info", (HttpRequest request) => new
{
    dbProfiles = databases.Select(d => new { profileName = d }),
    languages = languages.Select(l => new { code = l }),
    applicationServerUrl = $"{request.Scheme}://{request.Host}/"
});

app.MapPost("/servicegate/logon", (LogOnBody body) =>
{
    if (!databases.Contains(body.Database, StringComparer.OrdinalIgnoreCase))
        return Results.Json(new { message = $"Unknown database '{body.Database}'." }, statusCode: 401);
    if (!users.TryGetValue(body.Username ?? "", out var password) || password != body.Password)
        return Results.Json(new { message = "Logon refused: wrong user name or password." }, statusCode: 401);

    var sessionId = Guid.NewGuid().ToString("N");
    sessions[sessionId] = new Session { Username = body.Username!, Database = body.Database! };
    app.Logger.LogInformation("Logon {User} to {Database} ({Language}), session {Session}", body.Username, body.Database, body.Language, sessionId);
    return Results.Json(new { sessionId });
});

app.MapPost("/servicegate/logoff", (LogOffBody body) =>
{
    sessions.TryRemove(body.SessionId ?? "", out _);
    return Results.Json(new { sessionId = (string?)null });
});

app.MapPost("/servicegate/run", (RunBody body) =>
{
    if (body.SessionId == null || !sessions.TryGetValue(body.SessionId, out var session))
        return Results.Json(new { message = "No session: log on first." }, statusCode: 401);

    var eventParams = Rows(body, "DT$Event_Params").FirstOrDefault() ?? [];
    var values = new Dictionary<string, string>();
    foreach (var row in Rows(body, "DT$Form_Controls"))
        if (row.TryGetValue("Control_Id", out var id) && id != null)
            values[id] = row.GetValueOrDefault("Control_Value") ?? "";

    int.TryParse(eventParams.GetValueOrDefault("Event_Counter"), out var counter);
    var key = eventParams.GetValueOrDefault("Event_Key") ?? "";
    var target = eventParams.GetValueOrDefault("Event_TargetId") ?? "";
    var auditLog = new List<object>();

    if (counter == 0)
        session.Form = StartForm;
    else if (key == "F2")
    {
        // F2 on the start form answers Event_Counter 0, which ends the session on the client.
        if (session.Form == StartForm) return Results.Json(Reply(0, ""));
        session.Form = StartForm;
    }
    else if (target.StartsWith("fail", StringComparison.OrdinalIgnoreCase))
        return Results.Json(new
        {
            state = "Exception",
            error = new { message = $"The function failed on '{target}'.", detail = $"Stand-in gateway: an event on a control whose id starts with 'fail' ({key}, {target}) always fails." },
            auditLog
        });
    else if (forms.Contains(target))
        session.Form = target;

    if (target.StartsWith("warn", StringComparison.OrdinalIgnoreCase))
        auditLog.Add(new { kind = "UserMessage", message = $"[WARNING] Warning raised by '{target}'.", severity = "Warning" });

    return Results.Json(Reply(counter + 1, BuildForm(session.Form, eventParams, values), auditLog));
});

app.Run();

object Reply(int counter, string form, List<object>? auditLog = null) => new
{
    state = "Success",
    outputTable = new
    {
        name = "OutputParams",
        columns = new[] { new { name = "Event_Counter", type = "System.Int32" }, new { name = "OUT_Form", type = "System.String" } },
        rows = new[] { new object[] { counter, form } }
    },
    auditLog = auditLog ?? []
};

// The rows of one data table of the request, each as column name -> value text.
static List<Dictionary<string, string?>> Rows(RunBody body, string tableName)
{
    var table = body.Datastores?.FirstOrDefault(t => t.Name == tableName);
    if (table == null) return [];
    return table.Rows.Select(cells => table.Columns
        .Select((column, i) => (column.Name, Value: i < cells.Count ? Text(cells[i]) : null))
        .ToDictionary(c => c.Name, c => c.Value)).ToList();
}

static string? Text(JsonElement cell) => cell.ValueKind switch
{
    JsonValueKind.String => cell.GetString(),
    JsonValueKind.Null => null,
    _ => cell.GetRawText()
};

// Loads the form, shows the chosen tab page, shows the received event in the label "echo" and carries the received control values back.
string BuildForm(string name, Dictionary<string, string?> eventParams, Dictionary<string, string> values)
{
    var doc = XDocument.Load(Path.Combine(formsDir, name + ".xml"));
    if (eventParams.GetValueOrDefault("Event_Key") == "EventTAB")
        foreach (var tab in doc.Descendants("tab")) tab.SetAttributeValue("index", eventParams.GetValueOrDefault("Event_TargetId"));
    foreach (var e in doc.Descendants())
    {
        var id = (string?)e.Attribute("id");
        if (id == null) continue;
        if (id == "echo")
            e.SetAttributeValue("title", "Received: " + string.Join("; ", eventParams.Select(p => $"{p.Key}={p.Value}")));
        else if (values.TryGetValue(id, out var value))
        {
            switch (e.Name.LocalName)
            {
                case "checkbox": e.SetAttributeValue("checked", value == "-1" ? "true" : "false"); break;
                case "listbox": e.SetAttributeValue("selectedValue", value); break;
                case "input" or "inputbox" or "richbox": e.SetAttributeValue("title", value); break;
            }
        }
    }
    return doc.ToString();
}

sealed class Session
{
    public required string Username { get; init; }
    public required string Database { get; init; }
    public string Form { get; set; } = "";
}

sealed record LogOnBody(string? Database, string? Username, string? Password, string? Language);
sealed record LogOffBody(string? SessionId);
sealed record RunBody(string? SessionId, int FunctionId, string? ReturnAuditlogDetail, List<WireTable>? Datastores);
sealed record WireColumn(string Name, string Type);
sealed record WireTable(string Name, List<WireColumn> Columns, List<List<JsonElement>> Rows);
