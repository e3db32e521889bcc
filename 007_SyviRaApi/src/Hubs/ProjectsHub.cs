using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using SyviRa.Core.Entities;
using SyviRa.Core.Interfaces;

namespace SyviRa.Api.Hubs;

/// <summary>
/// SignalR Hub for real-time project notifications
/// </summary>
public class ProjectsHub : Hub
{
}
