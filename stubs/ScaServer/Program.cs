/*
 * Stand-in for the authentication server and the SCA server (ScaApp), which cannot be had here.
 * It serves the requests that Peldera.ScaAppClient makes: a password-grant token for the one
 * account, user and password of appsettings.json; projects, scans and manifest uploads kept in
 * memory; the scan result posted to the scan runner; and a risk report computed from that result,
 * with vulnerabilities looked up in vulnerabilities.csv (name,version,severity).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

// Settings and data are read next to the built server, whatever folder it is started from.
var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
var settings = app.Configuration;
var vulnerabilities = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "vulnerabilities.csv")).Skip(1)
    .Select(l => l.Split(',')).Where(f => f.Length == 3)
    .ToDictionary(f => (f[0], f[1]), f => f[2]);
var tokens = new ConcurrentDictionary<string, bool>();
var projects = new ConcurrentDictionary<string, Guid>();
var scans = new ConcurrentDictionary<Guid, Scan>();

// Every request but the token request needs a Bearer token that this server handed out.
app.Use(async (context, next) =>
{
    var header = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path.StartsWithSegments("/identity") ||
        (header.StartsWith("Bearer ") && tokens.ContainsKey(header.Substring("Bearer ".Length))))
    {
        await next();
        return;
    }

    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
});

app.MapPost("/identity/connect/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "password")
    {
        return Results.BadRequest(new { error = "unsupported_grant_type" });
    }

    if (form["acr_values"] != "Tenant:" + settings["Account"] || form["username"] != settings["Username"] || form["password"] != settings["Password"])
    {
        return Results.BadRequest(new { error = "invalid_grant" });
    }

    var token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    return Results.Json(new Dictionary<string, object> { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
});

app.MapGet("/risk-management/projects", (string name) =>
    projects.TryGetValue(name ?? string.Empty, out var id) ? Results.Json(new { id, name }) : Results.NotFound());

app.MapPost("/risk-management/projects", (ProjectRequest project) =>
{
    if (string.IsNullOrWhiteSpace(project?.Name))
    {
        return Results.BadRequest();
    }

    var id = projects.GetOrAdd(project.Name, _ => Guid.NewGuid());
    return Results.Json(new { id, name = project.Name }, statusCode: StatusCodes.Status201Created);
});

app.MapPost("/risk-management/scans", (ScanRequest request) =>
{
    if (!projects.Values.Contains(request.ProjectId))
    {
        return Results.NotFound();
    }

    var scanId = Guid.NewGuid();
    scans[scanId] = new Scan(request.ProjectId);
    return Results.Json(new { scanId });
});

app.MapPost("/risk-management/manifests/{scanId:guid}", async (Guid scanId, HttpRequest request) =>
{
    if (!scans.TryGetValue(scanId, out var scan))
    {
        return Results.NotFound();
    }

    var form = await request.ReadFormAsync();
    var file = form.Files["File"];
    if (file == null)
    {
        return Results.BadRequest();
    }

    using var content = new StreamReader(file.OpenReadStream());
    scan.Manifests[form["Filepath"].ToString()] = await content.ReadToEndAsync();
    return Results.Ok();
});

app.MapPost("/scan-runner/scans/result", async (HttpRequest request) =>
{
    var body = await JsonDocument.ParseAsync(request.Body);
    var root = body.RootElement;
    if (!Guid.TryParse(root.GetProperty("ScanId").GetString(), out var scanId) || !scans.TryGetValue(scanId, out var scan))
    {
        return Results.NotFound();
    }

    scan.Result = root.GetProperty("SourceResolverResult").Clone();
    return Results.Ok();
});

// A scan is Scanning until its result is posted and has been asked for once; then it is Done.
app.MapGet("/risk-management/scans/{scanId:guid}/status", (Guid scanId) =>
{
    if (!scans.TryGetValue(scanId, out var scan))
    {
        return Results.NotFound();
    }

    var done = scan.Result.HasValue && scan.StatusQueries++ > 0;
    return Results.Json(new { name = done ? "Done" : "Scanning", message = string.Empty });
});

app.MapGet("/risk-management/scans/{scanId:guid}/RiskReportId", (Guid scanId) =>
    scans.TryGetValue(scanId, out var scan) && scan.Result.HasValue ? Results.Json(scan.ReportId.ToString()) : Results.NotFound());

app.MapGet("/risk-management/riskReports/{reportId:guid}/summary", (Guid reportId) =>
{
    var scan = scans.Values.FirstOrDefault(s => s.ReportId == reportId && s.Result.HasValue);
    if (scan == null)
    {
        return Results.NotFound();
    }

    var dependencies = ResolutionResults(scan).SelectMany(r => r.GetProperty("Dependencies").EnumerateArray())
        .GroupBy(d => (d.GetProperty("Id").GetProperty("Name").GetString(), d.GetProperty("Id").GetProperty("Version").GetString()))
        .ToList();
    var severities = dependencies.Select(d => vulnerabilities.GetValueOrDefault(d.Key)).Where(s => s != null).ToList();
    return Results.Json(new
    {
        riskReportId = reportId.ToString(),
        highVulnerabilityCount = severities.Count(s => s == "High"),
        mediumVulnerabilityCount = severities.Count(s => s == "Medium"),
        lowVulnerabilityCount = severities.Count(s => s == "Low"),
        totalPackages = dependencies.Count,
        directPackages = dependencies.Count(d => d.Any(x => x.GetProperty("IsDirect").GetBoolean())),
        createdOn = scan.CreatedOn
    });
});

// One warning per resolution status that is not a success, naming the files that got it.
app.MapGet("/risk-management/riskReports/{reportId:guid}/warnings", (Guid reportId) =>
{
    var scan = scans.Values.FirstOrDefault(s => s.ReportId == reportId && s.Result.HasValue);
    if (scan == null)
    {
        return Results.NotFound();
    }

    return Results.Json(ResolutionResults(scan)
        .Select(r => (Status: r.GetProperty("DependencyResolverStatus").GetString(), File: r.GetProperty("PackageManagerFile").GetString()))
        .Where(r => r.Status != "Success" && r.Status != "Resolved")
        .GroupBy(r => r.Status)
        .Select(g => new { warningCode = g.Key, affectedFiles = g.Select(r => r.File).ToList() }));
});

app.Run();

static IEnumerable<JsonElement> ResolutionResults(Scan scan) => scan.Result.Value.GetProperty("DependencyResolutionResults").EnumerateArray();

sealed class Scan
{
    public Scan(Guid projectId) => ProjectId = projectId;

    public Guid ProjectId { get; }
    public Guid ReportId { get; } = Guid.NewGuid();
    public DateTime CreatedOn { get; } = DateTime.UtcNow;
    public ConcurrentDictionary<string, string> Manifests { get; } = new ConcurrentDictionary<string, string>();
    public JsonElement? Result { get; set; }
    public int StatusQueries { get; set; }
}

sealed record ProjectRequest(string Name, List<string> AssignedTeams);

sealed record ScanRequest(Guid ProjectId);
