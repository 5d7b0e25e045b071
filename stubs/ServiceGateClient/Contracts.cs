// Stand-in replacement for the ServiceGate client library: the contract types of the requests and replies.
using System.Data;
using Noris.Clients.ServiceGate;

namespace Noris.WS.ServiceGate;

public sealed class DbProfile(string profileName)
{
    public string ProfileName { get; } = profileName;
}

public sealed class LanguageInfo(string code)
{
    public string Code { get; } = code;
}

public sealed class LogOnInfo(string database, string username, string password)
{
    public string Database { get; } = database;
    public string Username { get; } = username;
    public string Password { get; } = password;
    public string? Language { get; set; }
}

public sealed class FunctionIdentification(int id)
{
    public int Id { get; } = id;
}

public sealed class FunctionUserData
{
    public List<DataTable> Datastores { get; private set; } = [];

    public void SetDatastores(List<DataTable> datastores) => Datastores = datastores;
}

public enum ReturnAuditlogDetailType { None, ExceptionOnly, All }

public sealed class RunFunctionRequest
{
    public FunctionIdentification Function { get; set; } = new(0);
    public FunctionUserData UserData { get; set; } = new();
    public ReturnAuditlogDetailType ReturnAuditlogDetail { get; set; }

    /// <summary>Sends the function id, the audit-log setting and every data table to the logged-on session.</summary>
    public RunFunctionResponse Process(ServiceGateConnector connector) => connector.Run(this);
}

public enum ResponseState { Success, Error, Exception }

public sealed class RunFunctionResponse
{
    public ResponseState State { get; set; }
    public ResponseError? Error { get; set; }
    public OutputParams OutputParams { get; } = new();
    public AuditLog AuditLog { get; } = new();
}

public sealed class ResponseError(string message, string? detail)
{
    public string Message { get; } = message;
    public string? Detail { get; } = detail;

    public override string ToString() => string.IsNullOrEmpty(Detail) ? Message : Message + Environment.NewLine + Detail;
}

public sealed class OutputParams
{
    public DataTable? Table { get; set; }
}

public sealed class AuditLog
{
    public List<AuditLogEntry> Entries { get; } = [];
}

public sealed class AuditLogEntry(string kind, string message, string severity)
{
    public string Kind { get; } = kind;
    public string Message { get; } = message;
    public string Severity { get; } = severity;
}
