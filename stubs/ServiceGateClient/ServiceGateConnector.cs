// Stand-in replacement for the ServiceGate client library: the connector, which talks to the gateway over HTTP with JSON.
using System.Data;
using System.Text;
using System.Text.Json;
using Noris.WS.ServiceGate;

namespace Noris.Clients.ServiceGate;

public sealed class ServiceGateConnector
{
    private static readonly HttpClient Http = new();
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly Uri _gatewayUrl;
    private string? _sessionId;

    private ServiceGateConnector(Uri gatewayUrl)
    {
        _gatewayUrl = gatewayUrl;
    }

    public IReadOnlyList<DbProfile> DbProfiles { get; private set; } = [];
    public IReadOnlyList<LanguageInfo> Languages { get; private set; } = [];
    public Uri? CurrentApplicationServerUrl { get; private set; }

    /// <summary>Reads what the gateway offers: database profiles, languages and the application server.</summary>
    public static ServiceGateConnector Create(Uri gatewayUrl)
    {
        var connector = new ServiceGateConnector(gatewayUrl);
        var info = connector.Send<WireInfo>(HttpMethod.Get, "servicegate/info", null);
        connector.DbProfiles = info.DbProfiles.Select(p => new DbProfile(p.ProfileName)).ToList();
        connector.Languages = info.Languages.Select(l => new LanguageInfo(l.Code)).ToList();
        connector.CurrentApplicationServerUrl = string.IsNullOrEmpty(info.ApplicationServerUrl) ? null : new Uri(info.ApplicationServerUrl);
        return connector;
    }

    public void LogOn(LogOnInfo info)
    {
        var reply = Send<WireLogOnReply>(HttpMethod.Post, "servicegate/logon",
            new WireLogOn(info.Database, info.Username, info.Password, info.Language));
        _sessionId = reply.SessionId;
    }

    public void LogOff()
    {
        if (_sessionId == null) return;
        Send<WireLogOnReply>(HttpMethod.Post, "servicegate/logoff", new WireLogOff(_sessionId));
        _sessionId = null;
    }

    internal RunFunctionResponse Run(RunFunctionRequest request)
    {
        var reply = Send<WireRunReply>(HttpMethod.Post, "servicegate/run", new WireRun(
            _sessionId,
            request.Function.Id,
            request.ReturnAuditlogDetail.ToString(),
            request.UserData.Datastores.Select(WriteTable).ToList()));

        var response = new RunFunctionResponse { State = Enum.Parse<ResponseState>(reply.State, true) };
        if (reply.Error != null) response.Error = new ResponseError(reply.Error.Message, reply.Error.Detail);
        if (reply.OutputTable != null) response.OutputParams.Table = ReadTable(reply.OutputTable);
        foreach (var entry in reply.AuditLog ?? [])
            response.AuditLog.Entries.Add(new AuditLogEntry(entry.Kind, entry.Message, entry.Severity));
        return response;
    }

    // Synchronous on purpose: the app calls the connector from Task.Run and waits for the result.
    private T Send<T>(HttpMethod method, string path, object? body)
    {
        using var request = new HttpRequestMessage(method, new Uri(_gatewayUrl, path));
        if (body != null)
            request.Content = new StringContent(JsonSerializer.Serialize(body, Json), Encoding.UTF8, "application/json");

        using var response = Http.Send(request);
        using var reader = new StreamReader(response.Content.ReadAsStream());
        var text = reader.ReadToEnd();

        if (!response.IsSuccessStatusCode)
        {
            string? message = null;
            try { message = JsonSerializer.Deserialize<WireError>(text, Json)?.Message; } catch (JsonException) { }
            throw new HttpRequestException(message ?? $"Gateway answered {(int)response.StatusCode} {response.ReasonPhrase}.", null, response.StatusCode);
        }

        return JsonSerializer.Deserialize<T>(text, Json) ?? throw new HttpRequestException("Gateway sent an empty reply.");
    }

    private static WireTable WriteTable(DataTable table) => new(
        table.TableName,
        table.Columns.Cast<DataColumn>().Select(c => new WireColumn(c.ColumnName, c.DataType.FullName!)).ToList(),
        table.Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(v => v is DBNull ? null : v).ToArray()).ToList());

    private static DataTable ReadTable(WireTable wire)
    {
        var table = new DataTable(wire.Name);
        foreach (var column in wire.Columns)
            table.Columns.Add(column.Name, Type.GetType(column.Type) ?? typeof(string));
        foreach (var cells in wire.Rows)
        {
            var row = table.NewRow();
            for (int i = 0; i < cells.Length && i < table.Columns.Count; i++)
                row[i] = cells[i] is JsonElement cell && cell.ValueKind != JsonValueKind.Null
                    ? cell.Deserialize(table.Columns[i].DataType, Json)!
                    : DBNull.Value;
            table.Rows.Add(row);
        }
        return table;
    }
}

// The JSON the connector and the gateway exchange.
internal sealed record WireInfo(List<WireDbProfile> DbProfiles, List<WireLanguage> Languages, string? ApplicationServerUrl);
internal sealed record WireDbProfile(string ProfileName);
internal sealed record WireLanguage(string Code);
internal sealed record WireLogOn(string Database, string Username, string Password, string? Language);
internal sealed record WireLogOnReply(string? SessionId);
internal sealed record WireLogOff(string SessionId);
internal sealed record WireRun(string? SessionId, int FunctionId, string ReturnAuditlogDetail, List<WireTable> Datastores);
internal sealed record WireRunReply(string State, WireError? Error, WireTable? OutputTable, List<WireAuditEntry>? AuditLog);
internal sealed record WireError(string Message, string? Detail);
internal sealed record WireAuditEntry(string Kind, string Message, string Severity);
internal sealed record WireColumn(string Name, string Type);
internal sealed record WireTable(string Name, List<WireColumn> Columns, List<object?[]> Rows);
